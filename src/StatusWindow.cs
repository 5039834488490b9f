using System.Drawing;
using System.Windows.Forms;

namespace ImportObjectsAndLinksFromSpreadsheetAddIn
{
    /// <summary>
    /// A small window with a progress bar, shown while the import runs.
    /// </summary>
    public class StatusWindow : Form
    {
        private readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Fill };

        public StatusWindow(string title)
        {
            Text = title;
            ClientSize = new Size(360, 40);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(progressBar);
        }

        /// <summary>
        /// Sets the progress bar (0 to 100) and repaints at once: the import runs on this thread,
        /// so no message loop paints the window meanwhile.
        /// </summary>
        public void UpdateProgress(int percent)
        {
            progressBar.Value = percent;
            Refresh();
        }
    }
}
