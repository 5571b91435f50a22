using POS.Shared.Dtos;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

internal static class BridgeTestSupport
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public static readonly string ApiBaseUrl = Environment.GetEnvironmentVariable("POS_API_URL") is { Length: > 0 } url
        ? url.TrimEnd('/') + "/"
        : StartStandIn();

    // Runs the built POS API stand-in (stubs/PosApi) on a free local port for this test run.
    private static string StartStandIn()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();

        var binFolder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent!; // tests/PrintBridge.Tests/bin/<Configuration>
        var standIn = Path.Combine(binFolder.Parent!.Parent!.Parent!.Parent!.FullName, "stubs", "PosApi", "bin", binFolder.Name, "net10.0");
        var process = Process.Start(new ProcessStartInfo("dotnet", $"PosApi.dll --urls {url}") { WorkingDirectory = standIn, UseShellExecute = false })!;
        AppDomain.CurrentDomain.DomainUnload += (_, _) => process.Kill(); // xunit runs the tests in their own AppDomain

        using var http = new HttpClient();
        for (var attempt = 0; attempt < 120; attempt++)
        {
            try
            {
                http.GetAsync(url + "api/auth/me").GetAwaiter().GetResult().Dispose();
                return url;
            }
            catch (HttpRequestException)
            {
                Thread.Sleep(250);
            }
        }

        throw new InvalidOperationException($"The POS API stand-in did not start in {standIn}.");
    }

    public static BridgeSettings Settings(string defaultPrinter = "Counter1") => new()
    {
        ApiBaseUrl = ApiBaseUrl,
        UserName = "owner",
        Password = "Owner@123",
        OutletId = 1,
        BridgeName = "test-bridge-" + Guid.NewGuid().ToString("N")[..8],
        DefaultPrinterName = defaultPrinter,
        SpoolFolder = Path.Combine(Path.GetTempPath(), "print-bridge-tests", Guid.NewGuid().ToString("N")),
    };

    public static PrintJobRequestDto Bill(string number) => new()
    {
        OutletId = 1,
        PrintType = "Receipt",
        Title = "Bill " + number,
        ReferenceNumber = number + "-" + Guid.NewGuid().ToString("N")[..6],
        TextContent = $"BILL {number}\nPaneer tikka x1   220.00\nTotal            220.00",
    };

    public static async Task<PrintJobResultDto> QueueAsync(PrintJobRequestDto request)
    {
        using var http = new HttpClient { BaseAddress = new Uri(ApiBaseUrl) };
        var login = await PostAsync<LoginResultDto>(http, "api/auth/login", new LoginRequestDto { UserName = "owner", Password = "Owner@123" });
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.Token);
        return await PostAsync<PrintJobResultDto>(http, "api/print-jobs", request);
    }

    public static string[] Spooled(BridgeSettings settings, int jobId)
        => Directory.Exists(settings.SpoolFolder) ? Directory.GetFiles(settings.SpoolFolder, $"{jobId}-*.txt") : [];

    public static void RewriteLedger(BridgeSettings settings, int jobId, Action<PrintedJobLedgerRecord> change)
    {
        foreach (var path in Directory.GetFiles(Path.Combine(settings.SpoolFolder, "printed-ledger"), $"{jobId}-*.json"))
        {
            var record = JsonSerializer.Deserialize<PrintedJobLedgerRecord>(File.ReadAllText(path))!;
            change(record);
            File.WriteAllText(path, JsonSerializer.Serialize(record));
        }
    }

    private static async Task<T> PostAsync<T>(HttpClient http, string route, object body)
    {
        using var response = await http.PostAsync(route, new StringContent(JsonSerializer.Serialize(body, JsonOptions), Encoding.UTF8, "application/json"));
        response.EnsureSuccessStatusCode();
        return JsonSerializer.Deserialize<T>(await response.Content.ReadAsStringAsync(), JsonOptions)!;
    }
}
