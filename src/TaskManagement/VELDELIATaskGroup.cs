using System;

namespace TaskManagement;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// A composite task that executes a sequence of subtasks sequentially
/// and aggregates their weighted progress.
///
/// Each direct child task can publish a weight used for ProgressPercentage.
/// If a child task doesn't implement IWeightedTask, weight=1 is assumed.
///
/// On progress events the operation name reported by the active child is passed on.
/// </summary>
public class VELDELIATaskGroup : ITask
{
    public event EventHandler<TaskEventArgs>? ProgressChanged;
    public event EventHandler<TaskEventArgs>? Completed;

    public string Name { get; }

    /// <summary>
    /// Gets the step name of the currently running subtask (or empty).
    /// </summary>
    public string CurrentOperationName
    {
        get
        {
            // This is -1 before ExecuteAsync and equal to Count after the loop, so Completed
            // carries an empty operation name.
            if (_currentIndex < 0 || _currentIndex >= _subtasks.Count)
                return string.Empty;

            return _subtasks[_currentIndex].CurrentOperationName;
        }
    }

    /// <summary>
    /// Overall progress (0..1) computed using the weighted progresses of all subtasks.
    /// </summary>
    public double ProgressPercentage
    {
        get
        {
            double totalWeight = _subtasks.Sum(t => GetWeight(t));

            // True when there are no subtasks or every weight clamps to 0.
            if (totalWeight <= 0)
                return 1.0; // nothing to do, consider complete

            double done = 0;

            for (int i = 0; i < _subtasks.Count; i++)
            {
                var task = _subtasks[i];
                double w = GetWeight(task);

                // Weights 1 and 3, first finished, second at 0.5 of its own progress: (1 + 3 ×
                // 0.5) / 4 = 0.625.
                if (i < _currentIndex)
                {
                    // Already finished
                    done += w;
                }
                else if (i == _currentIndex)
                {
                    // Currently running: use its own progress
                    done += w * task.ProgressPercentage;
                }
            }

            return done / totalWeight;
        }
    }

    private readonly List<ITask> _subtasks;
    private int _currentIndex = -1;

    public VELDELIATaskGroup(string name, IEnumerable<ITask> subtasks)
    {
        Name = name;
        // The list is copied, so changes to the passed sequence later do not alter what runs.
        _subtasks = subtasks.ToList();

        // Wire events from subtasks
        foreach (var subtask in _subtasks)
        {
            // Child events are subscribed once, here, and re-raised with the group's combined
            // progress instead of the child's.
            subtask.ProgressChanged += OnChildProgressChanged;
            subtask.Completed += OnChildCompleted;
        }
    }

    public async Task ExecuteAsync()
    {
        _currentIndex = 0;

        while (_currentIndex < _subtasks.Count)
        {
            await _subtasks[_currentIndex].ExecuteAsync();
            // The index advances only after the child finishes, so its full weight counts from
            // then on.
            _currentIndex++;
        }

        Completed?.Invoke(this, new TaskEventArgs(
            Name,
            CurrentOperationName,
            1.0));
    }

    private void OnChildProgressChanged(object? sender, TaskEventArgs e)
    {
        // Always show the operation name reported by the active subtask.
        ProgressChanged?.Invoke(this, new TaskEventArgs(
            Name,
            e.CurrentOperationName,
            ProgressPercentage));
    }

    /// <summary>
    /// Ignored, because the group raises its own Completed after the last child.
    /// </summary>
    private void OnChildCompleted(object? sender, TaskEventArgs e)
    {
        // Completion is handled by ExecuteAsync.
    }

    private static double GetWeight(ITask task)
    {
        if (task is IWeightedTask weighted)
        {
            // Negative weights become 0, so such a child adds nothing to progress.
            return Math.Max(weighted.Weight, 0);
        }
        // Default weight for simple tasks
        return 1.0;
    }
}
