/*
 * Main view model of the type-parameter window. It makes one tab for each category the service
 * reports, plus a Selection tab at the end. A category tab loads its types only the first time it
 * is selected while still empty. The Selection tab is re-queried on selection events, on window
 * reactivation and on the refresh command. No tab can load until OnRevitContextReady has built the
 * ParameterPresenter. A change of active document rebuilds the presenter and empties every tab so
 * that they load again. Dispose unsubscribes the Revit events.
 */
using Autodesk.Revit.UI.Events;
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using VELDELIA.RevitServices;
using VELDELIA.Settings;
using VELDELIARevitElement;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TaskManagement;

namespace Command_TypeParameters
{
    public class TypeParametersViewModel : BaseCommandViewModel, IRegisterAsViewModel, IDisposable
    {
        /// <summary>
        /// Display name of the selection tab; it is kept apart from category tabs by
        /// IsSelectionTab, not by this text.
        /// </summary>
        public const string SelectionTabName = "Selection";

        private readonly ITypeParameterService _typeService;
        private readonly IUnitFormatter _unitFormatter;
        private readonly IRevitEventService _eventService;
        private ParameterPresenter _presenter;
        /// <summary>
        /// Same Debouncer type the editors use, here built with 250 instead of their default of
        /// 400.
        /// </summary>
        private readonly Debouncer _selectionDebouncer = new Debouncer(250);
        private bool _disposed;

        public ObservableCollection<TypeCategoryViewModel> Categories { get; } = new ObservableCollection<TypeCategoryViewModel>();

