/*
 * Reads every ChiTietMonAnDTO from the ChiTietMonAn endpoint, turning a failed or null reply into
 * an empty list, so callers can enumerate without a null check.
 */
using Admin.Service.IService;
using API.Models.DTO;

namespace Admin.Service.Service
{
    public class ChiTietMonAnService : IChiTietMonAnService
    {
        private readonly IApiService _apiService;

        public ChiTietMonAnService(IApiService apiService)
        {
            _apiService = apiService;
        }

        public async Task<List<ChiTietMonAnDTO>> GetAll()
        {
            return await _apiService.GetAsync<List<ChiTietMonAnDTO>>("ChiTietMonAn") ?? new List<ChiTietMonAnDTO>();
        }
    }
}
