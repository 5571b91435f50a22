using POS.Shared.Dtos;

public class PrintJobLocalLedgerTests
{
    [Fact]
    public void CleanupConfirmed_removes_records_past_the_retention_and_past_the_count()
    {
        var settings = BridgeTestSupport.Settings();
        var ledger = new PrintJobLocalLedger(settings);
        foreach (var id in new[] { 1, 2, 3, 4 })
        {
            ledger.MarkPrinted(new PrintJobDto { Id = id }, "Counter1");
            ledger.MarkServerConfirmed(id, "Confirmed");
        }
        BridgeTestSupport.RewriteLedger(settings, 1, record => record.ServerConfirmedAt = DateTime.UtcNow.AddHours(-48));

        Assert.Equal(1, ledger.CleanupConfirmed(TimeSpan.FromHours(24), 100));
        Assert.Equal(2, ledger.CleanupConfirmed(TimeSpan.FromHours(24), 1));
        Assert.Single(Directory.GetFiles(Path.Combine(settings.SpoolFolder, "printed-ledger")));
    }
}
