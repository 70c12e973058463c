/*
 * Event data that carries the Revit document that became active, set once in the constructor.
 */
using Autodesk.Revit.DB;
using System;

namespace VELDELIA.Infrastructure
{
    public class ActiveDocumentChangedEventArgs : EventArgs
    {
        public Document NewDocument { get; }

        public ActiveDocumentChangedEventArgs(Document newDocument)
        {
            NewDocument = newDocument;
        }
    }
}
