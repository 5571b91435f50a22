/// <summary>
/// Count of unconfirmed printed jobs and the oldest one's print time, null when none.
/// </summary>
internal sealed class UnconfirmedPrintLedgerSummary
{
    public int Count { get; set; }
    public DateTime? OldestPrintedAt { get; set; }
}
