public class BridgeSettingsTests
{
    private static readonly string SettingsPath = Path.Combine(AppContext.BaseDirectory, "bridge-settings.json");

    [Fact]
    public void Load_clamps_the_numbers_and_applies_the_environment_overrides()
    {
        File.WriteAllText(SettingsPath, """{ "ApiBaseUrl": "http://pos.local:5157", "PollSeconds": 1, "ClaimBatchSize": 500, "PrintedLedgerMaxConfirmedRecords": 5, "UnconfirmedLedgerWarningHours": 0 }""");
        Environment.SetEnvironmentVariable("VALDERIA_PRINTBRIDGE_USER", "bridge");
        Environment.SetEnvironmentVariable("VALDERIA_PRINTBRIDGE_PASSWORD", "secret");
        Environment.SetEnvironmentVariable("VALDERIA_PRINTBRIDGE_ALLOWED_TARGETS", " Main-Kitchen ;; Counter1-Receipt ; main-kitchen");
        try
        {
            var settings = BridgeSettings.Load();

            Assert.Equal("http://pos.local:5157/", settings.ApiBaseUrl);
            Assert.Equal(("bridge", "secret"), (settings.UserName, settings.Password));
            Assert.Equal(new[] { 2, 100, 100, 1 }, new[] { settings.PollSeconds, settings.ClaimBatchSize, settings.PrintedLedgerMaxConfirmedRecords, settings.UnconfirmedLedgerWarningHours });
            Assert.Equal(new[] { "Main-Kitchen", "Counter1-Receipt" }, settings.AllowedTargets);
        }
        finally
        {
            Environment.SetEnvironmentVariable("VALDERIA_PRINTBRIDGE_USER", null);
            Environment.SetEnvironmentVariable("VALDERIA_PRINTBRIDGE_PASSWORD", null);
            Environment.SetEnvironmentVariable("VALDERIA_PRINTBRIDGE_ALLOWED_TARGETS", null);
        }
    }

    [Fact]
    public void Save_writes_what_the_next_load_reads()
    {
        File.Delete(SettingsPath);
        var settings = BridgeSettings.Load(validateCredentials: false);
        settings.UserName = "bridge";
        settings.Password = "secret";
        settings.OutletId = 3;
        settings.DryRun = false;
        settings.AllowedTargets = ["Counter1", " counter1 ", "Main-Kitchen"];
        settings.Save();

        Assert.DoesNotContain("secret", File.ReadAllText(SettingsPath));
        var loaded = BridgeSettings.Load();

        Assert.Equal(("bridge", "secret", 3, false), (loaded.UserName, loaded.Password, loaded.OutletId, loaded.DryRun));
        Assert.Equal(new[] { "Counter1", "Main-Kitchen" }, loaded.AllowedTargets);
    }

    [Fact]
    public void A_password_from_the_environment_is_not_written_to_the_settings_file()
    {
        File.Delete(SettingsPath);
        var settings = BridgeSettings.Load(validateCredentials: false);
        settings.Password = "typed";
        settings.Save();
        Environment.SetEnvironmentVariable("VALDERIA_PRINTBRIDGE_PASSWORD", "from-environment");
        try
        {
            var fromEnvironment = BridgeSettings.Load(validateCredentials: false);
            fromEnvironment.DryRun = false;
            fromEnvironment.Save();
        }
        finally
        {
            Environment.SetEnvironmentVariable("VALDERIA_PRINTBRIDGE_PASSWORD", null);
        }

        var loaded = BridgeSettings.Load(validateCredentials: false);

        Assert.Equal(("typed", false), (loaded.Password, loaded.DryRun));
    }
}
