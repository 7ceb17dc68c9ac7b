using System.Windows.Forms;

namespace RevitAddinJalvizoTrunking
{
    /// <summary>
    /// Asks the question passed in, with Yes, No and a "don't ask again" box. ret holds "Yes" or
    /// "No", with "-NoPrompt" added when the box is ticked.
    /// </summary>
    public class Quest : Form
    {
        public string ret = "";
        private readonly CheckBox noPrompt = new CheckBox();

        public Quest(string question)
        {
            Name = "Quest";
            Text = "Question.";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(320, 130);
            Label text = new Label { Text = question };
            text.SetBounds(10, 10, 300, 50);
            noPrompt.Text = "Don't Show this again.";
            noPrompt.SetBounds(10, 64, 300, 22);
            Button yes = new Button { Text = "Yes", DialogResult = DialogResult.Yes };
            yes.SetBounds(154, 94, 75, 28);
            Button no = new Button { Text = "No", DialogResult = DialogResult.No };
            no.SetBounds(235, 94, 75, 28);
            Controls.AddRange(new Control[] { text, noPrompt, yes, no });
            AcceptButton = yes;
            CancelButton = no;
            FormClosed += (s, e) => ret = (DialogResult == DialogResult.Yes ? "Yes" : "No") + (noPrompt.Checked ? "-NoPrompt" : "");
        }
    }
}
