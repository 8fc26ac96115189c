/*
 * Checks JsonSettingsStore against a fresh temporary folder per test, with ListLogger recording
 * each log call as a level-prefixed line. Saving writes enum names and leaves out runtime lists.
 * Loading a missing, null or broken file yields defaults, and a failed save is logged rather than
 * thrown.
 */
using GalveTec.Contracts.Services;
using GalveTec.Core.GridDimensioning;
using GalveTec.Core.Infrastructure;

namespace GalveTec.Tests;

public sealed class SettingsStoreTests : IDisposable
{
    /// <summary>
    /// Exceptions are dropped; only the level and the message are kept.
    /// </summary>
    private sealed class ListLogger : IAppLogger
    {
        public List<string> Lines { get; } = [];
        public void Info(string message) => Lines.Add("info " + message);
        public void Warn(string message, Exception? exception = null) => Lines.Add("warn " + message);
        public void Error(string message, Exception? exception = null) => Lines.Add("error " + message);
    }

    private readonly string _folder = Directory.CreateTempSubdirectory("ayarlar-").FullName;
    private readonly ListLogger _logger = new();

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void SaveThenLoad_KeepsChoicesWithEnumNames_ButNotRuntimeLists()
    {
        var store = new JsonSettingsStore(_folder, _logger);

        store.Save("galvetec/grid-dimensions", new GridDimensionSettings { Side = DimensionSide.HighSide, AvailableDimensionTypes = ["Linear 2.5"] });
        var loaded = (GridDimensionSettings)store.Load(typeof(GridDimensionSettings), "galvetec/grid-dimensions");

        // The slash in the key becomes an underscore in the file name, while the dotted key below
        // keeps its dots.
        var text = File.ReadAllText(Path.Combine(_folder, "galvetec_grid-dimensions.json"));
        Assert.Contains("\"HighSide\"", text);
        Assert.DoesNotContain("AvailableDimensionTypes", text);
        Assert.Equal(DimensionSide.HighSide, loaded.Side);
        Assert.Empty(loaded.AvailableDimensionTypes);
        Assert.Empty(_logger.Lines);
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("null", false)]
    [InlineData("{ \"Side\": 7x }", true)]
    public void Load_MissingNullOrBrokenFileGivesDefaults(string? content, bool warned)
    {
        // A missing file and the JSON literal null both give defaults silently; only the malformed
        // text logs a warning.
        if (content is not null)
            File.WriteAllText(Path.Combine(_folder, "galvetec.grid-dimensions.json"), content);

        var loaded = (GridDimensionSettings)new JsonSettingsStore(_folder, _logger).Load(typeof(GridDimensionSettings), "galvetec.grid-dimensions");

        Assert.Equal(DimensionSide.BothSides, loaded.Side);
        Assert.Equal(warned, _logger.Lines.Any(l => l.StartsWith("warn ")));
    }

    [Fact]
    public void Save_FailureIsLoggedNotThrown()
    {
        // A plain file sits where the store expects its folder, so Save cannot write and must log
        // exactly one error line.
        var blocked = Path.Combine(_folder, "dosya");
        File.WriteAllText(blocked, "");

        new JsonSettingsStore(blocked, _logger).Save("galvetec.levels", new GridDimensionSettings());

        Assert.StartsWith("error ", Assert.Single(_logger.Lines));
    }
}
