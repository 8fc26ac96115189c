/*
 * Turns free-text Turkish quantity requests into an intent that holds one of three things:
 * runnable recipe keys with optional level and unit filters, a clarifying question, or a
 * not-understood message. Parse splits the text into words and shares one used-flag array across
 * its matchers. Level names are matched first, then unit keys, and only the words left after that
 * feed surface detection and recipe alias matching. ParseAnswer reads a reply to a question built
 * by Ask and returns the chosen recipe keys. ContainsPhrase does all phrase matching for both.
 */
using System.Linq;

namespace GalveTec.Core.Quantity;

public static class QuantityIntentParser
{
    /// <summary>
    /// Several spellings map to the floor surface. Parse uses the result to narrow candidates, and
    /// ParseAnswer uses it to pick options by surface.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, RoomSurface> SurfaceWords =
        new(System.StringComparer.Ordinal)
        {
            ["döşeme"] = RoomSurface.Floor,
            ["doseme"] = RoomSurface.Floor,
            ["yer"] = RoomSurface.Floor,
            ["zemin"] = RoomSurface.Floor,
            ["taban"] = RoomSurface.Floor,
            ["duvar"] = RoomSurface.Wall,
            ["tavan"] = RoomSurface.Ceiling,
        };

    /// <summary>
    /// If any word matches one of these, the level name stays null instead of being matched from
    /// the model's level names.
    /// </summary>
    private static readonly string[] AllLevelWords =
        ["tüm", "bütün", "komple", "bina", "genel"];

    /// <summary>
    /// In Parse, a word from this list runs every remaining candidate instead of asking. In
    /// ParseAnswer it selects every option.
    /// </summary>
    private static readonly string[] BothWords = ["ikisi", "hepsi", "tümü", "her"];

    public static QuantityIntent Parse(
        string text, QuantityModel model, System.Collections.Generic.IReadOnlyList<QuantityRecipe> recipes)
    {
        var words = TurkishText.Words(text);
        // Kat ve birim adlarinda eslesen kelimeler burada tuketilir; sonraki
        // eslesmeler onlari yeniden kullanmaz.
        var used = new bool[words.Count];
        // Empty input still gets the list of known items back, not a blank intent.
        if (words.Count == 0) return NotUnderstood(recipes);

        var levelName = words.Any(w => AllLevelWords.Any(a => TurkishText.WordMatches(w, a)))
            ? null
            : MatchFromList(words, used, model.LevelNames);
        // Units are matched after levels, so a word already consumed by a level name cannot also
        // become a unit key.
        var unit = MatchFromList(words, used, DistinctUnits(model));
        // Only words left after level and unit matching are seen here. For example, if a level
        // named "Zemin Kat" consumed "zemin", that word does not also select the floor surface.
        var surface = DetectSurface(words, used);

        // Alias matching does not consume words, so several recipes can match the same words and
        // all become candidates.
        var candidates = recipes
            .Where(r => r.Aliases.Any(a => ContainsPhrase(words, used, a)))
            .ToList();
        if (candidates.Count == 0) return NotUnderstood(recipes);

        // Narrowing is skipped if it would leave no candidates. For example, floor and wall
        // recipes sharing an alias, plus the word "duvar", leave only the wall recipe.
        if (candidates.Count > 1 && surface is not null)
        {
            var narrowed = candidates.Where(c => c.Surface == surface.Value).ToList();
            if (narrowed.Count > 0) candidates = narrowed;
        }

        // Several candidates either all run, when a both-word is present, or produce a question. A
        // single candidate always runs.
        return candidates.Count > 1 && words.Any(w => BothWords.Any(b => TurkishText.WordMatches(w, b)))
            ? Runnable(candidates, levelName, unit)
            : candidates.Count > 1
                ? Ask(candidates, levelName, unit)
                : Runnable(candidates, levelName, unit);
    }

    /// <summary>Soruya verilen yanittan hangi seceneklerin istendigini okur;
    /// anlasilmazsa bos liste doner.</summary>
    public static System.Collections.Generic.IReadOnlyList<string> ParseAnswer(
        QuantityQuestion question, string text, System.Collections.Generic.IReadOnlyList<QuantityRecipe> recipes)
    {
        var words = TurkishText.Words(text);
        if (words.Count == 0) return System.Array.Empty<string>();

        // A both-word selects every option, ahead of any label matching.
        if (words.Any(w => BothWords.Any(b => TurkishText.WordMatches(w, b))))
            return question.Options.Select(o => o.RecipeKey).ToList();

        // These matches do not consume, so nothing is ever excluded. An option is picked if either
        // its label or its recipe key appears as a phrase.
        var used = new bool[words.Count];
        var picked = question.Options
            .Where(o => ContainsPhrase(words, used, o.Label) || ContainsPhrase(words, used, o.RecipeKey))
            .Select(o => o.RecipeKey)
            .ToList();
        if (picked.Count > 0) return picked;

        // Secenek etiketi degil yuzey kelimesi: "duvar".
        var surface = DetectSurface(words, new bool[words.Count]);
        if (surface is null) return System.Array.Empty<string>();
        // An option whose key Find does not resolve compares null to the surface and is left out.
        return question.Options
            .Where(o => QuantityRecipes.Find(recipes, o.RecipeKey)?.Surface == surface.Value)
            .Select(o => o.RecipeKey)
            .ToList();
    }

