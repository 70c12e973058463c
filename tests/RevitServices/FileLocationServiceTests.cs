/*
 * Checks that GetCommandOutputFolder places a VELDELIA folder with the command's subfolder beside
 * a saved document, and under My Documents for a document without a path. The folder is created in
 * both cases.
 */
using Autodesk.Revit.DB;
using VELDELIA.RevitServices;
using Xunit;

namespace FABAtool.Tests;

public class FileLocationServiceTests
{
    [Fact]
    public void CommandOutputFolderLiesBesideASavedDocumentElseUnderMyDocuments()
    {
        var service = new FileLocationService();
        var dir = TestEnvironment.NewFolder();

        var saved = service.GetCommandOutputFolder(new Document("Tower", Path.Combine(dir, "Tower.rvt")), "Patterns");
        var unsaved = service.GetCommandOutputFolder(new Document("Project1"), "Patterns");

        Assert.Equal(Path.Combine(dir, "VELDELIA", "Patterns"), saved);
        Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "VELDELIA", "Patterns"), unsaved);
        Assert.True(Directory.Exists(saved) && Directory.Exists(unsaved));
    }
}
