/*
 * Drives device pairing and licence renewal against an HTTP account server by posting JSON
 * requests and turning each reply into a result object that carries a localized message, rather
 * than throwing. Pairing is a two-step flow. StartPairingAsync gets a code and a verification
 * address, then PollAsync is called with that code until the state is no longer pending.
 * RenewAsync later swaps a stored renewal token for a fresh key and token. Every request shares
 * one HttpClient and the configured base address, and sends MachineId.Current as the makine field.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using GalveTec.Contracts.Localization;

namespace GalveTec.Core.Licensing;

/// <summary>
/// Hesapla cihaz eşleştirme ve lisans yenileme: POST /api/v1/cihaz/baslat, /api/v1/cihaz/durum, /api/v1/lisans/yenile.
/// </summary>
public sealed class AccountClient : IDisposable
{
	/// <summary>
	/// Sent as the urun field when pairing starts, and quoted in the unrecognised-product message.
	/// </summary>
	private const string ProductCode = "galvetec-revit";

	private readonly HttpClient _client;
	private readonly string _base;
	/// <summary>
	/// Passing a handler lets callers supply their own message pipeline; either way the client gets
	/// a 15 second timeout.
	/// </summary>
	public AccountClient(string? baseUrl = null, HttpMessageHandler? handler = null)
	{
		// Trailing slashes are trimmed so that appending paths that start with "/" never yields a
		// double slash.
		_base = (baseUrl ?? "https://galvetec.com.tr").TrimEnd('/');
		// When the timeout fires, HttpClient throws a cancellation exception while the caller's
		// token is still unset. The catch filters below therefore treat it as a connection
		// failure, not as a caller cancellation.
		_client = handler != null ? new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(15) }
								  : new HttpClient() { Timeout = TimeSpan.FromSeconds(15) };
	}

	/// <summary>
	/// Protocol defaults to 2, so the lisansProtokolu field is always sent with that value.
	/// </summary>
	private sealed record StartRequest(
		[property: JsonPropertyName("makine")] string Machine,
		[property: JsonPropertyName("urun")] string Product,
		[property: JsonPropertyName("surum")] string Version,
		[property: JsonPropertyName("lisansProtokolu")] int Protocol = 2);

	/// <summary>
	/// PollSeconds and ValiditySeconds are optional; missing values get defaults in
	/// StartPairingAsync.
	/// </summary>
	private sealed record StartResponse(
		[property: JsonPropertyName("kod")] string Code,
		[property: JsonPropertyName("dogrulamaUrl")] string? VerificationUrl,
		[property: JsonPropertyName("bekleme")] int? PollSeconds,
		[property: JsonPropertyName("gecerlilik")] int? ValiditySeconds);

	/// <summary>
	/// Status codes are checked most-specific first: 400, 404 and 422 mean an unrecognised product,
	/// and any other non-success code comes next. Only a successful reply whose code is non-empty
	/// yields a PairingStart.
	/// </summary>
	public async Task<PairingStartResult> StartPairingAsync(string version, CancellationToken cancel = default)
	{
		try
		{
			HttpResponseMessage response = await _client.PostAsJsonAsync(
				_base + "/api/v1/cihaz/baslat", new StartRequest(MachineId.Current, ProductCode, version), cancel).ConfigureAwait(false);
			// Sunucunun tanımadığı bir ürün değeri HTTP 400, 404 ya da 422 ile dönebilir.
			if (response.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.NotFound
				|| response.StatusCode == (HttpStatusCode)422)
				return new PairingStartResult(null, new LocalizedText(
					$"Ürün tanınmadı: galvetec.com.tr sunucusu henüz \"{ProductCode}\" ürününü açmamış ({(int)response.StatusCode}).",
					$"Product not recognised: the galvetec.com.tr server has not enabled \"{ProductCode}\" yet ({(int)response.StatusCode})."));
			// Reached only for non-success codes that the product check above did not handle.
			if (!response.IsSuccessStatusCode)
				return new PairingStartResult(null, new LocalizedText(
					$"galvetec.com.tr beklenmedik bir yanıt verdi ({(int)response.StatusCode}).",
					$"galvetec.com.tr returned an unexpected response ({(int)response.StatusCode})."));
			StartResponse? body = await response.Content.ReadFromJsonAsync<StartResponse>(cancel).ConfigureAwait(false);
			// A null body or an empty code is reported as an unreadable reply rather than starting
			// a pairing with no code.
			if (body?.Code is not { Length: > 0 })
				return new PairingStartResult(null, new LocalizedText("galvetec.com.tr yanıtı anlaşılmadı.", "The galvetec.com.tr response was not understood."));
			// Intervals are clamped to safe ranges. A missing poll interval becomes 5, and 1
			// becomes 2. A missing validity becomes 600, and 7200 becomes 3600.
			return new PairingStartResult(new PairingStart(
				body.Code,
				VerificationAddressWithCode(body.VerificationUrl, body.Code),
				Math.Clamp(body.PollSeconds ?? 5, 2, 30),
				Math.Clamp(body.ValiditySeconds ?? 600, 60, 3600)), new LocalizedText("", ""));
		}
		catch (OperationCanceledException) when (cancel.IsCancellationRequested) { throw; }
		catch (Exception)
		{
			// Any non-cancellation exception lands here, including HTTP timeouts and JSON parse
			// errors, and is reported as a connection failure.
			return new PairingStartResult(null, new LocalizedText(
				"galvetec.com.tr'a bağlanılamadı (ağ yok ya da sunucu yanıt vermiyor).",
				"Could not connect to galvetec.com.tr (no network or the server is not responding)."));
		}
	}

	/// <summary>Doğrulama adresini kodla birlikte verir; sunucunun verdiği adres yalnız yapılandırılmış taban adresle aynı protokol, konak, port ve yoldaysa kullanılır, yoksa taban adres kullanılır.</summary>
	private string VerificationAddressWithCode(string? serverAddress, string code)
	{
		// The fallback page is always the base address plus /baglan.
		Uri requested = new Uri(_base + "/baglan");
		// A relative server address is resolved against the fallback page. The reply is kept only
		// if the scheme, host, port and path all match and no user info is present. For example,
		// "/baglan?x=1" is kept, while an absolute address on another host falls back to the base
		// page.
		Uri verificationPage = Uri.TryCreate(requested, serverAddress, out Uri? reply)
				&& reply.Scheme == requested.Scheme
				&& reply.Host == requested.Host && reply.Port == requested.Port
				&& reply.UserInfo.Length == 0 && reply.AbsolutePath == requested.AbsolutePath
			? reply : requested;
		// Any existing kod field is dropped, matched case-insensitively after unescaping and with
		// "+" read as a space, and then exactly one escaped kod is appended. For example,
		// "?x=1&KOD=old" with code ABC becomes "x=1&kod=ABC".
		string query = string.Join("&",
			verificationPage.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
				.Where(field => !Uri.UnescapeDataString(field.Split('=', 2)[0].Replace("+", " "))
					.Equals("kod", StringComparison.OrdinalIgnoreCase))
				.Append("kod=" + Uri.EscapeDataString(code)));
		// The fragment is cleared so that the returned address ends with the rebuilt query.
		return new UriBuilder(verificationPage) { Query = query, Fragment = "" }.Uri.AbsoluteUri;
	}

	private sealed record PollRequest(
		[property: JsonPropertyName("kod")] string Code,
		[property: JsonPropertyName("makine")] string Machine);

	private sealed record PollResponse(
		[property: JsonPropertyName("durum")] string? State,
		[property: JsonPropertyName("lisansAnahtari")] string? LicenseKey,
		[property: JsonPropertyName("yenilemeJetonu")] string? RenewalToken,
		[property: JsonPropertyName("hesap")] string? Account,
		[property: JsonPropertyName("mesaj")] string? Message);

	/// <summary>
	/// Maps the HTTP status first: 403 means a licence is required, 404 or 410 means the code
	/// expired, and any other failure is an error. For a successful reply, the durum field then
	/// selects the state. Pending tells the caller to keep polling.
	/// </summary>
	public async Task<PairingResult> PollAsync(string code, CancellationToken cancel = default)
	{
		try
		{
			HttpResponseMessage response = await _client.PostAsJsonAsync(
				_base + "/api/v1/cihaz/durum", new PollRequest(code, MachineId.Current), cancel).ConfigureAwait(false);
			if (response.StatusCode == HttpStatusCode.Forbidden)
				return new PairingResult(PairingState.LicenseRequired, "", "", "", new LocalizedText(
					"Deneme süresi doldu. Devam etmek için ücretli lisans gerekir.",
					"The trial has expired. A paid license is required to continue."));
			if (response.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.Gone)
				return new PairingResult(PairingState.Expired, "", "", "",
					new LocalizedText("Kodun süresi doldu.", "The code has expired."));
			if (!response.IsSuccessStatusCode)
				return new PairingResult(PairingState.Error, "", "", "", new LocalizedText(
					$"Sunucu {(int)response.StatusCode} döndü.",
					$"The server returned {(int)response.StatusCode}."));
			// A null body leaves State null, which falls through to the default error arm of the
			// switch below.
			PollResponse? body = await response.Content.ReadFromJsonAsync<PollResponse>(cancel).ConfigureAwait(false);
			// An approved state without a key is downgraded to an error, so an Approved result
			// always carries a non-empty licence key. The renewal token and account fall back to
			// empty strings.
			return body?.State switch
			{
				"onaylandi" when body.LicenseKey is { Length: > 0 } => new PairingResult(PairingState.Approved, body.LicenseKey,
					body.RenewalToken ?? "", body.Account ?? "", null),
				"onaylandi" => new PairingResult(PairingState.Error, "", "",
					"", new LocalizedText("Sunucu anahtar göndermedi.", "The server did not send a key.")),
				"reddedildi" => new PairingResult(PairingState.Rejected, "", "", "", Server(body.Message,
					"Bağlantı reddedildi.", "The connection was rejected.")),
				"lisansGerekli" => new PairingResult(PairingState.LicenseRequired, "", "", "", Server(body.Message,
					"Ücretli lisans gerekli.", "A paid license is required.")),
				"suresiDoldu" => new PairingResult(PairingState.Expired, "", "", "", Server(body.Message,
					"Kodun süresi doldu.", "The code has expired.")),
				"bekliyor" => new PairingResult(PairingState.Pending, "", "", "", null),
				_ => new PairingResult(PairingState.Error, "", "", "",
					new LocalizedText("Sunucu yanıtı anlaşılmadı.", "The server response was not understood."))
			};
		}
		catch (OperationCanceledException) when (cancel.IsCancellationRequested) { throw; }
		catch (Exception ex)
		{
			// The exception text is used unchanged for both languages.
			return new PairingResult(PairingState.Error, "", "", "", new LocalizedText(ex.Message, ex.Message));
		}
	}

	/// <summary>
	/// A non-empty server message overrides both built-in texts and is shown in both languages.
	/// </summary>
	private static LocalizedText Server(string? message, string tr, string en) =>
		message is { Length: > 0 } ? new LocalizedText(message, message) : new LocalizedText(tr, en);

	private sealed record RenewRequest(
		[property: JsonPropertyName("yenilemeJetonu")] string RenewalToken,
		[property: JsonPropertyName("makine")] string Machine,
		[property: JsonPropertyName("surum")] string Version,
		[property: JsonPropertyName("lisansProtokolu")] int Protocol = 2);

	private sealed record RenewResponse(
		[property: JsonPropertyName("lisansAnahtari")] string LicenseKey,
		[property: JsonPropertyName("yenilemeJetonu")] string RenewalToken);

	/// <summary>
	/// Lisansın süresi kayıtlı jetonla hesaptan yenilenir; başarısızlık SAKLI LİSANSI DEĞİŞTİRMEZ.
	/// </summary>
	public async Task<AccountRenewalResult> RenewAsync(string renewalToken, string version, CancellationToken cancel = default)
	{
		// Unlike the other methods, there is no cancellation rethrow here, so a cancelled request
		// also comes back as a failed result.
		try
		{
			using HttpResponseMessage response = await _client.PostAsJsonAsync(
				_base + "/api/v1/lisans/yenile", new RenewRequest(renewalToken, MachineId.Current, version), cancel).ConfigureAwait(false);
			// The final flag is set only for 403, 401 and 409, and cleared for every other
			// failure.
			if (response.StatusCode == HttpStatusCode.Forbidden)
				return new AccountRenewalResult("", "", new LocalizedText(
					"Etkin lisans hakkı bulunamadı. Deneme bittiyse ücretli lisans gerekir.",
					"No active license entitlement was found. If the trial has ended, a paid license is required."), true);
			if (response.StatusCode == HttpStatusCode.Unauthorized)
				return new AccountRenewalResult("", "", new LocalizedText(
					"Hesap bağlantısı geçersiz. Hesabımla Bağlan ile yeniden bağlanın.",
					"The account connection is invalid. Use Connect with My Account to reconnect."), true);
			if (response.StatusCode == HttpStatusCode.Conflict)
				return new AccountRenewalResult("", "", new LocalizedText(
					"Bu ürün için başka bir bilgisayar bağlı. Cihaz bağlantılarınızı Hesabım sayfasından yönetin.",
					"Another computer is connected for this product. Manage your devices on the My Account page."), true);
			if (response.StatusCode == HttpStatusCode.UpgradeRequired)
				return new AccountRenewalResult("", "", new LocalizedText(
					"Bu eklenti sürümü artık desteklenmiyor. Güncel sürümü galvetec.com.tr'dan kurun; kayıtlı lisans korundu.",
					"This add-in version is no longer supported. Install the current version from galvetec.com.tr; the saved license was kept."), false);
			if (!response.IsSuccessStatusCode)
				return new AccountRenewalResult("", "", new LocalizedText(
					$"Lisans sunucusu beklenmedik bir yanıt verdi ({(int)response.StatusCode}).",
					$"The license server returned an unexpected response ({(int)response.StatusCode})."), false);
			// Success requires both a non-empty key and a non-empty token. A reply missing either
			// is returned as a failure with empty values.
			RenewResponse? body = await response.Content.ReadFromJsonAsync<RenewResponse>(cancel).ConfigureAwait(false);
			// Anahtar/jeton alışverişi birlikte: yanıt parçalı gelirse saklı (çalışan) lisansı değiştirmeyiz.
			return body?.LicenseKey is { Length: > 0 } key && body.RenewalToken is { Length: > 0 } token
				? new AccountRenewalResult(key, token, null, false)
				: new AccountRenewalResult("", "", new LocalizedText(
					"Sunucu lisans anahtarını ve bağlantı bilgisini birlikte göndermedi; kayıtlı lisans korundu.",
					"The server did not send the license key and connection token together; the saved license was kept."), false);
		}
		catch (Exception)
		{
			// Covers network errors, timeouts, parse failures and cancellation alike. The key and
			// token are returned empty.
			return new AccountRenewalResult("", "", new LocalizedText(
				"Lisans sunucusuna ulaşılamadı. Kayıtlı lisansın süresi değişmedi.",
				"The license server could not be reached. The saved license period has not changed."), false);
		}
	}

	/// <summary>
	/// Disposes the shared HttpClient, which also disposes any handler passed to the constructor,
	/// since the single-argument HttpClient constructor owns it.
	/// </summary>
	public void Dispose() => _client.Dispose();
}
