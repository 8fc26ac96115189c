namespace GalveTec.Contracts.Localization;

/// <summary>The user-interface language of a GalveTec session.</summary>
public enum AppLanguage
{
    Turkish,
    English,
}
