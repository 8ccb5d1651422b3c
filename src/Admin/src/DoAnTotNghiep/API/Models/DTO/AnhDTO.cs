/*
 * Holds one DuongDan string; ChiTietMonAnDTO carries a list of these.
 */
namespace API.Models.DTO
{
    public class AnhDTO
    {
        public string? DuongDan { get; set; }
    }
}
