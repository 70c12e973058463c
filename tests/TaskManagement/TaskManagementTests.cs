/*
 * Tests for the task manager and its tasks. Queued inline groups and composite builds run one
 * after another while the manager raises progress, status and completion events. A second Start
 * picks up newly added tasks, a failing step is reported without stopping the queue, and step
 * weights set the progress fractions.
 */
using TaskManagement;
using Xunit;

namespace FABAtool.Tests;

public class TaskManagementTests
{
    [Fact]
    public async Task Manager_RunsQueuedTasksInOrder_ReportingStatusProgressAndCompletion()
    {
        var ran = new List<string>();
        var progress = new List<double>();
        var status = new List<string>();
        // TaskCompleted sets this source so the test can await the whole queue. WaitAsync turns a
        // hang into a TimeoutException after ten seconds instead of blocking the run.
        var done = new TaskCompletionSource();
        var manager = new VELDELIATaskManager();
        manager.ProgressChanged += (_, e) => progress.Add(e.ProgressPercentage);
        manager.StatusChanged += (_, s) => status.Add(s);
        manager.TaskCompleted += (_, _) => done.SetResult();

        manager.AddTask(new VELDELIAInlineTaskGroup("Export")
            .Add("Sheets", async () => { await Task.Yield(); ran.Add("Sheets"); })
            .Add("Views", () => { ran.Add("Views"); return Task.CompletedTask; }, 300));
        manager.AddTask(new VELDELIACompositeTaskBuilder("Report").AddStep("Excel", () => ran.Add("Excel")).Build());
        manager.Start();
        await done.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(new[] { "Sheets", "Views", "Excel" }, ran);
        // Export reports 0, 0.25, 0.25, 1, the same sequence as the composite below weighted 100
        // and 300. The single-step Report then goes from 0 to 1.
        Assert.Equal(new[] { 0, 0.25, 0.25, 1, 0, 1 }, progress);
        Assert.StartsWith("▶ Export: Sheets", status[0]);
        Assert.Equal("✅ All tasks completed.", status[^1]);
    }

    [Fact]
    public async Task Manager_StartedAgain_GoesOnFromTheFirstTaskNotYetRun()
    {
        var ran = new List<string>();
        var manager = new VELDELIATaskManager();
        async Task Run(string name)
        {
            var done = new TaskCompletionSource();
            // Each run gets a fresh source and handler and removes it afterwards. Left subscribed,
            // the first handler would call SetResult again when B completes, and that throws on an
            // already completed source.
            EventHandler completed = (_, _) => done.SetResult();
            manager.TaskCompleted += completed;
            manager.AddTask(new VELDELIAInlineTaskGroup(name).Add(name, () => { ran.Add(name); return Task.CompletedTask; }));
            manager.Start();
            await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
            manager.TaskCompleted -= completed;
        }

        await Run("A");
        await Run("B");

        Assert.Equal(new[] { "A", "B" }, ran);
    }

    [Fact]
    public async Task Manager_ReportsAFailedStepWithoutAnErrorHandler_AndGoesOnToTheNextTask()
    {
        var ran = new List<string>();
        var status = new List<string>();
        var done = new TaskCompletionSource();
        var manager = new VELDELIATaskManager();
        manager.StatusChanged += (_, s) => status.Add(s);
        manager.TaskCompleted += (_, _) => done.SetResult();

        // The step throws with no error handler. The status line carries the task name and the
        // exception message, and Report still runs.
        manager.AddTask(new VELDELIACompositeTaskBuilder("Export").AddStep("Sheets", () => throw new IOException("disk full")).Build());
        manager.AddTask(new VELDELIAInlineTaskGroup("Report").Add("Excel", () => { ran.Add("Excel"); return Task.CompletedTask; }));
        manager.Start();
        await done.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(new[] { "Excel" }, ran);
        Assert.Contains("❌ Export: disk full", status);
    }

    [Fact]
    public async Task Task_CompletesAtFullProgress_WithOrWithoutOperations()
    {
        var completed = new List<(string, double)>();
        // Two tasks, one with an empty operation list and one with a single operation, and both
        // must finish at 1.0. The empty one reports an empty operation name.
        foreach (var task in new[] { new VELDELIATask("Empty", []), new VELDELIATask("One", ["Only"]) })
        {
            task.Completed += (_, e) => completed.Add((e.CurrentOperationName, e.ProgressPercentage));
            await task.ExecuteAsync();
        }

        Assert.Equal(new[] { ("", 1.0), ("Only", 1.0) }, completed);
    }

    [Fact]
    public async Task CompositeBuilder_WeightsSteps()
    {
        var progress = new List<double>();
        var task = new VELDELIACompositeTaskBuilder("Composite")
            .AddStep("First", () => { }).WithWeight(100)
            .AddStep("Second", () => { }).WithWeight(300)
            .Build();
        task.ProgressChanged += (_, e) => progress.Add(e.ProgressPercentage);

        await task.ExecuteAsync();

        // Weights 100 and 300 give First 100 / 400 = 0.25 and Second the rest, so the asserted
        // values go 0, 0.25, 0.25, 1.
        Assert.Equal(new[] { 0, 0.25, 0.25, 1 }, progress);
    }
}
