/*
 * Wraps the injected HttpClient as JSON GET, PUT and POST by relative endpoint. A non-success
 * status becomes default or false, while network and deserialization errors still throw.
 */
using System.Net.Http.Json;
using Admin.Service.IService;

namespace Admin.Service.Service
{
    public class ApiService : IApiService
    {
        private readonly HttpClient _httpClient;

        public ApiService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<T?> GetAsync<T>(string endpoint)
        {
            var response = await _httpClient.GetAsync(endpoint);
            // Any non-2xx reply, such as 404 for an unknown id or a refused request, gives
            // default, which is null for classes, so callers fall back with ??.
            if (!response.IsSuccessStatusCode)
                return default;
            return await response.Content.ReadFromJsonAsync<T>();
        }

        public Task<T?> GetbyId<T, TKey>(TKey id, string endpoint)
        {
            // Appends the id through ToString, e.g. HoaDon/HD001.
            return GetAsync<T>($"{endpoint}/{id}");
        }

        public async Task<bool> PutAsync<T>(string endpoint, T data)
        {
            var response = await _httpClient.PutAsJsonAsync(endpoint, data);
            // Only the status code is used; the response body is ignored.
            return response.IsSuccessStatusCode;
        }

        public async Task<bool> PostAsync<T>(string endpoint, T data)
        {
            var response = await _httpClient.PostAsJsonAsync(endpoint, data);
            return response.IsSuccessStatusCode;
        }
    }
}
