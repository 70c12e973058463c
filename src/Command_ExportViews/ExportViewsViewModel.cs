/*
 * View model for the export-views window that links a view-list child, which holds the grid rows
 * and the drawing-list dropdown, to a settings child and to Revit services. Once the Revit context
 * is ready it builds the commands and routes row checkbox writes through a parameter-writing
 * command. Startup, each list change and each active-document change reload all views and hand
 * them to the view list. Export reads the ticked rows and the settings, prints through the print
 * service and clears the status afterwards.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using VELDELIA.Infrastructure;
using VELDELIA.IO;
using VELDELIA.MVVM;
using VELDELIA.RevitServices;
using VELDELIA.Settings;
using VELDELIARevitElement;
using FABAstyles;

namespace Command_ExportViews
{
    /// <summary>
    /// Top-level VM for the C.011 ExportViews command. Holds BOTH child
    /// viewmodels — <see cref="ViewListViewModel"/> for the views DataGrid +
    /// drawing-list dropdown, <see cref="ViewSettingsViewModel"/> for the
    /// export-config knobs — and the orchestration glue (export command,
    /// drawing-list commands, status).
    /// </summary>
    public class ExportViewsViewModel : BaseCommandViewModel, IRegisterAsViewModel
    {
        private readonly IViewExportService _viewService;
        private readonly IPrintViewService _printService;
        private readonly IRevitEventService _revitEventService;
        private readonly IFileSystemService _fileSystem;

        /// <summary>
        /// Starts empty and is reset to empty after every export attempt, including one that
        /// throws.
        /// </summary>
        private string _exportStatus = string.Empty;

        public ViewListViewModel ViewList { get; }
        public ViewSettingsViewModel Settings { get; }

        /// <summary>
        /// Status reflecting the current activity:
        ///   "Preparing N view(s)…" / "Exporting…" / "".
        /// </summary>
        public string ExportStatus
        {
            get => _exportStatus;
            private set => SetProperty(ref _exportStatus, value);
        }

        public override SaveOnCloseBehavior SaveOnClose => SaveOnCloseBehavior.Silent;

        /// <summary>
        /// These stay null until OnRevitContextReady assigns them, so reading them before that call
        /// yields null.
        /// </summary>
        public ICommand ExportCommand { get; private set; } = null!;
        public ICommand CreateListCommand { get; private set; } = null!;
        public ICommand DeleteListCommand { get; private set; } = null!;

        public ExportViewsViewModel(
            ViewListViewModel viewList,
            ViewSettingsViewModel settings,
            IViewExportService viewService,
            IPrintViewService printService,
            IRevitEventService revitEventService,
            IFileSystemService fileSystem,
            TaskManagement.ITaskManager taskManager,
            ICommandFactoryFactory commandFactoryFactory
        ) : base(taskManager, commandFactoryFactory)
        {
            ViewList = viewList;
            Settings = settings;
            _viewService = viewService;
            _printService = printService;
            _revitEventService = revitEventService;
            _fileSystem = fileSystem;
        }

        public override void OnRevitContextReady()
        {
            // Each row checkbox change reaches Revit as a command call carrying the view, the list
            // name and the new value, so parameter writes go through the command factory rather
            // than straight from the rows.
            var writeCmd = Commands.Create<(VELDELIARevitView view, string param, bool value)>(args =>
                _viewService.WriteYesNoParameter(Document, args.view, args.param, args.value)
            );
            ViewList.SetWriteAction((view, param, val) =>
                writeCmd.Execute((view, param, val))
            );

            ExportCommand = Commands.Create(RunExport);

            // Drawing-list management: this VM owns the add/delete logic and
            // reloads the view rows after each mutation.
            CreateListCommand = Commands.Create<string>(async name =>
            {
                // Blank names and names already in the dropdown are ignored; since the dropdown
                // also holds the two sentinels, a new list named after either one is rejected too.
                if (string.IsNullOrWhiteSpace(name))
                    return;
                if (ViewList.AvailableLists.Contains(name))
                    return;

                if (!_viewService.CreateDrawingList(UIApplication, Document, name))
                    return;

                // List names are derived from the views' YesNo parameters, so the views are
                // reloaded to make the new list appear; selecting it afterwards re-filters the
                // grid to that list.
                var views = await _viewService.GetAllViewsWithYesNoAsync(Document);
                ViewList.LoadViews(views);
                ViewList.SelectedList = name;
            });

            DeleteListCommand = Commands.Create<string>(async name =>
            {
                if (string.IsNullOrWhiteSpace(name))
                    return;
                if (name == ViewListViewModel.AllViewsSentinel)
                    return;  // can't delete the implicit "show everything" sentinel
                if (name == ViewListViewModel.SelectionSentinel)
                    return;  // can't delete the "Selection" pseudo-list

                // After a successful delete the reload drops the name from the dropdown, and
                // LoadViews falls back to All Views if the deleted list was selected.
                if (!_viewService.DeleteDrawingList(Document, name))
                    return;

                var views = await _viewService.GetAllViewsWithYesNoAsync(Document);
                ViewList.LoadViews(views);
            });

            // Removed again in OnClose, so a closed window stops reacting to document switches.
            _revitEventService.ActiveDocumentChanged += OnActiveDocumentChanged;
        }

        protected override void OnClose()
        {
            _revitEventService.ActiveDocumentChanged -= OnActiveDocumentChanged;
            base.OnClose();
        }

        private void OnActiveDocumentChanged(object? sender, ActiveDocumentChangedEventArgs e)
        {
            try
            {
                // Row writes, list changes and the export act on the document the rows come from.
                SetExecutionContext(UIApplication, e.NewDocument);
                // The event handler is synchronous, so the view load is waited on in place before
                // the rows are replaced.
                var views = _viewService.GetAllViewsWithYesNoAsync(e.NewDocument).GetAwaiter().GetResult();
                ViewList.LoadViews(views);
            }
            catch (Exception ex)
            {
                // Errors are shown in the status text instead of propagating out of the handler.
                ExportStatus = "Refresh failed after doc change: " + ex.Message;
            }
        }

        /// <summary>Post-construction data load.</summary>
        public override async Task OnStartupAsync()
        {
            var views = await _viewService.GetAllViewsWithYesNoAsync(Document);
            ViewList.LoadViews(views);
        }

        private void RunExport()
        {
            // Export uses the views the user has ticked in the DataGrid.
            var views = ViewList.ViewsForExport.ToList();
            var listForMsg = ViewList.SelectedList;   // for "no selection" messaging only

            // With nothing ticked the export stops with an information box: for the Selection
            // pseudo-list it asks the user to tick rows, and for any other list it names that
            // list.
            if (views.Count == 0)
            {
                System.Windows.MessageBox.Show(
                    listForMsg == ViewListViewModel.SelectionSentinel
                        ? "No views are ticked in the grid. Ctrl+Click / Shift+Click the rows to include."
                        : $"No views match the '{listForMsg}' list.",
                    "Nothing to export",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Information);
                return;
            }

            try
            {
                ExportStatus = $"Preparing {views.Count} view(s)…";

                ExportStatus = $"Exporting…";
                // The ticked views, the output folder and the export options built by the settings
                // child go to the print service in a single call.
                var resultPath = _printService.PrintViews(
                    Document,
                    views,
                    Settings.OutputFolder,
                    Settings.ToExportOptions());

                // Reveal the result in Explorer when the service returned a path.
                if (!string.IsNullOrEmpty(resultPath))
                    _fileSystem.RevealInExplorer(resultPath);

                // Raised only when PrintViews returns normally; an exception skips the reveal and
                // this event, while the finally block still clears the status.
                ExportCompleted?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                ExportStatus = string.Empty;
            }
        }

        /// <summary>
        /// Fires when the export completes.
        /// </summary>
        public event EventHandler? ExportCompleted;
    }
}
