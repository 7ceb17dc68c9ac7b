using System.Windows.Forms;

namespace RevitAddinJalvizoTrunking
{
    /// <summary>
    /// Modeless "please wait" notice, shown while the trunking families load; the caller shows it,
    /// refreshes it so that it paints before the blocking work, and closes it.
    /// </summary>
    public class Question : Form
    {
        public Question()
        {
            Name = "Question";
            Text = "Jalvizo Trunking";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new System.Drawing.Size(300, 60);
            Label wait = new Label { Text = "Loading Jalvizo families, please wait...", TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
            wait.SetBounds(10, 10, 280, 40);
            Controls.Add(wait);
        }
    }
}
