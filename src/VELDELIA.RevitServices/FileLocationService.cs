using Autodesk.Revit.DB;
using VELDELIA.Infrastructure;

namespace VELDELIA.RevitServices;

/// <summary>Provides the Revit-document output folder.</summary>
public class FileLocationService : IFileLocationService, IRegisterAsService
{
    /// <summary>Output folder under MyDocuments/VELDELIA by default; when the document has a
    /// saved path the folder lives next to it. The folder is created if missing.</summary>
    public string GetCommandOutputFolder(Document doc, string subfolder)
    {
        var root = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // An unsaved document has an empty PathName, so output goes under MyDocuments.
        if (!string.IsNullOrEmpty(doc.PathName))
        {

            root = Path.GetDirectoryName(doc.PathName) ?? root;
        }

        var folder = Path.Combine(root, "VELDELIA", subfolder);
        // CreateDirectory does nothing when the folder exists, so repeated calls are harmless.
        Directory.CreateDirectory(folder);
        return folder;
    }
}
