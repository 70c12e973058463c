/*
 * Maps a Revit document and a subfolder name to an output folder path.
 */
using Autodesk.Revit.DB;
using VELDELIA.Infrastructure;

namespace VELDELIA.RevitServices
{
    public interface IFileLocationService : IRegisterAsService
    {
        string GetCommandOutputFolder(Document doc, string subfolder);
    }
}
