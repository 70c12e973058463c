/*
 * Backs the workflow window with ten option flags and two commands. Each flag's setter goes
 * through the base SetProperty. The commands are only created once the Revit context is ready.
 * Running the workflow copies the current flags into a QaVWorkflowParameters object and hands it,
 * with the active Document, to the service. Room creation passes only the Document.
 */
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using System.Windows.Input;
using TaskManagement;

namespace Command_QaV_workflow;

public class QaVWorkflowViewModel : BaseCommandViewModel, IRegisterAsViewModel
{
    /// <summary>
    /// Injected through the constructor and shared by both commands, which delegate all document
    /// work to it.
    /// </summary>
    private readonly IQaVWorkflowService _workflowService;

    /// <summary>
    /// Each flag matches a member of QaVWorkflowParameters with the same name, and RunWorkflow
    /// copies them across one to one.
    /// </summary>
    private bool _doProjektName;
    private bool _doRealiserungsPhase;
    private bool _doBaufeld;
    private bool _doTeilQuartier;
    private bool _doStrassenname;
    private bool _doSurfaceMaterial;
    private bool _writeProjectedArea;
    private bool _resetFloors;
    private bool _doAreaOnNurseCall;
    private bool _includeMainModelElements;

    public bool DoProjektName { get => _doProjektName; set => SetProperty(ref _doProjektName, value); }
    public bool DoRealiserungsPhase { get => _doRealiserungsPhase; set => SetProperty(ref _doRealiserungsPhase, value); }
    public bool DoBaufeld { get => _doBaufeld; set => SetProperty(ref _doBaufeld, value); }
    public bool DoTeilQuartier { get => _doTeilQuartier; set => SetProperty(ref _doTeilQuartier, value); }
    public bool DoStrassenname { get => _doStrassenname; set => SetProperty(ref _doStrassenname, value); }
    public bool DoSurfaceMaterial { get => _doSurfaceMaterial; set => SetProperty(ref _doSurfaceMaterial, value); }
    public bool WriteProjectedArea { get => _writeProjectedArea; set => SetProperty(ref _writeProjectedArea, value); }
    public bool ResetFloors { get => _resetFloors; set => SetProperty(ref _resetFloors, value); }
    public bool DoAreaOnNurseCall { get => _doAreaOnNurseCall; set => SetProperty(ref _doAreaOnNurseCall, value); }
    public bool IncludeMainModelElements { get => _includeMainModelElements; set => SetProperty(ref _includeMainModelElements, value); }

    /// <summary>
    /// Both commands stay null until OnRevitContextReady assigns them.
    /// </summary>
    public ICommand RunWorkflowCommand { get; private set; }
    public ICommand CreateRoomsCommand { get; private set; }

    public QaVWorkflowViewModel(
        IQaVWorkflowService workflowService,
        ITaskManager taskManager,
        ICommandFactoryFactory commandFactoryFactory)
        : base(taskManager, commandFactoryFactory)
    {
        _workflowService = workflowService;
    }

    /// <summary>
    /// The commands are built here rather than in the constructor, so nothing can run them before
    /// the Revit context exists.
    /// </summary>
    public override void OnRevitContextReady()
    {
        RunWorkflowCommand = Commands.Create(RunWorkflow);
        CreateRoomsCommand = Commands.Create(CreateRooms);
    }

    private void RunWorkflow()
    {
        // The flags are read when the command fires. Because the values are bools, the parameters
        // object holds a snapshot, and later changes to the checkboxes don't alter that call.
        _workflowService.WriteParameters(Document, new QaVWorkflowParameters
        {
            DoProjektName = DoProjektName,
            DoRealiserungsPhase = DoRealiserungsPhase,
            DoBaufeld = DoBaufeld,
            DoTeilQuartier = DoTeilQuartier,
            DoStrassenname = DoStrassenname,
            DoSurfaceMaterial = DoSurfaceMaterial,
            WriteProjectedArea = WriteProjectedArea,
            ResetFloors = ResetFloors,
            DoAreaOnNurseCall = DoAreaOnNurseCall,
            IncludeMainModelElements = IncludeMainModelElements
        });
    }

    private void CreateRooms()
    {
        // No flags apply here, so this command ignores every option set on the window.
        _workflowService.CreateRoomsFromFloors(Document);
    }
}
