namespace GalveTec.Core.Regulation;

/// <summary>Mahal sınırının konumuna göre duvar kalınlığının ne kadarının mahale pay olarak ekleneceği.</summary>
public static class WallShare
{
    /// <param name="location">mahal sınırının konumu</param>
    /// <param name="wallThicknessMm">duvarın kalınlığı (mm)</param>
    /// <param name="sharedWithAnotherRoom">karşı tarafta başka mahal var mı</param>
    public static double OffsetMm(RoomBoundaryLocation location, double wallThicknessMm, bool sharedWithAnotherRoom)
    {
        // Zero or negative thickness adds nothing.
        if (wallThicknessMm <= 0)
            return 0;
        var half = wallThicknessMm / 2;
        // Example for a 200 mm wall: measured at the finish face, a shared wall adds 100 and an
        // outer wall 200; measured at the centre, a shared wall adds 0 and an outer wall 100.
        return location switch
        {
            RoomBoundaryLocation.Finish or RoomBoundaryLocation.CoreBoundary => sharedWithAnotherRoom ? half : wallThicknessMm,
            RoomBoundaryLocation.Center or RoomBoundaryLocation.CoreCenter => sharedWithAnotherRoom ? 0 : half,
            _ => sharedWithAnotherRoom ? half : wallThicknessMm,
        };
    }

    /// <summary>Sınır duvar ekseninde ölçülüyorsa raporda gösterilecek dipnot; değilse null.</summary>
    public static string? Caveat(RoomBoundaryLocation location)
        => location is RoomBoundaryLocation.Center or RoomBoundaryLocation.CoreCenter
            ? "Mahal alanı taşıyıcı katmandan ölçülüyor; brüt alana duvar kaplamaları girmiyor. "
              + "Alan ve Hacim Hesapları ayarını \"duvar kaplama yüzü\" yaparsanız brüt tam çıkar."
            : null;
}
