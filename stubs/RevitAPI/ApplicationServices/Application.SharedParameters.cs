// Revit stand-in (RevitAPI): the session's shared-parameter file and its creation helpers.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public string SharedParametersFilename { get; set; } = "";

        /// <summary>The file named by SharedParametersFilename, or null when none is set or it does not exist.</summary>
        public DefinitionFile OpenSharedParameterFile() =>
            File.Exists(SharedParametersFilename) ? new DefinitionFile(SharedParametersFilename) : null;

        public Creation.Application Create { get; } = new Creation.Application();
    }
}
