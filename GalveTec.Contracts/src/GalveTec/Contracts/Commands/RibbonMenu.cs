using GalveTec.Contracts.Localization;

namespace GalveTec.Contracts.Commands;

/// <summary>
/// The pulldown-menu descriptor a <see cref="RibbonGroup"/> carries: its icon key and title.
/// </summary>
public sealed record RibbonMenu(string IconKey, LocalizedText Title);
