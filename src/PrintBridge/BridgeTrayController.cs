using System.Drawing.Printing;

internal sealed class BridgeTrayController : ApplicationContext
{
    private readonly BridgeSettings _settings;
    private readonly BridgeDashboardForm _form;
    private readonly NotifyIcon _tray;
    private PrintBridgeService? _bridge;
    private bool _exiting;

    public BridgeTrayController(BridgeSettings settings)
    {
        _settings = settings;
        _form = new BridgeDashboardForm(settings);
        _ = _form.Handle;
        _form.StartRequested += (_, _) => StartFromDashboard();
        _form.StopRequested += async (_, _) => await StopBridgeAsync();
        _form.SaveRequested += (_, _) => SaveSettings();
        _form.HideToTrayRequested += (_, _) => HideToTray();
        _form.RefreshPrintersRequested += (_, _) => RefreshPrinters();
        _form.FormClosing += (_, e) =>
        {
            if (_exiting || e.CloseReason != CloseReason.UserClosing) return;
            e.Cancel = true;
            HideToTray();
        };

        var menu = new ContextMenuStrip();
        menu.Items.Add("Open dashboard", null, (_, _) => ShowDashboard());
        menu.Items.Add("Exit", null, async (_, _) => await ExitAsync());
        _tray = new NotifyIcon { Icon = SystemIcons.Application, Text = "GaldaNo Print Bridge", ContextMenuStrip = menu, Visible = true };
        _tray.DoubleClick += (_, _) => ShowDashboard();

        if (!settings.StartMinimizedToTray) _form.Show();
        if (!settings.StartBridgeOnLaunch) return;
        try
        {
            settings.Validate();
            StartBridge();
        }
        catch (InvalidOperationException ex)
        {
            _form.SetStatus(ex.Message);
            _form.AddLog("Bridge not started on launch: " + ex.Message);
        }
    }

    private void StartFromDashboard()
    {
        try
        {
            CommitTypedNumbers(_form);
            _form.ApplyToSettings(_settings);
            _settings.Validate();
            _settings.Save();
        }
        catch (InvalidOperationException ex)
        {
            _form.ShowError(ex.Message);
            return;
        }
        StartBridge();
    }

    private static void CommitTypedNumbers(Control parent)
    {
        foreach (Control child in parent.Controls)
        {
            if (child is NumericUpDown box && decimal.TryParse(box.Text, out var typed)) box.Value = Math.Clamp(typed, box.Minimum, box.Maximum);
            CommitTypedNumbers(child);
        }
    }

    private void StartBridge()
    {
        _bridge = new PrintBridgeService(_settings, _form.AddLog, _form.SetStatus);
        _bridge.Start();
        _form.SetRunning(true);
        _form.SetStatus("Running");
    }

    private async Task StopBridgeAsync()
    {
        if (_bridge == null) return;
        var bridge = _bridge;
        _bridge = null;
        await bridge.StopAsync();
        _form.SetRunning(false);
    }

    private void SaveSettings()
    {
        try
        {
            CommitTypedNumbers(_form);
            _form.ApplyToSettings(_settings);
            _settings.Validate(allowMissingCredentials: true);
            _settings.Save();
        }
        catch (InvalidOperationException ex)
        {
            _form.ShowError(ex.Message);
            return;
        }
        _form.SetStatus(_bridge == null ? "Settings saved" : "Running");
        _form.AddLog("Settings saved.");
    }

    private void HideToTray()
    {
        _form.Hide();
        _form.AddLog(_bridge == null ? "Dashboard hidden to the tray." : "Dashboard hidden to the tray; the bridge keeps polling.");
    }

    private void ShowDashboard()
    {
        _form.Show();
        _form.WindowState = FormWindowState.Normal;
        _form.Activate();
    }

    private void RefreshPrinters()
    {
        var printers = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
        _form.SetPrinters(printers);
        _form.AddLog($"{printers.Count} installed printer(s) found.");
    }

    private async Task ExitAsync()
    {
        _exiting = true;
        await StopBridgeAsync();
        _tray.Visible = false;
        _tray.Dispose();
        _form.Close();
        ExitThread();
    }
}
