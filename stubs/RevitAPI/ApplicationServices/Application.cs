// Revit stand-in (RevitAPI): the host session. Values are set by whoever plays Revit's part (the example or a test).
namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public string VersionNumber { get; set; } = "2025";
        public string LoginUserId { get; set; } = "";
        public string Username { get; set; } = "";
    }

    public partial class ControlledApplication
    {
        public string VersionNumber { get; set; } = "2025";
    }
}
