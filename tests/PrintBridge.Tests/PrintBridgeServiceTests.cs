using POS.Shared.Dtos;

public class PrintBridgeServiceTests
{
    private readonly List<string> _logs = [];
    private readonly List<string> _statuses = [];

    private PrintBridgeService Bridge(BridgeSettings settings) => new(settings, _logs.Add, _statuses.Add);

    [Fact]
    public async Task Claims_spools_and_confirms_a_queued_job()
    {
        var settings = BridgeTestSupport.Settings();
        var bridge = Bridge(settings);
        await bridge.RunOnceAsync(CancellationToken.None);
        var queued = await BridgeTestSupport.QueueAsync(BridgeTestSupport.Bill("B-1001"));

        await bridge.RunOnceAsync(CancellationToken.None);

        var spooled = Assert.Single(BridgeTestSupport.Spooled(settings, queued.PrintJobId));
        Assert.StartsWith("BILL B-1001", File.ReadAllText(spooled));
        Assert.Contains($"Job {queued.PrintJobId} confirmed.", _logs);
        Assert.Empty(new PrintJobLocalLedger(settings).GetUnconfirmed(100));
    }

    [Fact]
    public async Task After_a_restart_a_job_the_ledger_printed_is_confirmed_without_printing_it_again()
    {
        var settings = BridgeTestSupport.Settings();
        await Bridge(settings).RunOnceAsync(CancellationToken.None);
        var bill = BridgeTestSupport.Bill("B-1002");
        var queued = await BridgeTestSupport.QueueAsync(bill);
        new PrintJobLocalLedger(settings).MarkPrinted(new PrintJobDto
        {
            Id = queued.PrintJobId, OutletId = 1, PrintRouteId = queued.Route?.Id, PrintType = bill.PrintType,
            ReferenceNumber = bill.ReferenceNumber, TextContent = bill.TextContent,
        }, queued.DispatchTarget);

        await Bridge(settings).RunOnceAsync(CancellationToken.None);

        Assert.Empty(BridgeTestSupport.Spooled(settings, queued.PrintJobId));
        Assert.Contains($"Job {queued.PrintJobId} was already printed to 'Counter1'; not printing it again.", _logs);
        Assert.Contains($"Job {queued.PrintJobId} confirmed.", _logs);
    }

    [Fact]
    public async Task Prints_only_jobs_for_the_allowed_targets()
    {
        var settings = BridgeTestSupport.Settings();
        settings.AllowedTargets = ["Main-Kitchen"];
        var bridge = Bridge(settings);
        await bridge.RunOnceAsync(CancellationToken.None);
        var skipped = await BridgeTestSupport.QueueAsync(BridgeTestSupport.Bill("B-1003"));
        await bridge.RunOnceAsync(CancellationToken.None);
        settings.AllowedTargets = ["Main-Kitchen", "COUNTER1"];
        var printed = await BridgeTestSupport.QueueAsync(BridgeTestSupport.Bill("B-1004"));
        await bridge.RunOnceAsync(CancellationToken.None);

        Assert.Empty(BridgeTestSupport.Spooled(settings, skipped.PrintJobId));
        Assert.Single(BridgeTestSupport.Spooled(settings, printed.PrintJobId));
    }

    [Fact]
    public async Task Warns_when_a_printed_job_stays_unconfirmed_past_the_warning_hours()
    {
        var settings = BridgeTestSupport.Settings();
        new PrintJobLocalLedger(settings).MarkPrinted(new PrintJobDto { Id = 999999 }, "Counter1");
        BridgeTestSupport.RewriteLedger(settings, 999999, record => record.PrintedAt = DateTime.UtcNow.AddHours(-30));

        await Bridge(settings).RunOnceAsync(CancellationToken.None);

        Assert.StartsWith("Confirm pending: 1 printed job(s) unconfirmed since", _statuses.Last());
    }
}
