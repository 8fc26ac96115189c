namespace GalveTec.Core.Regulation;

public enum LevelKind
{
    Normal,
    Basement,
    Ground,
    Roof,
}

/// <summary>How an area kind counts for emsal: included (dahil), excluded (hariç), or other.</summary>
public enum EmsalStatus
{
    Dahil,
    Haric,
    Diger,
}

public enum FindingSeverity
{
    Info,
    Warning,
    Error,
    Manual,
}

/// <summary>How common area is shared between the units; Equal is the default.</summary>
public enum CommonAreaSharing
{
    Equal,
    Tiered,
}

/// <summary>Where a level's gross area comes from: its rooms or its floors.</summary>
public enum LevelGrossSource
{
    Rooms,
    Floors,
}

/// <summary>Görünüm ayrıntı düzeyi.</summary>
public enum CalculationViewDetail
{
    Kaba,
    Orta,
    Ince,
}

/// <summary>Bağımsız bölümün niteliği; Diger stands for any other kind.</summary>
public enum UnitKindOption
{
    Mesken,
    Dukkan,
    Ofis,
    Diger,
}

/// <summary>The project's room boundary location, in Revit's order.</summary>
public enum RoomBoundaryLocation
{
    Finish,
    Center,
    CoreBoundary,
    CoreCenter,
}
