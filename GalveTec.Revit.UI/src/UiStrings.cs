using GalveTec.Contracts.Localization;

namespace GalveTec.Revit.UI;

/// <summary>
/// Texts shared by several GalveTec windows and panes.
/// </summary>
public static class UiStrings
{
    public static LocalizedText Continue { get; } = new("Devam", "Continue");

    public static LocalizedText Cancel { get; } = new("İptal", "Cancel");

    public static LocalizedText Ok { get; } = new("Tamam", "OK");

    public static LocalizedText LicenseRequired { get; } = new(
        "Bu panel etkin bir GalveTec lisansı gerektirir. Lisans penceresini GalveTec menüsünden açabilirsiniz.",
        "This pane needs an active GalveTec license. Open the license window from the GalveTec menu.");
}
