using System;

namespace TaskManagement;

using System.Collections.Generic;
using System.Threading.Tasks;

public class VELDELIATaskManager : ITaskManager
{
    public event EventHandler<string>? StatusChanged;
    public event EventHandler<TaskEventArgs>? ProgressChanged;
    public event EventHandler? TaskCompleted;

    private readonly List<ITask> _tasks = new();
    private bool _isWorking = false;
    private int _currentTaskIndex = -1;

    public void AddTask(ITask task)
    {
        task.ProgressChanged += (s, e) =>
        {
            ProgressChanged?.Invoke(this, e);
            StatusChanged?.Invoke(this, FormatProgressMessage(e));
        };

        // The next queued task starts from this handler, or from ExecuteNextAsync when a task
        // fails, so the queue moves on when a task raises Completed or throws.
        task.Completed += async (s, e) =>
        {
            await ExecuteNextAsync();
        };

        _tasks.Add(task);
    }

    public void Start()
    {
        // A second Start while a run is active does nothing; _isWorking is cleared only after the
        // last task.
        if (_isWorking) return;

        _isWorking = true;
        // Not awaited, so Start returns at once.
        _ = ExecuteNextAsync();
    }

    private async Task ExecuteNextAsync()
    {
        // Each call runs the task after the last one run, starting at task 0. With no tasks left,
        // or none added, the final status and TaskCompleted are raised, and the index steps back
        // so that a later Start goes on from the first task not yet run.
        _currentTaskIndex++;

        if (_currentTaskIndex < _tasks.Count)
        {
            var task = _tasks[_currentTaskIndex];
            try { await task.ExecuteAsync(); }
            catch (Exception ex)
            {
                // A failed task raises no Completed, so its failure is reported and the queue moves on here.
                StatusChanged?.Invoke(this, $"❌ {task.Name}: {ex.Message}");
                await ExecuteNextAsync();
            }
        }
        else
        {
            _currentTaskIndex--;
            _isWorking = false;
            StatusChanged?.Invoke(this, "✅ All tasks completed.");
            TaskCompleted?.Invoke(this, EventArgs.Empty);
        }
    }

    private string FormatProgressMessage(TaskEventArgs e)
    {
        // P0 shows 0.625 as about 63 %, formatted for the current culture.
        return $"▶ {e.TaskName}: {e.CurrentOperationName} ({e.ProgressPercentage:P0})";
    }
}
