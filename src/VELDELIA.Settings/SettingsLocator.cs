namespace VELDELIA.Settings;

/// <summary>
/// Holds the instance of <see cref="ISettingsService"/> for the current
/// VELDELIA process. Set once via <see cref="Register"/>; <see cref="Current"/>
/// is <c>null</c> until then.
/// </summary>
public static class SettingsLocator
{
    /// <summary>
    /// Register may be called again; the last registration replaces the earlier one.
    /// </summary>
    private static ISettingsService? _service;
    public static void Register(ISettingsService service) => _service = service;
    /// <summary>
    /// Reading this before Register returns null despite the non-nullable type, so the first member
    /// access throws.
    /// </summary>
    public static ISettingsService Current => _service!;
}
