using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace VELDELIA.RevitServices
{
    /// <summary>
    /// Describes a selectable component-type category in the export and placement windows.
    /// </summary>
    public class TypeCategoryDescriptor
    {
        /// <summary>Display name shown in the UI.</summary>
        public string DisplayName { get; }

        /// <summary>The Revit built-in category to export.</summary>
        public BuiltInCategory BuiltInCategory { get; }

        /// <summary>
        /// Creates a descriptor for a category that should appear in the type-pool filter.
        /// </summary>
        /// <param name="displayName">Name shown to the user.</param>
        /// <param name="builtInCategory">The Revit built-in category to export.</param>
        public TypeCategoryDescriptor(string displayName, BuiltInCategory builtInCategory)
        {
            // The display name is used only for the UI label, while the built-in category decides
            // which elements are exported or placed.
            DisplayName = displayName;
            BuiltInCategory = builtInCategory;
        }

        /// <summary>
        /// Default set of categories offered in the export and placement windows.
        /// </summary>
        public static IReadOnlyList<TypeCategoryDescriptor> Defaults { get; } =
        [
            new TypeCategoryDescriptor("Walls",            BuiltInCategory.OST_Walls),
            new TypeCategoryDescriptor("Windows",          BuiltInCategory.OST_Windows),
            new TypeCategoryDescriptor("Doors",            BuiltInCategory.OST_Doors),
            new TypeCategoryDescriptor("Floors",           BuiltInCategory.OST_Floors),
            new TypeCategoryDescriptor("Roofs",            BuiltInCategory.OST_Roofs),
            new TypeCategoryDescriptor("Ceilings",         BuiltInCategory.OST_Ceilings),
            new TypeCategoryDescriptor("Columns",          BuiltInCategory.OST_Columns),
            new TypeCategoryDescriptor("Structural Columns",BuiltInCategory.OST_StructuralColumns),
            new TypeCategoryDescriptor("Beams",            BuiltInCategory.OST_StructuralFraming),
            new TypeCategoryDescriptor("Furniture",        BuiltInCategory.OST_Furniture),
            new TypeCategoryDescriptor("Casework",         BuiltInCategory.OST_Casework),
            new TypeCategoryDescriptor("Generic Models",   BuiltInCategory.OST_GenericModel),
        ];
    }
}
