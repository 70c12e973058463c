/*
 * Contract for finding schedules, writing their Yes/No parameters and exporting schedules with
 * given settings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIARevitElement;

namespace VELDELIA.RevitServices
{
    public interface IScheduleExportService : IRegisterAsService
    {
        Task<List<VELDELIARevitSchedule>> GetAllSchedulesWithYesNoAsync(Document doc);
        void WriteYesNoParameter(Document doc, VELDELIARevitSchedule schedule, string paramName, bool value);
        IList<ViewSchedule> GetExportableSchedules(UIDocument uiDoc);
        /// <summary>
        /// The two Export overloads take either Revit ViewSchedule elements or
        /// VELDELIARevitSchedule records, and both return a ScheduleExportResult.
        /// </summary>
        ScheduleExportResult Export(Document doc, IList<ViewSchedule> schedules, ScheduleExportSettings settings);
        ScheduleExportResult Export(Document doc, IEnumerable<VELDELIARevitSchedule> schedules, ScheduleExportSettings settings);
    }
}
