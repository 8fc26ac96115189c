using System;
using System.Collections.Generic;

namespace GalveTec.Contracts.Materials;

/// <summary>Shows the material library; null when the user cancelled.</summary>
public interface IMaterialLibraryDialog
{
    IReadOnlyList<MaterialLibrarySelection>? ShowFor(MaterialLibraryModel model, IntPtr ownerWindow);
}
