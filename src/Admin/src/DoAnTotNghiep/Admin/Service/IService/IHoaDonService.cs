/*
 * Contract for posting a status entry per line and reading one order's history.
 */
using API.Models;

namespace Admin.Service.IService
{
    public interface IHoaDonService
    {
        Task<bool> LichSuTrangThai(Guid hoaDonChiTietId, string trangThai, string lyDo);
        Task<List<LichSuTrangThai>> GetLichSu(string hoaDonId);
    }
}
