/*
 * Record exchanged with the ChiTietMonAn endpoint, where Soluong is the stock count the tests read
 * and PUT back; record equality compares every property, but the list only by reference.
 */
namespace API.Models.DTO
{
    public record ChiTietMonAnDTO
    {
        public Guid Id { get; set; }
        public Guid MonAnId { get; set; }
        public string? Ten { get; set; }
        public string? LoaiVi { get; set; }
        public string? KichCo { get; set; }
        public string? NguyenLieu { get; set; }
        public string? Mota { get; set; }
        public decimal Gia { get; set; }
        public int Soluong { get; set; }
        public int SoLuongDat { get; set; }
        public List<AnhDTO>? DanhSachAnh { get; set; }
    }
}
