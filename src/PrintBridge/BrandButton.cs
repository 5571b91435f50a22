using System.Drawing.Drawing2D;

/// <summary>
/// Owner-drawn button with a rounded outline. The hover flag only changes the fill, and it is
/// ignored while the button is disabled.
/// </summary>
internal sealed class BrandButton : Button
{
    private bool _hover;

    public Color FillColor { get; set; } = Color.White;
    public Color FillHoverColor { get; set; } = Color.WhiteSmoke;
    public Color BorderColor { get; set; } = Color.Gray;

    protected override void OnMouseEnter(EventArgs e)
    {
        _hover = true;
        Invalidate();
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        _hover = false;
        Invalidate();
        base.OnMouseLeave(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        // Clearing to the parent's colour lets the corners outside the rounded path match the
        // surface behind the button.
        e.Graphics.Clear(Parent?.BackColor ?? BackColor);
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        // Width-1 and Height-1 keep the right and bottom border strokes inside the client area.
        using var path = BrandPanel.RoundedRectangle(new Rectangle(0, 0, Width - 1, Height - 1), 8);
        using var fill = new SolidBrush(_hover && Enabled ? FillHoverColor : FillColor);
        using var border = new Pen(BorderColor);
        e.Graphics.FillPath(fill, path);
        e.Graphics.DrawPath(border, path);
        TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : Color.Gray,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
    }
}
