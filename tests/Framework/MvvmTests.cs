/*
 * Tests the MVVM layer on a CreatePatternViewModel resolved from a service collection. It covers
 * the synchronous and asynchronous commands the view model's command factory creates, the swap to
 * a Revit command factory that hands execution to a dispatcher, and the Debouncer's collapsing of
 * a burst of calls.
 */
using Xunit;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using Command_CreatePattern;
using Microsoft.Extensions.DependencyInjection;
using TaskManagement;
using VELDELIA.RevitServices;

namespace FABAtool.Tests;

public class MvvmTests
{
    [Fact]
    public void RelayCommand_from_the_factory_runs_its_action_and_honours_CanExecute()
    {
        var vm = Resolve();
        var allowed = false;
        var runs = 0;
        // The can-execute delegate is read on every CanExecute call, so changing the captured flag
        // changes the answer.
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
        var vm = Resolve();
        var gate = new TaskCompletionSource();
        var command = vm.Commands.Create(async () =>
        {
            await gate.Task;
            if (fails) throw new InvalidOperationException("failed");
        });

        // The gate keeps the task pending so IsBusy and a false CanExecute can be checked mid-run.
        // Once released, the view model must be idle again whether the task finished or threw. An
        // exception must reach whoever awaits ExecuteAsync.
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
        var vm = Resolve();
        var dispatcher = new QueueDispatcher();
        var factory = new RevitCommandFactory(dispatcher, vm);

        // After SetRevitContext the view model's Commands is the given factory. Executing a
        // command only queues one action on the dispatcher, and while that action has not run the
        // command reports it cannot execute.
        vm.SetRevitContext(dispatcher, factory);

        Assert.Same(factory, vm.Commands);
        vm.CreatePatternCommand.Execute(null);
        Assert.Single(dispatcher.Queued);
        Assert.False(vm.CreatePatternCommand.CanExecute(null));
    }

    [Fact]
    public async Task Debouncer_runs_only_the_last_action_once_after_a_burst()
    {
        var debouncer = new Debouncer(50);
        var ran = new List<int>();
        // Five calls come within the 50 ms delay and only the last, with captured value 4, runs,
        // and it runs once. The 400 ms wait leaves room for it. The list is locked in case the
        // action runs on another thread.
        for (var i = 0; i < 5; i++)
        {
            var value = i;
            debouncer.Call(() => { lock (ran) ran.Add(value); });
        }
        await Task.Delay(400);
        Assert.Equal(new[] { 4 }, ran);
    }


    /// <summary>A command view model resolved as VELDELIABootstrapper registers view models and their services.</summary>
    internal static CreatePatternViewModel Resolve() => new ServiceCollection()
        .AddSingleton<ICommandFactoryFactory, CommandFactoryFactory>()
        .AddTransient<ITaskManager, VELDELIATaskManager>()
        .AddSingleton<IPatternService, PatternService>()
        .AddTransient<CreatePatternViewModel>()
        .BuildServiceProvider()
        .GetRequiredService<CreatePatternViewModel>();

    private class QueueDispatcher : IRevitDispatcher
    {
        /// <summary>
        /// Records dispatched actions without running them, so the test can count what was queued.
        /// </summary>
        public List<Action<UIApplication>> Queued { get; } = new();
        public void Dispatch(Action<UIApplication> action) => Queued.Add(action);
    }
}
