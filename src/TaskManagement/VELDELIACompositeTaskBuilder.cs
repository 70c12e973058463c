using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TaskManagement
{
    /// <summary>
    /// Builder for composite tasks supporting weighted steps and nested sub-tasks.
    /// Allows for flexible composition of complex VELDELIA tasks.
    /// </summary>
    public class VELDELIACompositeTaskBuilder
    {
        private readonly string _name;
        private readonly List<StepDefinition> _steps = new List<StepDefinition>();

        public VELDELIACompositeTaskBuilder(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Add a weighted operation step to the composite.
        /// </summary>
        /// <param name="label">Step label (used for display and diagnostics).</param>
        /// <param name="action">Async action performing the work for this step.</param>
        /// <returns>The builder instance for chaining.</returns>
        public VELDELIACompositeTaskBuilder AddStep(string label, Func<Task> action)
        {
            _steps.Add(new StepDefinition(label, action));
            return this;
        }

        /// <summary>
        /// Add a synchronous step to the composite.
        /// </summary>
        /// <param name="label">The label for this step.</param>
        /// <param name="action">The synchronous action.</param>
        /// <returns>The builder instance for chaining.</returns>
        public VELDELIACompositeTaskBuilder AddStep(string label, Action action)
        {
            return AddStep(label, () =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Adds a nested sub-task as an operation within the composite.
        /// </summary>
        /// <param name="label">The label for this step (used for diagnostics).</param>
        /// <param name="subBuilder">A function to configure a sub-builder for the nested task.</param>
        /// <returns>The builder instance for chaining.</returns>
        public VELDELIACompositeTaskBuilder AddStep(string label, Func<VELDELIACompositeTaskBuilder, VELDELIACompositeTaskBuilder> subBuilder)
        {
            // The nested task is built right away, so changes made to the sub-builder after this
            // call do not reach it.
            var nestedBuilder = new VELDELIACompositeTaskBuilder(label);
            var configured = subBuilder(nestedBuilder);
            var nestedTask = configured.Build();
            // Wrap nested task execution as a step
            _steps.Add(new StepDefinition(label, () => nestedTask.ExecuteAsync()));
            return this;
        }

        /// <summary>
        /// Assign a weight to the last added step (defaults to 100).
        /// </summary>
        /// <param name="weight">The weight value.</param>
        /// <returns>The builder instance for chaining.</returns>
        public VELDELIACompositeTaskBuilder WithWeight(int weight)
        {
            // Weight and error handler always attach to the most recently added step, so they must
            // follow the AddStep they belong to.
            if (_steps.Count == 0) throw new InvalidOperationException("No step available to assign weight to.");
            _steps[^1].Weight = weight;
            return this;
        }

        /// <summary>
        /// Specify error handling for the last added step.
        /// </summary>
        /// <param name="handler">Exception handler invoked if the step fails.</param>
        /// <returns>The builder instance for chaining.</returns>
        public VELDELIACompositeTaskBuilder OnError(Action<Exception> handler)
        {
            if (_steps.Count == 0) throw new InvalidOperationException("No step to assign OnError to.");
            _steps[^1].OnError = handler;
            return this;
        }

        /// <summary>
        /// Build the configured weighted composite task.
        /// </summary>
        /// <returns>An ITask instance.</returns>
        public ITask Build()
        {
            // Each call to Build creates fresh step wrappers, so tasks built from one builder do
            // not share run state.
            var inlineTasks = _steps
                .Select(s => new VELDELIAWeightedInlineTask(s.Label, s.Action, s.Weight, s.OnError))
                .ToList();
            return new VELDELIATaskGroup(_name, inlineTasks);
        }

        // Internal step definition
        private class StepDefinition
        {
            public string Label { get; }
            public Func<Task> Action { get; }
            /// <summary>
            /// A step that is never given a weight keeps 100.
            /// </summary>
            public int Weight { get; set; } = 100;
            public Action<Exception> OnError { get; set; }

            public StepDefinition(string label, Func<Task> action)
            {
                Label = label;
                Action = action;
            }
        }

        /// <summary>
        /// ITask implementation wrapping a single weighted step.
        /// </summary>
        private class VELDELIAWeightedInlineTask : IWeightedTask
        {
            private readonly Func<Task> _action;
            private bool _hasRun;
            private readonly Action<Exception> _onError;

            public string Name { get; }
            public string CurrentOperationName => Name;
            public double ProgressPercentage => _hasRun ? 1.0 : 0.0;
            public double Weight { get; }

            public event EventHandler<TaskEventArgs> ProgressChanged;
            public event EventHandler<TaskEventArgs> Completed;

            public VELDELIAWeightedInlineTask(string name, Func<Task> action, int weight, Action<Exception> onError)
            {
                Name = name;
                _action = action;
                Weight = weight;
                _onError = onError;
            }

            /// <summary>
            /// Progress for a single step jumps from 0.0 straight to 1.0, with no values in
            /// between.
            /// </summary>
            public async Task ExecuteAsync()
            {
                ProgressChanged?.Invoke(this, new TaskEventArgs(Name, Name, 0.0));
                try
                {
                    // The call happens inside the try, so an exception thrown synchronously by a
                    // wrapped Action is caught here as well.
                    await _action();
                }
                catch (Exception ex) when (_onError != null)
                {
                    // With a handler set, the handler takes the exception and the step still counts
                    // as run and raises Completed; with none, the exception goes to the caller.
                    _onError(ex);
                }
                // This is set even after a handled failure, so ProgressPercentage reports 1.0 for
                // that step too.
                _hasRun = true;
                ProgressChanged?.Invoke(this, new TaskEventArgs(Name, Name, 1.0));
                Completed?.Invoke(this, new TaskEventArgs(Name, Name, 1.0));
            }
        }
    }
}
