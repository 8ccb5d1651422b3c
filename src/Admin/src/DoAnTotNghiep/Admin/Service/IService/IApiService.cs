/*
 * Generic JSON calls to the API, by endpoint relative to the client's base address.
 */
namespace Admin.Service.IService
{
    public interface IApiService
    {
        Task<T?> GetAsync<T>(string endpoint);
        Task<T?> GetbyId<T, TKey>(TKey id, string endpoint);
        Task<bool> PutAsync<T>(string endpoint, T data);
        Task<bool> PostAsync<T>(string endpoint, T data);
    }
}
