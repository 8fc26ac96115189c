/*
 * Stores one license record per JSON file and works out the license status from the signed key
 * kept there. Writes go through Change, which takes a short file lock, rereads the file, can
 * require an unchanged connection stamp, edits a copy, bumps the revision when key, token or
 * account change, and saves through a temporary file. Status records the latest seen moment and
 * day, so setting the clock back cannot move the evaluated day back. A server revocation is held
 * in memory against the stamp it was recorded for, and it is dropped once that stamp changes.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using GalveTec.Contracts.Localization;
namespace GalveTec.Core.Licensing;

public sealed class LicenseManager
{
    /// <summary>
    /// Shared by Load and Save. The relaxed encoder writes non-ASCII text in the file without
    /// escaping it.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    /// <summary>
    /// The default location is under the user's roaming application data folder.
    /// </summary>
    public static string DefaultFile { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalveTec", "Revit", "settings", "lisans.json");

    private readonly string _file;
    private readonly string _publicKey;
    private readonly string _machine;
    /// <summary>
    /// In-memory copy of the file. Load and Change replace it as a whole, and Load never leaves it
    /// null.
    /// </summary>
    private Record _record = new();
    /// <summary>
    /// This flag lives only in this instance and is never saved, so a new LicenseManager starts
    /// without it.
    /// </summary>
    private bool _revokedByServer;
    /// <summary>
    /// The connection stamp that was current when the revocation was marked. Status compares
    /// against it to expire the flag.
    /// </summary>
    private string _revokedStamp = "";

    /// <param name="file">Lisans dosyası; <c>null</c> ise varsayılan profil yolu (<see cref="DefaultFile"/>).</param>
    /// <param name="publicKey">Doğrulama anahtarı; <c>null</c> ise gömülü üretim anahtarı.</param>
    /// <param name="machine">Makine kimliği; <c>null</c> ise bu makinenin kimliği.</param>
    public LicenseManager(string? file = null, string? publicKey = null, string? machine = null)
    {
        _file = file ?? DefaultFile;
        _publicKey = publicKey;
        _machine = machine;
        // Loading at once lets Key, Account and RenewalToken return file values before any other
        // call.
        Load();
    }

    public string Key => _record.Key;
    public string Account => _record.Account;
    public string RenewalToken => _record.RenewalToken;
    public string FilePath => _file;
    /// <summary>
    /// A null machine means the current computer's identifier.
    /// </summary>
    public string Machine => _machine ?? MachineId.Current;

    /// <summary>
    /// Uses a fixed day.month.year format in the invariant culture. For example, 5 March 2025 gives
    /// "05.03.2025".
    /// </summary>
    internal static string Format(DateOnly day) => day.ToString("dd.MM.yyyy", global::System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Passing today or now pins the evaluation and skips the clock-rollback guards and their
    /// writes.
    /// </summary>
    public LicenseSummary Status(DateOnly? today = null, DateTimeOffset? now = null)
    {
        // The lock may be null when another session holds it. The status is still computed, but
        // last-seen values are then not written.
        using var fileLock = LicenseFileLock.Try(_file, "kayit");
        Load();
        // A reconnect, renewal or deletion changes the stamp, so the revocation applies only to
        // the connection it was recorded for.
        if (_revokedByServer && ConnectionStamp != _revokedStamp)
        {
            _revokedByServer = false;
        }
        if (_revokedByServer)
        {
            return Keyless(LicenseState.Unlicensed, "Sunucu bu bilgisayarın lisansını iptal etti. Hesabımla Bağlan ile yeniden bağlanın.", "The server revoked this computer's license. Use Connect with My Account to reconnect.");
        }
        var at = now ?? DateTimeOffset.UtcNow;
        // Example: last seen at 10:00 and the clock set back to 08:00, so at stays 10:00.
        if (now is null && _record.LastSeenAt is { } lastSeen && lastSeen > at) at = lastSeen;
        var day = today ?? LicenseCalendar.Day(at);
        if (now is null && _record.Key.Length > 0 && (_record.LastSeenAt is null || at - _record.LastSeenAt.Value >= TimeSpan.FromMinutes(1)))
        {
            // Son görülen an en fazla dakikada bir yazılır; geri alınan saat süreyi geri alamaz.
            _record.LastSeenAt = at;
            // Without the lock the new value stays only in memory, and the next Load discards it.
            if (fileLock is not null) Save();
        }
        if (today is null && _record.Key.Length > 0)
        {
            // The same guard per calendar day: the day used never goes below the stored last seen
            // day.
            if (_record.LastSeenDay is { } last && last > day) day = last;
            if (_record.LastSeenDay != day)
            {
                _record.LastSeenDay = day;
                if (fileLock is not null) Save();
            }
        }
        // With no stored key nothing is parsed, and the summary asks the user to connect.
        return _record.Key.Length == 0
            ? new(LicenseState.Unlicensed, Package.Unlicensed, "", "", null, null, new LocalizedText("Hesabınızla bağlanarak 90 günlük denemeyi etkinleştirin. Sonrasında ücretli lisans gerekir; ücretsiz paket yoktur.", "Connect with your account to activate the 90-day trial. A paid license is required afterwards; there is no free package."))
            : StatusFromKey(_record.Key, day, at);
    }

    public KeyResult SaveKey(string key)
    {
        // The stamp is captured before validation, so the save fails if another session changed
        // the connection in the meantime.
        var expected = ConnectionStamp;
        var result = Validate(key, out var clean);
        if (!result.IsValid) return result;
        // A lock timeout, a stamp mismatch and a write failure are all reported as the same save
        // error.
        return Change(r => r.Key = clean, expected) ? result : SaveFailed();
    }

    private KeyResult Validate(string key, out string clean)
    {
        // The cleaned form is both the one parsed and the one stored.
        clean = LicenseKey.Clean(key);
        var result = LicenseKey.Parse(clean, _publicKey);
        if (!result.IsValid) return result;
        // A key bound to another machine is rejected before anything is written.
        if (!MachineId.Matches(result.Content!.Machine, Machine))
            return KeyResult.Fail(
                "Bu anahtar başka bir bilgisayar için verilmiş (" + result.Content.Machine + "). Bu bilgisayarın kimliği: " + Machine,
                "This key was issued for another computer (" + result.Content.Machine + "). This computer's ID: " + Machine);
        return result;
    }

    public bool DeleteKey() => Change(r =>
    {
        // Last-seen values and the revision are kept, so the clock guards survive removing the
        // key.
        r.Key = r.Account = r.RenewalToken = "";
        r.LastRenewal = null;
    });

    /// <summary>Hesap bağlandığında anahtarı, yenileme jetonunu ve hesabı birlikte kaydeder.</summary>
    public KeyResult ConnectAccount(string key, string renewalToken, string account)
    {
        var result = Validate(key, out var clean);
        if (!result.IsValid) return result;
        // No expected stamp is passed, so this overwrites whatever connection another session
        // saved.
        var saved = Change(r =>
        {
            r.Key = clean;
            r.RenewalToken = renewalToken;
            r.Account = account;
            r.LastRenewal = LicenseCalendar.Today;
        });
        // The revocation flag is cleared only after the new connection is actually on disk.
        if (saved) _revokedByServer = false;
        return saved ? result : SaveFailed();
    }

    /// <summary>Bağlı hesap varsa ve bugün yenilenmemişse ya da lisans etkin değilse yenileme gerekir.</summary>
    public bool IsRenewalDue(DateOnly? today = null)
    {
        // Reads the in-memory record without reloading. Example: last renewed yesterday gives
        // true. Renewed today but no longer active also gives true.
        if (_record.RenewalToken.Length == 0) return false;
        if (_record.LastRenewal != (today ?? LicenseCalendar.Today)) return true;
        // Status() uses the real clock and reloads the file, so it may also write last-seen
        // values.
        return !Status().IsActive;
    }

    public KeyResult Renewed(string key, DateOnly? today = null, string? renewalToken = null)
    {
        var result = Validate(key, out var clean);
        if (!result.IsValid) return result;
        return Change(r =>
        {
            r.Key = clean;
            r.LastRenewal = today ?? LicenseCalendar.Today;
            // A null or blank token keeps the stored one.
            if (!string.IsNullOrWhiteSpace(renewalToken)) r.RenewalToken = renewalToken;
        }) ? result : SaveFailed();
    }

    private static KeyResult SaveFailed() => KeyResult.Fail(
        "Lisans dosyası kaydedilemedi; profil klasörünün yazma iznini denetleyin.",
        "The license file could not be saved; check write permission on the profile folder.");

    /// <summary>Lisans dosyasını yeniden okuyup bellekteki kaydı yeniler.</summary>
    internal void Reload() => Load();

    /// <summary>
    /// A JSON array of key, token, account and revision. Any change to these gives a new stamp,
    /// which serves as a concurrency check for SaveKey, RenewIfSame, RevokeIfSame and the renewal
    /// run.
    /// </summary>
    internal string ConnectionStamp => JsonSerializer.Serialize(new object[] { _record.Key, _record.RenewalToken, _record.Account, _record.Revision });

    /// <summary>
    /// Sunucu lisansı iptal etti. Bağlantı değişmemişse anahtar ve hesap girdisi silinir; silme
    /// kaydedildiyse ya da bağlantı hâlâ aynıysa iptal bu bağlantı için işaretlenir.
    /// </summary>
    internal bool RevokeIfSame(string stamp)
    {
        var revoked = Change(r =>
        {
            r.Key = r.Account = r.RenewalToken = "";
            r.LastRenewal = null;
        }, stamp);
        // If the write failed but the stamp still matches, the flag is set anyway. If the
        // connection changed, nothing is marked.
        if (revoked || ConnectionStamp == stamp)
        {
            _revokedByServer = true;
            // After a successful deletion this is the post-deletion stamp, because the revision
            // was bumped.
            _revokedStamp = ConnectionStamp;
        }
        return revoked;
    }

    /// <summary>Bağlantı değişmemişse yenilenen anahtarı, jetonu ve yenileme gününü kaydeder.</summary>
    internal KeyResult RenewIfSame(string stamp, string key, DateOnly day, string token)
    {
        var result = Validate(key, out var clean);
        if (!result.IsValid) return result;
        return Change(r =>
        {
            r.Key = clean;
            r.RenewalToken = token;
            r.LastRenewal = day;
        }, stamp) ? result : SaveFailed();
    }

    private bool Change(Action<Record> change, string? expectedStamp = null)
    {
        // If the lock cannot be taken, this returns false and leaves memory untouched.
        using var fileLock = LicenseFileLock.WaitShort(_file);
        if (fileLock is null) return false;
        // Rereading inside the lock applies the edit to the latest file content, not to a stale
        // in-memory copy.
        Load();
        if (expectedStamp is not null && ConnectionStamp != expectedStamp) return false;
        var before = _record;
        // The delegate edits a copy, so a failed save can restore the earlier object unchanged.
        _record = new()
        {
            Key = before.Key,
            Account = before.Account,
            RenewalToken = before.RenewalToken,
            LastRenewal = before.LastRenewal,
            LastSeenDay = before.LastSeenDay,
            LastSeenAt = before.LastSeenAt,
            Revision = before.Revision
        };
        change(_record);
        // Example: Renewed with the same key and an empty token changes only LastRenewal. The
        // revision stays the same, and so does the stamp.
        if (_record.Key != before.Key || _record.RenewalToken != before.RenewalToken || _record.Account != before.Account) _record.Revision++;
        if (Save()) return true;
        _record = before;
        return false;
    }

    private LicenseSummary StatusFromKey(string key, DateOnly day, DateTimeOffset at)
    {
        var result = LicenseKey.Parse(key, _publicKey);
        // The checks run in order: parse, machine, start, end, issue time, offline permit. The
        // first one that fails decides the result.
        if (!result.IsValid) return Keyless(LicenseState.Invalid, result.Message.Tr, result.Message.En);
        var content = result.Content!;
        if (!MachineId.Matches(content.Machine, Machine))
            return Keyless(LicenseState.OtherMachine,
                "Anahtar " + content.Machine + " kimlikli bilgisayar için verilmiş; bu bilgisayarın kimliği " + Machine + ". Yeni anahtar için info@vendor.example.",
                "The key was issued for computer " + content.Machine + "; this computer's ID is " + Machine + ". For a new key: info@vendor.example.");
        var name = Packages.Name(content.Package);
        if (content.Start is { } start && start > day)
            return new(LicenseState.NotStarted, content.Package, content.Name, content.Organization, content.End, null, new LocalizedText("Lisans " + Format(start) + " tarihinde başlayacak. GalveTec özellikleri kapalıdır.", "The license starts on " + Format(start) + ". GalveTec features are disabled."));
        // An end equal to the day is still licensed, because the key is valid through its last
        // day. Expired reports 0 remaining days.
        if (content.End is { } end && end < day)
            return new(LicenseState.Expired, content.Package, content.Name, content.Organization, end, 0, new LocalizedText(name.Tr + " lisansının süresi " + Format(end) + " tarihinde doldu. GalveTec özellikleri kapalıdır. Ücretli lisans için https://vendor.example/paketler.", "The " + name.En + " license expired on " + Format(end) + ". GalveTec features are disabled. For a paid license: https://vendor.example/paketler."));
        // An issue time more than five minutes ahead of at means the computer clock is behind.
        if (content.IssuedAt is { } issued && at < issued.AddMinutes(-5))
            return Keyless(LicenseState.NotStarted, "Bilgisayarın tarih ve saatini kontrol edip lisansı yenileyin.", "Check the computer's date and time, then renew the license.");
        // A missing offline limit counts as ended, and so does reaching it exactly.
        if (content.OfflineUntil is not { } offline || at >= offline)
            return new(LicenseState.OfflinePermitExpired, content.Package, content.Name, content.Organization, content.End, null,
                new LocalizedText("Üç günlük çevrimdışı kullanım izni sona erdi. İnternete bağlanıp Lisansı Yenile düğmesine basın. Deneme bitiş tarihiniz değişmez.", "The three-day offline permit has ended. Connect to the internet and press Renew License. Your trial end date does not change."));
        // Example: end 10.03 and day 01.03 give 9. A key without an end date gives null.
        int? remaining = content.End is { } remainingEnd ? remainingEnd.DayNumber - day.DayNumber : null;
        var expires = content.End is { } expiryDay
            ? content.Package == Package.Trial
                ? new LocalizedText(
                    name.Tr + " " + Format(expiryDay) + " gününün sonuna kadar geçerli (İstanbul saati). Sonrasında ücretli lisans gerekir; yeniden bağlanmak süreyi uzatmaz.",
                    name.En + " is valid until the end of " + Format(expiryDay) + " (Istanbul time). A paid license is required afterwards; reconnecting does not extend it.")
                : new LocalizedText(
                    name.Tr + " " + Format(expiryDay) + " gününün sonuna kadar geçerli (İstanbul saati).",
                    name.En + " is valid until the end of " + Format(expiryDay) + " (Istanbul time).")
            : new LocalizedText(name.Tr + " · süresiz lisans.", name.En + " · perpetual license.");
        return new(LicenseState.Licensed, content.Package, content.Name, content.Organization, content.End, remaining, expires);
    }

    /// <summary>
    /// Used for states that carry no usable key content: the package is unlicensed, name and dates
    /// are blank, and the features-disabled sentence is appended.
    /// </summary>
    private static LicenseSummary Keyless(LicenseState state, string tr, string en) => new(state, Package.Unlicensed, "", "", null, null, new LocalizedText(tr + " GalveTec özellikleri kapalıdır.", en + " GalveTec features are disabled."));

    private void Load()
    {
        try
        {
            // A missing file, or any read or parse error below, leaves an empty record instead of
            // throwing.
            if (!File.Exists(_file)) { _record = new(); return; }
            using var stream = new FileStream(_file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            _record = JsonSerializer.Deserialize<Record>(stream, Options) ?? new();
            // JSON null values become empty strings, so the Length checks elsewhere need no null
            // test.
            _record.Key ??= "";
            _record.Account ??= "";
            _record.RenewalToken ??= "";
        }
        catch { _record = new(); }
    }

    private bool Save()
    {
        // A unique temporary name in the same folder means a failed write leaves the existing file
        // untouched.
        var temp = Path.GetFullPath(_file) + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(temp)!);
            File.WriteAllText(temp, JsonSerializer.Serialize(_record, Options));
            // The target is replaced by moving the finished temporary file over it.
            File.Move(temp, _file, true);
            return true;
        }
        catch { return false; }
        finally { try { if (File.Exists(temp)) File.Delete(temp); } catch { } }
    }

    /// <summary>
    /// The JSON property names are the file format on disk. Renaming them makes existing files load
    /// with empty fields.
    /// </summary>
    private sealed class Record
    {
        [JsonPropertyName("anahtar")] public string Key { get; set; } = "";
        [JsonPropertyName("yenilemeJetonu")] public string RenewalToken { get; set; } = "";
        [JsonPropertyName("hesap")] public string Account { get; set; } = "";
        [JsonPropertyName("sonYenileme")] public DateOnly? LastRenewal { get; set; }
        [JsonPropertyName("sonGorulenGun")] public DateOnly? LastSeenDay { get; set; }
        [JsonPropertyName("sonGorulenAn")] public DateTimeOffset? LastSeenAt { get; set; }
        /// <summary>
        /// Part of the connection stamp, and incremented only by Change.
        /// </summary>
        [JsonPropertyName("revizyon")] public long Revision { get; set; }
    }
}

/// <summary>Lisans yenileme denemesinin sonucu.</summary>
public sealed record LicenseRenewalResult(bool Checked, bool Succeeded, LocalizedText Message);
