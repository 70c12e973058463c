/*
 * Names for cell formats, each value being the position of the matching format appended in
 * CreateStyles; the alias names share those values, so Title and Header both equal 5.
 */
namespace VELDELIA.OpenXml
{
    public enum ExcelCellFormats
    {
        Default = 0,

        Normal = 1,

        Normal_BorderAll = 2,

        Normal_Bold = 3,

        Normal_BorderAll_Bold = 4,

        Header_Bold = 5,

        LightGrey_BorderAll_Bold = 6,

        MidGrey_BorderAll_Bold = 7,

        Grey_BorderAll_Bold = 8,

        LightGreen_BorderAll_Bold = 9,

        MidGreen_BorderAll_Bold = 10,

        Normal_Bold_Red = 11,

        // Names the callers use for the styles above.
        Title = Header_Bold, Header = Header_Bold, Text = Normal, Subheader = Normal_Bold, Bold = Normal_Bold,
        TableHeader = LightGrey_BorderAll_Bold, StatusNew = LightGreen_BorderAll_Bold, StatusRevised = Normal_Bold_Red
    }
}
