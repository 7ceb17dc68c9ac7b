using System;
using System.Configuration;
using System.Linq;
using System.Windows.Forms;

namespace RevitAddinJalvizo
{
    /// <summary>
    /// Asks for the authorisation code. OK closes the dialog only for a code that the add-in's
    /// secure() accepts, and keeps that code in the Auth setting given by the add-in, saved for
    /// the next start; otherwise the dialog stays open until it is cancelled.
    /// </summary>
    public class Register : Form
    {
        private readonly ApplicationSettingsBase settings;
        private readonly TextBox code = new TextBox();
        private readonly Label status = new Label();

        public Register(ApplicationSettingsBase addinSettings)
        {
            settings = addinSettings;
            Name = "Register";
            Text = "Register";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(300, 120);
            Label prompt = new Label { Text = "Authorisation code:" };
            prompt.SetBounds(10, 12, 280, 20);
            code.SetBounds(10, 34, 280, 22);
            status.SetBounds(10, 60, 280, 20);
            Button ok = new Button { Text = "OK" };
            ok.SetBounds(134, 84, 75, 28);
            ok.Click += (s, e) => Accept();
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            cancel.SetBounds(215, 84, 75, 28);
            Controls.AddRange(new Control[] { prompt, code, status, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        // A plain number written in digits; double.TryParse alone would also take "NaN" and "Infinity".
        public static bool IsNumeric(string text)
        {
            double d;
            return text.Length > 0 && text.All(c => char.IsDigit(c) || c == '.') && double.TryParse(text, out d);
        }

        private void Accept()
        {
            string entered = code.Text.Trim();
            if (!IsValid(entered))
            {
                status.Text = "This code is not valid.";
                return;
            }
            settings["Auth"] = entered;
            settings.Save();
            DialogResult = DialogResult.OK;
        }

        // The rule of the add-ins' secure(): "<n>-<m>" where n is m / 12345 rounded.
        private static bool IsValid(string text)
        {
            string[] parts = text.Split('-');
            if (parts.Length != 2 || !IsNumeric(parts[0]) || !IsNumeric(parts[1]))
                return false;
            return string.Format("{0:0.}", double.Parse(parts[1]) / 12345) == parts[0];
        }
    }
}
