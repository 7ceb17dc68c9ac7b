using System;
using System.Windows.Forms;

namespace FamilyManager2020v2
{
    /// <summary>
    /// Lists the family's types (MyVars1.singleton.Types). OK puts the chosen type's name into
    /// MyVars1.singleton.name; Cancel leaves it empty. It launches no command, so CommandToLaunch
    /// stays "" and LoadHelper's loop ends when it closes.
    /// </summary>
    public class DialogTest : Form
    {
        private readonly ListBox typeList = new ListBox();

        public string CommandToLaunch { get; private set; }

        public DialogTest(Autodesk.Revit.UI.UIApplication uiApp)
        {
            Name = "DialogTest";
            Text = "Select Type";
            CommandToLaunch = "";
            StartPosition = FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new System.Drawing.Size(260, 300);
            typeList.SetBounds(10, 10, 240, 240);
            typeList.Items.AddRange(MyVars1.singleton.Types.ToArray());
            if (typeList.Items.Count > 0) typeList.SelectedIndex = 0;
            typeList.DoubleClick += (s, e) => DialogResult = DialogResult.OK;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.SetBounds(94, 260, 75, 28);
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            cancel.SetBounds(175, 260, 75, 28);
            Controls.AddRange(new Control[] { typeList, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            FormClosed += (s, e) => MyVars1.singleton.name = DialogResult == DialogResult.OK && typeList.SelectedItem != null ? typeList.SelectedItem.ToString() : "";
        }

        public void LaunchCommand()
        {
        }
    }
}
