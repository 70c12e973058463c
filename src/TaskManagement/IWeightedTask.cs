namespace TaskManagement
{
    /// <summary>
    /// Represents a task that has a weight for progress calculation.
    /// </summary>
    public interface IWeightedTask : ITask
    {
        /// <summary>
        /// Gets the weight of the task for overall progress calculation.
        /// </summary>
        double Weight { get; }
    }
}
