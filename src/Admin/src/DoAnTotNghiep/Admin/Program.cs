/*
 * Hosts the admin site as interactive server-rendered Razor components, with one typed HttpClient
 * and three scoped services built over it.
 */
using Admin.Components;
using Admin.Service.IService;
using Admin.Service.Service;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents();

// The ! only silences the compiler; if ApiBaseUrl is missing, new Uri throws on null when the
// client is created.
builder.Services.AddHttpClient<IApiService, ApiService>(client =>
    client.BaseAddress = new Uri(builder.Configuration["ApiBaseUrl"]!));
builder.Services.AddScoped<IHoaDonChiTietService, HoaDonChiTietService>();
builder.Services.AddScoped<IChiTietMonAnService, ChiTietMonAnService>();
builder.Services.AddScoped<IHoaDonService, HoaDonService>();

var app = builder.Build();

app.UseAntiforgery();

app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode();

app.Run();
