/*
 * One status-history entry, tied to an order line through HoaDonChiTietId rather than to the order
 * itself.
 */
namespace API.Models
{
    public class LichSuTrangThai
    {
        public Guid Id { get; set; }
        public Guid HoaDonChiTietId { get; set; }
        public string TrangThai { get; set; } = string.Empty;
        public DateTime ThoiGian { get; set; }
        public string? LyDo { get; set; }
    }
}
