/*
 * Adapts the calculation-views dialog to the command editor contract: Show returns false for any
 * settings object that is not a CalculationViewSettings, and otherwise returns whether the dialog
 * was accepted.
 */
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Regulation;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// Hesap görünümleri ayarlarının (<see cref="CalculationViewSettings"/>) düzenleyicisi.
/// </summary>
internal sealed class CalculationViewsEditor : ICommandEditor
{
    public bool Show(
        object settings, LocalizedText title, AppLanguage language, nint ownerWindow) =>
        settings is CalculationViewSettings model
        && CalculationViewsWindow.ShowFor(model, title, language, ownerWindow);
}
