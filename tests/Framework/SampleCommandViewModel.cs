using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using TaskManagement;
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using VELDELIA.Settings;
using VELDELIACommandAttributes;

namespace FABAtool.Tests;

/// <summary>A command view model as the command parts write them (their assemblies join the build later).</summary>
public class SampleCommandViewModel : BaseCommandViewModel, IRegisterAsViewModel
{
    public SampleCommandViewModel(ITaskManager taskManager, ICommandFactoryFactory commandFactoryFactory)
        : base(taskManager, commandFactoryFactory) { }

    [VELDELIASetting(SettingScope.Document)]
    public string PatternName { get; set; } = "VELDELIAPattern";

    [VELDELIASetting]
    public int Precision { get; set; } = 10;

    public ICommand RunCommand { get; private set; }
    public int Runs { get; private set; }

    public override void OnRevitContextReady() => RunCommand = Commands.Create(() => Runs++);

    /// <summary>Resolved as VELDELIABootstrapper registers view models and their services.</summary>
    public static SampleCommandViewModel Resolve() => new ServiceCollection()
        .AddSingleton<ICommandFactoryFactory, CommandFactoryFactory>()
        .AddTransient<ITaskManager, VELDELIATaskManager>()
        .AddTransient<SampleCommandViewModel>()
        .BuildServiceProvider()
        .GetRequiredService<SampleCommandViewModel>();
}

/// <summary>Stands for a command assembly until the command parts join the build.</summary>
[VELDELIACommand("T.001", 1, "FABAtool", "Tests")]
public class SampleCommand { }
