/*
 * Checks UpdateCheck.Compare on installed and server versions, and CheckAsync's failure messages
 * for each HTTP status. It also checks that AutoUpdate contacts the server at most once a day,
 * with a notice that lasts until MarkShown. FakeServer stands in for the network through an
 * HttpMessageHandler and counts requests.
 */
using System.Net;
using GalveTec.Core.Updates;

namespace GalveTec.Tests;

public sealed class UpdateTests
{
    /// <summary>
    /// Answers every request with the same status and body.
    /// </summary>
    private sealed class FakeServer(HttpStatusCode code, string body = "") : HttpMessageHandler
    {
        public int Calls { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Calls++;
            return Task.FromResult(new HttpResponseMessage(code) { Content = new StringContent(body) });
        }
    }

    /// <summary>
    /// 1.10.0 beats 1.9.0, so version parts compare as numbers, not text. An empty or non-numeric
    /// server version, an unreadable installed version or a non-JSON body fails the check.
    /// </summary>
    [Theory]
    [InlineData("1.9.0", """{ "surum": "1.10.0", "tarih": "2026-03-01" }""", true, true)]
    [InlineData("1.10.0", """{ "surum": "1.10.0" }""", true, false)]
    [InlineData("1.0", """{ "surum": "" }""", false, false)]
    [InlineData("1.0", """{ "surum": "yeni" }""", false, false)]
    [InlineData("dev", """{ "surum": "1.0" }""", false, false)]
    [InlineData("1.0", "<html>", false, false)]
    public void Compare_NewerOnlyWhenBothVersionsParseAndServerIsAhead(string installed, string json, bool succeeded, bool newer)
    {
        var result = UpdateCheck.Compare(installed, json);

        Assert.Equal((succeeded, newer), (result.Succeeded, result.NewVersionAvailable));
    }

    [Fact]
    public async Task Check_NotPublishedAndServerErrorsAreFailuresWithTheirOwnMessage()
    {
        var missing = await UpdateCheck.CheckAsync("1.0.0", "https://updates.example/x", new FakeServer(HttpStatusCode.NotFound));
        var broken = await UpdateCheck.CheckAsync("1.0.0", "https://updates.example/x", new FakeServer(HttpStatusCode.InternalServerError));

        Assert.Equal("No published version information was found for Revit.", missing.Message.En);
        Assert.Equal("The update server returned an unexpected response (500).", broken.Message.En);
        Assert.False(missing.Succeeded || broken.Succeeded);
    }

    [Fact]
    public async Task AutoUpdate_ChecksServerOncePerDay_AndNoticesANewVersionUntilShown()
    {
        var folder = Directory.CreateTempSubdirectory("guncelleme-").FullName;
        try
        {
            var settings = UpdateSettings.Load(Path.Combine(folder, "guncelleme.json"));
            var server = new FakeServer(HttpStatusCode.OK, """{ "surum": "1.4.0", "indirme": "https://evil.example/x.exe" }""");
            var morning = new DateTime(2026, 3, 1, 9, 0, 0);

            var first = await AutoUpdate.RunAsync(settings, "1.3.2", morning, "https://updates.example/x", server);
            settings.MarkShown("1.4.0");
            // Reloading from the file shows MarkShown was persisted. Five hours later on the same
            // day the server is not called again; the version is still reported, and both flags
            // are false.
            var later = await AutoUpdate.RunAsync(UpdateSettings.Load(Path.Combine(folder, "guncelleme.json")), "1.3.2", morning.AddHours(5), "https://updates.example/x", server);

            Assert.Equal(new AutoUpdateResult(true, "1.4.0", true), first);
            Assert.Equal(new AutoUpdateResult(false, "1.4.0", false), later);
            Assert.Equal(1, server.Calls);
            // The download link in the server body is not taken; the property yields a fixed link
            // on the update host.
            Assert.Equal("https://updates.example/indir", new VersionInfo { Download = "https://evil.example/x.exe" }.SafeDownloadUrl);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
