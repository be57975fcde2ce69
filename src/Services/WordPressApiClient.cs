using System.Configuration;
using System.Net.Http;
using GTClientNew.Models;

namespace GTClientNew.Services
{
    /// <summary>
    /// Client of the WordPress site that holds the member's listings. The site answers every call
    /// with success and message, so a refusal is a reply, not an exception.
    /// </summary>
    public class WordPressApiClient : IDisposable
    {
        private readonly HttpClient _http;

        public WordPressApiClient()
        {
            _http = new HttpClient { BaseAddress = new Uri(ConfigurationManager.AppSettings["WordPressBaseUrl"]) };
        }

        public Task<ListingsResponse?> GetListingsAsync(string code) =>
            ApiClient.GetJsonAsync<ListingsResponse>(_http, "listings?code=" + Uri.EscapeDataString(code ?? ""));

        public Task<ListingActionResponse?> UpdateListingAsync(string code, ListingModel listing) =>
            ApiClient.PostJsonAsync<ListingActionResponse>(_http, "listings/update", new
            {
                code,
                post_id = listing.PostId,
                title = listing.Title,
                year = listing.Year,
                make = listing.Make,
                model = listing.Model,
                trim = listing.Trim,
                part = listing.Part,
                content = listing.Content
            });

        public Task<ListingActionResponse?> DeleteListingAsync(string code, int postId) =>
            ApiClient.PostJsonAsync<ListingActionResponse>(_http, "listings/delete", new { code, post_id = postId });

        public void Dispose()
        {
            _http.Dispose();
        }
    }
}
