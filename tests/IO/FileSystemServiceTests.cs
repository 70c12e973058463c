/*
 * Checks how CreateExportFolder names folders: today's date as yyyy.MM.dd, the label ("Export"
 * when none is given) and a three-digit counter.
 */
using VELDELIA.IO;
using Xunit;

namespace FABAtool.Tests;

public class FileSystemServiceTests
{
    [Fact]
    public void CreateExportFolder_NumbersPerDateAndLabel()
    {
        var baseFolder = TestEnvironment.NewFolder("exports");
        var date = DateTime.Now.ToString("yyyy.MM.dd");
        // A folder from another date numbered 005 must not move today's counter, which starts at
        // 001 for each date and label. A blank base folder throws ArgumentException.
        Directory.CreateDirectory(Path.Combine(baseFolder, "2000.01.01 Schedules 005"));
        IFileSystemService service = new FileSystemService();

        var created = new[] { service.CreateExportFolder(baseFolder, "Schedules"), service.CreateExportFolder(baseFolder, "Schedules"), service.CreateExportFolder(baseFolder) };

        Assert.Equal(new[] { $"{date} Schedules 001", $"{date} Schedules 002", $"{date} Export 001" }, created.Select(Path.GetFileName));
        Assert.All(created, f => Assert.True(Directory.Exists(f)));
        Assert.Throws<ArgumentException>(() => service.CreateExportFolder(" "));
    }
}
