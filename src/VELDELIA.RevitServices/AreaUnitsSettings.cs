using VELDELIA.Settings;

namespace VELDELIA.RevitServices;

/// <summary>Area-distribution settings.</summary>
public class AreaUnitsSettings
{
    /// <summary>Area-scheme name.</summary>
    [VELDELIASetting(SettingScope.Persistent)]
    public string AreaScheme { get; set; } = "";

    /// <summary>Apartment-number parameter.</summary>
    [VELDELIASetting(SettingScope.Persistent)]
    public string ApartmentNumberParameter { get; set; } = "";

    /// <summary>Entrance-number parameter.</summary>
    [VELDELIASetting(SettingScope.Persistent)]
    public string EntranceNumberParameter { get; set; } = "";

    /// <summary>Common-room-number parameter.</summary>
    [VELDELIASetting(SettingScope.Persistent)]
    public string CommonRoomNumberParameter { get; set; } = "";

    /// <summary>Distributed-area numeric parameter.</summary>
    [VELDELIASetting(SettingScope.Persistent)]
    public string DistributedAreaParameter { get; set; } = "";

    /// <summary>Distributed-area label parameter.</summary>
    [VELDELIASetting(SettingScope.Persistent)]
    public string DistributedAreaTextParameter { get; set; } = "";

    /// <summary>Label for a fully distributed (shared) area.</summary>
    [VELDELIASetting(SettingScope.Persistent)]
    public string DistributedText { get; set; } = "Shared";

    /// <summary>Square-metre rounding precision.</summary>
    [VELDELIASetting(SettingScope.User)]
    public int Precision { get; set; } = 1;
}
