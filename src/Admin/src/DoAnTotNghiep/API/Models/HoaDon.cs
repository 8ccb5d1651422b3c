/*
 * An order read from the HoaDon endpoint, keyed by a string Id; TrangThai holds its status text
 * and KhachHang may be null.
 */
namespace API.Models
{
    public class HoaDon
    {
        public string Id { get; set; } = string.Empty;
        public DateTime NgayTao { get; set; }
        public decimal TongTien { get; set; }
        public string LoaiHoaDon { get; set; } = string.Empty;
        public string TrangThai { get; set; } = string.Empty;
        public KhachHang? KhachHang { get; set; }
    }
}
