/*
 * Page orientation choices: Portrait is 0 and Landscape is 1.
 */
namespace VELDELIA.OpenXml
{
    public enum ExcelPageOrientation
    {
        Portrait,

        Landscape
    }
}
