using GalveTec.Contracts.Localization;
using GalveTec.Contracts.PermitDocuments;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// Shows the permit checklist window as a modal dialog owned by a native window.
/// </summary>
public sealed class PermitChecklistDialog : IPermitChecklistDialog
{
    private readonly AppLanguage language;

    public PermitChecklistDialog(AppLanguage language)
    {
        this.language = language;
    }

    public bool ShowFor(PermitDialogModel model, nint ownerWindow)
    {
        var window = new PermitChecklistWindow(model, language);
        // Sets the native host window as owner before ShowDialog, so the modal stays above that
        // window.
        new System.Windows.Interop.WindowInteropHelper(window).Owner = ownerWindow;
        // A null DialogResult, for example from closing the window, counts as not confirmed.
        return window.ShowDialog() == true;
    }
}
