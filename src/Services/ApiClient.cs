using System.Configuration;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using GTClientNew.Models;

namespace GTClientNew.Services
{
    /// <summary>
    /// Client of the program's own server. Every call posts JSON and reads JSON back; a transport
    /// error or a non-success status throws, which the callers show as a warning. No await comes
    /// back to the caller's thread, since Program blocks the UI thread on .Result.
    /// </summary>
    public class ApiClient : IDisposable
    {
        private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

        private readonly HttpClient _http;

        public ApiClient()
        {
            // The address comes from App.config so no server address is written in code.
            _http = new HttpClient { BaseAddress = new Uri(ConfigurationManager.AppSettings["ApiBaseUrl"]) };
        }

        public Task<ValidationResponse?> ValidateAsync(string code, string authKey) =>
            PostJsonAsync<ValidationResponse>(_http, "validate", new { code, authkey = authKey });

        /// <summary>
        /// An empty filter asks for every member.
        /// </summary>
        public Task<MembersResponse?> GetMembersAsync(string code, string authKey, string filter) =>
            PostJsonAsync<MembersResponse>(_http, "members", new { code, authkey = authKey, filter });

        /// <summary>
        /// Messages with an oid above afterOid, in oid order.
        /// </summary>
        public Task<MessagesResponse?> GetMessagesAsync(string code, string authKey, long afterOid) =>
            PostJsonAsync<MessagesResponse>(_http, "messages", new { code, authkey = authKey, after = afterOid });

        /// <summary>
        /// to holds one code or several, written as "AB1, CD2".
        /// </summary>
        public Task<SendMessageResponse?> SendMessageAsync(string code, string authKey, string to, string msg) =>
            PostJsonAsync<SendMessageResponse>(_http, "send", new { code, authkey = authKey, to, msg });

        /// <summary>
        /// Replaces the body of one's own sent message; the server keeps its oid.
        /// </summary>
        public Task<SendMessageResponse?> EditMessageAsync(string code, string authKey, long oid, string msg) =>
            PostJsonAsync<SendMessageResponse>(_http, "edit", new { code, authkey = authKey, oid, msg });

        /// <summary>
        /// Returns the reply as raw JSON text; frmArchive parses it itself.
        /// </summary>
        public Task<string> GetArchiveAsync(string code, string authKey, string since) =>
            ReadAsync(_http.PostAsync("archive", ToContent(new { code, authkey = authKey, since })));

        public Task<UpdateInfo?> GetLatestVersionAsync() => GetJsonAsync<UpdateInfo>(_http, "version");

        /// <summary>
        /// A relative url is taken from the server's own address.
        /// </summary>
        public async Task DownloadFileAsync(string url, string targetPath)
        {
            using var response = await _http.GetAsync(url).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            File.WriteAllBytes(targetPath, await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
        }

        internal static async Task<T?> PostJsonAsync<T>(HttpClient http, string path, object body) =>
            JsonSerializer.Deserialize<T>(await ReadAsync(http.PostAsync(path, ToContent(body))).ConfigureAwait(false), JsonOptions);

        internal static async Task<T?> GetJsonAsync<T>(HttpClient http, string path) =>
            JsonSerializer.Deserialize<T>(await ReadAsync(http.GetAsync(path)).ConfigureAwait(false), JsonOptions);

        private static async Task<string> ReadAsync(Task<HttpResponseMessage> request)
        {
            using var response = await request.ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        private static StringContent ToContent(object body) =>
            new(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

        public void Dispose()
        {
            _http.Dispose();
        }
    }
}
