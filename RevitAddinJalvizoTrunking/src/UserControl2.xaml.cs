/*
 * A WPF dialog where the user picks one of fourteen product codes and its options, then stores
 * them as two coded strings on the application settings. Each code's Checked handler shows that
 * code's picture and reshapes the option controls: it enables, disables or clears check boxes and
 * sets the range and default of the three count controls. button_OK_Click reads the code buttons
 * and option boxes in a fixed order and builds Opts from one letter per checked option. It builds
 * Nums from three counts plus a colour letter, then sets DialogResult. The static ColChar is
 * shared by every instance of the dialog and is written both by the colour handlers and by the OK
 * handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace RevitAddinJalvizoTrunking
{
    /// <summary>
    /// Interaction logic for UserControl2.xaml
    /// </summary>
    public partial class UserControl2 : Window
    {
        /// <summary>
        /// Colour letter that ends the Nums string. It is static, so it keeps its last value
        /// between openings of the dialog within one process, and is "W" until something sets it.
        /// </summary>
        public static string ColChar = "W";
        /// <summary>
        /// InitializeComponent builds the controls from the XAML and wires the handlers below;
        /// every named control used here exists only after it returns.
        /// </summary>
        public UserControl2()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Reads the dialog state and stores it in Settings.Default.Nums and Settings.Default.Opts.
        /// Only the IsChecked values are read, never IsEnabled, so the type handlers must clear any
        /// box they disable.
        /// </summary>
        private void button_OK_Click(object sender, RoutedEventArgs e)
        {

            // The first checked button in this order sets the label text. If none is checked,
            // Result.Content keeps whatever it held before.
            if (ME3.IsChecked == true) { Result.Content = "ME3"; }
            else if (MEC3.IsChecked == true) { Result.Content = "MEC3"; }
            else if (MTD3.IsChecked == true) { Result.Content = "MTD3"; }
            else if (MTDQ3.IsChecked == true) { Result.Content = "MTDQ3"; }
            else if (MTS3.IsChecked == true) { Result.Content = "MTS3"; }
            else if (MTD4.IsChecked == true) { Result.Content = "MTD4"; }
            else if (MTDQ4.IsChecked == true) { Result.Content = "MTDQ4"; }
            else if (MTS4.IsChecked == true) { Result.Content = "MTS4"; }
            else if (MT60.IsChecked == true) { Result.Content = "MT60"; }
            else if (MT105.IsChecked == true) { Result.Content = "MT105"; }
            else if (MM1.IsChecked == true) { Result.Content = "MM1"; }
            else if (MM2.IsChecked == true) { Result.Content = "MM2"; }
            else if (MM3.IsChecked == true) { Result.Content = "MM3"; }
            else if (MM4.IsChecked == true) { Result.Content = "MM4"; }

            // Options

            string opts = "";
            string nums = "000W";
            string div = "0";  // DIV count
            string sc = "0";  // SC count
            string sce = "0";  // SCE Count

            // Letters are added in this fixed order, S D C E F T M G, whatever order the boxes
            // were clicked in. For example, SA, DIV and DG checked gives "SDG", and nothing
            // checked leaves opts empty.
            if (SA.IsChecked == true) { opts = "S"; }
            // The "0." format prints the count with no decimals, rounding any fraction, so 3.6
            // becomes "4". An unchecked box stores "0", whatever its number control shows.
            if (DIV.IsChecked == true) { opts += "D"; div = DIVNum.Value.ToString("0."); } else { div = "0"; }
            if (SC.IsChecked == true) { opts += "C"; sc = SCNum.Value.ToString("0."); } else { sc = "0"; }
            if (SCE.IsChecked == true) { opts += "E"; sce = SCENum.Value.ToString("0."); } else { sce = "0"; }
            if (SF.IsChecked == true) { opts += "F"; }
            if (TOA.IsChecked == true) { opts += "T"; }
            if (AM.IsChecked == true) { opts += "M"; }
            if (DG.IsChecked == true) { opts += "G"; }

            // Colours

            if (DDAW.IsChecked == true) { ColChar = "W"; }
            // The colour tests run W, then G, then C, so if several are checked the later one
            // wins. If none is checked, ColChar keeps its earlier value, which may come from a
            // colour handler or from an earlier opening.
            if (DDAG.IsChecked == true) { ColChar = "G"; }
            if (DDAC.IsChecked == true) { ColChar = "C"; }

            // Concatenates the three counts and the colour letter, e.g. DIV 4, SC 2, SCE unchecked
            // and colour G gives "4"+"2"+"0"+"G" = "420G". With the maximums the type handlers set
            // (at most 6), each count is one digit and the result is four characters.
            nums = div + sc + sce + ColChar;

            // Both values are only assigned on the in-memory settings object here. Any code
            // reading these settings afterwards sees the new strings.
            RevitAddinJalvizoTrunking.Properties.Settings.Default.Nums = nums;
            RevitAddinJalvizoTrunking.Properties.Settings.Default.Opts = opts;
            // Setting DialogResult needs a window opened with ShowDialog. It closes the window,
            // and ShowDialog returns true.
            DialogResult = true;
        }

        /// <summary>
        /// Cancel leaves the settings alone, but ColChar may already have been changed by a colour
        /// handler while the dialog was open.
        /// </summary>
        private void button_Cancel_Click(object sender, RoutedEventArgs e)
        {
         
            // Closes a window opened with ShowDialog, and ShowDialog returns false.
            DialogResult = false;
        }

        /// <summary>
        /// Runs when ME3 becomes checked: shows its picture, turns off SA, DIV, TOA and DG, and
        /// allows SC and SCE counts from 0 to 2.
        /// </summary>
        private void ME3_Checked(object sender, RoutedEventArgs e)
        {
            // UriSource must be set between BeginInit and EndInit; EndInit starts loading the
            // picture with the URI given.
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            // The pack URI names the assembly as RevitAddinJalvizoTrunking plus ExtApp.SWVer. The
            // picture must be compiled into that assembly under images/ with exactly this file
            // name. A name that doesn't match makes the image load fail when this type is picked.
            myBitmapImage.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking" + ExtApp.SWVer + ";component/images/ME3.JPG");
            myBitmapImage.EndInit();
            // Replaces the picture of the previously chosen code.
            Imagebox.Source = myBitmapImage;

            // SA is also unchecked, because OK reads IsChecked even on a disabled box and would
            // otherwise still add "S".
            SA.IsEnabled = false;
            SA.IsChecked = false;

            // DIV is cleared and its count range pinned to 0..0, so OK writes "0" for it.
            DIV.IsChecked = false;
            DIV.IsEnabled = false;
            DIVNum.IsEnabled = false;
            DIVNum.Maximum = 0;
            DIVNum.Minimum = 0;
            DIVNum.Value = 0;

            // SC and SCE are enabled, but their checked state is left as the user had it; only
            // their counts are reset to 0 within 0..2.
            SC.IsEnabled = true;
            SCNum.IsEnabled = true;
            SCNum.Maximum = 2;
            SCNum.Minimum = 0;
            SCNum.Value = 0;

            SCE.IsEnabled = true;
            SCENum.IsEnabled = true;
            SCENum.Maximum = 2;
            SCENum.Minimum = 0;
            SCENum.Value = 0;

            // SF and AM are enabled without changing their checked state, while TOA and DG are
            // disabled and cleared so "T" and "G" cannot reach Opts.
            SF.IsEnabled = true;
            TOA.IsEnabled = false;
            TOA.IsChecked = false;
            Colurs.IsEnabled = true;
            DG.IsChecked = false;
            DG.IsEnabled = false;
            AM.IsEnabled = true;
        }

        /// <summary>
        /// Applies the same option settings as ME3; only the picture differs.
        /// </summary>
        private void MEC3_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking" + ExtApp.SWVer + ";component/images/MEC3.JPG");
            myBitmapImage.EndInit();
            Imagebox.Source = myBitmapImage;

            SA.IsEnabled = false;
            SA.IsChecked = false;

            DIV.IsChecked = false;
            DIV.IsEnabled = false;
            DIV.IsChecked = false;
            DIVNum.IsEnabled = false;
            DIVNum.Value = 0;
            DIVNum.Maximum = 0;
            DIVNum.Minimum = 0;

            SC.IsEnabled = true;
            SCNum.IsEnabled = true;
            SCNum.Maximum = 2;
            SCNum.Minimum = 0;
            SCNum.Value = 0;

            SCE.IsEnabled = true;
            SCENum.IsEnabled = true;
            SCENum.Maximum = 2;
            SCENum.Minimum = 0;
            SCENum.Value = 0;

            SF.IsEnabled = true;
            TOA.IsEnabled = false;
            TOA.IsChecked = false;
            Colurs.IsEnabled = true;
            DG.IsChecked = false;
            DG.IsEnabled = false;
            AM.IsEnabled = true;

        }

        /// <summary>
        /// Runs when MTD3 becomes checked: DIV counts range up to 4 with 4 preset, SC from 0 to 2
        /// preset 0, and SCE is turned off and cleared. DIV is enabled but not checked here, so the
        /// preset 4 reaches Nums only if the user ticks DIV.
        /// </summary>
        private void MTD3_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking" + ExtApp.SWVer + ";component/images/MTD3.JPG");
            myBitmapImage.EndInit();
            Imagebox.Source = myBitmapImage;

            SA.IsEnabled = false;
            SA.IsChecked = false;

            // DG is enabled here, unlike for ME3 and MEC3.
            DIV.IsEnabled = true;
            DIVNum.IsEnabled = true;
            DIVNum.Maximum = 4;
            SCNum.Minimum = 0;
            DIVNum.Value = 4;

            SC.IsEnabled = true;
            SCNum.IsEnabled = true;
            SCNum.Maximum = 2;
            SCNum.Minimum = 0;
            SCNum.Value = 0;

            SCE.IsChecked = false;
            SCE.IsEnabled = false;
            SCENum.IsEnabled = false;
            SCENum.Maximum = 0;
            SCENum.Minimum = 0;
            SCENum.Value = 0;

            SF.IsEnabled = true;
            TOA.IsEnabled = false;
            TOA.IsChecked = false;
            Colurs.IsEnabled = true;
            DG.IsEnabled = true;
            AM.IsEnabled = true;
        }

        /// <summary>
        /// Like MTD3, except the SC count is preset to 2, its maximum.
        /// </summary>
        private void MTDQ3_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking" + ExtApp.SWVer + ";component/images/MTDQ3.JPG");
            myBitmapImage.EndInit();
            Imagebox.Source = myBitmapImage;

            SA.IsEnabled = false;
            SA.IsChecked = false;

            DIV.IsEnabled = true;
            DIVNum.IsEnabled = true;
            DIVNum.Maximum = 4;
            DIVNum.Minimum = 0;
            DIVNum.Value = 4;

            SC.IsEnabled = true;
            SCNum.IsEnabled = true;
            SCNum.Maximum = 2;
            SCNum.Minimum = 0;
            SCNum.Value = 2;

            SCE.IsEnabled = false;
            SCE.IsChecked = false;
            SCENum.IsEnabled = false;
            SCENum.Maximum = 0;
            SCENum.Minimum = 0;
            SCENum.Value = 0;

            SF.IsEnabled = true;
            TOA.IsEnabled = false;
            TOA.IsChecked = false;
            Colurs.IsEnabled = true;
            DG.IsEnabled = true;
            AM.IsEnabled = true;
        }

        /// <summary>
        /// Same option settings as MTD3; only the picture differs.
        /// </summary>
        private void MTS3_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking" + ExtApp.SWVer + ";component/images/MTS3.JPG");
            myBitmapImage.EndInit();
            Imagebox.Source = myBitmapImage;

            SA.IsEnabled = false;
            SA.IsChecked = false;

            DIV.IsEnabled = true;
            DIVNum.IsEnabled = true;
            DIVNum.Maximum = 4;
            DIVNum.Minimum = 0;
            DIVNum.Value = 4;

            SC.IsEnabled = true;
            SCNum.IsEnabled = true;
            SCNum.Maximum = 2;
            SCNum.Minimum = 0;
            SCNum.Value = 0;

            SCE.IsEnabled = false;
            SCE.IsChecked = false;
            SCENum.IsEnabled = false;
            SCENum.Maximum = 0;
            SCENum.Minimum = 0;
            SCENum.Value = 0;

            SF.IsEnabled = true;
            TOA.IsEnabled = false;
            TOA.IsChecked = false;
            Colurs.IsEnabled = true;
            DG.IsEnabled = true;
            AM.IsEnabled = true;
        }

        /// <summary>
        /// The 4 variant widens the ranges: DIV up to 6 with 6 preset and SC up to 3 with 0 preset,
        /// while SCE is turned off and cleared.
        /// </summary>
        private void MTD4_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking" + ExtApp.SWVer + ";component/images/MTD4.JPG");
            myBitmapImage.EndInit();
            Imagebox.Source = myBitmapImage;

            SA.IsEnabled = false;
            SA.IsChecked = false;

            DIV.IsEnabled = true;
            DIVNum.IsEnabled = true;
            DIVNum.Maximum = 6;
            DIVNum.Minimum = 0;
            DIVNum.Value = 6;

            SC.IsEnabled = true;
            SCNum.IsEnabled = true;
            SCNum.Maximum = 3;
            SCNum.Minimum = 0;
            SCNum.Value = 0;

            SCE.IsChecked = false;
            SCE.IsEnabled = false;
            SCENum.IsEnabled = false;
            SCENum.Maximum = 0;
            SCENum.Minimum = 0;
            SCENum.Value = 0;

            SF.IsEnabled = true;
            TOA.IsEnabled = false;
            TOA.IsChecked = false;
            Colurs.IsEnabled = true;
            DG.IsEnabled = true;
            AM.IsEnabled = true;
        }

        /// <summary>
        /// Like MTD4, except SC is preset to 3, its maximum. Here Value is set before Minimum; the
        /// range still ends as 0..6.
        /// </summary>
        private void MTDQ4_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking" + ExtApp.SWVer + ";component/images/MTDQ4.JPG");
            myBitmapImage.EndInit();
            Imagebox.Source = myBitmapImage;

            SA.IsEnabled = false;
            SA.IsChecked = false;

            DIV.IsEnabled = true;
            DIVNum.IsEnabled = true;
            DIVNum.Maximum = 6;
            DIVNum.Value = 6;
            DIVNum.Minimum = 0;

            SC.IsEnabled = true;
            SCNum.IsEnabled = true;
            SCNum.Maximum = 3;
            SCNum.Minimum = 0;
            SCNum.Value = 3;

            SCE.IsChecked = false;
            SCE.IsEnabled = false;
            SCENum.IsEnabled = false;
            SCENum.Maximum = 0;
            SCENum.Minimum = 0;
            SCENum.Value = 0;

            SF.IsEnabled = true;
            TOA.IsEnabled = false;
            TOA.IsChecked = false;
            Colurs.IsEnabled = true;
            DG.IsEnabled = true;
            AM.IsEnabled = true;
        }

        /// <summary>
        /// Same option settings as MTD4; only the picture differs.
        /// </summary>
        private void MTS4_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking" + ExtApp.SWVer + ";component/images/MTS4.JPG");
            myBitmapImage.EndInit();
            Imagebox.Source = myBitmapImage;

            SA.IsEnabled = false;
            SA.IsChecked = false;

            DIV.IsEnabled = true;
            DIVNum.IsEnabled = true;
            DIVNum.Maximum = 6;
            DIVNum.Minimum = 0;
            DIVNum.Value = 6;

            SC.IsEnabled = true;
            SCNum.IsEnabled = true;
            SCNum.Maximum = 3;
            SCNum.Minimum = 0;
            SCNum.Value = 0;

            SCE.IsChecked = false;
            SCE.IsEnabled = false;
            SCENum.IsEnabled = false;
            SCENum.Maximum = 0;
            SCENum.Minimum = 0;
            SCENum.Value = 0;

            SF.IsEnabled = true;
            TOA.IsEnabled = false;
            TOA.IsChecked = false;
            Colurs.IsEnabled = true;
            DG.IsEnabled = true;
            AM.IsEnabled = true;
        }

        /// <summary>
        /// The only code that allows all three counts: DIV up to 2 with 2 preset, SC and SCE up to
        /// 2 with 0 preset.
        /// </summary>
        private void MT60_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking" + ExtApp.SWVer + ";component/images/MT60.JPG");
            myBitmapImage.EndInit();
            Imagebox.Source = myBitmapImage;

            SA.IsEnabled = false;
            SA.IsChecked = false;

            DIV.IsEnabled = true;
            DIVNum.IsEnabled = true;
            DIVNum.Maximum = 2;
            DIVNum.Minimum = 0;
            DIVNum.Value = 2;

            SC.IsEnabled = true;
            SCNum.IsEnabled = true;
            SCNum.Maximum = 2;
            SCNum.Minimum = 0;
            SCNum.Value = 0;

            SCE.IsEnabled = true;
            SCENum.IsEnabled = true;
            SCENum.Maximum = 2;
            SCNum.Minimum = 0;
            SCENum.Value = 0;

            SF.IsEnabled = true;
            TOA.IsEnabled = false;
            TOA.IsChecked = false;
            Colurs.IsEnabled = true;
            DG.IsEnabled = true;
            AM.IsEnabled = true;
        }

        /// <summary>
        /// DIV up to 3 with 3 preset; SC and SCE are both turned off and cleared, so they always
        /// write "0" for this code.
        /// </summary>
        private void MT105_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking" + ExtApp.SWVer + ";component/images/MT105.JPG");
            myBitmapImage.EndInit();
            Imagebox.Source = myBitmapImage;

            SA.IsEnabled = false;
            SA.IsChecked = false;

            DIV.IsEnabled = true;
            DIVNum.IsEnabled = true;
            DIVNum.Maximum = 3;
            DIVNum.Minimum = 0;
            DIVNum.Value = 3;

            // SC is unchecked as well as disabled, so a box ticked under an earlier code cannot
            // add "C" to Opts.
            SC.IsChecked = false;
            SC.IsEnabled = false;
            SCNum.IsEnabled = false;
            SCNum.Maximum = 0;
            SCNum.Minimum = 0;
            SCNum.Value = 0;

            SCE.IsChecked = false;
            SCE.IsEnabled = false;
            SCENum.IsEnabled = false;
            SCENum.Maximum = 0;
            SCENum.Minimum = 0;
            SCENum.Value = 0;

            SF.IsEnabled = true;
            TOA.IsEnabled = false;
            TOA.IsChecked = false;
            Colurs.IsEnabled = true;
            DG.IsEnabled = true;
            AM.IsEnabled = true;
        }

        /// <summary>
        /// The MM codes reverse most settings. SA and TOA are enabled, while DIV, SC, SCE, SF, DG
        /// and AM are all disabled and cleared, so Nums counts are "000".
        /// </summary>
        private void MM1_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking" + ExtApp.SWVer + ";component/images/MM1.JPG");
            myBitmapImage.EndInit();
            Imagebox.Source = myBitmapImage;

            // SA is enabled but its checked state is kept, so "S" appears only if the user ticks
            // it.
            SA.IsEnabled = true;

            DIV.IsChecked = false;
            DIV.IsEnabled = false;
            DIVNum.IsEnabled = false;
            DIVNum.Maximum = 0;
            DIVNum.Minimum = 0;
            DIVNum.Value = 0;

            SC.IsChecked = false;
            SC.IsEnabled = false;
            SCNum.IsEnabled = false;
            SCNum.Maximum = 0;
            SCNum.Minimum = 0;
            SCNum.Value = 0;

            SCE.IsChecked = false;
            SCE.IsEnabled = false;
            SCENum.IsEnabled = false;
            SCENum.Maximum = 0;
            SCENum.Minimum = 0;
            SCENum.Value = 0;

            SF.IsChecked = false;
            SF.IsEnabled = false;
            TOA.IsEnabled = true;

            // Checking DDAW raises its Checked handler if it was not already checked, which sets
            // ColChar to "W". With the colour group then disabled, Nums for an MM code ends in "W"
            // unless another colour box is still checked from before.
            DDAW.IsChecked = true;
            Colurs.IsEnabled = false;

            DG.IsChecked = false;
            DG.IsEnabled = false;

            AM.IsChecked = false;
            AM.IsEnabled = false;
        }

        /// <summary>
        /// Same settings as MM1; only the picture differs.
        /// </summary>
        private void MM2_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking" + ExtApp.SWVer + ";component/images/MM2.JPG");
            myBitmapImage.EndInit();
            Imagebox.Source = myBitmapImage;

            SA.IsEnabled = true;

            DIV.IsChecked = false;
            DIV.IsEnabled = false;
            DIVNum.IsEnabled = false;
            DIVNum.Maximum = 0;
            DIVNum.Minimum = 0;
            DIVNum.Value = 0;

            SC.IsChecked = false;
            SC.IsEnabled = false;
            SCNum.IsEnabled = false;
            SCNum.Maximum = 0;
            SCNum.Minimum = 0;
            SCNum.Value = 0;

            SCE.IsChecked = false;
            SCE.IsEnabled = false;
            SCENum.IsEnabled = false;
            SCENum.Maximum = 0;
            SCENum.Minimum = 0;
            SCENum.Value = 0;

            SF.IsChecked = false;
            SF.IsEnabled = false;
            TOA.IsEnabled = true;

            DDAW.IsChecked = true;
            Colurs.IsEnabled = false;

            DG.IsChecked = false;
            DG.IsEnabled = false;

            AM.IsChecked = false;
            AM.IsEnabled = false;
        }

        /// <summary>
        /// Same settings as MM1; only the picture differs.
        /// </summary>
        private void MM3_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking" + ExtApp.SWVer + ";component/images/MM3.JPG");
            myBitmapImage.EndInit();
            Imagebox.Source = myBitmapImage;

            SA.IsEnabled = true;



            DIV.IsChecked = false;
            DIV.IsEnabled = false;
            DIVNum.IsEnabled = false;
            DIVNum.Maximum = 0;
            DIVNum.Minimum = 0;
            DIVNum.Value = 0;

            SC.IsChecked = false;
            SC.IsEnabled = false;
            SCNum.IsEnabled = false;
            SCNum.Maximum = 0;
            SCNum.Minimum = 0;
            SCNum.Value = 0;

            SCE.IsChecked = false;
            SCE.IsEnabled = false;
            SCENum.IsEnabled = false;
            SCENum.Maximum = 0;
            SCENum.Minimum = 0;
            SCENum.Value = 0;

            SF.IsChecked = false;
            SF.IsEnabled = false;
            TOA.IsEnabled = true;

            DDAW.IsChecked = true;
            Colurs.IsEnabled = false;

            DG.IsChecked = false;
            DG.IsEnabled = false;

            AM.IsChecked = false;
            AM.IsEnabled = false;
        }

        /// <summary>
        /// Same settings as MM1; only the picture differs.
        /// </summary>
        private void MM4_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking" + ExtApp.SWVer + ";component/images/MM4.JPG");
            myBitmapImage.EndInit();
            Imagebox.Source = myBitmapImage;

            SA.IsEnabled = true;

            DIV.IsChecked = false;
            DIV.IsEnabled = false;
            DIVNum.IsEnabled = false;
            DIVNum.Maximum = 0;
            DIVNum.Minimum = 0;
            DIVNum.Value = 0;

            SC.IsChecked = false;
            SC.IsEnabled = false;
            SCNum.IsEnabled = false;
            SCNum.Maximum = 0;
            SCNum.Minimum = 0;
            SCNum.Value = 0;

            SCE.IsChecked = false;
            SCE.IsEnabled = false;
            SCENum.IsEnabled = false;
            SCENum.Maximum = 0;
            SCENum.Minimum = 0;
            SCENum.Value = 0;

            SF.IsChecked = false;
            SF.IsEnabled = false;
            TOA.IsEnabled = true;

            DDAW.IsChecked = true;
            Colurs.IsEnabled = false;

            DG.IsChecked = false;
            DG.IsEnabled = false;

            AM.IsChecked = false;
            AM.IsEnabled = false;
        }

        /// <summary>
        /// Updates ColChar as soon as the box is checked, not only at OK, so a type handler that
        /// checks DDAW also changes ColChar. The IsChecked test leaves ColChar alone if the event
        /// fires while the box is not checked.
        /// </summary>
        private void DDAW_Checked(object sender, RoutedEventArgs e)
        {
            if (DDAW.IsChecked == true)
            { ColChar = "W"; }
        }

        /// <summary>
        /// Same as DDAW_Checked, but sets "G".
        /// </summary>
        private void DDAG_Checked(object sender, RoutedEventArgs e)
        { 
            if (DDAG.IsChecked == true)
            { ColChar = "G"; }
        }

        /// <summary>
        /// Same as DDAW_Checked, but sets "C".
        /// </summary>
        private void DDAC_Checked(object sender, RoutedEventArgs e)
        {
            if (DDAC.IsChecked == true)
            { ColChar = "C"; }
        }

     



    }
}
