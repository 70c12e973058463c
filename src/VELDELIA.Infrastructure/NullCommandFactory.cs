namespace VELDELIA.Infrastructure
{
    /// <summary>
    /// Command factory for view models that no screen owns (CyteNor's startup windows): its busy commands mark
    /// no view model.
    /// </summary>
    public sealed class NullCommandFactory : CommandFactory
    {
        public static NullCommandFactory Instance { get; } = new();

        private NullCommandFactory() : base(null) { }
    }
}
