using Xunit;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using VELDELIACommandAttributes;

namespace FABAtool.Tests;

public class MvvmTests
{
    [Fact]
    public void RelayCommand_from_the_factory_runs_its_action_and_honours_CanExecute()
    {
        var vm = SampleCommandViewModel.Resolve();
        var allowed = false;
        var runs = 0;
        var command = vm.Commands.Create(() => runs++, () => allowed);

        Assert.False(command.CanExecute(null));
        allowed = true;
        Assert.True(command.CanExecute(null));
        command.Execute(null);
        Assert.Equal(1, runs);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task BusyRelayCommand_marks_its_view_model_busy_while_the_task_runs(bool fails)
    {
        var vm = SampleCommandViewModel.Resolve();
        var gate = new TaskCompletionSource();
        var command = vm.Commands.Create(async () =>
        {
            await gate.Task;
            if (fails) throw new InvalidOperationException("failed");
        });

        var run = command.ExecuteAsync(null);
        Assert.True(vm.IsBusy);
        Assert.False(command.CanExecute(null));
        gate.SetResult();
        if (fails) await Assert.ThrowsAsync<InvalidOperationException>(() => run);
        else await run;
        Assert.False(vm.IsBusy);
        Assert.True(command.CanExecute(null));
    }

    [Fact]
    public void SetRevitContext_builds_the_commands_on_the_Revit_factory_which_dispatches_them()
    {
        var vm = SampleCommandViewModel.Resolve();
        var dispatcher = new QueueDispatcher();
        var factory = new RevitCommandFactory(dispatcher, vm);

        vm.SetRevitContext(dispatcher, factory);

        Assert.Same(factory, vm.Commands);
        vm.RunCommand.Execute(null);
        Assert.Single(dispatcher.Queued);
        Assert.Equal(0, vm.Runs);
        Assert.False(vm.RunCommand.CanExecute(null));
    }

    [Fact]
    public async Task Debouncer_runs_only_the_last_action_once_after_a_burst()
    {
        var debouncer = new Debouncer(50);
        var ran = new List<int>();
        for (var i = 0; i < 5; i++)
        {
            var value = i;
            debouncer.Call(() => { lock (ran) ran.Add(value); });
        }
        await Task.Delay(400);
        Assert.Equal(new[] { 4 }, ran);
    }

    [Fact]
    public void Discovery_returns_each_attributed_command_with_its_ribbon_place_and_access_level()
    {
        VELDELIACommandDiscovery.EnsureAllCommandAssembliesLoaded();
        var commands = VELDELIACommandDiscovery.GetAllCommandsWithVELDELIAAttribute().ToList();

        Assert.Contains(typeof(SampleCommand), commands);
        var attribute = VELDELIACommandDiscovery.GetVELDELIAAttribute(typeof(SampleCommand));
        Assert.Equal(("T.001", EAccessLevel.Restricted, "FABAtool", "Tests"),
            (attribute.ToolCode, attribute.AccessLevel, attribute.TabName, attribute.PanelName));
    }

    private class QueueDispatcher : IRevitDispatcher
    {
        public List<Action<UIApplication>> Queued { get; } = new();
        public void Dispatch(Action<UIApplication> action) => Queued.Add(action);
    }
}
