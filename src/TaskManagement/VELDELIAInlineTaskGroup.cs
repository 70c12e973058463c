/*
 * Runs labelled async delegates in order and reports weighted progress through events. Steps are
 * appended with Add or either AddRange overload, each returning the group so calls chain.
 * ExecuteAsync then walks the steps, raising ProgressChanged before and after each one and
 * Completed at the end. ProgressPercentage reads the shared _currentIndex and each step's HasRun
 * flag, so a step counts only after it finishes.
 */
using System;

namespace TaskManagement;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public class VELDELIAInlineTaskGroup : ITask
{
    public event EventHandler<TaskEventArgs>? ProgressChanged;
    public event EventHandler<TaskEventArgs>? Completed;

    private readonly string _name;
    private readonly List<Step> _steps = new();
    /// <summary>
    /// -1 means not started: ProgressPercentage adds nothing, and ElementAtOrDefault yields null,
    /// so CurrentOperationName is empty.
    /// </summary>
    private int _currentIndex = -1;

    public string Name => _name;

    public string CurrentOperationName =>
        _steps.ElementAtOrDefault(_currentIndex)?.Label ?? "";

    public double ProgressPercentage
    {
        get
        {
            var total = _steps.Sum(s => s.Weight);
            // Every weight is at least 1, so total is 0 only with no steps, which counts as
            // complete.
            if (total == 0) return 1;

            double done = 0;
            for (int i = 0; i < _steps.Count; i++)
            {
                var w = _steps[i].Weight;

                if (i < _currentIndex)
                    done += w;
                else if (i == _currentIndex)
                    done += w * (_steps[i].HasRun ? 1 : 0);
            }

            return done / total;
        }
    }

    public VELDELIAInlineTaskGroup(string name) => _name = name;

    /// <summary>Add a step with weight (default 100).</summary>
    public VELDELIAInlineTaskGroup Add(string label, Func<Task> step, int weight = 100)
    {
        _steps.Add(new Step(label, step, weight));
        return this;
    }
    
    /// <summary>Add many items using a factory; each item gets the default weight (100).</summary>
    public VELDELIAInlineTaskGroup AddRange<T>(
        IList<T> items,
        Func<T, int, int, (string label, Func<Task> action)> builder
    )
    {
        int count = items.Count;
        for (int i = 0; i < count; i++)
        {
            // The builder receives the item, its index and the item count.
            var (label, action) = builder(items[i], i, count);
            Add(label, action); // weight=100
        }
        return this;
    }

    /// <summary>Add many items using a factory that can specify a custom weight for each item.</summary>
    public VELDELIAInlineTaskGroup AddRange<T>(
        IList<T> items,
        Func<T, int, int, (string label, Func<Task> action, int weight)> builder
    )
    {
        int count = items.Count;
        for (int i = 0; i < count; i++)
        {
            var (label, action, weight) = builder(items[i], i, count);
            Add(label, action, weight);
        }
        return this;
    }

    public async Task ExecuteAsync()
    {
        _currentIndex = 0;

        while (_currentIndex < _steps.Count)
        {
            var step = _steps[_currentIndex];

            // Notify BEFORE the step starts
            ProgressChanged?.Invoke(this, new TaskEventArgs(
                Name, step.Label, ProgressPercentage));

            // If the step throws, the exception leaves ExecuteAsync, HasRun stays false and
            // Completed is not raised.
            await step.Action();

            // Mark as completed (so ProgressPercentage can include full weight)
            step.HasRun = true;

            // Notify AFTER the step ends
            ProgressChanged?.Invoke(this, new TaskEventArgs(
                Name, step.Label, ProgressPercentage));

            _currentIndex++;
        }

        // The loop leaves _currentIndex equal to the step count, so the operation name here is
        // empty.
        Completed?.Invoke(this, new TaskEventArgs(
            Name, CurrentOperationName, 1));
    }

    private class Step
    {
        public string Label { get; }
        public Func<Task> Action { get; }
        public int Weight { get; }
        public bool HasRun { get; set; }

        public Step(string label, Func<Task> action, int weight)
        {
            Label = label;
            Action = action;
            Weight = Math.Max(weight, 1);
            HasRun = false;
        }
    }
}
