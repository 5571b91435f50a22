/*
 * Keeps an on-disk record of which print jobs were printed to which target, one JSON file per job
 * and target, in a printed-ledger folder under the spool folder. Each file is named by the job id
 * plus the first 16 characters of a SHA-256 fingerprint of the job's content and target, so a job
 * whose content or target changes reads as unprinted. MarkPrinted creates records,
 * MarkServerConfirmed stamps them, and GetUnconfirmed and GetUnconfirmedSummary report the
 * unstamped ones. CleanupConfirmed deletes stamped records past retention or beyond a count cap.
 */
using POS.Shared.Dtos;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

internal sealed class PrintJobLocalLedger
{
    private readonly BridgeSettings _settings;
    private readonly string _folder;
    private readonly JsonSerializerOptions _jsonOptions = new() { WriteIndented = true };

    public PrintJobLocalLedger(BridgeSettings settings)
    {
        _settings = settings;
        // A relative SpoolFolder resolves under the executable's folder; an absolute one replaces
        // the base in Path.Combine.
        _folder = Path.Combine(AppContext.BaseDirectory, settings.SpoolFolder, "printed-ledger");
    }

    /// <summary>
    /// Checks the expected file name first. It then scans every record with the same job id and
    /// compares the full fingerprint, so a matching record stored under another name still counts.
    /// </summary>
    public bool IsPrinted(PrintJobDto job, string target)
    {
        return File.Exists(GetRecordPath(job, target))
            || (Directory.Exists(_folder) && Directory.EnumerateFiles(_folder, $"{job.Id}-*.json").Any(file =>
            {
                var record = ReadRecord(file);
                return record is not null
                       && record.JobId == job.Id
                       && record.Fingerprint == BuildFingerprint(job, target);
            }));
    }

    public void MarkPrinted(PrintJobDto job, string target)
    {
        Directory.CreateDirectory(_folder);
        var path = GetRecordPath(job, target);
        // An existing record is left untouched, so repeated calls keep the first PrintedAt and any
        // confirmation.
        if (File.Exists(path)) return;

        var record = new PrintedJobLedgerRecord
        {
            JobId = job.Id,
            Fingerprint = BuildFingerprint(job, target),
            PrintType = job.PrintType,
            ReferenceNumber = job.ReferenceNumber,
            Token = job.Token,
            Target = target,
            BridgeName = _settings.BridgeName,
            MachineName = Environment.MachineName,
            PrintedAt = DateTime.UtcNow,
        };
        File.WriteAllText(path, JsonSerializer.Serialize(record, _jsonOptions), Encoding.UTF8);
    }

    /// <summary>
    /// Unreadable files are skipped and results come oldest-printed first. take is clamped to
    /// 1..100, so 0 still returns up to one record.
    /// </summary>
    public List<PrintedJobLedgerRecord> GetUnconfirmed(int take)
    {
        if (!Directory.Exists(_folder)) return [];
        return Directory.EnumerateFiles(_folder, "*.json")
            .Select(ReadRecord)
            .Where(record => record != null && record.ServerConfirmedAt == null)
            .Select(record => record!)
            .OrderBy(record => record.PrintedAt)
            .Take(Math.Clamp(take, 1, 100))
            .ToList();
    }

    public UnconfirmedPrintLedgerSummary GetUnconfirmedSummary()
    {
        if (!Directory.Exists(_folder)) return new UnconfirmedPrintLedgerSummary();

        var records = Directory.EnumerateFiles(_folder, "*.json")
            .Select(ReadRecord)
            .Where(record => record != null && record.ServerConfirmedAt == null)
            .Select(record => record!)
            .ToList();

        return new UnconfirmedPrintLedgerSummary
        {
            Count = records.Count,
            OldestPrintedAt = records.Count == 0 ? null : records.Min(record => record.PrintedAt),
        };
    }

    /// <summary>
    /// Stamps every record for the job id whatever its target, and overwrites the time and message
    /// on records that were already confirmed.
    /// </summary>
    public void MarkServerConfirmed(int jobId, string message)
    {
        if (!Directory.Exists(_folder)) return;

        foreach (var path in Directory.EnumerateFiles(_folder, $"{jobId}-*.json"))
        {
            var record = ReadRecord(path);
            if (record == null) continue;

            record.ServerConfirmedAt = DateTime.UtcNow;
            record.ConfirmationMessage = message;
            File.WriteAllText(path, JsonSerializer.Serialize(record, _jsonOptions), Encoding.UTF8);
        }
    }

    /// <summary>
    /// Unconfirmed records are never deleted. A confirmed record goes if it is older than retention
    /// or falls beyond the newest maxConfirmedRecords. With 5 confirmed, a cap of 3 and none
    /// expired, the two oldest confirmations are deleted. The result counts only successful
    /// deletions.
    /// </summary>
    public int CleanupConfirmed(TimeSpan retention, int maxConfirmedRecords)
    {
        if (!Directory.Exists(_folder)) return 0;

        var now = DateTime.UtcNow;
        var records = Directory.EnumerateFiles(_folder, "*.json")
            .Select(path => new { Path = path, Record = ReadRecord(path) })
            .Where(item => item.Record?.ServerConfirmedAt != null)
            .OrderByDescending(item => item.Record!.ServerConfirmedAt)
            .ToList();

        var pathsToDelete = records
            .Where(item => now - item.Record!.ServerConfirmedAt!.Value > retention)
            .Concat(records.Skip(maxConfirmedRecords))
            .Select(item => item.Path)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        var deleted = 0;
        foreach (var path in pathsToDelete)
        {
            try
            {
                File.Delete(path);
                deleted++;
            }
            catch
            {
                // Cleanup is best-effort so a locked ledger file cannot break polling.
            }
        }

        return deleted;
    }

    private string GetRecordPath(PrintJobDto job, string target)
    {
        var fingerprint = BuildFingerprint(job, target);
        // The short prefix keeps file names compact; the fallback scan in IsPrinted compares the
        // full fingerprint.
        return Path.Combine(_folder, $"{job.Id}-{fingerprint[..16]}.json");
    }

    /// <summary>
    /// Missing, locked or malformed files yield null so callers can skip them.
    /// </summary>
    private PrintedJobLedgerRecord? ReadRecord(string path)
    {
        try
        {
            return JsonSerializer.Deserialize<PrintedJobLedgerRecord>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch
        {
            return null;
        }
    }

    private static string BuildFingerprint(PrintJobDto job, string target)
    {
        // Fields are joined with newlines in a fixed order, and missing ids or null strings join
        // as empty. Changing the order or field list changes every fingerprint, so existing
        // records stop matching.
        var payload = string.Join("\n",
            job.Id.ToString(CultureInfo.InvariantCulture),
            job.OutletId?.ToString(CultureInfo.InvariantCulture) ?? "",
            job.PrintRouteId?.ToString(CultureInfo.InvariantCulture) ?? "",
            job.PrintType,
            job.ReferenceNumber,
            job.TableCode,
            job.Token,
            target,
            job.TextContent,
            job.HtmlContent);

        // Uppercase hex of the 32-byte hash, 64 characters long.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(payload)));
    }
}
