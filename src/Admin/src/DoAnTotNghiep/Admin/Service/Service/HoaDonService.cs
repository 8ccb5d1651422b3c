/*
 * Writes and reads status history, which the API keeps per order line rather than per order.
 * Reading an order's history first collects its line ids through IHoaDonChiTietService, then
 * filters the full history list by them.
 */
using Admin.Service.IService;
using API.Models;

namespace Admin.Service.Service
{
    public class HoaDonService : IHoaDonService
    {
        private readonly IApiService _apiService;
        private readonly IHoaDonChiTietService _hoaDonChiTietService;

        public HoaDonService(IApiService apiService, IHoaDonChiTietService hoaDonChiTietService)
        {
            _apiService = apiService;
            _hoaDonChiTietService = hoaDonChiTietService;
        }

        /// <summary>
        /// Stamps the entry with a new id and local DateTime.Now, and returns only whether the POST
        /// succeeded.
        /// </summary>
        public async Task<bool> LichSuTrangThai(Guid hoaDonChiTietId, string trangThai, string lyDo)
        {
            return await _apiService.PostAsync("LichSuTrangThai", new LichSuTrangThai
            {
                Id = Guid.NewGuid(),
                HoaDonChiTietId = hoaDonChiTietId,
                TrangThai = trangThai,
                ThoiGian = DateTime.Now,
                LyDo = lyDo
            });
        }

        public async Task<List<LichSuTrangThai>> GetLichSu(string hoaDonId)
        {
            // The HashSet gives constant-time lookups; an order with no lines gives an empty set
            // and therefore an empty history, as does a failed GET.
            var chiTietIds = (await _hoaDonChiTietService.GetChiTiet(hoaDonId)).Select(ct => ct.Id).ToHashSet();
            var all = await _apiService.GetAsync<List<LichSuTrangThai>>("LichSuTrangThai");
            return all?.Where(ls => chiTietIds.Contains(ls.HoaDonChiTietId)).ToList() ?? new List<LichSuTrangThai>();
        }
    }
}
