/*
 * Declares a contract that exposes Revit selection changes, view activation and active-document
 * switches as standard .NET events.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace VELDELIA.Infrastructure
{
    public interface IRevitEventService
    {
        event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        event EventHandler<ViewActivatedEventArgs> ViewActivated;
        event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;
        /// <summary>
        /// Receives the UIApplication that the three events above are tied to.
        /// </summary>
        void EnsureAttached(UIApplication uiApp);
    }

}
