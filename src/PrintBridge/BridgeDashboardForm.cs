/// <summary>
/// Builds a fixed-layout WinForms dashboard for editing bridge settings, but it runs nothing
/// itself: its buttons only raise parameterless events, and the subscriber reads the fields back
/// through ApplyToSettings and pushes state in through BindSettings, SetRunning, SetStatus,
/// SetPrinters and AddLog. The constructor must build the controls before binding, because
/// BuildSettingsCard sets the numeric ranges that BindSettings writes into. Allowed targets live as
/// free text in a multiline box and become a list only when ApplyToSettings parses them. Every
/// public update method goes through SafeUi, so a worker thread can call it without touching
/// controls directly.
/// </summary>
internal sealed class BridgeDashboardForm : Form
{
    /// <summary>
    /// These events carry no data; a handler that needs the edited values calls ApplyToSettings on
    /// a settings object it owns.
    /// </summary>
    public event EventHandler? StartRequested;
    public event EventHandler? StopRequested;
    public event EventHandler? SaveRequested;
    public event EventHandler? HideToTrayRequested;
    public event EventHandler? RefreshPrintersRequested;

    /// <summary>
    /// Equals the sum of the four root row heights (176 + 790 + 116 + 398 = 1480), so a window
    /// shorter than this makes the auto-scrolling shell scroll vertically.
    /// </summary>
    private const int DashboardContentHeight = 1480;

    /// <summary>
    /// Controls are created at field initialisation so the Build methods, BindSettings and the
    /// public setters all refer to the same instances; each one is placed into the layout exactly
    /// once, during BuildLayout.
    /// </summary>
    private readonly TextBox _apiUrl = new();
    private readonly TextBox _bridgeName = new();
    private readonly TextBox _userName = new();
    private readonly TextBox _password = new();
    private readonly TextBox _defaultPrinter = new();
    private readonly TextBox _allowedTargets = new();
    private readonly TextBox _targetInput = new();
    private readonly TextBox _spoolFolder = new();
    private readonly NumericUpDown _outletId = new();
    private readonly NumericUpDown _pollSeconds = new();
    private readonly NumericUpDown _batchSize = new();
    private readonly CheckBox _dryRun = new();
    private readonly Button _start = new();
    private readonly Button _stop = new();
    private readonly Button _save = new();
    private readonly Label _status = new();
    private readonly Label _printerSummary = new();
    private readonly ListBox _logs = new();
    private readonly ComboBox _printerPicker = new();

    /// <summary>
    /// BuildLayout runs before BindSettings because NumericUpDown throws
    /// ArgumentOutOfRangeException when Value falls outside Minimum..Maximum, and those ranges are
    /// only set while the settings card is built.
    /// </summary>
    public BridgeDashboardForm(BridgeSettings settings)
    {
        Text = "GaldaNo Print Bridge";
        StartPosition = FormStartPosition.CenterScreen;
        MinimumSize = new Size(1160, 860);
        Size = new Size(1220, 900);
        BackColor = Color.FromArgb(232, 245, 242);
        Font = new Font("Segoe UI", 10f);
        Icon = SystemIcons.Application;
        DoubleBuffered = true;
        // Together with the recursive EnableDoubleBuffering call, these styles reduce flicker when
        // the large nested layout repaints during resize and scroll.
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        UpdateStyles();
        BuildLayout();
        BindSettings(settings);
        // Starts in the stopped state, so only START is enabled until the owner reports that the
        // bridge is running.
        SetRunning(false);
        SetStatus("Ready");
    }

