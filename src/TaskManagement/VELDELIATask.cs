using System;

namespace TaskManagement;

using System.Threading.Tasks;

public class VELDELIATask : ITask
{
    public event EventHandler<TaskEventArgs>? ProgressChanged;
    public event EventHandler<TaskEventArgs>? Completed;

    public string Name { get; }
    private readonly string[] _operations;
    private int _currentOperationIndex = 0;

    public int TotalOperations => _operations.Length;

    public VELDELIATask(string name, string[] operations)
    {
        Name = name;
        _operations = operations;
    }

    public async Task ExecuteAsync()
    {
        for (int i = 0; i < _operations.Length; i++)
        {
            // The index is set before the event, so progress is the share of operations before
            // this one. With 4 operations the events report 0, 0.25, 0.5 and 0.75.
            _currentOperationIndex = i;
            ProgressChanged?.Invoke(this, new TaskEventArgs(
                Name,
                CurrentOperationName,
                ProgressPercentage));

            await Task.Delay(1000); // Simulate work
        }
        // Past the last operation, so Completed reports 1 and the last operation's name.
        _currentOperationIndex = _operations.Length;
        Completed?.Invoke(this, new TaskEventArgs(
            Name,
            CurrentOperationName,
            ProgressPercentage));
    }

    /// <summary>
    /// Math.Min keeps the index inside the array; a task without operations has no name and is
    /// complete.
    /// </summary>
    public string CurrentOperationName =>
        TotalOperations == 0 ? string.Empty : _operations[Math.Min(_currentOperationIndex, _operations.Length - 1)];

    public double ProgressPercentage =>
        TotalOperations == 0 ? 1.0 : (double)_currentOperationIndex / TotalOperations;
}
