/*
 * Shows a modal dialog that takes the same arguments as MessageBox.Show but puts the text in a
 * read-only text box that can scroll both ways. The window is sized to the measured text and
 * capped at the two factors times the working area of the screen under the cursor. Buttons come
 * from the MessageBoxButtons value. The first becomes the accept button and the last the cancel
 * button, and the result of the clicked button is returned.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Aml.Editor.Util
{
    /// <summary>
    /// A message box for long texts: it grows with its text up to a share of the screen, set by
    /// the two factors, and the text scrolls beyond that.
    /// </summary>
    public static class FlexibleMessageBox
    {
        /// <summary>
        /// Public and mutable, so a change applies to every later call. With a 1080-pixel-high
        /// working area, 0.9 caps the client height at 972 pixels.
        /// </summary>
        public static double MAX_HEIGHT_FACTOR = 0.9;

        /// <summary>
        /// With a 1920-pixel-wide working area, 0.7 caps the client width at 1344 pixels.
        /// </summary>
        public static double MAX_WIDTH_FACTOR = 0.7;

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Lines may end in "\n\r" or "\n"; the text box breaks lines only at "\r\n".
            text = string.Join(Environment.NewLine, text.Split(new[] { "\r\n", "\n\r", "\n", "\r" }, StringSplitOptions.None));

            // The using disposes the form and its controls once ShowDialog has returned.
            using var form = new Form
            {
                Text = caption,
                StartPosition = FormStartPosition.CenterScreen,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false,
                ShowIcon = false,
            };
            var textBox = new TextBox
            {
                Text = text,
                Multiline = true,
                ReadOnly = true,
                WordWrap = false,
                ScrollBars = ScrollBars.Both,
                BorderStyle = BorderStyle.None,
                Dock = DockStyle.Fill,
            };
            var buttonPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                AutoSize = true,
                Padding = new Padding(8),
            };

            // Any other value, such as MessageBoxButtons.OK, gets a single OK button.
            var results = buttons switch
            {
                MessageBoxButtons.OKCancel => new[] { DialogResult.OK, DialogResult.Cancel },
                MessageBoxButtons.AbortRetryIgnore => new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore },
                MessageBoxButtons.YesNoCancel => new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel },
                MessageBoxButtons.YesNo => new[] { DialogResult.Yes, DialogResult.No },
                MessageBoxButtons.RetryCancel => new[] { DialogResult.Retry, DialogResult.Cancel },
                _ => new[] { DialogResult.OK },
            };
            // The panel lays its buttons out from the right, so the last one is added first.
            foreach (var result in Enumerable.Reverse(results))
            {
                // The button text is the enum name, for example "Cancel". Setting DialogResult
                // makes a click close the modal form with that result.
                buttonPanel.Controls.Add(new Button { Text = result.ToString(), DialogResult = result });
            }

            // The last control added is the first entry of results, so for YesNo, Enter gives Yes
            // and Escape gives No. With a single OK button, both keys give OK.
            form.AcceptButton = (IButtonControl)buttonPanel.Controls[buttonPanel.Controls.Count - 1];
            form.CancelButton = (IButtonControl)buttonPanel.Controls[0];

            // The Fill control is added first because WinForms docks from the last added control
            // to the first. The panel and the icon, added later, claim their edges before the text
            // box fills what is left.
            form.Controls.Add(textBox);
            // The aliases Hand, Stop, Exclamation and Asterisk share values with these four, so
            // they match too. None and any other value give no picture.
            var image = icon switch
            {
                MessageBoxIcon.Error => SystemIcons.Error,
                MessageBoxIcon.Question => SystemIcons.Question,
                MessageBoxIcon.Warning => SystemIcons.Warning,
                MessageBoxIcon.Information => SystemIcons.Information,
                _ => null,
            };
            if (image != null)
            {
                form.Controls.Add(new PictureBox { Image = image.ToBitmap(), Dock = DockStyle.Left, Width = image.Width + 16, SizeMode = PictureBoxSizeMode.CenterImage });
            }
            form.Controls.Add(buttonPanel);

            // Uses the screen under the cursor, not the screen of any owner window.
            var screen = Screen.FromPoint(Cursor.Position).WorkingArea;
            var textSize = TextRenderer.MeasureText(text, textBox.Font);
            // Example: text measured at 500×200, a 32-pixel icon and a 47-pixel-high panel give
            // min(596, cap) by min(279, cap). When the text is larger than the cap, the text box
            // scrolls.
            form.ClientSize = new Size(
                Math.Min(textSize.Width + (image?.Width ?? 0) + 64, (int)(screen.Width * MAX_WIDTH_FACTOR)),
                Math.Min(textSize.Height + buttonPanel.PreferredSize.Height + 32, (int)(screen.Height * MAX_HEIGHT_FACTOR)));

            // Closing the window from its title bar returns Cancel.
            return form.ShowDialog();
        }
    }
}
