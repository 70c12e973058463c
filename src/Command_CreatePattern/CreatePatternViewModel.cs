/*
 * Supplies the ribbon button texts and the view model behind the pattern window. The view model
 * keeps PatternName and Precision as document-scoped settings and, once the Revit context is
 * ready, builds a command that hands the current application, document, name and precision to
 * IPatternService.
 */
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using VELDELIA.RevitServices;
using VELDELIA.Settings;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using TaskManagement;

namespace Command_CreatePattern
{
    public static class Tooltips
    {

        public static string Tooltip_CreatePattern()
        {
            // The \n splits the tooltip into two lines.
            return "This Creates a pattern based on the input drawn within a given rectangle\nThe boundaries of the rectangle must consist of lines of which the line style name contains Boundary";
        }
        public static string LongDescription_CreatePattern()
        {
            return "Creates pattern within a defined rectangle";
        }
        public static string Text_CreatePattern()
        {
            return "Create\nPattern";
        }
    }

    public class CreatePatternViewModel : BaseCommandViewModel, IRegisterAsViewModel
    {
        private readonly IPatternService _patternService;

        public ICommand CreatePatternCommand { get; private set; }

        public override SaveOnCloseBehavior SaveOnClose => SaveOnCloseBehavior.Silent;

        [VELDELIASetting(SettingScope.Document)]
        public string PatternName { get; set; } = "VELDELIAPattern";

        /// <summary>
        /// Defaults to 10; no range is enforced here before it reaches the pattern service.
        /// </summary>
        [VELDELIASetting(SettingScope.Document)]
        public int Precision { get; set; } = 10;

        public CreatePatternViewModel(
            IPatternService patternService,
            ITaskManager taskManager,
            ICommandFactoryFactory commandFactoryFactory)
            : base(taskManager, commandFactoryFactory)
        {
            _patternService = patternService;
        }

        public override void OnRevitContextReady()
        {
            // CreatePatternCommand stays null until this runs; the lambda reads PatternName and
            // Precision when the command executes, so edits made after setup are used.
            CreatePatternCommand = Commands.Create(
                () => _patternService.CreatePattern(UIApplication, Document, PatternName, Precision), null);
        }
    }
}
