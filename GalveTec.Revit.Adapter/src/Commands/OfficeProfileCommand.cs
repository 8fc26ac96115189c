/*
 * Validates the office profile settings passed to the command and reports on them; an empty
 * profile fails, while a missing or low-quality logo and blank permit-cover signature fields only
 * add warnings to a success message. Execute builds its result from the settings object alone,
 * using LogoPlacer for the logo quality check and L to pick Turkish or English for each warning
 * line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.Attributes;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.OfficeProfile;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// <c>Ofis Profili</c> ribbon button. Edits the project statistics the covers and title
/// blocks read their office identity from — name, address, logo, author, title, scale,
/// chamber and bureau registration numbers.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class OfficeProfileCommand : GalveTecExternalCommand
{
    /// <inheritdoc />
    public override string Id => "galvetec.office-profile";

    /// <inheritdoc />
    public override LocalizedText DisplayName => new("Ofis Profili", "Office Profile");

    /// <inheritdoc />
    public override LocalizedText Description => new(
        "Kapak ve antette görünen ofis künyesini tanımlar: ofis adı, adres, logo, müellif ve " +
        "oda sicil bilgileri.",
        "Defines the office identity shown on covers and title blocks: name, address, logo, " +
        "author and chamber details.");

    /// <inheritdoc />
    public override string TabKey => "galvetec.mimari";

    /// <inheritdoc />
    public override string PanelKey => "mimari.ayarlar";

    /// <inheritdoc />
    public override string IconKey => "office_profile";

    /// <inheritdoc />
    public override Type SettingsType => typeof(OfficeProfileSettings);

    /// <inheritdoc />
    public override CommandAvailability Availability => new(ModifiesDocument: false);

    /// <inheritdoc />
    public override PreviewResult? Preview(ICommandContext context, object settings) => null;

    /// <inheritdoc />
    public override ExecutionResult Execute(ICommandContext context, object settings)
    {
        // A settings object of any type other than OfficeProfileSettings throws
        // InvalidCastException at this cast.
        var profile = (OfficeProfileSettings)settings;
        // The dictionary is used only for its count in the success message.
        IReadOnlyDictionary<string, string> fields = profile.ToFieldValues();

        // IsEmpty is the only hard failure; every later check just adds a warning.
        if (profile.IsEmpty)
        {
            return ExecutionResult.Fail(new LocalizedText(
                "Ofis künyesi boş kaldı. En azından ofis adı, müellif adı veya büro tescil " +
                "numarasını doldurun; kapak ve antet bu bilgileri buradan okuyor.",
                "The office profile is empty. Fill in at least the office name, author name or " +
                "bureau registration number; covers and title blocks read these values from here."));
        }

        var warnings = new List<string>();

        // The logo is optional: an empty path skips both logo checks, and a missing or poor file
        // only warns and never fails.
        if (profile.LogoPath.Length > 0)
        {
            if (!File.Exists(profile.LogoPath))
            {
                warnings.Add(L(context,
                    "Logo dosyası bulunamadı: " + profile.LogoPath,
                    "Logo file not found: " + profile.LogoPath));
            }
            else
            {
                // The quality check runs only on a file that exists; null means there is no
                // quality concern.
                LocalizedText? warning = LogoPlacer.QualityWarning(profile.LogoPath);
                if (warning is not null)
                {
                    warnings.Add(warning.Get(context.Language));
                }
            }
        }

        var missingSignature = new List<string>();
        // Whitespace-only values count as blank. For example, with the author name and chamber
        // number blank the English warning reads "These fields required on the permit cover are
        // empty: author name, chamber registration no".
        if (string.IsNullOrWhiteSpace(profile.AuthorName))
        {
            missingSignature.Add(L(context, "müellif adı", "author name"));
        }
        if (string.IsNullOrWhiteSpace(profile.AuthorChamberNo))
        {
            missingSignature.Add(L(context, "oda sicil no", "chamber registration no"));
        }
        if (string.IsNullOrWhiteSpace(profile.BureauRegistrationNo))
        {
            missingSignature.Add(L(context, "büro tescil no", "bureau registration no"));
        }

        if (missingSignature.Count > 0)
        {
            warnings.Add(L(context,
                "Ruhsat kapağında istenen şu alanlar boş: " + string.Join(", ", missingSignature),
                "These fields required on the permit cover are empty: " +
                    string.Join(", ", missingSignature)));
        }

        // Warnings follow the main sentence after a blank line, one per line. With two warnings A
        // and B the tail is "\n\nA\nB"; with none, nothing is appended.
        string detail = warnings.Count > 0 ? "\n\n" + string.Join("\n", warnings) : string.Empty;

        return ExecutionResult.Ok(
            new LocalizedText(
                $"Ofis künyesi kaydedildi ({fields.Count} alan dolu). " +
                    "Kapak ve antet bundan sonra bu bilgileri kullanır." + detail,
                $"Office profile saved ({fields.Count} field(s) filled). " +
                    "Covers and title blocks will use it from now on." + detail));
    }

    /// <summary>
    /// Every language other than Turkish gets the English text.
    /// </summary>
    private static string L(ICommandContext context, string tr, string en) =>
        context.Language != AppLanguage.Turkish ? en : tr;
}
