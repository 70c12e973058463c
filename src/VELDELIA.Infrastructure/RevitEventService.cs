using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace VELDELIA.Infrastructure
{
    public class RevitEventService : IRevitEventService, IRegisterAsService
    {
        private UIApplication? _uiApp;
        private bool _attached;

        public event EventHandler<SelectionChangedEventArgs>? SelectionChanged;
        public event EventHandler<ViewActivatedEventArgs>? ViewActivated;
        public event EventHandler<ActiveDocumentChangedEventArgs>? ActiveDocumentChanged;

        private string? _lastDocPath;

        public void EnsureAttached(UIApplication uiApp)
        {
            // Attaches only once per service; later calls with a different UIApplication are
            // ignored.
            if (_attached)
                return;

            _uiApp = uiApp;

            _uiApp.SelectionChanged += OnSelectionChanged;
            _uiApp.ViewActivated += OnViewActivated;

            // Seed with the current doc, so the first ViewActivated after startup
            // doesn't raise a spurious doc-change event.
            try { _lastDocPath = uiApp.ActiveUIDocument?.Document?.PathName; }
            catch { _lastDocPath = null; }

            _attached = true;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        private void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            ViewActivated?.Invoke(this, e);

            // Most doc-switch transitions (project tab, recent file, link/unlink) surface
            // as ViewActivated before anything else. Track which document the uiApp is
            // currently pointing at and raise ActiveDocumentChanged on a path change.
            var doc = e.Document;
            string path;
            // Unsaved documents have an empty path, so switching between two unsaved documents
            // raises no change.
            try { path = doc?.PathName ?? string.Empty; }
            catch { return; } // doc disposed mid-event

            // Paths are compared without regard to case.
            if (!string.Equals(path, _lastDocPath, StringComparison.OrdinalIgnoreCase))
            {
                _lastDocPath = path;
                if (doc != null) ActiveDocumentChanged?.Invoke(this, new ActiveDocumentChangedEventArgs(doc));
            }
        }
    }
}
