internal static class TextBoxPlaceholder
{
    extension(TextBox box)
    {
        public string PlaceholderText
        {
            get => box.Controls.OfType<Label>().FirstOrDefault()?.Text ?? string.Empty;
            set
            {
                var hint = box.Controls.OfType<Label>().FirstOrDefault();
                if (hint == null)
                {
                    hint = new Label { AutoSize = true, Location = new Point(2, 2), ForeColor = Color.Gray, Cursor = Cursors.IBeam };
                    void Update()
                    {
                        hint.BackColor = box.BackColor;
                        hint.Visible = box.TextLength == 0 && !box.Focused;
                    }
                    hint.Click += (_, _) => box.Focus();
                    box.TextChanged += (_, _) => Update();
                    box.GotFocus += (_, _) => Update();
                    box.LostFocus += (_, _) => Update();
                    box.Controls.Add(hint);
                    Update();
                }
                hint.Text = value;
            }
        }
    }
}
