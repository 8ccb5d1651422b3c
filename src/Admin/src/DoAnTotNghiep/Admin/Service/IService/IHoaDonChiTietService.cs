/*
 * Contract for fetching the HoaDonChiTietDTO lines of one HoaDon id.
 */
using API.Models.DTO;

namespace Admin.Service.IService
{
    public interface IHoaDonChiTietService
    {
        Task<List<HoaDonChiTietDTO>> GetChiTiet(string hoaDonId);
    }
}
