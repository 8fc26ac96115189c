/*
 * Describes the current license as a record and derives its bilingual status text from the state.
 * Only the licensed and expired texts depend on the package. A licensed state with no end date
 * reads as perpetual, and an expired trial gets its own paid-license prompt. Any state not listed
 * in the switch falls back to the unlicensed text.
 */
using System;
using GalveTec.Contracts.Localization;

namespace GalveTec.Core.Licensing
{
    /// <summary>How the license looks now. Description is already localized and shown verbatim.</summary>
    public sealed record LicenseSummary(
        LicenseState State,
        Package Package,
        string Name,
        string Organization,
        DateOnly? End,
        int? DaysLeft,
        LocalizedText Description)
    {
        /// <summary>
        /// This is true only for Licensed. The expired, not-started, other-machine, invalid and
        /// offline-permit-expired states all count as inactive.
        /// </summary>
        public bool IsActive => State == LicenseState.Licensed;

        /// <summary>Short status for the window header.</summary>
        public LocalizedText ShortStatus => State switch
        {
            LicenseState.Licensed =>
                End is DateOnly e
                    ? new LocalizedText(Packages.Name(Package).Tr + " · " + LicenseManager.Format(e) + " tarihine kadar",
                                        Packages.Name(Package).En + " · until " + LicenseManager.Format(e))
                    : new LocalizedText(Packages.Name(Package).Tr + " · süresiz", Packages.Name(Package).En + " · perpetual"),
            LicenseState.Expired => Package == Package.Trial
                ? new LocalizedText("Deneme süresi doldu · ücretli lisans gerekli", "Trial expired · paid license required")
                : new LocalizedText("Lisans süresi doldu", "License expired"),
            LicenseState.OtherMachine => new LocalizedText("Anahtar başka bilgisayara ait", "Key belongs to another computer"),
            LicenseState.Invalid => new LocalizedText("Anahtar geçersiz", "Invalid key"),
            LicenseState.OfflinePermitExpired => new LocalizedText("İnternete bağlanıp lisansı yenileyin", "Connect to the internet and renew the license"),
            LicenseState.NotStarted => new LocalizedText("Lisans henüz başlamadı", "License has not started yet"),
            _ => new LocalizedText("Lisanssız", "Unlicensed"),
        };
    }
}
