/*
 * Gets one order's lines by downloading every HoaDonChiTietDTO and keeping those whose HoaDonId
 * equals the given id; a failed request gives an empty list.
 */
using Admin.Service.IService;
using API.Models.DTO;

namespace Admin.Service.Service
{
    public class HoaDonChiTietService : IHoaDonChiTietService
    {
        private readonly IApiService _apiService;

        public HoaDonChiTietService(IApiService apiService)
        {
            _apiService = apiService;
        }

        public async Task<List<HoaDonChiTietDTO>> GetChiTiet(string hoaDonId)
        {
            var all = await _apiService.GetAsync<List<HoaDonChiTietDTO>>("HoaDonChiTiet");
            // The == comparison is ordinal and case-sensitive, so HD001 does not match hd001.
            return all?.Where(ct => ct.HoaDonId == hoaDonId).ToList() ?? new List<HoaDonChiTietDTO>();
        }
    }
}
