using System.Drawing.Drawing2D;

internal sealed class BrandPanel : Panel
{
    public Color FillColor { get; set; } = Color.White;
    public Color FillColor2 { get; set; } = Color.White;
    public Color BorderColor { get; set; } = Color.Gainsboro;
    public bool UseGradient { get; set; }
    public int Radius { get; set; } = 12;

    public BrandPanel()
    {
        // UserPaint with double buffering lets OnPaintBackground draw the whole shape.
        // ResizeRedraw repaints on every size change so the corners follow the new bounds.
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        e.Graphics.Clear(Parent?.BackColor ?? BackColor);
        // Below 2 pixels the path bounds would be zero wide or high, so only the clear is done.
        if (Width < 2 || Height < 2) return;
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        using var path = RoundedRectangle(new Rectangle(0, 0, Width - 1, Height - 1), Radius);
        using Brush fill = UseGradient ? new LinearGradientBrush(ClientRectangle, FillColor, FillColor2, LinearGradientMode.ForwardDiagonal) : new SolidBrush(FillColor);
        using var border = new Pen(BorderColor);
        e.Graphics.FillPath(fill, path);
        e.Graphics.DrawPath(border, path);
    }

    /// <summary>
    /// Returns a new path that the caller must dispose. Arcs run clockwise from the top-left
    /// corner, and AddArc joins consecutive arcs with straight edges.
    /// </summary>
    internal static GraphicsPath RoundedRectangle(Rectangle bounds, int radius)
    {
        // Diameter is clamped to 1..shortest side. Radius 12 on a 100x20 box gives 20, which makes
        // pill ends; radius 0 gives 1.
        var diameter = Math.Max(1, Math.Min(radius * 2, Math.Min(bounds.Width, bounds.Height)));
        var path = new GraphicsPath();
        path.AddArc(bounds.Left, bounds.Top, diameter, diameter, 180, 90);
        path.AddArc(bounds.Right - diameter, bounds.Top, diameter, diameter, 270, 90);
        path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0, 90);
        path.AddArc(bounds.Left, bounds.Bottom - diameter, diameter, diameter, 90, 90);
        path.CloseFigure();
        return path;
    }
}
