using System;

namespace TaskManagement
{
    /// <summary>
    /// Provides functionality to manage and execute tasks.
    /// </summary>
    public interface ITaskManager
    {
        /// <summary>
        /// Adds a task to the task manager.
        /// </summary>
        /// <param name="task">The task to add.</param>
        void AddTask(ITask task);

        /// <summary>
        /// Starts processing the tasks in the queue.
        /// </summary>
        void Start();

        /// <summary>
        /// Occurs when the status of the task manager changes.
        /// </summary>
        event EventHandler<string> StatusChanged;

        /// <summary>
        /// Occurs when the progress of a task changes.
        /// </summary>
        event EventHandler<TaskEventArgs> ProgressChanged;

        /// <summary>
        /// Occurs when a task has completed.
        /// </summary>
        event EventHandler TaskCompleted;
    }
}
