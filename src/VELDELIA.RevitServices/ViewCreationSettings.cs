/*
 * Carries the user's choices into ViewCreationService.CreateViewsAndSheets and the counts and
 * warnings it returns. Each choice is text that is matched to elements by exact string equality.
 */
using System.Collections.Generic;
using VELDELIA.Settings;

namespace VELDELIA.RevitServices
{
    public class ViewCreationSettings
    {
        /// <summary>
        /// These hold names as returned by GetScopeBoxNames and GetLevelNames. If either list
        /// matches nothing, creation stops with a warning.
        /// </summary>
        [VELDELIASetting(SettingScope.UIState)] public List<string> SelectedScopeBoxes { get; set; } = new();
        [VELDELIASetting(SettingScope.UIState)] public List<string> SelectedLevels     { get; set; } = new();
        /// <summary>
        /// Must equal a ViewFamily enum name as listed by GetViewFamilyTypes. "AreaPlan" also
        /// requires a matching AreaScheme.
        /// </summary>
        [VELDELIASetting]                        public string ViewFamily               { get; set; } = "FloorPlan";
        [VELDELIASetting]                        public string AreaScheme               { get; set; } = "";
        [VELDELIASetting]                        public string ViewTemplate              { get; set; } = "";
        [VELDELIASetting]                        public string TitleblockFamily          { get; set; } = "";
        [VELDELIASetting]                        public string SheetNumberPrefix         { get; set; } = "";
        [VELDELIASetting]                        public string SheetNumberMidfix         { get; set; } = "";
        [VELDELIASetting]                        public string SheetNamePrefix           { get; set; } = "";
        [VELDELIASetting]                        public string SheetNameMidfix           { get; set; } = "";
    }

    public class ViewCreationResult
    {
        public int ViewsCreated    { get; set; }
        public int SheetsCreated   { get; set; }
        public int ViewportsPlaced { get; set; }
        /// <summary>
        /// Gets one entry for each failed pair, each sheet without a titleblock, or an early stop.
        /// The counts above are not reduced when a pair fails.
        /// </summary>
        public List<string> Warnings { get; } = new();
    }
}