    /// <summary>
    /// Carries the keys of all candidates in their order, with no question and no message.
    /// </summary>
    private static QuantityIntent Runnable(
        System.Collections.Generic.IReadOnlyList<QuantityRecipe> candidates, string? levelName, string? unitKey)
        => new(new() { RecipeKeys = candidates.Select(c => c.Key).ToList(), LevelName = levelName, UnitKey = unitKey }, null, null);

    private static QuantityIntent Ask(
        System.Collections.Generic.IReadOnlyList<QuantityRecipe> candidates, string? levelName, string? unitKey)
    {
        // Each option is labelled by its recipe's surface, falling back to the recipe's own label.
        var options = candidates
            .Select(c => new QuantityOption(SurfaceLabel(c), c.Key))
            .ToList();
        // The prompt names the first candidate's first alias, with its first character passed
        // through TurkishText.Upper, followed by the option labels joined with " / ".
        var item = candidates[0].Aliases.FirstOrDefault() ?? "Bu kalem";
        var prompt = $"{TurkishText.Upper(item[..1]) + item[1..]}: hangisi? {string.Join(" / ", options.Select(o => o.Label))}";
        // The spec carries only level and unit, with no recipe keys.
        return new QuantityIntent(new() { LevelName = levelName, UnitKey = unitKey }, new QuantityQuestion(prompt, options), null);
    }

    private static string SurfaceLabel(QuantityRecipe recipe) => recipe.Surface switch
    {
        RoomSurface.Floor => "Döşeme",
        RoomSurface.Wall => "Duvar",
        RoomSurface.Ceiling => "Tavan",
        _ => recipe.Label,
    };

    private static QuantityIntent NotUnderstood(System.Collections.Generic.IReadOnlyList<QuantityRecipe> recipes)
    {
        // Suggests at most eight distinct recipe labels.
        var known = string.Join(", ", recipes.Select(r => r.Label).Distinct().Take(8));
        return new QuantityIntent(new(), null, $"Bu kalemi tanımadım. Şunları sorabilirsiniz: {known}.");
    }

    /// <summary>Kullanilmamis kelimeler arasinda ilk yuzey kelimesini arar.</summary>
    private static RoomSurface? DetectSurface(System.Collections.Generic.IReadOnlyList<string> words, bool[] used)
    {
        // Scans words in order and returns at the first unused word matching any surface spelling,
        // so the earliest surface word wins.
        for (var i = 0; i < words.Count; i++)
        {
            if (used[i]) continue;
            foreach (var (term, surface) in SurfaceWords)
                if (TurkishText.WordMatches(words[i], term)) return surface;
        }
        return null;
    }

    /// <summary>
    /// Collects the unit keys of all rooms, skipping blank ones and removing ordinal duplicates.
    /// </summary>
    private static System.Collections.Generic.IReadOnlyList<string> DistinctUnits(QuantityModel model)
        => model.Rooms.Select(r => r.UnitKey).Where(u => !string.IsNullOrWhiteSpace(u))
            .Distinct(System.StringComparer.Ordinal).ToList();

    private static string? MatchFromList(
        System.Collections.Generic.IReadOnlyList<string> words, bool[] used,
        System.Collections.Generic.IReadOnlyList<string> names)
    {
        // Names with more words are tried first, so a longer name wins over a shorter one that
        // shares its words. The winning match is consumed.
        foreach (var name in names.OrderByDescending(n => TurkishText.Words(n).Count))
            if (ContainsPhrase(words, used, name, consume: true)) return name;
        return null;
    }

    /// <summary>Tam kelime dizisi eslesmesi.</summary>
    private static bool ContainsPhrase(
        System.Collections.Generic.IReadOnlyList<string> words, bool[] used, string phrase,
        bool consume = false)
    {
        var parts = TurkishText.Words(phrase);
        if (parts.Count == 0) return false;
        // Slides a window over the words: each phrase part must match the unused word at the same
        // offset. For example, "zemin kat" matches "zemin kat duvar" at offset 0.
        for (var s = 0; s + parts.Count <= words.Count; s++)
        {
            var ok = true;
            for (var k = 0; k < parts.Count; k++)
                if (used[s + k] || !TurkishText.WordMatches(words[s + k], parts[k])) { ok = false; break; }
            if (!ok) continue;
            // Only the first match found is marked used.
            if (consume)
                for (var k = 0; k < parts.Count; k++) used[s + k] = true;
            return true;
        }
        return false;
    }
}
