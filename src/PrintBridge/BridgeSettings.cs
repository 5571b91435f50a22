/*
 * Loads, normalizes, checks and saves the print bridge's settings, kept as JSON beside the
 * executable. Load reads the settings file, or first seeds it from the example file, decrypts the
 * stored password, and lets environment variables override file values. It then clamps the numeric
 * limits and tidies the target list before an optional Validate. The decrypted file password is
 * kept apart from the live Password, so Save writes back the file's own password rather than one
 * supplied through the environment. Save repeats the clamping and stores the password encrypted
 * for the current user.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

internal sealed class BridgeSettings
{
    public string ApiBaseUrl { get; set; } = "http://localhost:5157/";
    public string UserName { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public int? OutletId { get; set; }
    public string BridgeName { get; set; } = Environment.MachineName + "-PrintBridge";
    public int PollSeconds { get; set; } = 5;
    public int ClaimBatchSize { get; set; } = 20;
    /// <summary>
    /// Defaults to true, so a settings file that omits DryRun starts in dry-run mode.
    /// </summary>
    public bool DryRun { get; set; } = true;
    public bool StartBridgeOnLaunch { get; set; } = true;
    public bool StartMinimizedToTray { get; set; }
    public string DefaultPrinterName { get; set; } = string.Empty;
    public List<string> AllowedTargets { get; set; } = [];
    public string SpoolFolder { get; set; } = "print-spool";
    public int PrintedLedgerRetentionHours { get; set; } = 24;
    public int PrintedLedgerMaxConfirmedRecords { get; set; } = 5000;
    public int UnconfirmedLedgerWarningHours { get; set; } = 24;

    // The file keeps the password encrypted for the signed-in user; a password given through the environment stays out of it.
    private const string ProtectedPasswordPrefix = "dpapi:";
    /// <summary>
    /// Password as read from the file, already decrypted. Save writes this value instead of
    /// Password while Password still equals the environment password. Being a private field, it is
    /// never serialized itself.
    /// </summary>
    private string _filePassword = string.Empty;

    /// <summary>
    /// Order matters here. The password is decrypted before the environment overrides, so
    /// _filePassword captures the file value. Clamping runs after the overrides, so environment
    /// numbers are bounded too: a poll value of 1 from the environment becomes 2. Pass
    /// validateCredentials false to skip Validate entirely.
    /// </summary>
    public static BridgeSettings Load(bool validateCredentials = true)
    {
        var baseDirectory = AppContext.BaseDirectory;
        var settingsPath = Path.Combine(baseDirectory, "bridge-settings.json");
        var examplePath = Path.Combine(baseDirectory, "bridge-settings.example.json");
        BridgeSettings settings;

        if (!File.Exists(settingsPath))
        {
            if (!File.Exists(examplePath)) throw new FileNotFoundException("bridge-settings.example.json was not found beside the print bridge executable.", examplePath);
            // The copy never overwrites, so the first launch seeds bridge-settings.json from the
            // example, and the settings are then parsed from the example text itself. A JSON
            // document of null falls back to defaults.
            File.Copy(examplePath, settingsPath, false);
            settings = JsonSerializer.Deserialize<BridgeSettings>(File.ReadAllText(examplePath), new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new BridgeSettings();
        }
        else
        {
            settings = JsonSerializer.Deserialize<BridgeSettings>(File.ReadAllText(settingsPath), new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new BridgeSettings();
        }

        // A password without the encryption prefix is taken as plain text and comes back encrypted
        // at the next Save.
        settings.Password = settings._filePassword = UnprotectPassword(settings.Password);
        settings.ApplyEnvironmentOverrides();
        if (!settings.ApiBaseUrl.EndsWith('/')) settings.ApiBaseUrl += "/";
        // A blank name from the file or environment falls back to the machine-derived default.
        if (string.IsNullOrWhiteSpace(settings.BridgeName)) settings.BridgeName = Environment.MachineName + "-PrintBridge";
        settings.PollSeconds = Math.Clamp(settings.PollSeconds, 2, 60);
        settings.ClaimBatchSize = Math.Clamp(settings.ClaimBatchSize, 1, 100);
        settings.PrintedLedgerRetentionHours = Math.Clamp(settings.PrintedLedgerRetentionHours, 1, 720);
        settings.PrintedLedgerMaxConfirmedRecords = Math.Clamp(settings.PrintedLedgerMaxConfirmedRecords, 100, 100000);
        settings.UnconfirmedLedgerWarningHours = Math.Clamp(settings.UnconfirmedLedgerWarningHours, 1, 720);
        // Drops blank entries, trims the rest and removes case-insensitive duplicates, keeping the
        // first spelling: [" P1 ", "p1", ""] becomes ["P1"].
        settings.AllowedTargets = settings.AllowedTargets.Where(target => !string.IsNullOrWhiteSpace(target)).Select(target => target.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (validateCredentials) settings.Validate();
        return settings;
    }

    /// <summary>
    /// Applies the same numeric ranges and target cleanup as Load, but neither validates nor fills
    /// in a blank bridge name, then overwrites bridge-settings.json.
    /// </summary>
    public void Save()
    {
        if (!ApiBaseUrl.EndsWith('/')) ApiBaseUrl += "/";
        PollSeconds = Math.Clamp(PollSeconds, 2, 60);
        ClaimBatchSize = Math.Clamp(ClaimBatchSize, 1, 100);
        PrintedLedgerRetentionHours = Math.Clamp(PrintedLedgerRetentionHours, 1, 720);
        PrintedLedgerMaxConfirmedRecords = Math.Clamp(PrintedLedgerMaxConfirmedRecords, 100, 100000);
        UnconfirmedLedgerWarningHours = Math.Clamp(UnconfirmedLedgerWarningHours, 1, 720);
        AllowedTargets = AllowedTargets.Where(target => !string.IsNullOrWhiteSpace(target)).Select(target => target.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        var settingsPath = Path.Combine(AppContext.BaseDirectory, "bridge-settings.json");
        var environmentPassword = ReadEnvironment("VALDERIA_PRINTBRIDGE_PASSWORD", string.Empty);
        // Example: the file password is a and the environment password is b, so Password is b.
        // Saving with Password still b keeps writing a, while editing Password to c writes c. With
        // no environment password, Password is always written.
        if (environmentPassword.Length == 0 || Password != environmentPassword) _filePassword = Password;
        var settingsJson = JsonSerializer.SerializeToNode(this)!;
        // The plain Password in the serialized node is replaced by its encrypted form before
        // anything reaches disk. An empty password is stored as an empty string.
        settingsJson[nameof(Password)] = ProtectPassword(_filePassword);
        var json = settingsJson.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(settingsPath, json, System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Launch options can only switch the minimized start on, never off, and change autostart only
    /// when a value is given.
    /// </summary>
    public void ApplyLaunchOptions(BridgeLaunchOptions launchOptions)
    {
        if (launchOptions.StartMinimized) StartMinimizedToTray = true;
        if (launchOptions.StartBridgeOnLaunch.HasValue) StartBridgeOnLaunch = launchOptions.StartBridgeOnLaunch.Value;
    }

    /// <summary>
    /// Throws InvalidOperationException on the first failing rule. Load has already clamped the
    /// numeric fields, so the range checks matter for values edited after loading.
    /// allowMissingCredentials skips only the user name and password check.
    /// </summary>
    public void Validate(bool allowMissingCredentials = false)
    {
        if (string.IsNullOrWhiteSpace(ApiBaseUrl) || !Uri.TryCreate(ApiBaseUrl, UriKind.Absolute, out _))
            throw new InvalidOperationException("Enter a valid API base URL, for example http://192.168.0.174:5157/.");
        if (string.IsNullOrWhiteSpace(BridgeName)) throw new InvalidOperationException("Bridge name is required.");
        if (!allowMissingCredentials && (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Password))) throw new InvalidOperationException("Bridge username and password are required before starting.");
        if (PollSeconds is < 2 or > 60) throw new InvalidOperationException("Poll seconds must be between 2 and 60.");
        if (ClaimBatchSize is < 1 or > 100) throw new InvalidOperationException("Claim batch must be between 1 and 100.");
        if (PrintedLedgerRetentionHours is < 1 or > 720) throw new InvalidOperationException("Printed ledger retention must be between 1 and 720 hours.");
        if (PrintedLedgerMaxConfirmedRecords is < 100 or > 100000) throw new InvalidOperationException("Printed ledger max confirmed records must be between 100 and 100000.");
        if (UnconfirmedLedgerWarningHours is < 1 or > 720) throw new InvalidOperationException("Unconfirmed ledger warning must be between 1 and 720 hours.");
    }

    /// <summary>
    /// Text variables that are unset or whitespace keep the current value; the others are trimmed.
    /// Numbers and booleans that fail to parse are ignored, leaving the file value.
    /// </summary>
    private void ApplyEnvironmentOverrides()
    {
        ApiBaseUrl = ReadEnvironment("VALDERIA_PRINTBRIDGE_API", ApiBaseUrl);
        UserName = ReadEnvironment("VALDERIA_PRINTBRIDGE_USER", UserName);
        Password = ReadEnvironment("VALDERIA_PRINTBRIDGE_PASSWORD", Password);
        BridgeName = ReadEnvironment("VALDERIA_PRINTBRIDGE_NAME", BridgeName);
        DefaultPrinterName = ReadEnvironment("VALDERIA_PRINTBRIDGE_DEFAULT_PRINTER", DefaultPrinterName);
        SpoolFolder = ReadEnvironment("VALDERIA_PRINTBRIDGE_SPOOL", SpoolFolder);

        // Only a positive outlet id replaces the file value. The other numbers are taken as parsed
        // and bounded later by Load.
        if (int.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_OUTLET_ID"), out var outletId) && outletId > 0) OutletId = outletId;
        if (int.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_POLL_SECONDS"), out var pollSeconds)) PollSeconds = pollSeconds;
        if (int.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_BATCH"), out var batch)) ClaimBatchSize = batch;
        if (int.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_LEDGER_RETENTION_HOURS"), out var retentionHours)) PrintedLedgerRetentionHours = retentionHours;
        if (int.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_LEDGER_MAX_CONFIRMED"), out var maxConfirmedRecords)) PrintedLedgerMaxConfirmedRecords = maxConfirmedRecords;
        if (int.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_UNCONFIRMED_WARNING_HOURS"), out var unconfirmedWarningHours)) UnconfirmedLedgerWarningHours = unconfirmedWarningHours;
        if (bool.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_DRYRUN"), out var dryRun)) DryRun = dryRun;
        if (bool.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_AUTOSTART"), out var autoStart)) StartBridgeOnLaunch = autoStart;
        if (bool.TryParse(Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_START_MINIMIZED"), out var startMinimized)) StartMinimizedToTray = startMinimized;

        // A semicolon list replaces the file targets entirely. Trimming and de-duplication happen
        // afterwards in Load, so "A; B;;a" ends up as A and B.
        var allowedTargets = Environment.GetEnvironmentVariable("VALDERIA_PRINTBRIDGE_ALLOWED_TARGETS");
        if (!string.IsNullOrWhiteSpace(allowedTargets))
            AllowedTargets = allowedTargets.Split(';', StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    /// <summary>
    /// Encrypts with ProtectedData for the current user with no extra entropy, so only the same
    /// user account can read it back. The stored form is the prefix followed by Base64.
    /// </summary>
    private static string ProtectPassword(string password)
        => password.Length == 0 ? string.Empty : ProtectedPasswordPrefix + Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));

    /// <summary>
    /// Inverse of ProtectPassword, keyed on the prefix. A value that fails to decode or decrypt
    /// throws, and that makes Load fail.
    /// </summary>
    private static string UnprotectPassword(string password)
        => password.StartsWith(ProtectedPasswordPrefix, StringComparison.Ordinal)
            ? Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(password.Substring(ProtectedPasswordPrefix.Length)), null, DataProtectionScope.CurrentUser))
            : password;

    /// <summary>
    /// Returns the trimmed variable, or the fallback when the variable is unset, empty or
    /// whitespace.
    /// </summary>
    private static string ReadEnvironment(string name, string fallback)
    {
        return string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(name)) ? fallback : Environment.GetEnvironmentVariable(name)!.Trim();
    }
}
