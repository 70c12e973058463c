/*
 * Paper sizes, each pinned to an explicit, non-sequential numeric value.
 */
namespace VELDELIA.OpenXml
{
    public enum ExcelPaperSize
    {
        Letter = 1,

        Legal = 5,

        Tabloid = 3,

        A3 = 8,

        A4 = 9,

        A5 = 11
    }
}