    /// <summary>
    /// Puts a fixed-height root table inside a scrolling shell and keeps the table's width clamped
    /// and centred horizontally as the shell resizes.
    /// </summary>
    private void BuildLayout()
    {
        var shell = new Panel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(22),
            BackColor = BackColor,
            AutoScroll = true
        };
        Controls.Add(shell);
        var root = new TableLayoutPanel
        {
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            Width = Math.Min(ClientSize.Width - 44, 1560),
            Height = DashboardContentHeight,
            ColumnCount = 1,
            RowCount = 4,
            Padding = new Padding(0),
            BackColor = BackColor
        };
        // Centres the table horizontally; for example, a shell 1176 wide with a root 1100 wide
        // gives Left = 38, and Math.Max keeps Left at 0 when the root is wider than the shell.
        root.Left = Math.Max(0, (shell.ClientSize.Width - root.Width) / 2);
        root.Top = 0;
        // Subtracting the scrollbar width plus 8 keeps the table from sliding under the vertical
        // scrollbar, and the width is clamped to 1040..1560; with a 1180-wide shell and a 17-pixel
        // scrollbar the width becomes 1155 and Left becomes 12. Below 1040 the table keeps 1040,
        // Left stays 0, and the shell scrolls horizontally.
        shell.Resize += (_, _) =>
        {
            var availableWidth = shell.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 8;
            root.Width = Math.Max(1040, Math.Min(availableWidth, 1560));
            root.Height = DashboardContentHeight;
            root.Left = Math.Max(0, (shell.ClientSize.Width - root.Width) / 2);
        };
        // Absolute heights for hero, settings, printers and log; changing any of them means
        // updating DashboardContentHeight to match.
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 176));
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 790));
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 116));
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 398));
        shell.Controls.Add(root);
        root.Controls.Add(BuildHero(), 0, 0);
        root.Controls.Add(BuildSettingsCard(), 0, 1);
        root.Controls.Add(BuildPrinterCard(), 0, 2);
        root.Controls.Add(BuildLogCard(), 0, 3);
        // Runs after every card has been added so the whole tree gets the flag; controls added
        // later would not get it.
        EnableDoubleBuffering(this);
    }

    /// <summary>
    /// DoubleBuffered is protected on Control, so reflection sets it on each control and recurses
    /// into its children; if the property lookup returns null, the null-conditional call silently
    /// does nothing.
    /// </summary>
    private static void EnableDoubleBuffering(Control control)
    {
        typeof(Control)
            .GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?
            .SetValue(control, true, null);

        foreach (Control child in control.Controls)
        {
            EnableDoubleBuffering(child);
        }
    }

    /// <summary>
    /// The hero is a three-column table: a fixed 94-pixel badge, text that takes the remaining
    /// width, and a fixed 250-pixel status pill.
    /// </summary>
    private Control BuildHero()
    {
        var hero = SolidCard(Color.FromArgb(5, 77, 72));
        hero.Padding = new Padding(28, 22, 28, 22);
        var badge = new Label
        {
            Text = "ZB",
            ForeColor = Color.White,
            BackColor = Color.FromArgb(21, 153, 131),
            Font = new Font(Font.FontFamily, 15, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleCenter,
            Dock = DockStyle.Fill,
            Margin = new Padding(0, 10, 20, 10)
        };
        var title = new Label
        {
            Text = "GaldaNo Print Bridge",
            ForeColor = Color.White,
            Font = new Font(Font.FontFamily, 23, FontStyle.Bold),
            Dock = DockStyle.Top,
            Height = 44,
            AutoEllipsis = true,
            BackColor = hero.BackColor
        };
        var subtitle = new Label
        {
            Text = "Receipt, KOT, kitchen and counter printers stay online from this Windows machine.",
            ForeColor = Color.FromArgb(216, 255, 248),
            Font = new Font(Font.FontFamily, 10.5f, FontStyle.Bold),
            Dock = DockStyle.Top,
            Height = 26,
            AutoEllipsis = true,
            BackColor = hero.BackColor
        };
        var tray = new Label
        {
            Text = "Runs in the tray. Keeps polling even when this dashboard is closed.",
            ForeColor = Color.FromArgb(185, 234, 226),
            Font = new Font(Font.FontFamily, 8.8f),
            Dock = DockStyle.Top,
            Height = 24,
            AutoEllipsis = true,
            BackColor = hero.BackColor
        };
        // Only the status label's look is set here; SetStatus later changes just its text and
        // background.
        _status.ForeColor = Color.White;
        _status.BackColor = Color.FromArgb(20, 148, 126);
        _status.TextAlign = ContentAlignment.MiddleCenter;
        _status.Font = new Font(Font.FontFamily, 11.5f, FontStyle.Bold);
        _status.Dock = DockStyle.Fill;
        _status.Margin = new Padding(24, 28, 4, 36);
        var text = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = hero.BackColor,
            Padding = new Padding(0, 18, 0, 0)
        };
        // Top-docked controls added later are docked first and sit higher, so adding tray,
        // subtitle, then title shows them as title, subtitle, tray.
        text.Controls.Add(tray);
        text.Controls.Add(subtitle);
        text.Controls.Add(title);
        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            BackColor = hero.BackColor,
            ColumnCount = 3,
            RowCount = 1
        };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 94));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 250));
        layout.Controls.Add(badge, 0, 0);
        layout.Controls.Add(text, 1, 0);
        layout.Controls.Add(_status, 2, 0);
        hero.Controls.Add(layout);
        return hero;
    }

    /// <summary>
    /// Four stacked rows: heading, field grid, allowed-targets panel, and the action footer.
    /// </summary>
    private Control BuildSettingsCard()
    {
        var card = SolidCard(Color.White);
        card.Padding = new Padding(24);
        var content = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 4,
            BackColor = Color.White
        };
        content.RowStyles.Add(new RowStyle(SizeType.Absolute, 60));
        content.RowStyles.Add(new RowStyle(SizeType.Absolute, 250));
        content.RowStyles.Add(new RowStyle(SizeType.Absolute, 330));
        content.RowStyles.Add(new RowStyle(SizeType.Absolute, 72));
        var heading = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(0, 2, 0, 0) };
        var title = new Label
        {
            Text = "Bridge Configuration",
            Dock = DockStyle.Top,
            Height = 30,
            ForeColor = Color.FromArgb(9, 28, 39),
            Font = new Font(Font.FontFamily, 13.5f, FontStyle.Bold)
        };
        var subtitle = new Label
        {
            Text = "Connect this Windows machine to your GaldaNo API and printer queues.",
            Dock = DockStyle.Top,
            Height = 24,
            ForeColor = Color.FromArgb(92, 108, 125),
            Font = new Font(Font.FontFamily, 9, FontStyle.Bold)
        };
        // Added in reverse visual order so the title docks above the subtitle.
        heading.Controls.Add(subtitle);
        heading.Controls.Add(title);
        content.Controls.Add(heading, 0, 0);
        var grid = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 4,
            BackColor = Color.White,
            Margin = new Padding(0)
        };
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 62));
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 62));
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 62));
        grid.RowStyles.Add(new RowStyle(SizeType.Absolute, 64));
        // AddLabeled takes column, row and span, in that order; each field sits in its own
        // captioned host panel.
        AddLabeled(grid, "API base URL", _apiUrl, 0, 0, 1);
        AddLabeled(grid, "Bridge name", _bridgeName, 1, 0, 1);
        AddLabeled(grid, "Username", _userName, 0, 1, 1);
        // Masks the typed password on screen only; ApplyToSettings still copies the raw text
        // without trimming.
        _password.UseSystemPasswordChar = true;
        AddLabeled(grid, "Password", _password, 1, 1, 1);
        // Zero is the "no outlet" value: ApplyToSettings maps 0 back to a null OutletId.
        _outletId.Maximum = 999999;
        AddLabeled(grid, "Outlet id", _outletId, 0, 2, 1);
        AddLabeled(grid, "Default printer", _defaultPrinter, 1, 2, 1);
        // These ranges bound what BindSettings may write: a stored PollSeconds outside 2..60 or a
        // ClaimBatchSize outside 1..100 makes the assignment throw.
        _pollSeconds.Minimum = 2;
        _pollSeconds.Maximum = 60;
        _batchSize.Minimum = 1;
        _batchSize.Maximum = 100;
        var runData = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 3,
            RowCount = 1,
            BackColor = Color.White,
            Margin = new Padding(0)
        };
        runData.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 24));
        runData.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 24));
        runData.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 52));
        AddLabeled(runData, "Poll seconds", _pollSeconds, 0, 0, 1);
        AddLabeled(runData, "Claim batch", _batchSize, 1, 0, 1);
        AddLabeled(runData, "Spool folder", _spoolFolder, 2, 0, 1);
        // The run-data row spans both grid columns, so poll seconds, batch size and spool folder
        // split the full width 24/24/52 percent.
        grid.Controls.Add(runData, 0, 3);
        grid.SetColumnSpan(runData, 2);
        content.Controls.Add(grid, 0, 1);
        content.Controls.Add(BuildAllowedTargetsCard(), 0, 2);
        _dryRun.Text = "Dry run only";
        _dryRun.AutoSize = true;
        _dryRun.Font = new Font(Font.FontFamily, 10.2f, FontStyle.Bold);
        _dryRun.ForeColor = Color.FromArgb(8, 74, 64);
        var dryRunHost = new Panel
        {
            Dock = DockStyle.Left,
            Width = 240,
            Padding = new Padding(2, 19, 8, 0),
            BackColor = Color.White
        };
        dryRunHost.Controls.Add(_dryRun);
        _start.Text = "START BRIDGE";
        _stop.Text = "STOP";
        _save.Text = "SAVE SETTINGS";
        var hide = ActionButton("HIDE TO TRAY", Color.White, Color.FromArgb(28, 37, 48));
        // The buttons only raise events; enabling or disabling START and STOP is left to
        // SetRunning, which the owner calls.
        _start.Click += (_, _) => StartRequested?.Invoke(this, EventArgs.Empty);
        _stop.Click += (_, _) => StopRequested?.Invoke(this, EventArgs.Empty);
        _save.Click += (_, _) => SaveRequested?.Invoke(this, EventArgs.Empty);
        hide.Click += (_, _) => HideToTrayRequested?.Invoke(this, EventArgs.Empty);
        StylePrimary(_start);
        StyleSecondary(_stop);
        StyleSecondary(_save);
        var footerHost = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = Color.White,
            Padding = new Padding(0, 6, 0, 0)
        };
        // With right-to-left flow the first control added sits at the far right, so reading left
        // to right the order is START, STOP, SAVE, HIDE TO TRAY.
        var footer = new FlowLayoutPanel
        {
            Dock = DockStyle.Right,
            Width = 720,
            FlowDirection = FlowDirection.RightToLeft,
            WrapContents = false,
            Padding = new Padding(0, 8, 0, 0),
            BackColor = Color.White
        };
        footer.Controls.Add(hide);
        footer.Controls.Add(_save);
        footer.Controls.Add(_stop);
        footer.Controls.Add(_start);
        footerHost.Controls.Add(footer);
        // Added after the right-docked footer so the dry-run checkbox takes the left edge and the
        // buttons stay right-aligned.
        footerHost.Controls.Add(dryRunHost);
        content.Controls.Add(footerHost, 0, 3);
        card.Controls.Add(content);
        return card;
    }

    /// <summary>
    /// Builds the editor for the allowed-target list: a single-line input with add, add-selected
    /// and clear buttons that feed the multiline box, which ApplyToSettings later parses.
    /// </summary>
    private Control BuildAllowedTargetsCard()
    {
        var card = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = Color.FromArgb(239, 251, 248),
            Padding = new Padding(20, 16, 20, 18),
            Margin = new Padding(0, 12, 0, 10)
        };
        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 7,
            BackColor = card.BackColor
        };
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 42));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 54));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        var title = new Label
        {
            Dock = DockStyle.Fill,
            Text = "Allowed print targets",
            ForeColor = Color.FromArgb(0, 89, 78),
            Font = new Font(Font.FontFamily, 12f, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleLeft
        };
        var help = new Label
        {
            Dock = DockStyle.Fill,
            Text = "Leave this empty to allow all print routes. Add exact printer or route target names only when this bridge should print selected jobs.",
            ForeColor = Color.FromArgb(70, 91, 108),
            Font = new Font(Font.FontFamily, 9.2f),
            TextAlign = ContentAlignment.TopLeft
        };
        var helpLabel = new Label
        {
            Text = "Target / printer queue name",
            Dock = DockStyle.Fill,
            ForeColor = Color.FromArgb(0, 89, 78),
            Font = new Font(Font.FontFamily, 8.8f, FontStyle.Bold),
            TextAlign = ContentAlignment.BottomLeft
        };
        var quickRow = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.LeftToRight,
            WrapContents = false,
            BackColor = card.BackColor,
            Padding = new Padding(0, 6, 0, 6)
        };
        var inputRow = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 1,
            BackColor = card.BackColor,
            Margin = new Padding(0)
        };
        inputRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        _targetInput.Dock = DockStyle.Fill;
        _targetInput.Font = new Font(Font.FontFamily, 10.5f);
        _targetInput.ForeColor = Color.FromArgb(17, 27, 39);
        _targetInput.BackColor = Color.White;
        _targetInput.PlaceholderText = "Type target/printer name, e.g. Main-Kitchen";
        // Enter adds the typed target, the same as the ADD TARGET button; SuppressKeyPress stops
        // the text box from handling the key any further.
        _targetInput.KeyDown += (_, args) =>
        {
            if (args.KeyCode == Keys.Enter)
            {
                AppendAllowedTarget(_targetInput.Text);
                args.SuppressKeyPress = true;
            }
        };
        inputRow.Controls.Add(_targetInput, 0, 0);
        var add = ActionButton("ADD TARGET", Color.FromArgb(6, 92, 50), Color.White);
        add.Width = 150;
        add.Margin = new Padding(0, 0, 10, 0);
        add.Click += (_, _) => AppendAllowedTarget(_targetInput.Text);
        var addSelected = ActionButton("ADD SELECTED", Color.White, Color.FromArgb(6, 92, 50));
        addSelected.Width = 166;
        addSelected.Margin = new Padding(0, 0, 10, 0);
        // Does nothing when no detected printer is selected; AppendAllowedTarget also clears the
        // typed input in this path.
        addSelected.Click += (_, _) =>
        {
            if (_printerPicker.SelectedItem is string printerName)
                AppendAllowedTarget(printerName);
        };
        var clear = ActionButton("CLEAR LIST", Color.White, Color.FromArgb(202, 58, 21));
        clear.Width = 132;
        clear.Margin = new Padding(0);
        // Only empties the text box; the saved settings keep their targets until ApplyToSettings
        // runs again.
        clear.Click += (_, _) => _allowedTargets.Clear();
        quickRow.Controls.Add(add);
        quickRow.Controls.Add(addSelected);
        quickRow.Controls.Add(clear);
        var examples = new Label
        {
            Text = "Examples: Main-Kitchen, Counter1-Receipt, Counter2-Receipt. One target per line.",
            Dock = DockStyle.Fill,
            ForeColor = Color.FromArgb(7, 90, 75),
            Font = new Font(Font.FontFamily, 9f, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleLeft
        };
        // The box stays freely editable, so it can hold semicolons, blank lines or duplicates; the
        // parsers in ApplyToSettings and AppendAllowedTarget split on CR, LF and ';' and trim each
        // entry.
        _allowedTargets.Multiline = true;
        _allowedTargets.ScrollBars = ScrollBars.Vertical;
        _allowedTargets.Dock = DockStyle.Fill;
        _allowedTargets.Font = new Font(Font.FontFamily, 9.8f);
        _allowedTargets.ForeColor = Color.FromArgb(17, 27, 39);
        _allowedTargets.BackColor = Color.White;
        _allowedTargets.PlaceholderText = "Added targets appear here, one per line.";
        layout.Controls.Add(title, 0, 0);
        layout.Controls.Add(help, 0, 1);
        layout.Controls.Add(helpLabel, 0, 2);
        layout.Controls.Add(inputRow, 0, 3);
        layout.Controls.Add(quickRow, 0, 4);
        layout.Controls.Add(examples, 0, 5);
        layout.Controls.Add(_allowedTargets, 0, 6);
        card.Controls.Add(layout);
        return card;
    }

    /// <summary>
    /// One row holding the detection summary, the printer picker (a drop-down list that allows no
    /// free typing), and a refresh button that asks the owner to re-enumerate printers.
    /// </summary>
    private Control BuildPrinterCard()
    {
        var card = SolidCard(Color.FromArgb(235, 250, 247));
        card.Padding = new Padding(22, 18, 22, 18);
        _printerSummary.Text = "Detect local Windows printers used by this bridge.";
        _printerSummary.Dock = DockStyle.Fill;
        _printerSummary.ForeColor = Color.FromArgb(6, 67, 61);
        _printerSummary.Font = new Font(Font.FontFamily, 11.5f, FontStyle.Bold);
        _printerSummary.TextAlign = ContentAlignment.MiddleLeft;
        _printerPicker.Dock = DockStyle.Fill;
        _printerPicker.DropDownStyle = ComboBoxStyle.DropDownList;
        _printerPicker.Font = new Font(Font.FontFamily, 10.5f);
        _printerPicker.Margin = new Padding(14, 12, 8, 12);
        // Picking a printer overwrites the Default printer field; the guard skips null and
        // whitespace entries, including the null selection left after the item list is cleared.
        _printerPicker.SelectedIndexChanged += (_, _) =>
        {
            if (_printerPicker.SelectedItem is string printerName && !string.IsNullOrWhiteSpace(printerName))
            {
                _defaultPrinter.Text = printerName;
            }
        };
        var refresh = ActionButton("REFRESH PRINTERS", Color.White, Color.FromArgb(8, 92, 84));
        refresh.Dock = DockStyle.Fill;
        refresh.Margin = new Padding(8, 6, 0, 6);
        refresh.Click += (_, _) => RefreshPrintersRequested?.Invoke(this, EventArgs.Empty);
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 1, BackColor = Color.Transparent };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 430));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 220));
        layout.Controls.Add(_printerSummary, 0, 0);
        layout.Controls.Add(_printerPicker, 1, 0);
        layout.Controls.Add(refresh, 2, 0);
        card.Controls.Add(layout);
        return card;
    }

    /// <summary>
    /// The list is added before the title, so the later-added title docks at the top and the list
    /// fills the space below it.
    /// </summary>
    private Control BuildLogCard()
    {
        var card = SolidCard(Color.White);
        card.Padding = new Padding(18);
        var title = new Label { Text = "Live activity", Font = new Font(Font.FontFamily, 14, FontStyle.Bold), Dock = DockStyle.Top, Height = 38, ForeColor = Color.FromArgb(11, 34, 45) };
        _logs.Dock = DockStyle.Fill;
        _logs.BorderStyle = BorderStyle.None;
        _logs.Font = new Font("Consolas", 9.8f);
        _logs.BackColor = Color.FromArgb(250, 252, 252);
        _logs.ForeColor = Color.FromArgb(18, 31, 42);
        card.Controls.Add(_logs);
        card.Controls.Add(title);
        return card;
    }

    /// <summary>
    /// Copies settings into the controls: targets are joined one per line and a null OutletId shows
    /// as 0. Numeric values must already fit the ranges set in BuildSettingsCard.
    /// </summary>
    public void BindSettings(BridgeSettings settings)
    {
        _apiUrl.Text = settings.ApiBaseUrl;
        _bridgeName.Text = settings.BridgeName;
        _userName.Text = settings.UserName;
        _password.Text = settings.Password;
        _defaultPrinter.Text = settings.DefaultPrinterName;
        _allowedTargets.Text = string.Join(Environment.NewLine, settings.AllowedTargets);
        _spoolFolder.Text = settings.SpoolFolder;
        _outletId.Value = settings.OutletId ?? 0;
        _pollSeconds.Value = settings.PollSeconds;
        _batchSize.Value = settings.ClaimBatchSize;
        _dryRun.Checked = settings.DryRun;
    }

    /// <summary>
    /// Writes the controls back into settings. Text fields are trimmed except the password, and
    /// OutletId 0 becomes null.
    /// </summary>
    public void ApplyToSettings(BridgeSettings settings)
    {
        settings.ApiBaseUrl = _apiUrl.Text.Trim();
        settings.BridgeName = _bridgeName.Text.Trim();
        settings.UserName = _userName.Text.Trim();
        settings.Password = _password.Text;
        settings.DefaultPrinterName = _defaultPrinter.Text.Trim();
        settings.SpoolFolder = _spoolFolder.Text.Trim();
        settings.OutletId = _outletId.Value > 0 ? (int)_outletId.Value : null;
        settings.PollSeconds = (int)_pollSeconds.Value;
        settings.ClaimBatchSize = (int)_batchSize.Value;
        settings.DryRun = _dryRun.Checked;
        // Splits on CR, LF and ';', trims, and drops empties and case-insensitive duplicates,
        // keeping the first spelling; "Main-Kitchen\r\n main-kitchen ;Counter1" yields
        // ["Main-Kitchen", "Counter1"].
        settings.AllowedTargets = _allowedTargets.Text
            .Split(['\r', '\n', ';'], StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).Where(t => t.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Adds one target to the box and rewrites the whole text one entry per line, so any ';'
    /// separators become line breaks. Only the new value is checked against the existing entries,
    /// case-insensitively; earlier duplicates stay as they are. The input box is cleared even when
    /// the target was already present.
    /// </summary>
    private void AppendAllowedTarget(string? value)
    {
        var target = value?.Trim();
        if (string.IsNullOrWhiteSpace(target))
        {
            ShowError("Enter a target name or select a detected printer first.");
            return;
        }
        var existing = _allowedTargets.Text
            .Split(['\r', '\n', ';'], StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).Where(t => t.Length > 0)
            .ToList();
        if (!existing.Contains(target, StringComparer.OrdinalIgnoreCase))
            existing.Add(target);
        _allowedTargets.Text = string.Join(Environment.NewLine, existing);
        _targetInput.Clear();
    }

    /// <summary>
    /// Replaces the picker items with the given names and updates the summary, in one marshalled
    /// call.
    /// </summary>
    public void SetPrinters(List<string> printers)
    {
        SafeUi(() =>
        {
            _printerPicker.Items.Clear();
            foreach (var printer in printers)
            {
                _printerPicker.Items.Add(printer);
            }
            // Zero printers gives a fixed message; otherwise, for example, 3 printers reads "3
            // local printer(s) detected on" followed by the machine name.
            _printerSummary.Text = printers.Count == 0
                ? "No local Windows printers detected."
                : $"{printers.Count} local printer(s) detected on {Environment.MachineName}.";
        });
    }

    /// <summary>
    /// Keeps START and STOP mutually exclusive: exactly one of them is enabled.
    /// </summary>
    public void SetRunning(bool running)
    {
        SafeUi(() =>
        {
            _start.Enabled = !running;
            _stop.Enabled = running;
        });
    }

    /// <summary>
    /// Displays the status in upper case and chooses the colour by case-insensitive keyword checks,
    /// taken in order: "Running" gives green, then "Confirm" amber, then "Error" or "required" red,
    /// and anything else teal. The first match wins, so "Running, confirm printer" stays green.
    /// </summary>
    public void SetStatus(string status)
    {
        SafeUi(() =>
        {
            _status.Text = status.ToUpperInvariant();
            _status.BackColor = status.Contains("Running", StringComparison.OrdinalIgnoreCase)
                ? Color.FromArgb(28, 157, 108)
                : status.Contains("Confirm", StringComparison.OrdinalIgnoreCase)
                    ? Color.FromArgb(210, 128, 25)
                : status.Contains("Error", StringComparison.OrdinalIgnoreCase) || status.Contains("required", StringComparison.OrdinalIgnoreCase)
                    ? Color.FromArgb(202, 58, 21)
                    : Color.FromArgb(16, 130, 113);
        });
    }

    /// <summary>
    /// Newest entries go at the top; once the list passes 300 items, the oldest are removed from
    /// the bottom.
    /// </summary>
    public void AddLog(string message)
    {
        SafeUi(() =>
        {
            // The timestamp uses local time at the moment the action runs on the UI thread, not
            // when AddLog was called.
            _logs.Items.Insert(0, $"[{DateTime.Now:HH:mm:ss}] {message}");
            while (_logs.Items.Count > 300)
            {
                _logs.Items.RemoveAt(_logs.Items.Count - 1);
            }
        });
    }

    /// <summary>
    /// Shows a modal warning owned by this form; when called off the UI thread it is queued, so the
    /// caller returns before the box is closed.
    /// </summary>
    public void ShowError(string message)
    {
        SafeUi(() =>
        {
            MessageBox.Show(this, message, "GaldaNo Print Bridge", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        });
    }

    public void ShowInfo(string message)
    {
        SafeUi(() =>
        {
            MessageBox.Show(this, message, "GaldaNo Print Bridge", MessageBoxButtons.OK, MessageBoxIcon.Information);
        });
    }

    /// <summary>
    /// Drops the action once the form is disposed. Off the UI thread it is posted with BeginInvoke
    /// and not awaited, and on the UI thread it runs inline, so queued updates run in call order
    /// but asynchronously.
    /// </summary>
    private void SafeUi(Action action)
    {
        if (IsDisposed)
        {
            return;
        }
        if (InvokeRequired)
        {
            BeginInvoke(action);
            return;
        }
        action();
    }

    /// <summary>
    /// Each card fills its layout cell, and the 14-pixel bottom margin spaces it from the next
    /// card.
    /// </summary>
    private static Panel SolidCard(Color color)
        => new()
        {
            BackColor = color,
            Dock = DockStyle.Fill,
            Margin = new Padding(0, 0, 0, 14)
        };

    private static BrandPanel RoundedPanel(Color color, Color? accent = null)
        => new()
        {
            FillColor = color,
            FillColor2 = accent ?? color,
            BorderColor = accent.HasValue ? Color.FromArgb(185, 221, 215) : Color.FromArgb(220, 234, 231),
            UseGradient = accent.HasValue,
            Radius = 18,
            Dock = DockStyle.Fill,
            Margin = new Padding(0, 0, 0, 14)
        };

    /// <summary>
    /// Wraps a control in a padded host with an upper-case caption docked above it, and places the
    /// host at the given cell and span. The control's own font, colours and docking are overwritten
    /// here.
    /// </summary>
    private void AddLabeled(TableLayoutPanel grid, string label, Control control, int column, int row, int span)
    {
        var host = new Panel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(8, 5, 8, 5),
            BackColor = Color.White
        };
        var caption = new Label
        {
            Text = label.ToUpperInvariant(),
            Dock = DockStyle.Top,
            Height = 18,
            ForeColor = Color.FromArgb(0, 107, 91),
            Font = new Font(Font.FontFamily, 7.8f, FontStyle.Bold)
        };
        control.Font = new Font(Font.FontFamily, 10.5f);
        control.ForeColor = Color.FromArgb(17, 27, 39);
        control.BackColor = Color.FromArgb(248, 252, 251);
        control.Dock = DockStyle.Fill;
        host.Controls.Add(control);
        // Adding the caption after the control makes it dock first, at the top, and the Fill
        // control takes the rest.
        host.Controls.Add(caption);
        grid.Controls.Add(host, column, row);
        grid.SetColumnSpan(host, span);
    }

    /// <summary>
    /// Creates a branded flat button whose hover and border colours depend on whether the fill is
    /// white. The default width comes from text length: "HIDE TO TRAY" has 12 characters and gets
    /// 150, "REFRESH PRINTERS" has 16 and gets 174; several callers then set their own width.
    /// </summary>
    private static Button ActionButton(string text, Color back, Color fore)
        => new BrandButton
        {
            Text = text,
            FillColor = back,
            FillHoverColor = back == Color.White ? Color.FromArgb(241, 250, 248) : Color.FromArgb(8, 111, 67),
            BorderColor = back == Color.White ? Color.FromArgb(7, 93, 62) : back,
            BackColor = back,
            ForeColor = fore,
            FlatStyle = FlatStyle.Flat,
            Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
            Height = 42,
            Width = text.Length > 12 ? 174 : 150,
            MinimumSize = new Size(128, 40),
            Margin = new Padding(8, 6, 0, 6),
            Cursor = Cursors.Hand
        };

    /// <summary>
    /// Sets the standard Button colours and also the brand colours when the button is a
    /// BrandButton; _start is created as a plain Button, so only the standard properties affect it.
    /// </summary>
    private static void StylePrimary(Button button)
    {
        button.BackColor = Color.FromArgb(6, 92, 50);
        button.ForeColor = Color.White;
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderSize = 0;
        button.Width = 170;
        button.Height = 42;
        if (button is BrandButton brand)
        {
            brand.FillColor = Color.FromArgb(6, 92, 50);
            brand.FillHoverColor = Color.FromArgb(8, 118, 68);
            brand.BorderColor = Color.FromArgb(6, 92, 50);
        }
    }

    /// <summary>
    /// SAVE gets a 170-pixel width to match START, and every other secondary button gets 135.
    /// </summary>
    private static void StyleSecondary(Button button)
    {
        button.BackColor = Color.White;
        button.ForeColor = Color.FromArgb(6, 92, 50);
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderColor = Color.FromArgb(6, 92, 50);
        button.FlatAppearance.BorderSize = 1;
        button.Width = button.Text.Contains("SAVE", StringComparison.OrdinalIgnoreCase) ? 170 : 135;
        button.Height = 42;
        if (button is BrandButton brand)
        {
            brand.FillColor = Color.White;
            brand.FillHoverColor = Color.FromArgb(241, 250, 248);
            brand.BorderColor = Color.FromArgb(6, 92, 50);
        }
    }

}
