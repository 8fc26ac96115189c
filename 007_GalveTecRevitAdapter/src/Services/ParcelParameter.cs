using System;
using Autodesk.Revit.DB;
using GalveTec.Core.Parcels;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>Parsel parametresinin adı, GUID'i, açıklaması ve türü.</summary>
public sealed record ParcelParameter(string Name, Guid Guid, string Description, ParameterKind Kind = ParameterKind.Text);
