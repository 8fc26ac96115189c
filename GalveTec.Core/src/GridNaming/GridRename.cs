/*
 * Immutable record of one rename, from CurrentName to NewName, for the element with this key.
 */
namespace GalveTec.Core.GridNaming;

public sealed record GridRename(string Key, string CurrentName, string NewName);
