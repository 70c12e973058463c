using System;
using System.Threading.Tasks;

namespace TaskManagement
{
    /// <summary>
    /// Represents a task that can be executed and reports its progress.
    /// </summary>
    public interface ITask
    {
        /// <summary>
        /// Gets the name of the task.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the name of the current operation being performed by the task.
        /// </summary>
        string CurrentOperationName { get; }

        /// <summary>
        /// Gets the progress percentage of the current operation (0.0 to 1.0).
        /// </summary>
        double ProgressPercentage { get; }

        /// <summary>
        /// Occurs when the task's progress changes.
        /// </summary>
        event EventHandler<TaskEventArgs> ProgressChanged;

        /// <summary>
        /// Occurs when the task has completed.
        /// </summary>
        event EventHandler<TaskEventArgs> Completed;

        /// <summary>
        /// Executes the task asynchronously.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task ExecuteAsync();
    }
}
