using POS.Shared.Dtos;
using System.Drawing.Printing;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

internal sealed class PrintBridgeService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly BridgeSettings _settings;
    private readonly PrintJobLocalLedger _ledger;
    private readonly Action<string> _log;
    private readonly Action<string> _setStatus;
    private readonly HttpClient _http;
    private readonly DateTime _startedAt = DateTime.UtcNow;
    private CancellationTokenSource? _stopping;
    private Task? _loop;
    private string? _token;
    private string _loggedInUserName = string.Empty;
    private string _lastError = string.Empty;
    private string _warning = string.Empty;

    public PrintBridgeService(BridgeSettings settings, Action<string> log, Action<string> setStatus)
    {
        _settings = settings;
        _ledger = new PrintJobLocalLedger(settings);
        _log = log;
        _setStatus = setStatus;
        _http = new HttpClient { BaseAddress = new Uri(settings.ApiBaseUrl), Timeout = TimeSpan.FromSeconds(30) };
    }

    public void Start()
    {
        _stopping = new CancellationTokenSource();
        _loop = Task.Run(() => RunAsync(_stopping.Token));
        _log($"Bridge started: polling {_settings.ApiBaseUrl} every {_settings.PollSeconds}s as {_settings.BridgeName}{(_settings.DryRun ? " (dry run)" : "")}.");
    }

    public async Task StopAsync()
    {
        _stopping?.Cancel();
        if (_loop != null) await _loop;
        try
        {
            if (_token != null) await ReportStatusAsync("Stopped", string.Empty, CancellationToken.None);
        }
        catch (Exception ex)
        {
            _log($"Could not report the stop to the POS API: {ex.Message}");
        }
        _http.Dispose();
        _setStatus("Stopped");
        _log("Bridge stopped.");
    }

    private async Task RunAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await RunOnceAsync(cancellationToken);
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                _setStatus("Error: " + ex.Message);
                _log("Error: " + ex.Message);
            }
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(_settings.PollSeconds), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    public async Task RunOnceAsync(CancellationToken cancellationToken)
    {
        if (_token == null) await SignInAsync(cancellationToken);

        var unconfirmed = _ledger.GetUnconfirmedSummary();
        var warning = unconfirmed.OldestPrintedAt < DateTime.UtcNow.AddHours(-_settings.UnconfirmedLedgerWarningHours)
            ? $"Confirm pending: {unconfirmed.Count} printed job(s) unconfirmed since {unconfirmed.OldestPrintedAt:yyyy-MM-dd HH:mm} UTC"
            : string.Empty;
        if (warning.Length > 0 && warning != _warning) _log(warning);
        _warning = warning;
        await ReportStatusAsync("Running", warning, cancellationToken);

        var jobs = Read<List<PrintJobDto>>(await SendAsync($"api/print-jobs/claim?outletId={_settings.OutletId}&take={_settings.ClaimBatchSize}",
            new PrintJobClaimRequestDto { BridgeName = _settings.BridgeName }, cancellationToken)) ?? [];
        if (jobs.Count > 0) _log($"Claimed {jobs.Count} job(s).");

        foreach (var job in jobs)
        {
            var target = string.IsNullOrWhiteSpace(job.TargetPrinterName) ? _settings.DefaultPrinterName : job.TargetPrinterName;
            if (_settings.AllowedTargets.Count > 0 && !_settings.AllowedTargets.Contains(target, StringComparer.OrdinalIgnoreCase))
            {
                _log($"Job {job.Id} skipped: target '{target}' is not an allowed target of this bridge.");
                continue;
            }

            if (_ledger.IsPrinted(job, target))
            {
                _log($"Job {job.Id} was already printed to '{target}'; not printing it again.");
            }
            else
            {
                try
                {
                    Print(job, target);
                }
                catch (Exception ex)
                {
                    _lastError = ex.Message;
                    _log($"Job {job.Id} failed on '{target}': {ex.Message}");
                    try
                    {
                        await SendAsync($"api/print-jobs/{job.Id}/failed", ex.Message, cancellationToken);
                    }
                    catch (Exception reportException) when (!cancellationToken.IsCancellationRequested)
                    {
                        _log($"Job {job.Id} failure not reported: {reportException.Message}");
                    }
                    continue;
                }
                _ledger.MarkPrinted(job, target);
                _log($"Job {job.Id} {job.PrintType} {job.ReferenceNumber} {(_settings.DryRun ? "spooled" : "printed")} to '{target}'.");
            }
            await ConfirmAsync(job.Id, cancellationToken);
        }

        foreach (var record in _ledger.GetUnconfirmed(_settings.ClaimBatchSize))
        {
            _log($"Re-sending confirmation of job {record.JobId} ({record.Target}).");
            await ConfirmAsync(record.JobId, cancellationToken);
        }

        var deleted = _ledger.CleanupConfirmed(TimeSpan.FromHours(_settings.PrintedLedgerRetentionHours), _settings.PrintedLedgerMaxConfirmedRecords);
        if (deleted > 0) _log($"Removed {deleted} confirmed ledger record(s).");
        _setStatus(warning.Length > 0 ? warning : "Running");
    }

    private async Task SignInAsync(CancellationToken cancellationToken)
    {
        _log($"Signing in to {_settings.ApiBaseUrl} as {_settings.UserName}.");
        var result = Read<LoginResultDto>(await SendAsync("api/auth/login", new LoginRequestDto { UserName = _settings.UserName, Password = _settings.Password }, cancellationToken));
        if (result is not { IsSuccess: true } || string.IsNullOrWhiteSpace(result.Token))
            throw new InvalidOperationException("Sign-in failed: " + (result?.Message ?? "no answer"));
        _token = result.Token;
        _loggedInUserName = result.User?.DisplayName ?? _settings.UserName;
        _log($"Signed in as {_loggedInUserName}.");
    }

    private async Task ReportStatusAsync(string status, string message, CancellationToken cancellationToken)
    {
        var stopped = status == "Stopped";
        await SendAsync("api/print-jobs/bridge-status", new PrintBridgeStatusDto
        {
            OutletId = _settings.OutletId,
            BridgeName = _settings.BridgeName,
            MachineName = Environment.MachineName,
            ApiBaseUrl = _settings.ApiBaseUrl,
            Mode = _settings.DryRun ? "DryRun" : "Print",
            LocalPrinters = PrinterSettings.InstalledPrinters.Cast<string>().ToList(),
            AllowedTargets = _settings.AllowedTargets,
            DefaultPrinterName = _settings.DefaultPrinterName,
            PollSeconds = _settings.PollSeconds,
            Status = status,
            AppVersion = typeof(PrintBridgeService).Assembly.GetName().Version?.ToString() ?? string.Empty,
            LastError = _lastError,
            LoggedInUserName = _loggedInUserName,
            IsOnline = !stopped,
            StartedAt = _startedAt,
            LastSeenAt = DateTime.UtcNow,
            StoppedAt = stopped ? DateTime.UtcNow : null,
            Message = message,
        }, cancellationToken);
    }

    private async Task ConfirmAsync(int jobId, CancellationToken cancellationToken)
    {
        try
        {
            await SendAsync($"api/print-jobs/{jobId}/printed", null, cancellationToken);
            _ledger.MarkServerConfirmed(jobId, "Confirmed by the POS API.");
            _log($"Job {jobId} confirmed.");
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            _lastError = ex.Message;
            _log($"Job {jobId} not confirmed yet: {ex.Message}");
        }
    }

    private void Print(PrintJobDto job, string target)
    {
        var text = string.IsNullOrWhiteSpace(job.TextContent) ? job.HtmlContent : job.TextContent;
        if (_settings.DryRun)
        {
            var folder = Path.Combine(AppContext.BaseDirectory, _settings.SpoolFolder);
            var name = string.Concat((target.Length == 0 ? "default" : target).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, $"{job.Id}-{name}-{DateTime.Now:yyyyMMddHHmmssfff}.txt"), text, Encoding.UTF8);
            return;
        }

        var lines = text.Replace("\r\n", "\n").Split('\n');
        var next = 0;
        using var font = new Font(FontFamily.GenericMonospace, 9f);
        using var document = new PrintDocument { DocumentName = $"{job.PrintType} {job.ReferenceNumber}".Trim() };
        document.PrinterSettings.PrinterName = target;
        document.PrinterSettings.Copies = (short)Math.Max(1, job.Copies);
        if (!document.PrinterSettings.IsValid) throw new InvalidOperationException($"Printer '{target}' is not installed on this machine.");
        document.PrintPage += (_, e) =>
        {
            var y = (float)e.MarginBounds.Top;
            var lineHeight = font.GetHeight(e.Graphics!);
            while (next < lines.Length && y + lineHeight <= e.MarginBounds.Bottom)
            {
                e.Graphics!.DrawString(lines[next++], font, Brushes.Black, e.MarginBounds.Left, y);
                y += lineHeight;
            }
            e.HasMorePages = next < lines.Length;
        };
        document.Print();
    }

    private async Task<string> SendAsync(string route, object? body, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, route);
        if (body != null) request.Content = new StringContent(JsonSerializer.Serialize(body, JsonOptions), Encoding.UTF8, "application/json");
        if (_token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        using var response = await _http.SendAsync(request, cancellationToken);
        var content = await response.Content.ReadAsStringAsync();
        if (response.StatusCode == HttpStatusCode.Unauthorized) _token = null;
        if (!response.IsSuccessStatusCode && route != "api/auth/login")
            throw new HttpRequestException($"{route} answered {(int)response.StatusCode} {response.ReasonPhrase} {content}".Trim());
        return content;
    }

    private static T? Read<T>(string content) => string.IsNullOrWhiteSpace(content) ? default : JsonSerializer.Deserialize<T>(content, JsonOptions);
}