        private TypeCategoryViewModel _selectedCategory;
        public TypeCategoryViewModel SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                // Loading starts only when a different, non-null tab is chosen; choosing the same
                // tab again does nothing.
                if (SetProperty(ref _selectedCategory, value) && value != null)
                {
                    _ = EnsureCategoryLoadedAsync(value);
                }
            }
        }

        private string _statusMessage = string.Empty;
        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        public ICommand RefreshSelectionCommand { get; private set; }

        public override SaveOnCloseBehavior SaveOnClose => SaveOnCloseBehavior.None;

        public TypeParametersViewModel(
            ITypeParameterService typeService,
            IUnitFormatter unitFormatter,
            IRevitEventService eventService,
            ITaskManager taskManager,
            ICommandFactoryFactory commandFactoryFactory)
            : base(taskManager, commandFactoryFactory)
        {
            _typeService = typeService;
            _unitFormatter = unitFormatter;
            _eventService = eventService;

            // Tabs follow the order of the service's descriptors and are matched back to them by
            // DisplayName. With duplicate names, every such tab resolves to the first descriptor.
            foreach (var descriptor in _typeService.Categories)
            {
                Categories.Add(new TypeCategoryViewModel(descriptor.DisplayName));
            }
            Categories.Add(new TypeCategoryViewModel(SelectionTabName, isSelectionTab: true));
        }

        public override void OnRevitContextReady()
        {
            _unitFormatter.Invalidate();
            // The command reads the Document property each time it runs. The presenter, in
            // contrast, keeps the document passed here for formatting and parsing.
            var writeCmd = Commands.Create<(long id, string name, object val)>(
                args => _typeService.WriteTypeParameter(Document, args.id, args.name, args.val));
            _presenter = new ParameterPresenter(Document, _unitFormatter, (id, name, val) => writeCmd.Execute((id, name, val)));

            RefreshSelectionCommand = Commands.Create(() => ReloadSelectionTab());

            // These subscriptions are removed in Dispose. The loaders return early while
            // _presenter is null, so a tab selected before this point stays empty until it is
            // selected again or the document changes.
            _eventService.SelectionChanged += OnSelectionChanged;
            _eventService.ActiveDocumentChanged += OnActiveDocumentChanged;
        }

        /// <summary>Called each time the window is reactivated; re-pulls the live
        /// selection when the Selection tab is active.</summary>
        public override void OnReactivated()
        {
            if (SelectedCategory?.IsSelectionTab == true)
                ReloadSelectionTab();
        }

        private void OnActiveDocumentChanged(object sender, ActiveDocumentChangedEventArgs e)
        {
            try
            {
                // The write command for the new document captures e.NewDocument itself rather than
                // reading the Document property.
                SetExecutionContext(UIApplication, e.NewDocument);
                var writeCmd = Commands.Create<(long id, string name, object val)>(
                    args => _typeService.WriteTypeParameter(e.NewDocument, args.id, args.name, args.val));
                _presenter = new ParameterPresenter(e.NewDocument, _unitFormatter, (id, name, val) => writeCmd.Execute((id, name, val)));

                // Emptying every tab is needed because EnsureCategoryLoadedAsync skips any tab
                // that already holds types. Otherwise the old document's types would stay listed.
                foreach (var cat in Categories)
                    cat.SetTypes(Array.Empty<VELDELIARevitType>(), _presenter);

                if (SelectedCategory is not null)
                    _ = EnsureCategoryLoadedAsync(SelectedCategory);
            }
            catch (Exception ex)
            {
                // Any failure here is reported only in the status line, and the tabs may be left
                // empty.
                StatusMessage = "Refresh failed after doc change: " + ex.Message;
            }
        }

        public override Task OnStartupAsync()
        {
            // Categories load lazily when the user selects a tab (EnsureCategoryLoadedAsync).
            return Task.CompletedTask;
        }

        protected override void OnClose()
        {
            // Dispose runs first so the event handlers are detached before the base close logic.
            Dispose();
            base.OnClose();
        }

        public void Dispose()
        {
            // The guard lets Dispose be called again, for example by OnClose and by an outside
            // owner, without unsubscribing twice.
            if (_disposed) return;
            _disposed = true;
            _eventService.SelectionChanged -= OnSelectionChanged;
            _eventService.ActiveDocumentChanged -= OnActiveDocumentChanged;
            _selectionDebouncer.Cancel();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Events are ignored unless the Selection tab is showing, so category tabs never react
            // to the Revit selection.
            if (SelectedCategory?.IsSelectionTab != true) return;
            // Re-dispatch onto the WPF UI thread before touching the collections.
            _selectionDebouncer.Call(() =>
                Application.Current?.Dispatcher.Invoke(ReloadSelectionTab));
        }

        private async Task EnsureCategoryLoadedAsync(TypeCategoryViewModel category)
        {
            // A tab that has types counts as loaded. A category with zero types therefore queries
            // the service again each time it is selected.
            if (category.Types.Count > 0) return;
            if (_presenter == null) return;

            if (category.IsSelectionTab)
            {
                ReloadSelectionTab();
                return;
            }

            var descriptor = _typeService.Categories.FirstOrDefault(d => d.DisplayName == category.DisplayName);
            if (descriptor == null) return;

            StatusMessage = $"Loading {category.DisplayName}…";
            try
            {
                // The query runs synchronously on the caller's thread. The only await is on a
                // completed task, so the whole load finishes before the property setter returns.
                var types = _typeService.GetTypesInCategory(Document, descriptor.BuiltInCategory);
                category.SetTypes(types, _presenter);
                StatusMessage = $"{category.DisplayName}: {types.Count} type(s).";
            }
            catch (Exception ex)
            {
                StatusMessage = $"Failed to load {category.DisplayName}: " + ex.Message;
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Unlike category tabs, the Selection tab is rebuilt on every call and is never served
        /// from what it already holds.
        /// </summary>
        private void ReloadSelectionTab()
        {
            if (_presenter == null) return;
            var selectionTab = Categories.FirstOrDefault(c => c.IsSelectionTab);
            if (selectionTab == null) return;

            var uiDoc = UIApplication?.ActiveUIDocument;
            // With no active UI document, the tab is cleared so it cannot keep showing types from
            // an earlier selection.
            if (uiDoc == null)
            {
                selectionTab.SetTypes(Array.Empty<VELDELIARevitType>(), _presenter);
                StatusMessage = "No active document.";
                return;
            }

            try
            {
                var types = _typeService.GetTypesForSelection(uiDoc);
                selectionTab.SetTypes(types, _presenter);
                // An empty result is shown as nothing selected; otherwise the count of distinct
                // types returned is shown.
                StatusMessage = types.Count == 0
                    ? "Selection: nothing selected in Revit."
                    : $"Selection: {types.Count} unique type(s).";
            }
            catch (Exception ex)
            {
                StatusMessage = "Failed to load selection: " + ex.Message;
            }
        }
    }
}
