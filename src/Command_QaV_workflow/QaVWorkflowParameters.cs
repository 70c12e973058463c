/*
 * Carries boolean options for the QAV workflow as settable properties; every flag is false on a
 * new instance until a caller sets it.
 */
namespace Command_QaV_workflow;

/// <summary>
/// Workflow für QAV
/// </summary>
public class QaVWorkflowParameters
{
    public bool DoProjektName { get; set; }
    public bool DoRealiserungsPhase { get; set; }
    public bool DoBaufeld { get; set; }
    public bool DoTeilQuartier { get; set; }
    public bool DoStrassenname { get; set; }
    public bool DoSurfaceMaterial { get; set; }
    public bool WriteProjectedArea { get; set; }
    public bool ResetFloors { get; set; }
    public bool DoAreaOnNurseCall { get; set; }
    public bool IncludeMainModelElements { get; set; }
}
