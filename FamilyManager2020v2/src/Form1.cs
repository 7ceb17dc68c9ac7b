using System.Windows.Forms;

namespace FamilyManager2020v2
{
    /// <summary>
    /// The small window that ExtCmd2.AutoClosingMessageBox shows, under the title it searches for.
    /// </summary>
    public class Form1 : Form
    {
        public Form1()
        {
            Text = "Placing family instance";
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(200, 40);
        }
    }
}
