using System.Windows.Forms;

namespace LTDClient.Core
{
    /// <summary>
    /// A form that can show that it is waiting for work in the background: a text and a progress
    /// bar at its bottom, and the wait cursor.
    /// </summary>
    public class FormWithWait : Form
    {
        private Label waitLabel;
        private ProgressBar waitProgressBar;

        public void BeginWaiting(string text, bool indeterminateProgress)
        {
            if (waitLabel == null)
            {
                waitProgressBar = new ProgressBar { Dock = DockStyle.Bottom };
                waitLabel = new Label { Dock = DockStyle.Bottom };
                Controls.Add(waitLabel);
                Controls.Add(waitProgressBar);
            }
            waitLabel.Text = text;
            waitProgressBar.Style = indeterminateProgress ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
            waitLabel.Visible = waitProgressBar.Visible = true;
            UseWaitCursor = true;
        }

        public void EndWaiting()
        {
            if (waitLabel != null)
            {
                waitLabel.Visible = waitProgressBar.Visible = false;
            }
            UseWaitCursor = false;
        }
    }
}
