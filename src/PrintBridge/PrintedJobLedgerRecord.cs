/// <summary>
/// One printed job's ledger entry as stored in JSON: the job's identity and fingerprint, the target
/// and bridge it printed on, and its confirmation. ServerConfirmedAt stays null until the server
/// confirms.
/// </summary>
internal sealed class PrintedJobLedgerRecord
{
    public int JobId { get; set; }
    public string Fingerprint { get; set; } = string.Empty;
    public string PrintType { get; set; } = string.Empty;
    public string ReferenceNumber { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    public string Target { get; set; } = string.Empty;
    public string BridgeName { get; set; } = string.Empty;
    public string MachineName { get; set; } = string.Empty;
    public DateTime PrintedAt { get; set; }
    public DateTime? ServerConfirmedAt { get; set; }
    public string ConfirmationMessage { get; set; } = string.Empty;
}
