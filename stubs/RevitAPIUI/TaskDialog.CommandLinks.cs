// Revit stand-in (RevitAPIUI): task dialogs built step by step. Show writes them to the console; nobody answers, so
// the dialog is closed without a choice.
namespace Autodesk.Revit.UI
{
    public partial class TaskDialog
    {
        private readonly List<string> _commandLinks = new();

        public TaskDialog(string title) { Title = title; }

        public string Title { get; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supportingContent) =>
            _commandLinks.Add($"  [{id}] {mainContent} - {supportingContent}");

        public TaskDialogResult Show()
        {
            Console.WriteLine($"[TaskDialog] {Title}: {MainInstruction}\n{MainContent}");
            _commandLinks.ForEach(Console.WriteLine);
            return TaskDialogResult.Close;
        }
    }

    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }
}
