/*
 * Builds a fixed-layout window titled with the document's name, with a label showing its path and
 * an OK button that answers Enter and closes with DialogResult.OK; a null document sets both texts
 * to null.
 */
using System.Drawing;
using System.Windows.Forms;
using LTDClient.Core.CustomUrlScheme.WebAPI;

namespace LTDClient.Core.Windows
{
    /// <summary>
    /// Shows which document is about to be signed.
    /// </summary>
    public class SignDataPreviewDlg : Form
    {
        public SignDataPreviewDlg(WebAPIFileInput document)
        {
            ClientSize = new Size(400, 90);
            Text = document?.Name;
            var documentLabel = new Label { Bounds = new Rectangle(10, 10, 380, 40),
                Text = document?.Path };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(315, 57, 75, 23) };
            Controls.AddRange(new Control[] { documentLabel, ok });
            AcceptButton = ok;
        }
    }
}
