using System;
using Autodesk.Revit.DB;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>Parsel parametresinin adı, GUID'i, açıklaması ve türü.</summary>
public sealed record ParcelParameter(string Name, Guid Guid, string Description, ParameterKind Kind = ParameterKind.Text);

/// <summary>Storage kind of a shared parameter: text, whole number or area.</summary>
public enum ParameterKind { Text, Integer, Area }
