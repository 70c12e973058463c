/*
 * Holds the flip-state tool's settings and the command that runs it. The service comes in through
 * the constructor. The command is built only in OnRevitContextReady. Each run passes the current
 * Document and the same Settings instance to FlipStates, then shows the returned counts in an
 * information box.
 */
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using VELDELIA.RevitServices;
using VELDELIA.Settings;
using System.Windows;
using System.Windows.Input;
using TaskManagement;

namespace Command_FlipState
{
    public class FlipStateViewModel : BaseCommandViewModel, IRegisterAsViewModel
    {
        private readonly IFlipStateService _flipStateService;

        public ICommand RunFlipStateCommand { get; private set; }

        public override SaveOnCloseBehavior SaveOnClose => SaveOnCloseBehavior.Silent;

        public FlipStateSettings Settings { get; } = new();

        public FlipStateViewModel(IFlipStateService flipStateService, ITaskManager taskManager, ICommandFactoryFactory commandFactoryFactory) : base(taskManager, commandFactoryFactory)
        {
            _flipStateService = flipStateService;
        }

        public override void OnRevitContextReady()
        {
            // Until this override runs, RunFlipStateCommand stays null, so a binding to it has
            // nothing to execute.
            RunFlipStateCommand = Commands.Create(Run, null);
        }

        private void Run()
        {
            // Settings is one instance for the view model's lifetime, so edits made to it before
            // running carry into this call.
            var result = _flipStateService.FlipStates(Document!, Settings);
            // Reports the total count, then the hinge-side count for doors and windows, then the
            // mirrored count for generic models and casework.
            MessageBox.Show($"{result.TotalProcessed} elements processed.\n" +
                            $"{result.HingeSideCount} Doors & Windows.\n" +
                            $"{result.MirroredCount} Generic Models & Casework.",
                            "Flip State", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
