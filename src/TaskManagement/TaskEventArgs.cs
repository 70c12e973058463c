using System;

namespace TaskManagement
{
    /// <summary>
    /// Provides information about task-related events.
    /// </summary>
    public class TaskEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the name of the task.
        /// </summary>
        public string TaskName { get; }

        /// <summary>
        /// Gets the name of the current operation of the task.
        /// </summary>
        public string CurrentOperationName { get; }

        /// <summary>
        /// Gets the progress percentage of the task.
        /// </summary>
        public double ProgressPercentage { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskEventArgs"/> class.
        /// </summary>
        /// <param name="taskName">The name of the task.</param>
        /// <param name="currentOperationName">The name of the current operation.</param>
        /// <param name="progressPercentage">The progress percentage.</param>
        public TaskEventArgs(string taskName, string currentOperationName, double progressPercentage)
        {
            // Inline steps pass their own name as both the task name and the operation name.
            TaskName = taskName;
            CurrentOperationName = currentOperationName;
            // Expected on the 0.0 to 1.0 scale that ITask uses, not 0 to 100. No range check is
            // made here.
            ProgressPercentage = progressPercentage;
        }
    }
}
