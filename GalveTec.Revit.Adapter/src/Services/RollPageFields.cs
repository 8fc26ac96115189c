using System.Collections.Generic;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>Bir rulo sayfasının antet alanlarına yazılacak değerler.</summary>
public sealed record RollPageFields(int PageNumber, IReadOnlyDictionary<string, string> Values);
