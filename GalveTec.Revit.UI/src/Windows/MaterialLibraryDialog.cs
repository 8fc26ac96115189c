using System;
using System.Collections.Generic;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Materials;

namespace GalveTec.Revit.UI.Windows;

public sealed class MaterialLibraryDialog : IMaterialLibraryDialog
{
    private AppLanguage language;

    public MaterialLibraryDialog(AppLanguage language) { this.language = language; }

    /// <summary>
    /// Shows the library as a modal owned by the given window. A null result means the user cancelled.
    /// </summary>
    public IReadOnlyList<MaterialLibrarySelection> ShowFor(MaterialLibraryModel model, IntPtr ownerWindow)
    {
        var dialog = new MaterialLibraryWindow(model, language);
        new System.Windows.Interop.WindowInteropHelper(dialog).Owner = ownerWindow;
        // Anything but an explicit true result, including closing the window, is reported as null.
        return dialog.ShowDialog() == true ? dialog.Selected : null;
    }
}
