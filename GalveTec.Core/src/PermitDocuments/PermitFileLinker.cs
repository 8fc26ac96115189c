/*
 * Links files on disk to the items of a permit template, under a base folder with one subfolder
 * per group named by PermitChecklistEvaluator.FolderName. Attach finds the item's group, hashes
 * the source with SHA-256, and returns a LinkedFile. A source already inside the base folder is
 * linked in place; any other source is copied to a numbered name. Check later compares a stored
 * relative path and hash against disk. Both methods use the same Sha256 helper, so stored and
 * recomputed hashes are in the same text form.
 */
using System;
using System.IO;
using System.Linq;

namespace GalveTec.Core.PermitDocuments;

public static class PermitFileLinker
{
    public const string DefaultFolderName = "Ruhsat Evraklari";

    /// <summary>
    /// Creates one folder per template group; Directory.CreateDirectory leaves an existing folder
    /// as it is, so repeated calls are harmless.
    /// </summary>
    public static void EnsureFolders(PermitTemplate template, string baseFolder)
    {
        foreach (var group in template.Groups)
        {
            Directory.CreateDirectory(Path.Combine(baseFolder, PermitChecklistEvaluator.FolderName(template, group)));
        }
    }

    public static LinkedFile Attach(PermitTemplate template, string itemId, string sourcePath, string baseFolder)
    {
        var group = template.Groups.FirstOrDefault(g => g.Items.Any(i => i.Id == itemId))
            ?? throw new ArgumentException("Şablonda böyle bir kalem yok: " + itemId, nameof(itemId));

        if (!File.Exists(sourcePath))
            throw new FileNotFoundException("Bağlanacak dosya bulunamadı.", sourcePath);

        var fullBase = Path.GetFullPath(baseFolder);
        var fullSource = Path.GetFullPath(sourcePath);
        // The hash is taken from the source before any copy, so the returned LinkedFile carries
        // the content hash whichever branch returns.
        var hash = Sha256(fullSource);

        // Files already under the base folder are recorded by their relative path and are not
        // copied.
        if (IsInside(fullSource, fullBase))
            return new LinkedFile(Path.GetRelativePath(fullBase, fullSource), hash, null);

        var item = group.Items.First(i => i.Id == itemId);
        // Positions are 1-based, so the second item of the first group gets the stem prefix
        // "01.02_".
        var groupIndex = template.Groups.ToList().IndexOf(group) + 1;
        var itemIndex = group.Items.ToList().IndexOf(item) + 1;
        var groupFolder = Path.Combine(fullBase, PermitChecklistEvaluator.FolderName(template, group));
        Directory.CreateDirectory(groupFolder);

        var stem = $"{groupIndex:00}.{itemIndex:00}_{PermitChecklistEvaluator.ToAsciiPascal(item.Title)}";
        var extension = Path.GetExtension(fullSource).ToLowerInvariant();

        // Suffix 1 uses the bare stem and later tries append "_2", "_3" and so on. The loop stops
        // at the first free name, copying there, or at an existing file with the same hash,
        // reusing it, so attaching the same content twice gives no duplicate.
        for (var suffix = 1; ; suffix++)
        {
            var target = Path.Combine(groupFolder, stem + (suffix == 1 ? string.Empty : "_" + suffix) + extension);

            if (!File.Exists(target))
            {
                File.Copy(fullSource, target);
                return new LinkedFile(Path.GetRelativePath(fullBase, target), hash, null);
            }

            if (Sha256(target) == hash)
                return new LinkedFile(Path.GetRelativePath(fullBase, target), hash, null);
        }
    }

    /// <summary>
    /// An empty path gives None and a missing file gives Missing. Changed is returned only when a
    /// stored hash is given and differs, so an empty hash skips the content check and yields Ok.
    /// </summary>
    public static LinkedFileState Check(string relativePath, string sha256, string baseFolder)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
            return LinkedFileState.None;

        var path = Path.Combine(baseFolder, relativePath);

        if (!File.Exists(path))
            return LinkedFileState.Missing;

        if (!string.IsNullOrEmpty(sha256) && Sha256(path) != sha256)
            return LinkedFileState.Changed;

        return LinkedFileState.Ok;
    }

    public static string Sha256(string path)
    {
        using var stream = File.OpenRead(path);
        return GalveTecNet48StaticExtensions.ToHexString(GalveTecNet48StaticExtensions.HashData(stream));
    }

    /// <summary>
    /// The trailing separator keeps a sibling such as "Base2" from matching "Base"; the comparison
    /// is ordinal and ignores case.
    /// </summary>
    private static bool IsInside(string fullPath, string fullFolder) =>
        fullPath.StartsWith(fullFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar,
            StringComparison.OrdinalIgnoreCase);
}
