/*
 * One line of a HoaDon: which ChiTietMonAn and how many; HoaDonId matches HoaDon.Id.
 */
namespace API.Models.DTO
{
    public class HoaDonChiTietDTO
    {
        public Guid Id { get; set; }
        public string HoaDonId { get; set; } = string.Empty;
        public Guid ChiTietMonAnId { get; set; }
        public int Soluong { get; set; }
    }
}
