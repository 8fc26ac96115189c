/*
 * Holds fixed product identity values and the assembly version, a check on links against a fixed
 * set of HTTPS hosts, and the short list of command ids that are available.
 */
namespace GalveTec.Core.Licensing;

public static class ProductInfo
{
    public const string Name = "GalveTec";
    public const string FullName = "GalveTec for Revit";
    public const string ProductId = "galvetec-revit";
    public const string SupportedRevit = "Revit 2024–2027";
    public const string Site = "product.example";
    public const string SiteUrl = "https://product.example";
    public const string SupportEmail = "info@vendor.example";
    public const string DownloadUrl = SiteUrl + "/indir";
    public const string PackagesUrl = SiteUrl + "/paketler";
    public const string ConnectUrl = SiteUrl + "/baglan";
    public const string VersionUrl = SiteUrl + "/revit/surum.json";
    public static bool IsTrustedUrl(string url)
    {
        if (!System.Uri.TryCreate(url, System.UriKind.Absolute, out var uri)) return false;
        // Only absolute HTTPS links on the default port, with no user info, pass.
        if (uri.Scheme != System.Uri.UriSchemeHttps || uri.UserInfo.Length > 0 || !uri.IsDefaultPort) return false;
        // The host is compared in its IDN ASCII form and in lower case, so only exact matches of
        // the four listed hosts are accepted.
        var host = uri.IdnHost.ToLowerInvariant();
        return host is Site or "www.product.example" or "product-alt.example" or "www.product-alt.example";
    }
    /// <summary>
    /// Falls back to all zeros when the assembly has no version.
    /// </summary>
    public static string Version { get; } = typeof(ProductInfo).Assembly.GetName().Version?.ToString() ?? "0.0.0.0";
}

/// <summary>İlk kamu yüzeyi kaç komuttan oluşuyorsa o kadar işlevi açık sayar.</summary>
public static class ReleaseScope
{
    private static readonly System.Collections.Generic.HashSet<string> Commands = new(System.StringComparer.Ordinal)
    {
        "galvetec.license",
        "galvetec.about",
        "galvetec.interface-language"
    };
    /// <summary>
    /// Ids must match exactly, including case.
    /// </summary>
    public static bool IncludesCommand(string commandId) => Commands.Contains(commandId);
    public static bool IncludesPanes => false;
}
