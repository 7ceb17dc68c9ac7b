/*
 * Builds the About window from the Branding section of a Settings.ini kept under a Resources
 * folder. That folder is taken from the shared MyVars1 singleton's FamilyNameIniPath, or from the
 * add-in install folder when that is empty. Company, address and phone text come straight from the
 * ini. The website link gets a target only when its value is an absolute URI. The logo is always
 * loaded from companylogo.png, and About.rtf fills the rich text box only when the file exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Net.Mail;
using System.Diagnostics;
using System.IO;
using Autodesk.Revit.UI.Selection;
using RevitAddinJalvizo;

namespace FamilyManager2020v2
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    /// 
    public partial class About : System.Windows.Window
    {
        /// <summary>
        /// Passes the clicked URI as a string to Process.Start, so the system's default handler for
        /// that scheme opens it.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender,
                                           RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }

        public About()
        {
            InitializeComponent();

            string installpath;
            // A non-empty FamilyNameIniPath takes precedence. An empty or unset one falls back to
            // the add-in's install folder.
            if (!string.IsNullOrEmpty(MyVars1.singleton.FamilyNameIniPath))
            {
                installpath = MyVars1.singleton.FamilyNameIniPath; //Where the settings xml is located if passed (user profile)
            }
            else
            {
                installpath = ExtApp._InstallPath(); // Default where the settings xml is located
            }
            
            // The ini file, the logo and About.rtf below are all resolved under
            // installpath\Resources, so a FamilyNameIniPath folder must carry the same layout.
            Inifile _ini = new Inifile(installpath + "\\Resources\\" + "Settings.ini");

            this.company.Text = _ini.IniReadValue("Branding", "CompanyName");
            this.Address1.Text= _ini.IniReadValue("Branding", "Address1");
            this.Address2.Text = _ini.IniReadValue("Branding", "Address2");
            this.Address3.Text = _ini.IniReadValue("Branding", "Address3");
            this.Telephone.Text = "Telephone: " + _ini.IniReadValue("Branding", "Phone");

            String weblink = _ini.IniReadValue("Branding", "Website");

            // An empty or relative Website leaves the link without a target.
            hyp.NavigateUri = Uri.TryCreate(weblink, UriKind.Absolute, out Uri webUri) ? webUri : null;
            hyptxt.Text = weblink;

            String file = installpath + "\\Resources\\companylogo.png";

            this.imgTitle.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(file));

            // About.rtf is optional. Without it, the rich text box keeps whatever the XAML gave
            // it.
            if (System.IO.File.Exists(installpath + "\\Resources\\About.rtf") == true)
            {
                // The range spans the whole document, so Load replaces all existing content rather
                // than appending to it.
                TextRange range = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
                // Opened read-only, and disposed by the using block once the RTF has been parsed
                // into the document.
                using (System.IO.FileStream fStream = new System.IO.FileStream(installpath + "\\Resources\\About.rtf", System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    range.Load(fStream, DataFormats.Rtf);
                }
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
