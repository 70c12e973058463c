// Revit stand-in (RevitAPI): the data-type ids the project names. The id strings are the stand-in's own.
namespace Autodesk.Revit.DB
{
    public static partial class SpecTypeId
    {
        public static partial class Boolean
        {
            public static ForgeTypeId YesNo { get; } = new ForgeTypeId("stand-in.spec:yesno");
        }

        public static partial class String
        {
            public static ForgeTypeId Text { get; } = new ForgeTypeId("stand-in.spec:text");
        }
    }
}
