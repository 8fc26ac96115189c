/*
 * Immutable pairing of an element's key with its name.
 */
namespace GalveTec.Core.GridNaming;

public sealed record NamedElement(string Key, string Name);
