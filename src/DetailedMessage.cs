using System.Drawing;
using System.Windows.Forms;

namespace LTDClient.Core
{
    /// <summary>
    /// A message with its details below it, in a box the user can read and copy.
    /// </summary>
    public class DetailedMessage : Form
    {
        public enum DMButtons
        {
            OK
        }

        public DetailedMessage(string message, string title, string details, DMButtons buttons, MessageBoxIcon icon)
        {
            Text = title;
            ClientSize = new Size(480, 300);
            var iconBox = new PictureBox { Bounds = new Rectangle(10, 10, 32, 32),
                Image = (icon == MessageBoxIcon.Error ? SystemIcons.Error : icon == MessageBoxIcon.Warning ? SystemIcons.Warning : SystemIcons.Information).ToBitmap() };
            var messageLabel = new Label { Text = message, Bounds = new Rectangle(50, 10, 420, 40) };
            var detailsBox = new TextBox { Text = details, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both,
                Bounds = new Rectangle(10, 55, 460, 200) };
            var ok = new Button { Text = buttons.ToString(), DialogResult = DialogResult.OK, Bounds = new Rectangle(395, 265, 75, 23) };
            Controls.AddRange(new Control[] { iconBox, messageLabel, detailsBox, ok });
            AcceptButton = ok;
        }
    }
}
