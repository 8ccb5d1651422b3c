/*
 * Drives the order-management page end to end through bUnit. Each test renders it, waits for the
 * eight sample orders, clicks buttons in rows found by order id, then checks both the table and
 * what the API has stored, read back through the registered services. xUnit builds a new class
 * instance per test, so each test gets its own in-memory API loaded afresh from its data file, and
 * data written in one test never reaches another. JS confirm and alert are answered through
 * bUnit's JSInterop, and TuChoiHandler fails one named request so the error paths run.
 */
using Admin.Components.Pages.DonHang;
using Admin.Service.IService;
using Admin.Service.Service;
using AngleSharp.Dom;
using API.Models;
using API.Models.DTO;
using Bunit;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Admin.Tests
{
    // Renders the real page with the real services, as Program.cs registers them,
    // over the API stand-in (stubs/ApiServer) hosted in memory on its sample data.
    public class QuanLyDonHangTests : BunitContext
    {
        /// <summary>
        /// Ids that must exist in the API's sample dish data; TonKho and DatTonKho throw through
        /// Single if one is absent.
        /// </summary>
        private static readonly Guid PhoBo = Guid.Parse("11111111-0000-0000-0000-000000000001");
        private static readonly Guid BunCha = Guid.Parse("11111111-0000-0000-0000-000000000002");
        private static readonly Guid TraSua = Guid.Parse("11111111-0000-0000-0000-000000000004");

        /// <summary>
        /// Runs ApiServer.Program in memory once Server is first used; Dispose releases it.
        /// </summary>
        private readonly WebApplicationFactory<ApiServer.Program> _api = new();
        /// <summary>
        /// One shared instance, so a test can set TuChoi at any point and the next matching request
        /// through the client gets a 500.
        /// </summary>
        private readonly TuChoiHandler _tuChoi = new();

        public QuanLyDonHangTests()
        {
            // WaitForAssertion fails once this much time passes without the assertion holding.
            DefaultWaitTimeout = TimeSpan.FromSeconds(10);
            // The trailing slash lets relative endpoints such as HoaDon resolve to /api/HoaDon;
            // without it they would replace the api segment. Requests pass _tuChoi first, then
            // reach the in-memory server instead of the network.
            Services.AddHttpClient<IApiService, ApiService>(client => client.BaseAddress = new Uri("http://localhost/api/"))
                .ConfigurePrimaryHttpMessageHandler(() => _api.Server.CreateHandler())
                .AddHttpMessageHandler(() => _tuChoi);
            Services.AddScoped<IHoaDonChiTietService, HoaDonChiTietService>();
            Services.AddScoped<IChiTietMonAnService, ChiTietMonAnService>();
            Services.AddScoped<IHoaDonService, HoaDonService>();
        }

        protected override void Dispose(bool disposing)
        {
            // The bUnit context and the clients it holds are torn down before the server they
            // call.
            base.Dispose(disposing);
            _api.Dispose();
        }

        private IRenderedComponent<QuanLyDonHang> RenderTrang()
        {
            var cut = Render<QuanLyDonHang>();
            // Render returns before the data arrives, so this waits until all eight orders are
            // rows; every test starts from that full table.
            cut.WaitForAssertion(() => Assert.Equal(8, cut.FindAll("tbody tr").Count));
            return cut;
        }

        /// <summary>
        /// Column 1 holds the order id; Single throws if no row, or more than one, shows it.
        /// </summary>
        private static IElement Hang(IRenderedComponent<QuanLyDonHang> cut, string hoaDonId) =>
            cut.FindAll("tbody tr").Single(tr => tr.Children[1].TextContent == hoaDonId);

        // Waits until the button's handler has finished, with all its calls to the API.
        private static Task Bam(IRenderedComponent<QuanLyDonHang> cut, string hoaDonId, string nut) =>
            Hang(cut, hoaDonId).QuerySelectorAll("button").Single(b => b.TextContent == nut).ClickAsync(new MouseEventArgs());

        /// <summary>
        /// Ids in display order, compared as whole arrays by the filter tests.
        /// </summary>
        private static string[] MaDon(IRenderedComponent<QuanLyDonHang> cut) =>
            cut.FindAll("tbody tr").Select(tr => tr.Children[1].TextContent).ToArray();

        /// <summary>
        /// Answers every confirm with dongY whatever its message; the cancel test calls this again
        /// to switch from no to yes.
        /// </summary>
        private void TraLoiConfirm(bool dongY) => JSInterop.Setup<bool>("confirm", _ => true).SetResult(dongY);

        /// <summary>
        /// Lets alert calls complete; bUnit's JSInterop is strict by default, so an alert a test
        /// has not set up fails it.
        /// </summary>
        private void NhanAlert() => JSInterop.SetupVoid("alert", _ => true).SetVoidResult();

        /// <summary>
        /// Message of the latest alert; throws if none has been recorded.
        /// </summary>
        private string AlertCuoi() => JSInterop.Invocations["alert"].Last().Arguments[0]!.ToString()!;

        /// <summary>
        /// Reads the status from the API through HoaDon/{id}, not from the page, so checks see what
        /// was stored; the ! assumes the order exists.
        /// </summary>
        private async Task<string> TrangThaiTrenApi(string hoaDonId) =>
            (await Services.GetRequiredService<IApiService>().GetbyId<HoaDon, string>(hoaDonId, "HoaDon"))!.TrangThai;

        private async Task<int> TonKho(Guid chiTietMonAnId) =>
            (await Services.GetRequiredService<IChiTietMonAnService>().GetAll()).Single(m => m.Id == chiTietMonAnId).Soluong;

        /// <summary>
        /// The whole record is sent back because the API's PUT replaces the stored item that has
        /// the same id.
        /// </summary>
        private async Task DatTonKho(Guid chiTietMonAnId, int soluong)
        {
            var monAn = (await Services.GetRequiredService<IChiTietMonAnService>().GetAll()).Single(m => m.Id == chiTietMonAnId);
            monAn.Soluong = soluong;
            await Services.GetRequiredService<IApiService>().PutAsync("ChiTietMonAn", monAn);
        }

        /// <summary>
        /// Goes through HoaDonService, so only entries on the order's current lines count.
        /// </summary>
        private Task<List<LichSuTrangThai>> LichSu(string hoaDonId) =>
            Services.GetRequiredService<IHoaDonService>().GetLichSu(hoaDonId);

        [Fact]
        public void DanhSach_HienMoiDonVoiNutTheoTrangThai()
        {
            var cut = RenderTrang();

            var hd001 = Hang(cut, "HD001").Children.Select(td => td.TextContent).ToArray();
            // Column 2 is the total quantity: HD001's two lines, 2 and 1, give 3.
            Assert.Equal("3", hd001[2]);
            // The expected text uses N0 under the test's current culture, followed by " đ".
            Assert.Equal(160000m.ToString("N0") + " đ", hd001[3]);
            Assert.Equal("Nguyễn Văn An", hd001[4]);
            Assert.Equal("Khách lẻ", Hang(cut, "HD005").Children[4].TextContent);

            string Nut(string id) => string.Join("|", Hang(cut, id).QuerySelectorAll("button").Select(b => b.TextContent));
            // A row's buttons depend on its status; HD007 offers only Xem and HD008 none, so Bam
            // would throw on HD008.
            Assert.Equal("Xem|Xác nhận|Huỷ đơn", Nut("HD001"));
            Assert.Equal("Xem|Giao hàng|Huỷ đơn", Nut("HD003"));
            Assert.Equal("Xem|Đã giao", Nut("HD004"));
            Assert.Equal("Xem|Thanh toán", Nut("HD005"));
            Assert.Equal("Xem|Hoàn thành", Nut("HD006"));
            Assert.Equal("Xem", Nut("HD007"));
            Assert.Equal("", Nut("HD008"));
        }

        [Fact]
        public void TimKiem_TaiLaiChiGiuDonCuaKhach()
        {
            var cut = RenderTrang();

            // The lowercase query finds HD002 and HD007; a name that matches nobody leaves the
            // table's empty-state text.
            cut.Find(".search-row input").Input("bình");
            cut.Find(".search-row button").Click();
            cut.WaitForAssertion(() => Assert.Equal(new[] { "HD002", "HD007" }, MaDon(cut)));

            cut.Find(".search-row input").Input("Không ai");
            cut.Find(".search-row button").Click();
            cut.WaitForAssertion(() => Assert.Contains("Chưa có dữ liệu", cut.Find("tbody").TextContent));
        }

        [Fact]
        public async Task TabTrangThai_LocDonVaTatCaHienLai()
        {
            var cut = RenderTrang();

            // A tab narrows the rows to its status and marks itself active; TẤT CẢ brings back all
            // eight.
            cut.FindAll(".tabs button").Single(b => b.TextContent == "Chờ xác nhận").Click();
            cut.WaitForAssertion(() => Assert.Equal(new[] { "HD001", "HD002" }, MaDon(cut)));
            Assert.Equal("active", cut.FindAll(".tabs button").Single(b => b.TextContent == "Chờ xác nhận").ClassName);

            cut.FindAll(".tabs button").Single(b => b.TextContent == "TẤT CẢ").Click();
            cut.WaitForAssertion(() => Assert.Equal(8, MaDon(cut).Length));

            // With the order list refused, switching tabs empties the table rather than keeping
            // the previous rows; ClickAsync is awaited, so no wait is needed.
            _tuChoi.TuChoi = "GET /api/HoaDon";
            await cut.FindAll(".tabs button").Single(b => b.TextContent == "Chờ giao").ClickAsync(new MouseEventArgs());
            Assert.Contains("Chưa có dữ liệu", cut.Find("tbody").TextContent);
        }

        [Fact]
        public async Task Xem_HienMonAnVaLichSu_DongThiAn()
        {
            var cut = RenderTrang();

            // HD003 holds one line, 2 Bún chả, and one history entry, Chờ giao.
            await Bam(cut, "HD003", "Xem");
            cut.WaitForAssertion(() => Assert.Contains("Chi tiết đơn hàng #HD003", cut.Find(".modal1").TextContent));
            Assert.Equal("Bún chả", cut.Find(".item-name").TextContent);
            Assert.Equal("x 2", cut.Find(".item-quantity").TextContent);
            Assert.Equal("Chờ giao", cut.Find(".history-status").TextContent);

            // The overlay is gone right after the click, so no wait precedes the check.
            cut.Find(".btn-close1").Click();
            Assert.Empty(cut.FindAll(".modal-overlay"));

            // A second line of the same dish keeps its own quantity.
            await Services.GetRequiredService<IApiService>().PostAsync("HoaDonChiTiet",
                new HoaDonChiTietDTO { Id = Guid.NewGuid(), HoaDonId = "HD001", ChiTietMonAnId = PhoBo, Soluong = 3 });
            // HD001 has no history yet, so the modal shows its empty-history text.
            await Bam(cut, "HD001", "Xem");
            cut.WaitForAssertion(() => Assert.Contains("Chưa có lịch sử trạng thái", cut.Find(".modal1").TextContent));
            Assert.Equal(new[] { "x 2", "x 1", "x 3" }, cut.FindAll(".item-quantity").Select(e => e.TextContent));
        }

        [Fact]
        public async Task XacNhan_TruTonKho_HoacBaoThieuHang()
        {
            // Every confirm is answered yes and every alert accepted, so each click runs to the
            // end.
            TraLoiConfirm(true);
            NhanAlert();
            var cut = RenderTrang();

            // The order's status is refused: its stock comes back, no history.
            _tuChoi.TuChoi = "PUT /api/HoaDon";
            // Only PUT /api/HoaDon is refused, and stock PUTs to /api/ChiTietMonAn still pass, so
            // the page has to give back what it took: PhoBo ends at 20 and TraSua at 3.
            await Bam(cut, "HD001", "Xác nhận");
            Assert.Equal("Cập nhật trạng thái đơn hàng thất bại!", AlertCuoi());
            Assert.Equal("Chờ xác nhận", await TrangThaiTrenApi("HD001"));
            Assert.Equal(20, await TonKho(PhoBo));
            Assert.Equal(3, await TonKho(TraSua));
            Assert.Empty(await LichSu("HD001"));

            // The second dish is short: the first one's stock comes back.
            _tuChoi.TuChoi = null;
            // With TraSua at 0, HD001's one TraSua cannot be covered.
            await DatTonKho(TraSua, 0);
            await Bam(cut, "HD001", "Xác nhận");
            Assert.Contains("Trà sữa không đủ số lượng", AlertCuoi());
            Assert.Equal(20, await TonKho(PhoBo));

            await DatTonKho(TraSua, 3);
            // Stock now covers both lines: PhoBo 20 − 2 = 18 and TraSua 3 − 1 = 2, and one Chờ
            // giao entry is written per line, two in all.
            await Bam(cut, "HD001", "Xác nhận");
            cut.WaitForAssertion(() => Assert.Equal("Chờ giao", Hang(cut, "HD001").Children[7].TextContent));
            Assert.Equal("Chờ giao", await TrangThaiTrenApi("HD001"));
            Assert.Equal(18, await TonKho(PhoBo));
            Assert.Equal(2, await TonKho(TraSua));
            Assert.Equal(new[] { "Chờ giao", "Chờ giao" }, (await LichSu("HD001")).Select(ls => ls.TrangThai));

            // HD002 needs 5 TraSua against the 2 left after HD001, so it is refused with both
            // numbers in the message and nothing changes.
            await Bam(cut, "HD002", "Xác nhận");
            Assert.Equal("Sản phẩm Trà sữa không đủ số lượng. Còn 2, cần 5", AlertCuoi());
            Assert.Equal("Chờ xác nhận", await TrangThaiTrenApi("HD002"));
            Assert.Equal(2, await TonKho(TraSua));
            Assert.Empty(await LichSu("HD002"));
        }

        [Fact]
        public async Task GiaoHang_ChuyenSangVanChuyenVaGhiLichSu()
        {
            TraLoiConfirm(true);
            var cut = RenderTrang();

            // Moving HD003 on to Vận chuyển leaves PhoBo's stock at 20.
            await Bam(cut, "HD003", "Giao hàng");
            cut.WaitForAssertion(() => Assert.Equal("Vận chuyển", Hang(cut, "HD003").Children[7].TextContent));
            Assert.Equal("Vận chuyển", await TrangThaiTrenApi("HD003"));
            Assert.Equal(20, await TonKho(PhoBo));

            // The new entry is listed ahead of the existing Chờ giao one.
            await Bam(cut, "HD003", "Xem");
            cut.WaitForAssertion(() => Assert.Equal(new[] { "Vận chuyển", "Chờ giao" },
                cut.FindAll(".history-status").Select(e => e.TextContent)));

            // Alerts are allowed only from here on, so the steps above pass only if they raise
            // none.
            NhanAlert();
            // Refusing only the history POST triggers the alert, yet HD004's status is still saved
            // as Đã giao.
            _tuChoi.TuChoi = "POST /api/LichSuTrangThai";
            await Bam(cut, "HD004", "Đã giao");
            Assert.Equal("Lưu lịch sử trạng thái thất bại!", AlertCuoi());
            Assert.Equal("Đã giao", await TrangThaiTrenApi("HD004"));
        }

        [Fact]
        public async Task HuyDon_DatDaHuy_TraLoiKhongThiGiuNguyen()
        {
            TraLoiConfirm(false);
            var cut = RenderTrang();

            // Answering no leaves the status and HD003's single history entry untouched.
            await Bam(cut, "HD003", "Huỷ đơn");
            Assert.Equal("Chờ giao", await TrangThaiTrenApi("HD003"));
            Assert.Single(await LichSu("HD003"));

            TraLoiConfirm(true);
            NhanAlert();
            _tuChoi.TuChoi = "PUT /api/HoaDon";
            // With the status PUT refused, cancelling fails: no history is added and BunCha stays
            // at 15.
            await Bam(cut, "HD003", "Huỷ đơn");
            Assert.Equal("Huỷ đơn hàng thất bại!", AlertCuoi());
            Assert.Single(await LichSu("HD003"));
            Assert.Equal(15, await TonKho(BunCha));

            // Confirming took its stock: cancelling gives it back.
            _tuChoi.TuChoi = null;
            // BunCha rises from 15 to 17, the 2 on HD003's line.
            await Bam(cut, "HD003", "Huỷ đơn");
            cut.WaitForAssertion(() => Assert.Equal("Đã huỷ", Hang(cut, "HD003").Children[7].TextContent));
            Assert.Equal("Đã huỷ", await TrangThaiTrenApi("HD003"));
            Assert.Equal(17, await TonKho(BunCha));
            Assert.Contains("Đã huỷ", (await LichSu("HD003")).Select(ls => ls.TrangThai));
        }
    }
}
