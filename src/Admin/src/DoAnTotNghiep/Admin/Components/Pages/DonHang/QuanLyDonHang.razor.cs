/*
 * Blazor admin page at /hoadon that lists orders, filters them by a customer-name keyword and a
 * status tab, and moves each order along a fixed chain of statuses. TaiLai loads every order and
 * every order line from the API, groups the lines by order for the quantity column, then applies
 * the keyword and status filters. When a cancel or a status update gets through, it calls TaiLai
 * again so the table matches the server. Confirming an order in "Chờ xác nhận" takes its lines out
 * of stock, and if any step fails it returns the lines it already took through HoanTonKho;
 * cancelling a "Chờ giao" order uses the same helper to put stock back. XemChiTiet fills the
 * selected-order fields and sets showChiTiet, which makes BuildRenderTree add the detail modal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Admin.Service.IService;
using Admin.Components.Layout;
using API.Models;
using API.Models.DTO;
using Admin.Service.Service;




namespace Admin.Components.Pages.DonHang
{
    [Layout(typeof(MainLayout))]
    [Route("/hoadon")]
    public class QuanLyDonHang : ComponentBase
    {
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private IApiService ApiService { get; set; } = default!;
        [Inject] private IHoaDonService HoaDonService { get; set; } = default!;
        [Inject] private IChiTietMonAnService ChiTietMonAnService { get; set; } = default!;
        [Inject] private IHoaDonChiTietService ChiTietHoaDonService { get; set; } = default!;
        /// <summary>
        /// Order lines keyed by their HoaDonId, rebuilt on every TaiLai; the table reads it only to
        /// sum quantities per order.
        /// </summary>
        private Dictionary<string, List<HoaDonChiTietDTO>> ChiTietTheoHoaDon = new();
        private List<ChiTietMonAnDTO> ChiTietMonAnDTOs = new();
        /// <summary>
        /// Tab labels, which are also the exact status strings compared against HoaDon.TrangThai;
        /// "TẤT CẢ" turns the status filter off, and the lowercase "hoàn thành" has to match the
        /// string used in the status switch and GetBadgeClass.
        /// </summary>
        private readonly List<string> TrangThaiList = new() { "TẤT CẢ", "Chờ xác nhận", "Chờ giao", "Vận chuyển", "Đã giao", "Đã thanh toán", "Đã huỷ","hoàn thành"};


        /// <summary>
        /// Orders after the keyword and status filters; it stays null until the first load
        /// finishes, and the table shows its empty row while it is null.
        /// </summary>
        private List<HoaDon> DanhSachHoaDon;
        private List<HoaDonChiTietDTO> DanhSachChiTiet;

        /// <summary>
        /// Status history for the order shown in the modal, replaced on each XemChiTiet.
        /// </summary>
        private List<LichSuTrangThai> selectedLichSu = new();

        private HoaDon selectedHoaDon;
        /// <summary>
        /// Lines of the order being acted on. XemChiTiet, HuyDon and CapNhatTrangThai all overwrite
        /// it, so after a cancel or update it holds that order's lines, not the viewed one's.
        /// </summary>
        private List<HoaDonChiTietDTO> selectedChiTiet;
        /// <summary>
        /// Keyed by order-line Id; each entry is a one-item list holding a copy of the dish detail
        /// with SoLuongDat set to the ordered quantity.
        /// </summary>
        private Dictionary<Guid, List<ChiTietMonAnDTO>> MonAnTheoChiTiet = new();

        /// <summary>
        /// Bound to the search box; typing only stores it, and the filter takes effect on the next
        /// TaiLai (the reload button or a status tab).
        /// </summary>
        private string TuKhoa;
        /// <summary>
        /// Null at start, so no tab is highlighted and no status filter applies.
        /// </summary>
        private string TrangThai;

        /// <summary>
        /// While false the render stops after the table, so the modal markup never exists.
        /// </summary>
        private bool showChiTiet = false;

        /// <summary>
        /// Render tree written by hand. Each sequence number is fixed to its place in the code and
        /// reused across loop iterations, which is what Blazor's diffing expects, so numbers must
        /// not be computed or shared between different positions.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link href=\"css/HoaDon.css\" rel=\"stylesheet\">\r\n\r\n");
            builder.AddMarkupContent(1, "<h2 class=\"text-xl font-semibold mb-4\">Quản lý đơn hàng</h2>\r\n\r\n");

            // Ô tìm kiếm
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "search-row");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "placeholder", "Tìm kiếm...");
            builder.AddAttribute(6, "value", BindConverter.FormatValue(TuKhoa));
            // The binder writes the typed text into TuKhoa on every input event, and
            // SetUpdatesAttributeName tells the renderer that this event changes "value", so the
            // box is not reset to a stale value.
            builder.AddAttribute(7, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => TuKhoa = value, TuKhoa));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(8, " ");
            builder.OpenElement(9, "button");
            // Reloads from the API and applies the current keyword and tab filters again.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TaiLai()));
            builder.AddContent(11, "Tải lại");
            builder.CloseElement();
            builder.CloseElement();

            // Tab trạng thái
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tabs");
            // The foreach variable is a fresh copy for each pass, so each button's lambda captures
            // its own status.
            foreach (var trangThaiItem in TrangThaiList)
            {
                builder.OpenElement(14, "button");
                // The active tab is found by plain string equality with the stored filter.
                builder.AddAttribute(15, "class", TrangThai == trangThaiItem ? "active" : "");
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LocTheoTrangThai(trangThaiItem)));
                builder.AddContent(17, trangThaiItem);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Bảng hóa đơn
            builder.OpenElement(18, "table");
            builder.AddAttribute(19, "class", "table-auto w-full text-sm");
            builder.AddMarkupContent(20, "<thead><tr class=\"bg-gray-100\"><th class=\"p-2\">#</th>"
                + "<th class=\"p-2\">Mã đơn</th>"
                + "<th class=\"p-2\">Tổng SP</th>"
                + "<th class=\"p-2\">Tổng tiền</th>"
                + "<th class=\"p-2\">Khách hàng</th>"
                + "<th class=\"p-2\">Ngày tạo</th>"
                + "<th class=\"p-2\">Loại</th>"
                + "<th class=\"p-2\">Trạng thái</th>"
                + "<th class=\"p-2\">Hành động</th></tr></thead>");
            builder.OpenElement(21, "tbody");
            // Covers both null (not loaded yet, or the API returned nothing) and an empty filtered
            // list; each falls through to the "no data" row.
            if (DanhSachHoaDon?.Any() == true)
            {
                int stt = 1;
                foreach (var hoaDon in DanhSachHoaDon)
                {
                    // GetValueOrDefault gives null for an order with no lines, and the next line
                    // turns that into 0; lines with quantities 2 and 3 give 5.
                    var chiTiet = ChiTietTheoHoaDon.GetValueOrDefault(hoaDon.Id);
                    int tongSoLuong = chiTiet?.Sum(c => c.Soluong) ?? 0;
                    // Orders with no customer, no linked user or a blank name are shown as walk-in
                    // ("Khách lẻ").
                    string tenKhach = string.IsNullOrWhiteSpace(hoaDon.KhachHang?.NguoiDung?.Ten) ? "Khách lẻ" : hoaDon.KhachHang.NguoiDung.Ten;

                    builder.OpenElement(22, "tr");
                    builder.AddAttribute(23, "class", "border-b");

                    builder.OpenElement(24, "td");
                    builder.AddAttribute(25, "class", "p-2");
                    builder.AddContent(26, stt);
                    builder.CloseElement();

                    builder.OpenElement(27, "td");
                    builder.AddAttribute(28, "class", "p-2");
                    builder.AddContent(29, hoaDon.Id);
                    builder.CloseElement();

                    builder.OpenElement(30, "td");
                    builder.AddAttribute(31, "class", "p-2");
                    builder.AddContent(32, tongSoLuong);
                    builder.CloseElement();

                    builder.OpenElement(33, "td");
                    builder.AddAttribute(34, "class", "p-2");
                    // N0 prints the amount with group separators and no decimals in the current
                    // culture, e.g. 150000 becomes "150,000" under a comma-grouping culture.
                    builder.AddContent(35, hoaDon.TongTien.ToString("N0"));
                    builder.AddMarkupContent(36, " đ");
                    builder.CloseElement();

                    builder.OpenElement(37, "td");
                    builder.AddAttribute(38, "class", "p-2");
                    builder.AddContent(39, tenKhach);
                    builder.CloseElement();

                    builder.OpenElement(40, "td");
                    builder.AddAttribute(41, "class", "p-2");
                    builder.AddContent(42, hoaDon.NgayTao.ToString("dd/MM/yyyy HH:mm"));
                    builder.CloseElement();

                    builder.OpenElement(43, "td");
                    builder.AddAttribute(44, "class", "p-2");
                    builder.AddContent(45, hoaDon.LoaiHoaDon);
                    builder.CloseElement();

                    builder.OpenElement(46, "td");
                    builder.AddAttribute(47, "class", "p-2");
                    builder.OpenElement(48, "span");
                    builder.AddAttribute(49, "class", "badge " + GetBadgeClass(hoaDon.TrangThai));
                    builder.AddContent(50, hoaDon.TrangThai);
                    builder.CloseElement();
                    builder.CloseElement();

                    // Hành động theo trạng thái
                    string? trangThaiMoi = null;
                    string? nhanNut = null;
                    // Maps the current status to the next one and its button label: Chờ xác nhận →
                    // Chờ giao → Vận chuyển → Đã giao → Đã thanh toán → hoàn thành. Any other
                    // status, including "hoàn thành" and "Đã huỷ", leaves both null and so gets no
                    // advance button.
                    switch (hoaDon.TrangThai)
                    {
                        case "Chờ xác nhận":
                            trangThaiMoi = "Chờ giao";
                            nhanNut = "Xác nhận";
                            break;
                        case "Chờ giao":
                            trangThaiMoi = "Vận chuyển";
                            nhanNut = "Giao hàng";
                            break;
                        case "Vận chuyển":
                            trangThaiMoi = "Đã giao";
                            nhanNut = "Đã giao";
                            break;
                        case "Đã giao":
                            trangThaiMoi = "Đã thanh toán";
                            nhanNut = "Thanh toán";
                            break;
                        case "Đã thanh toán":
                            trangThaiMoi = "hoàn thành";
                            nhanNut = "Hoàn thành";
                            break;
                    }
                    // The view button appears for the five advancing statuses and for "hoàn
                    // thành"; any other status falls to the cancelled label or the "---"
                    // placeholder.
                    bool coTheXem = trangThaiMoi != null || hoaDon.TrangThai == "hoàn thành";
                    // Only orders not yet shipped can be cancelled. Both of these statuses
                    // advance, so the cancel button, nested under coTheXem, always has a place to
                    // render.
                    bool coTheHuy = hoaDon.TrangThai == "Chờ xác nhận" || hoaDon.TrangThai == "Chờ giao";

                    builder.OpenElement(51, "td");
                    builder.AddAttribute(52, "class", "p-2 space-x-1");
                    if (coTheXem)
                    {
                        builder.OpenElement(53, "button");
                        // hoaDon is the per-iteration foreach variable, so each row's handler
                        // opens its own order.
                        builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => XemChiTiet(hoaDon.Id)));
                        builder.AddAttribute(55, "class", "btn-view");
                        builder.AddContent(56, "Xem");
                        builder.CloseElement();

                        if (trangThaiMoi != null)
                        {
                            builder.AddMarkupContent(57, " ");
                            builder.OpenElement(58, "button");
                            // trangThaiMoi is declared inside the loop body, so each row's lambda
                            // captures that row's target status.
                            builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CapNhatTrangThai(hoaDon.Id, trangThaiMoi)));
                            builder.AddAttribute(60, "class", "btn-action");
                            builder.AddContent(61, nhanNut);
                            builder.CloseElement();
                        }

                        if (coTheHuy)
                        {
                            builder.AddMarkupContent(62, " ");
                            builder.OpenElement(63, "button");
                            builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HuyDon(hoaDon.Id)));
                            builder.AddAttribute(65, "class", "btn-danger");
                            builder.AddContent(66, "Huỷ đơn");
                            builder.CloseElement();
                        }
                    }
                    else if (hoaDon.TrangThai == "Đã huỷ")
                    {
                        builder.AddMarkupContent(67, "<span class=\"text-red-500 italic\">Đã huỷ</span>");
                    }
                    else
                    {
                        builder.AddMarkupContent(68, "<span class=\"text-gray-400 italic\">---</span>");
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                    stt++;
                }
            }
            else
            {
                // colspan 9 matches the nine header columns.
                builder.AddMarkupContent(69, "<tr><td colspan=\"9\" class=\"text-center text-gray-500 p-4\">Chưa có dữ liệu</td></tr>");
            }
            builder.CloseElement();
            builder.CloseElement();

            // The modal renders only after XemChiTiet has set this flag; the close button clears
            // it again.
            if (!showChiTiet)
                return;

            // Hộp thoại chi tiết đơn hàng
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "modal-overlay");
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "modal1");

            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "modal-header");
            builder.OpenElement(76, "h3");
            builder.AddMarkupContent(77, "Chi tiết đơn hàng #");
            // Null-conditional access keeps the modal from throwing if no matching order was found
            // in the current list.
            builder.AddContent(78, selectedHoaDon?.Id);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "order-info-grid");

            // Khách hàng
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "info-card");
            builder.AddMarkupContent(83, "<h4>Khách hàng</h4>");
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "info-value");
            builder.AddContent(86, string.IsNullOrWhiteSpace(selectedHoaDon?.KhachHang?.NguoiDung?.Ten) ? "Khách lẻ" : selectedHoaDon.KhachHang.NguoiDung.Ten);
            builder.CloseElement();
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "info-secondary");
            // Membership is decided only by whether the order has a KhachHang, even when its name
            // is blank.
            builder.AddContent(89, selectedHoaDon?.KhachHang != null ? "Khách hàng thành viên" : "Khách vãng lai");
            builder.CloseElement();
            builder.CloseElement();

            // Ngày đặt
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "info-card");
            builder.AddMarkupContent(92, "<h4>Ngày đặt</h4>");
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "info-value");
            builder.AddContent(95, selectedHoaDon?.NgayTao.ToString("dd/MM/yyyy"));
            builder.CloseElement();
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "info-secondary");
            builder.AddContent(98, selectedHoaDon?.NgayTao.ToString("HH:mm"));
            builder.CloseElement();
            builder.CloseElement();

            // Loại đơn hàng
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "info-card");
            builder.AddMarkupContent(101, "<h4>Loại đơn hàng</h4>");
            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "info-value");
            builder.AddContent(104, selectedHoaDon?.LoaiHoaDon);
            builder.CloseElement();
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "info-secondary");
            // Only the exact string "Online" reads as an online order; every other value,
            // including null, shows as counter sale.
            builder.AddContent(107, selectedHoaDon?.LoaiHoaDon == "Online" ? "Đặt hàng trực tuyến" : "Tại quầy");
            builder.CloseElement();
            builder.CloseElement();

            // Trạng thái
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "info-card");
            builder.AddMarkupContent(110, "<h4>Trạng thái</h4>");
            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "info-value");
            builder.OpenElement(113, "span");
            // GetBadgeClass maps a null status to the gray badge.
            builder.AddAttribute(114, "class", "badge " + GetBadgeClass(selectedHoaDon?.TrangThai));
            builder.AddContent(115, selectedHoaDon?.TrangThai);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Tổng tiền
            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "total-summary");
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "total-amount");
            builder.AddContent(120, selectedHoaDon?.TongTien.ToString("N0"));
            builder.AddMarkupContent(121, " đ");
            builder.CloseElement();
            builder.AddMarkupContent(122, "<div class=\"total-label\">Tổng giá trị đơn hàng</div>");
            builder.CloseElement();

            // Danh sách món ăn
            if (selectedChiTiet?.Any() == true)
            {
                // The heading counts ordered units across every line of the order, including lines
                // with no matching dish detail, which the list below leaves out.
                int tongMon = selectedChiTiet.Sum(ct => ct.Soluong);
                builder.OpenElement(123, "h4");
                builder.AddAttribute(124, "class", "section-title");
                builder.AddMarkupContent(125, "Chi tiết món ăn (");
                builder.AddContent(126, tongMon);
                builder.AddMarkupContent(127, " món)");
                builder.CloseElement();

                builder.OpenElement(128, "div");
                builder.AddAttribute(129, "class", "items-list");
                // Flattens the per-line one-item lists, so there is one row per matched order
                // line, in dictionary order.
                foreach (var monAn in MonAnTheoChiTiet.Values.SelectMany(x => x))
                {
                    var duongDanAnh = monAn.DanhSachAnh?.FirstOrDefault()?.DuongDan;

                    builder.OpenElement(130, "div");
                    builder.AddAttribute(131, "class", "item-row");

                    builder.OpenElement(132, "img");
                    // Dishes without an image, or whose first image path is empty, fall back to
                    // the default picture.
                    builder.AddAttribute(133, "src", string.IsNullOrEmpty(duongDanAnh) ? "/images/default-food.jpg" : duongDanAnh);
                    builder.AddAttribute(134, "alt", monAn.MonAnId);
                    builder.AddAttribute(135, "class", "item-image");
                    builder.CloseElement();

                    builder.OpenElement(136, "div");
                    builder.AddAttribute(137, "class", "item-info item-info-badges");
                    builder.OpenElement(138, "div");
                    builder.AddAttribute(139, "class", "item-name");
                    builder.AddContent(140, monAn.Ten);
                    builder.CloseElement();
                    builder.OpenElement(141, "div");
                    builder.AddAttribute(142, "class", "item-name");
                    builder.AddContent(143, monAn.LoaiVi);
                    builder.CloseElement();
                    builder.OpenElement(144, "div");
                    builder.AddAttribute(145, "class", "item-name");
                    builder.AddContent(146, monAn.KichCo);
                    builder.CloseElement();
                    builder.OpenElement(147, "div");
                    builder.AddAttribute(148, "class", "item-name");
                    builder.AddContent(149, monAn.NguyenLieu);
                    builder.CloseElement();
                    builder.OpenElement(150, "div");
                    builder.AddAttribute(151, "class", "item-details");
                    builder.AddContent(152, monAn.Mota);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(153, "div");
                    builder.AddAttribute(154, "class", "item-quantity");
                    builder.AddContent(155, "x ");
                    // SoLuongDat is the ordered quantity copied in by XemChiTiet, not the dish's
                    // stock count.
                    builder.AddContent(156, monAn.SoLuongDat);
                    builder.CloseElement();

                    builder.OpenElement(157, "div");
                    builder.AddAttribute(158, "class", "item-price");
                    builder.AddContent(159, monAn.Gia.ToString("N0"));
                    builder.AddMarkupContent(160, " đ");
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Lịch sử trạng thái
            builder.AddMarkupContent(161, "<h4 class=\"section-title\">Lịch sử trạng thái</h4>");
            if (selectedLichSu?.Any() == true)
            {
                builder.OpenElement(162, "div");
                builder.AddAttribute(163, "class", "history-timeline");
                // Sorted newest first again at render time, whatever order the list arrived in.
                foreach (var lichSu in selectedLichSu.OrderByDescending(ls => ls.ThoiGian))
                {
                    builder.OpenElement(164, "div");
                    builder.AddAttribute(165, "class", "history-item");
                    builder.OpenElement(166, "div");
                    builder.AddAttribute(167, "class", "history-status");
                    builder.AddContent(168, lichSu.TrangThai);
                    builder.CloseElement();
                    builder.OpenElement(169, "div");
                    builder.AddAttribute(170, "class", "history-time");
                    builder.AddContent(171, lichSu.ThoiGian.ToString("dd/MM/yyyy - HH:mm"));
                    builder.CloseElement();
                    // The reason block appears only when a reason was recorded.
                    if (!string.IsNullOrEmpty(lichSu.LyDo))
                    {
                        builder.OpenElement(172, "div");
                        builder.AddAttribute(173, "class", "history-reason");
                        builder.AddContent(174, lichSu.LyDo);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(175, "<div class=\"empty-state\"><div style=\"font-size: 48px; color: #dee2e6; margin-bottom: 16px;\">📋</div>"
                    + "<p>Chưa có lịch sử trạng thái</p></div>");
            }

            builder.OpenElement(176, "button");
            builder.AddAttribute(177, "class", "btn-close1");
            // Closing only hides the modal; the selected order, lines and history stay in the
            // fields until the next view replaces them.
            builder.AddAttribute(178, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showChiTiet = false));
            builder.AddContent(179, "Đóng");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Blazor renders once before this await finishes, so the first paint shows the "no data"
        /// row until the lists arrive.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await TaiLai();
        }

        /// <summary>
        /// Loads every order and every order line from the API on each call; nothing is cached
        /// between calls.
        /// </summary>
        private async Task TaiLai()
        {
            // Lấy hóa đơn
            var allHoaDon = await ApiService.GetAsync<List<HoaDon>>("HoaDon");

            // Lấy chi tiết hóa đơn (DTO)
            var allChiTiet = await ApiService.GetAsync<List<HoaDonChiTietDTO>>("HoaDonChiTiet");
            // A null response becomes an empty list, so the grouping below always has a source.
            DanhSachChiTiet = allChiTiet ?? new List<HoaDonChiTietDTO>();

            // Group chi tiết theo hoaDonId
            ChiTietTheoHoaDon = DanhSachChiTiet
                .GroupBy(ct => ct.HoaDonId)
                .ToDictionary(g => g.Key, g => g.ToList());

            // Lọc hóa đơn theo tìm kiếm
            DanhSachHoaDon = allHoaDon?.Where(hd =>
                    string.IsNullOrEmpty(TuKhoa) ||
                    (hd.KhachHang?.NguoiDung?.Ten?.Contains(TuKhoa, StringComparison.OrdinalIgnoreCase) ?? false))
                .ToList();

            // Lọc theo trạng thái
            if (!string.IsNullOrEmpty(TrangThai) && TrangThai != "TẤT CẢ")
            {
                // Exact string match against the chosen tab, applied after the keyword filter.
                DanhSachHoaDon = DanhSachHoaDon?.Where(hd => hd.TrangThai == TrangThai).ToList();
            }
        }

        /// <summary>
        /// Stores the chosen tab and reloads, so the keyword in the box is applied at the same
        /// time.
        /// </summary>
        private async Task LocTheoTrangThai(string tt)
        {
            TrangThai = tt;
            await TaiLai();
        }
        /// <summary>
        /// Picks the CSS badge for a status; unknown values and null fall to gray, and some
        /// statuses share a colour (blue for two, green for two).
        /// </summary>
        private string GetBadgeClass(string? status) => status switch
        {
            "hoàn thành" => "badge-purple",
            "Chờ xác nhận" => "badge-blue",
            "Chờ giao" => "badge-orange",
            "Vận chuyển" => "badge-blue",
            "Đã giao" => "badge-green",
            "Đã thanh toán" => "badge-green",
            "Đã huỷ" => "badge-red",
            _ => "badge-gray",
        };
        /// <summary>
        /// Runs only after the browser confirm dialog returns true. The order is fetched fresh
        /// rather than taken from the table, so the status check below uses the server's current
        /// value.
        /// </summary>
        private async Task HuyDon(string hoaDonId)
        {
            if (await JS.InvokeAsync<bool>("confirm", "Bạn có chắc muốn huỷ đơn hàng này không?"))
            {
                var hoaDon = await ApiService.GetbyId<HoaDon, string>(hoaDonId, "HoaDon");
                if (hoaDon != null)
                {
                    // Đơn "Chờ giao" đã bị trừ tồn kho khi xác nhận
                    bool daTruKho = hoaDon.TrangThai == "Chờ giao";
                    hoaDon.TrangThai = "Đã huỷ";
                    // The status change is saved first; if it fails the method returns before
                    // touching stock, so stock and status cannot disagree.
                    if (!await ApiService.PutAsync<HoaDon>("HoaDon", hoaDon))
                    {
                        await JS.InvokeVoidAsync("alert", "Huỷ đơn hàng thất bại!");
                        return;
                    }
                    // The lines are needed both for returning stock and for writing history, one
                    // entry per line.
                    selectedChiTiet = await ChiTietHoaDonService.GetChiTiet(hoaDonId);
                    if (daTruKho)
                        await HoanTonKho(selectedChiTiet);
                    foreach (var item in selectedChiTiet)
                    {
                        // History is written once per order line with that line's Id; a failure
                        // only raises an alert and does not stop the loop or undo the cancel.
                        if (!await HoaDonService.LichSuTrangThai(item.Id, "Đã huỷ", "Bán Hàng Online"))
                            await JS.InvokeVoidAsync("alert", "Lưu lịch sử trạng thái thất bại!");
                    }
                    // Reached only when the order was found and the status PUT worked.
                    await TaiLai();
                }
            }
        }
        /// <summary>
        /// Moves one order to trangThaiMoi after a browser confirm. It returns without changes when
        /// the dialog is declined or the order is not found.
        /// </summary>
        private async Task CapNhatTrangThai(string hoaDonId, string trangThaiMoi)
        {
            if (!await JS.InvokeAsync<bool>("confirm", "Bạn có chắc muốn xác nhận đơn hàng này không?"))
                return;

            var hoaDon = await ApiService.GetbyId<HoaDon, string>(hoaDonId, "HoaDon");
            if (hoaDon == null) return;

            // Loaded before the stock step because both stock deduction and history writing go
            // through these lines.
            selectedChiTiet = await ChiTietHoaDonService.GetChiTiet(hoaDonId);

            // --- Trừ tồn kho khi xác nhận ---
            var daTru = new List<HoaDonChiTietDTO>();
            // Stock is taken only on the step out of "Chờ xác nhận"; every later step skips this
            // block, and daTru stays empty.
            if (hoaDon.TrangThai == "Chờ xác nhận")
            {
                foreach (var item in selectedChiTiet)
                {
                    // The full dish-detail list is fetched again for each line, so each check sees
                    // the stock saved by the previous PUT. A line with no matching detail is
                    // skipped with no check and no deduction.
                    var monAnChiTiet = (await ChiTietMonAnService.GetAll())
                                       .FirstOrDefault(x => x.Id == item.ChiTietMonAnId);
                    if (monAnChiTiet != null)
                    {
                        // Kiểm tra tồn kho đủ không
                        if (monAnChiTiet.Soluong < item.Soluong)
                        {
                            await JS.InvokeVoidAsync("alert", $"Sản phẩm {monAnChiTiet.Ten} không đủ số lượng. Còn {monAnChiTiet.Soluong}, cần {item.Soluong}");
                            await HoanTonKho(daTru);
                            return; // Dừng toàn bộ cập nhật nếu 1 sản phẩm hết hàng, trả lại phần đã trừ
                        }

                        // Cập nhật số lượng tồn
                        monAnChiTiet.Soluong -= item.Soluong;

                        // PUT sau mỗi sản phẩm để đảm bảo số lượng tồn kho được cập nhật mỗi lần.
                        var success = await ApiService.PutAsync<ChiTietMonAnDTO>("ChiTietMonAn", monAnChiTiet);
                        if (!success)
                        {
                            await JS.InvokeVoidAsync("alert", $"Cập nhật tồn kho cho {monAnChiTiet.Ten} thất bại!");
                            await HoanTonKho(daTru);
                            return; // Dừng nếu cập nhật thất bại, trả lại phần đã trừ
                        }
                        // Added only after a successful PUT, so a failed line is never returned by
                        // the rollback.
                        daTru.Add(item);
                    }
                }
            }
            // --- Hết phần trừ tồn kho ---

            // Cập nhật trạng thái hóa đơn
            hoaDon.TrangThai = trangThaiMoi;
            // If saving the status fails, the stock taken above is returned; daTru is empty when
            // not confirming, so the rollback then does nothing.
            if (!await ApiService.PutAsync<HoaDon>("HoaDon", hoaDon))
            {
                await JS.InvokeVoidAsync("alert", "Cập nhật trạng thái đơn hàng thất bại!");
                await HoanTonKho(daTru);
                return;
            }

            // Lưu lịch sử trạng thái
            foreach (var item in selectedChiTiet)
            {
                if (!await HoaDonService.LichSuTrangThai(item.Id, trangThaiMoi, "Bán Hàng Online"))
                    await JS.InvokeVoidAsync("alert", "Lưu lịch sử trạng thái thất bại!");
            }

            await TaiLai();
        }
        // Trả lại tồn kho đã trừ cho các món của đơn hàng
        private async Task HoanTonKho(List<HoaDonChiTietDTO> chiTiet)
        {
            var allChiTietMonAn = await ChiTietMonAnService.GetAll();
            foreach (var item in chiTiet)
            {
                var monAnChiTiet = allChiTietMonAn.FirstOrDefault(x => x.Id == item.ChiTietMonAnId);
                if (monAnChiTiet != null)
                {
                    monAnChiTiet.Soluong += item.Soluong;
                    if (!await ApiService.PutAsync<ChiTietMonAnDTO>("ChiTietMonAn", monAnChiTiet))
                        await JS.InvokeVoidAsync("alert", $"Cập nhật tồn kho cho {monAnChiTiet.Ten} thất bại!");
                }
            }
        }
        private async Task XemChiTiet(string hoaDonId)
        {
            // Looked up in the current filtered list; the view button exists only for rows in that
            // list.
            selectedHoaDon = DanhSachHoaDon.FirstOrDefault(x => x.Id == hoaDonId);
            var allLichSu = await HoaDonService.GetLichSu(hoaDonId);
            selectedLichSu = allLichSu?
                .OrderByDescending(ls => ls.ThoiGian)
                .ToList() ?? new List<LichSuTrangThai>();


            selectedChiTiet = await ChiTietHoaDonService.GetChiTiet(hoaDonId);
            var allChiTietDTO = await ChiTietMonAnService.GetAll();

            // Ghép chi tiết với DTO
            MonAnTheoChiTiet.Clear();
            foreach (var hoaDonCt in selectedChiTiet)
            {
                var monAn = allChiTietDTO.FirstOrDefault(ct => ct.Id == hoaDonCt.ChiTietMonAnId);
                if (monAn != null)
                {
                    // A with-expression makes a copy, so setting SoLuongDat leaves the object in
                    // the fetched list unchanged.
                    monAn = monAn with { SoLuongDat = hoaDonCt.Soluong };
                    // Each order line gets its own entry keyed by its Id, so two lines for the
                    // same dish show as two rows.
                    MonAnTheoChiTiet[hoaDonCt.Id] = new List<ChiTietMonAnDTO> { monAn };
                }
            }

            // Set last, after all modal data is filled, so the modal opens with this order's data.
            showChiTiet = true;
        }
    }
}
