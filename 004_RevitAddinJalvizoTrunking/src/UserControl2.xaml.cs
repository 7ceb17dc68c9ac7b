/*
 * A WPF dialog lets the user pick one product option, whose picture it shows, and a set of extra
 * options with counts and a colour, then turns those choices into two short codes. Each option's
 * Checked handler loads its picture and sets which extra checkboxes and count boxes are enabled,
 * what their ranges and starting values are, and clears the ones that option does not allow. The
 * OK handler reads the controls in a fixed order and writes the chosen option's name into Result.
 * It then builds a letter string and a digits-plus-colour string, assigns both to the application
 * settings and sets a true dialog result. The static ColChar holds the colour letter; the colour
 * handlers update it as they fire, and the OK handler sets it again. Cancel only sets a false
 * dialog result.
 */
#pragma warning disable 1591

namespace RevitAddinJalvizoTrunking
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Imaging;
    using PhoenixControlLib;

    /// <summary>
    /// UserControl2
    /// </summary>
    public partial class UserControl2 : Window
    {
        #region Fields
        /// <summary>
        /// Colour letter added to the end of the digit code. Because it is static, every instance
        /// of the dialog shares one value, and a new dialog starts with whatever the last one left,
        /// not W. It starts as W only the first time.
        /// </summary>
        public static string ColChar = "W";
        #endregion

        #region Constructors
        /// <summary>
        /// InitializeComponent loads the XAML markup and creates the named controls that every
        /// handler below reads and writes, so it must run before any of them is used.
        /// </summary>
        public UserControl2()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs when OK is pressed. The chain below tests the option controls in a fixed order and
        /// stops at the first checked one. If several report checked, the earliest in this list
        /// wins. If none is checked, Result keeps whatever content it already had.
        /// </summary>
        private void button_OK_Click(object sender, RoutedEventArgs e)
        {
            if (ME3.IsChecked == true)
            {
                this.Result.Content = "ME3";
            }
            else if (this.MEC3.IsChecked == true)
            {
                this.Result.Content = "MEC3";
            }
            else if (this.MTD3.IsChecked == true)
            {
                this.Result.Content = "MTD3";
            }
            else if (this.MTDQ3.IsChecked == true)
            {
                this.Result.Content = "MTDQ3";
            }
            else if (this.MTS3.IsChecked == true)
            {
                this.Result.Content = "MTS3";
            }
            else if (this.MTD4.IsChecked == true)
            {
                this.Result.Content = "MTD4";
            }
            else if (this.MTDQ4.IsChecked == true)
            {
                this.Result.Content = "MTDQ4";
            }
            else if (this.MTS4.IsChecked == true)
            {
                this.Result.Content = "MTS4";
            }
            else if (this.MT60.IsChecked == true)
            {
                this.Result.Content = "MT60";
            }
            else if (this.MT105.IsChecked == true)
            {
                this.Result.Content = "MT105";
            }
            else if (this.MM1.IsChecked == true)
            {
                this.Result.Content = "MM1";
            }
            else if (this.MM2.IsChecked == true)
            {
                this.Result.Content = "MM2";
            }
            else if (this.MM3.IsChecked == true)
            {
                this.Result.Content = "MM3";
            }
            else if (this.MM4.IsChecked == true)
            {
                this.Result.Content = "MM4";
            }

            // Prepare string
            string opts = "";
            string nums = "000W";
            string div = "0";
            string sc = "0";
            string sce = "0";

            // SA
            if (this.SA.IsChecked == true)
            {
                // Option letters are always added in the order S, D, C, E, F, T, M, G, whatever
                // order the user ticked them in. Plain assignment is enough here because opts is
                // still empty at this point. For example, ticking AM, SA and DIV gives SDM.
                opts = "S";
            }

            // DIV
            if (this.DIV.IsChecked == true)
            {
                opts += "D";
                // The 0. format writes the count as a whole number with no decimal places, so a
                // value of 4 becomes 4. The count only reaches the code when its checkbox is
                // ticked.
                div = this.DIVNum.Value.ToString("0.");
            }
            else
            {
                // With DIV unticked this part is 0 whatever DIVNum shows. A starting value such as
                // 4, set by an option handler, has no effect on its own.
                div = "0";
            }

            // SC
            if (this.SC.IsChecked == true)
            {
                opts += "C";
                // Same rule as the division count: SCNum counts only when SC is ticked, and
                // otherwise its place in the code is 0.
                sc = this.SCNum.Value.ToString("0.");
            }
            else
            {
                sc = "0";
            }

            // SC Extra
            if (this.SCE.IsChecked == true)
            {
                opts += "E";
                // Third digit of the code, written as a whole number only when SCE is ticked.
                sce = this.SCENum.Value.ToString("0.");
            }
            else
            {
                sce = "0";
            }

            // SF
            if (this.SF.IsChecked == true)
            {
                // F, T, M and G carry no count; each adds only its letter.
                opts += "F";
            }

            // TOA
            if (this.TOA.IsChecked == true)
            {
                opts += "T";
            }

            // AM
            if (this.AM.IsChecked == true)
            {
                opts += "M";
            }

            // DG
            if (this.DG.IsChecked == true)
            {
                opts += "G";
            }

            // Radio
            if (this.DDAW.IsChecked == true)
            {
                // The colour is read again here, even though the colour Checked handlers have
                // already set ColChar while the dialog was open.
                ColChar = "W";
            }

            // These tests are not chained with else, so if more than one colour control reports
            // checked, the last one tested wins: C over G over W. If none is checked, ColChar
            // keeps its earlier value, which may come from a previous dialog.
            if (this.DDAG.IsChecked == true)
            {
                ColChar = "G";
            }

            if (this.DDAC.IsChecked == true)
            {
                ColChar = "C";
            }

            // The code is three count parts plus the colour letter. For example, DIV ticked at 4,
            // SC ticked at 2, SCE unticked and DDAG checked give 4, 2, 0 and G, so nums is 420G.
            // The Checked handlers set no Maximum above 6, so each part is one digit while its
            // value stays in range.
            nums = div + sc + sce + ColChar;

            // Save settings
            Properties.Settings.Default.Nums = nums;
            // Opts is stored after Nums. The handler assigns both values on the settings object
            // but does not call Save itself.
            Properties.Settings.Default.Opts = opts;

            // Close dialog with positive result
            this.DialogResult = true;
        }

        /// <summary>
        /// Button cancel click
        /// </summary>
        /// <param name="sender">Button cancel</param>
        /// <param name="e">Routed event</param>
        private void button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Close dialog with negative result
            this.DialogResult = false;
        }

        /// <summary>
        /// Runs when ME3 becomes checked. It shows the option's picture and then sets the extras
        /// for this choice. SA, DIV and TOA are cleared and disabled. SCNum and SCENum are enabled
        /// with a range of 0 to 2, starting at 0. SF, AM and the colour group are enabled, and DG
        /// is cleared and disabled.
        /// </summary>
        private void ME3_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // The pack URI loads the picture from a resource compiled into the
            // RevitAddinJalvizoTrunking assembly; if that resource is missing, loading fails when
            // EndInit runs.
            image.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking;component/images/ME3.JPG");
            image.EndInit();
            // The finished image replaces the picture in Imagebox; each option handler does the
            // same with its own file.
            this.Imagebox.Source = image;

            // Disabling alone would leave an earlier tick in place, and the OK handler would still
            // add S. So the tick is cleared as well, and the same pattern recurs for every option
            // these handlers turn off.
            this.SA.IsEnabled = false;
            this.SA.IsChecked = false;

            // DIVNum's range collapses to 0..0 with value 0. With DIV unticked, the OK handler
            // writes 0 for this part anyway.
            this.DIV.IsChecked = false;
            this.DIV.IsEnabled = false;
            this.DIVNum.IsEnabled = false;
            this.DIVNum.Maximum = 0;
            this.DIVNum.Minimum = 0;
            this.DIVNum.Value = 0;

            // SC and SCE are only enabled, not ticked or cleared, so a tick the user made under
            // another option stays in effect. Their counts restart at 0.
            this.SC.IsEnabled = true;
            this.SCNum.IsEnabled = true;
            this.SCNum.Maximum = 2;
            this.SCNum.Minimum = 0;
            this.SCNum.Value = 0;

            this.SCE.IsEnabled = true;
            this.SCENum.IsEnabled = true;
            this.SCENum.Maximum = 2;
            this.SCENum.Minimum = 0;
            this.SCENum.Value = 0;

            this.SF.IsEnabled = true;

            // TOA is offered only with the MM options, so it is cleared here to keep T out of the
            // letters.
            this.TOA.IsEnabled = false;
            this.TOA.IsChecked = false;

            // Colurs is re-enabled because the MM options disable it.
            this.Colurs.IsEnabled = true;

            // DG is cleared before being disabled so that G cannot reach the option letters.
            this.DG.IsChecked = false;
            this.DG.IsEnabled = false;
            this.AM.IsEnabled = true;
        }

        /// <summary>
        /// Same settings as ME3 with its own picture. SA, DIV, TOA and DG are cleared and disabled,
        /// and SCNum and SCENum run 0..2, starting at 0.
        /// </summary>
        private void MEC3_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking;component/images/MEC3.JPG");
            image.EndInit();
            this.Imagebox.Source = image;

            this.SA.IsEnabled = false;
            this.SA.IsChecked = false;

            this.DIV.IsChecked = false;
            this.DIV.IsEnabled = false;
            this.DIV.IsChecked = false;
            this.DIVNum.IsEnabled = false;
            this.DIVNum.Value = 0;
            this.DIVNum.Maximum = 0;
            this.DIVNum.Minimum = 0;

            this.SC.IsEnabled = true;
            this.SCNum.IsEnabled = true;
            this.SCNum.Maximum = 2;
            this.SCNum.Minimum = 0;
            this.SCNum.Value = 0;

            this.SCE.IsEnabled = true;
            this.SCENum.IsEnabled = true;
            this.SCENum.Maximum = 2;
            this.SCENum.Minimum = 0;
            this.SCENum.Value = 0;

            this.SF.IsEnabled = true;

            this.TOA.IsEnabled = false;
            this.TOA.IsChecked = false;

            this.Colurs.IsEnabled = true;

            this.DG.IsChecked = false;
            this.DG.IsEnabled = false;
            this.AM.IsEnabled = true;
        }

        /// <summary>
        /// Enables DIV with a maximum of 4 and a starting value of 4, and SCNum with 0..2 starting
        /// at 0. It clears and disables SCE and its count, along with SA and TOA. SF, DG, AM and
        /// the colour group stay enabled.
        /// </summary>
        private void MTD3_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking;component/images/MTD3.JPG");
            image.EndInit();
            this.Imagebox.Source = image;

            this.SA.IsEnabled = false;
            this.SA.IsChecked = false;

            this.DIV.IsEnabled = true;
            this.DIVNum.IsEnabled = true;
            this.DIVNum.Maximum = 4;
            this.SCNum.Minimum = 0;
            this.DIVNum.Value = 4;

            this.SC.IsEnabled = true;
            this.SCNum.IsEnabled = true;
            this.SCNum.Maximum = 2;
            this.SCNum.Minimum = 0;
            this.SCNum.Value = 0;

            this.SCE.IsChecked = false;
            this.SCE.IsEnabled = false;
            this.SCENum.IsEnabled = false;
            this.SCENum.Maximum = 0;
            this.SCENum.Minimum = 0;
            this.SCENum.Value = 0;

            this.SF.IsEnabled = true;

            this.TOA.IsEnabled = false;
            this.TOA.IsChecked = false;

            this.Colurs.IsEnabled = true;

            this.DG.IsEnabled = true;
            this.AM.IsEnabled = true;
        }

        /// <summary>
        /// Like MTD3, except that SCNum starts at its maximum of 2 instead of 0.
        /// </summary>
        private void MTDQ3_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking;component/images/MTDQ3.JPG");
            image.EndInit();
            this.Imagebox.Source = image;

            this.SA.IsEnabled = false;
            this.SA.IsChecked = false;

            this.DIV.IsEnabled = true;
            this.DIVNum.IsEnabled = true;
            this.DIVNum.Maximum = 4;
            this.DIVNum.Minimum = 0;
            this.DIVNum.Value = 4;

            this.SC.IsEnabled = true;
            this.SCNum.IsEnabled = true;
            this.SCNum.Maximum = 2;
            this.SCNum.Minimum = 0;
            this.SCNum.Value = 2;

            this.SCE.IsChecked = false;
            this.SCE.IsEnabled = false;
            this.SCENum.IsEnabled = false;
            this.SCENum.Maximum = 0;
            this.SCENum.Minimum = 0;
            this.SCENum.Value = 0;

            this.SF.IsEnabled = true;

            this.TOA.IsEnabled = false;
            this.TOA.IsChecked = false;

            this.Colurs.IsEnabled = true;

            this.DG.IsEnabled = true;
            this.AM.IsEnabled = true;
        }

        /// <summary>
        /// Same settings as MTD3: DIV up to 4 starting at 4, SCNum 0..2 at 0, and SCE, SA and TOA
        /// cleared.
        /// </summary>
        private void MTS3_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking;component/images/MTS3.JPG");
            image.EndInit();
            this.Imagebox.Source = image;

            this.SA.IsEnabled = false;
            this.SA.IsChecked = false;

            this.DIV.IsEnabled = true;
            this.DIVNum.IsEnabled = true;
            this.DIVNum.Maximum = 4;
            this.DIVNum.Minimum = 0;
            this.DIVNum.Value = 4;

            this.SC.IsEnabled = true;
            this.SCNum.IsEnabled = true;
            this.SCNum.Maximum = 2;
            this.SCNum.Minimum = 0;
            this.SCNum.Value = 0;

            this.SCE.IsChecked = false;
            this.SCE.IsEnabled = false;
            this.SCENum.IsEnabled = false;
            this.SCENum.Maximum = 0;
            this.SCENum.Minimum = 0;
            this.SCENum.Value = 0;

            this.SF.IsEnabled = true;

            this.TOA.IsEnabled = false;
            this.TOA.IsChecked = false;

            this.Colurs.IsEnabled = true;

            this.DG.IsEnabled = true;
            this.AM.IsEnabled = true;
        }

        /// <summary>
        /// This handler raises the ranges: DIV goes up to 6, starting at 6, and SCNum up to 3,
        /// starting at 0. SCE, SA and TOA are cleared and disabled.
        /// </summary>
        private void MTD4_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking;component/images/MTD4.JPG");
            image.EndInit();
            this.Imagebox.Source = image;

            this.SA.IsEnabled = false;
            this.SA.IsChecked = false;

            this.DIV.IsEnabled = true;
            this.DIVNum.IsEnabled = true;
            this.DIVNum.Maximum = 6;
            this.DIVNum.Minimum = 0;
            this.DIVNum.Value = 6;

            this.SC.IsEnabled = true;
            this.SCNum.IsEnabled = true;
            this.SCNum.Maximum = 3;
            this.SCNum.Minimum = 0;
            this.SCNum.Value = 0;

            this.SCE.IsChecked = false;
            this.SCE.IsEnabled = false;
            this.SCENum.IsEnabled = false;
            this.SCENum.Maximum = 0;
            this.SCENum.Minimum = 0;
            this.SCENum.Value = 0;

            this.SF.IsEnabled = true;

            this.TOA.IsEnabled = false;
            this.TOA.IsChecked = false;

            this.Colurs.IsEnabled = true;

            this.DG.IsEnabled = true;
            this.AM.IsEnabled = true;
        }

        /// <summary>
        /// Like MTD4, but SCNum starts at its maximum of 3.
        /// </summary>
        private void MTDQ4_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking;component/images/MTDQ4.JPG");
            image.EndInit();
            this.Imagebox.Source = image;

            this.SA.IsEnabled = false;
            this.SA.IsChecked = false;

            this.DIV.IsEnabled = true;
            this.DIVNum.IsEnabled = true;
            this.DIVNum.Maximum = 6;
            this.DIVNum.Value = 6;
            this.DIVNum.Minimum = 0;

            this.SC.IsEnabled = true;
            this.SCNum.IsEnabled = true;
            this.SCNum.Maximum = 3;
            this.SCNum.Minimum = 0;
            this.SCNum.Value = 3;

            this.SCE.IsChecked = false;
            this.SCE.IsEnabled = false;
            this.SCENum.IsEnabled = false;
            this.SCENum.Maximum = 0;
            this.SCENum.Minimum = 0;
            this.SCENum.Value = 0;

            this.SF.IsEnabled = true;

            this.TOA.IsEnabled = false;
            this.TOA.IsChecked = false;

            this.Colurs.IsEnabled = true;

            this.DG.IsEnabled = true;
            this.AM.IsEnabled = true;
        }

        /// <summary>
        /// Same settings as MTD4: DIV up to 6 starting at 6, and SCNum 0..3 starting at 0.
        /// </summary>
        private void MTS4_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking;component/images/MTS4.JPG");
            image.EndInit();
            this.Imagebox.Source = image;

            this.SA.IsEnabled = false;
            this.SA.IsChecked = false;

            this.DIV.IsEnabled = true;
            this.DIVNum.IsEnabled = true;
            this.DIVNum.Maximum = 6;
            this.DIVNum.Minimum = 0;
            this.DIVNum.Value = 6;

            this.SC.IsEnabled = true;
            this.SCNum.IsEnabled = true;
            this.SCNum.Maximum = 3;
            this.SCNum.Minimum = 0;
            this.SCNum.Value = 0;

            this.SCE.IsChecked = false;
            this.SCE.IsEnabled = false;
            this.SCENum.IsEnabled = false;
            this.SCENum.Maximum = 0;
            this.SCENum.Minimum = 0;
            this.SCENum.Value = 0;

            this.SF.IsEnabled = true;

            this.TOA.IsEnabled = false;
            this.TOA.IsChecked = false;

            this.Colurs.IsEnabled = true;

            this.DG.IsEnabled = true;
            this.AM.IsEnabled = true;
        }

        /// <summary>
        /// Allows DIV up to 2, starting at 2. Unlike the MTD and MTS handlers, it also enables SCE,
        /// with SCENum up to 2, alongside SCNum up to 2; both start at 0.
        /// </summary>
        private void MT60_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking;component/images/MT60.JPG");
            image.EndInit();
            this.Imagebox.Source = image;

            this.SA.IsEnabled = false;
            this.SA.IsChecked = false;

            this.DIV.IsEnabled = true;
            this.DIVNum.IsEnabled = true;
            this.DIVNum.Maximum = 2;
            this.DIVNum.Minimum = 0;
            this.DIVNum.Value = 2;

            this.SC.IsEnabled = true;
            this.SCNum.IsEnabled = true;
            this.SCNum.Maximum = 2;
            this.SCNum.Minimum = 0;
            this.SCNum.Value = 0;

            this.SCE.IsEnabled = true;
            this.SCENum.IsEnabled = true;
            this.SCENum.Maximum = 2;
            this.SCNum.Minimum = 0;
            this.SCENum.Value = 0;

            this.SF.IsEnabled = true;

            this.TOA.IsEnabled = false;
            this.TOA.IsChecked = false;

            this.Colurs.IsEnabled = true;

            this.DG.IsEnabled = true;
            this.AM.IsEnabled = true;
        }

        /// <summary>
        /// Only DIV is allowed here, up to 3, starting at 3.
        /// </summary>
        private void MT105_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking;component/images/MT105.JPG");
            image.EndInit();
            this.Imagebox.Source = image;

            this.SA.IsEnabled = false;
            this.SA.IsChecked = false;

            this.DIV.IsEnabled = true;
            this.DIVNum.IsEnabled = true;
            this.DIVNum.Maximum = 3;
            this.DIVNum.Minimum = 0;
            this.DIVNum.Value = 3;

            // SC and SCE are cleared, disabled and pinned to 0, so the second and third parts of
            // the code are 0 for this option.
            this.SC.IsChecked = false;
            this.SC.IsEnabled = false;
            this.SCNum.IsEnabled = false;
            this.SCNum.Maximum = 0;
            this.SCNum.Minimum = 0;
            this.SCNum.Value = 0;

            this.SCE.IsChecked = false;
            this.SCE.IsEnabled = false;
            this.SCENum.IsEnabled = false;
            this.SCENum.Maximum = 0;
            this.SCENum.Minimum = 0;
            this.SCENum.Value = 0;

            this.SF.IsEnabled = true;

            this.TOA.IsEnabled = false;
            this.TOA.IsChecked = false;

            this.Colurs.IsEnabled = true;

            this.DG.IsEnabled = true;
            this.AM.IsEnabled = true;
        }

        /// <summary>
        /// The MM handlers switch the dialog to a different set of extras. SA and TOA become
        /// available. DIV, SC, SCE, their counts, SF, DG and AM are cleared and disabled, and the
        /// colour is set to W.
        /// </summary>
        private void MM1_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking;component/images/MM1.JPG");
            image.EndInit();
            this.Imagebox.Source = image;

            // SA is enabled but not ticked; the user decides whether S is added.
            this.SA.IsEnabled = true;

            this.DIV.IsChecked = false;
            this.DIV.IsEnabled = false;
            this.DIVNum.IsEnabled = false;
            this.DIVNum.Maximum = 0;
            this.DIVNum.Minimum = 0;
            this.DIVNum.Value = 0;

            this.SC.IsChecked = false;
            this.SC.IsEnabled = false;
            this.SCNum.IsEnabled = false;
            this.SCNum.Maximum = 0;
            this.SCNum.Minimum = 0;
            this.SCNum.Value = 0;

            this.SCE.IsChecked = false;
            this.SCE.IsEnabled = false;
            this.SCENum.IsEnabled = false;
            this.SCENum.Maximum = 0;
            this.SCENum.Minimum = 0;
            this.SCENum.Value = 0;

            // SF is cleared too, so F does not appear for an MM option, and the count parts of the
            // code are 000.
            this.SF.IsChecked = false;
            this.SF.IsEnabled = false;

            // TOA is enabled but not ticked, so T appears only if the user ticks it.
            this.TOA.IsEnabled = true;

            // DDAW is checked before the colour group is disabled, so the user cannot pick another
            // colour. The OK handler then finds DDAW checked and sets ColChar to W, unless DDAG or
            // DDAC still report checked.
            this.DDAW.IsChecked = true;
            this.Colurs.IsEnabled = false;

            // DG and AM are both cleared and disabled, so neither G nor M reaches the option
            // letters.
            this.DG.IsChecked = false;
            this.DG.IsEnabled = false;
            this.AM.IsChecked = false;
            this.AM.IsEnabled = false;
        }

        /// <summary>
        /// Same settings as MM1 with its own picture: SA and TOA are available, all counts are 0,
        /// and the colour is W.
        /// </summary>
        private void MM2_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking;component/images/MM2.JPG");
            image.EndInit();
            this.Imagebox.Source = image;

            this.SA.IsEnabled = true;

            this.DIV.IsChecked = false;
            this.DIV.IsEnabled = false;
            this.DIVNum.IsEnabled = false;
            this.DIVNum.Maximum = 0;
            this.DIVNum.Minimum = 0;
            this.DIVNum.Value = 0;

            this.SC.IsChecked = false;
            this.SC.IsEnabled = false;
            this.SCNum.IsEnabled = false;
            this.SCNum.Maximum = 0;
            this.SCNum.Minimum = 0;
            this.SCNum.Value = 0;

            this.SCE.IsChecked = false;
            this.SCE.IsEnabled = false;
            this.SCENum.IsEnabled = false;
            this.SCENum.Maximum = 0;
            this.SCENum.Minimum = 0;
            this.SCENum.Value = 0;

            this.SF.IsChecked = false;
            this.SF.IsEnabled = false;

            this.TOA.IsEnabled = true;

            this.DDAW.IsChecked = true;
            this.Colurs.IsEnabled = false;

            this.DG.IsChecked = false;
            this.DG.IsEnabled = false;
            this.AM.IsChecked = false;
            this.AM.IsEnabled = false;
        }

        /// <summary>
        /// Same settings as MM1 and MM2, differing only in the picture loaded.
        /// </summary>
        private void MM3_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking;component/images/MM3.JPG");
            image.EndInit();
            this.Imagebox.Source = image;

            this.SA.IsEnabled = true;

            this.DIV.IsChecked = false;
            this.DIV.IsEnabled = false;
            this.DIVNum.IsEnabled = false;
            this.DIVNum.Maximum = 0;
            this.DIVNum.Minimum = 0;
            this.DIVNum.Value = 0;

            this.SC.IsChecked = false;
            this.SC.IsEnabled = false;
            this.SCNum.IsEnabled = false;
            this.SCNum.Maximum = 0;
            this.SCNum.Minimum = 0;
            this.SCNum.Value = 0;

            this.SCE.IsChecked = false;
            this.SCE.IsEnabled = false;
            this.SCENum.IsEnabled = false;
            this.SCENum.Maximum = 0;
            this.SCENum.Minimum = 0;
            this.SCENum.Value = 0;

            this.SF.IsChecked = false;
            this.SF.IsEnabled = false;

            this.TOA.IsEnabled = true;

            this.DDAW.IsChecked = true;
            this.Colurs.IsEnabled = false;

            this.DG.IsChecked = false;
            this.DG.IsEnabled = false;
            this.AM.IsChecked = false;
            this.AM.IsEnabled = false;
        }

        /// <summary>
        /// Same settings as the other MM handlers, differing only in the picture loaded.
        /// </summary>
        private void MM4_Checked(object sender, RoutedEventArgs e)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/RevitAddinJalvizoTrunking;component/images/MM4.JPG");
            image.EndInit();
            this.Imagebox.Source = image;

            this.SA.IsEnabled = true;

            this.DIV.IsChecked = false;
            this.DIV.IsEnabled = false;
            this.DIVNum.IsEnabled = false;
            this.DIVNum.Maximum = 0;
            this.DIVNum.Minimum = 0;
            this.DIVNum.Value = 0;

            this.SC.IsChecked = false;
            this.SC.IsEnabled = false;
            this.SCNum.IsEnabled = false;
            this.SCNum.Maximum = 0;
            this.SCNum.Minimum = 0;
            this.SCNum.Value = 0;

            this.SCE.IsChecked = false;
            this.SCE.IsEnabled = false;
            this.SCENum.IsEnabled = false;
            this.SCENum.Maximum = 0;
            this.SCENum.Minimum = 0;
            this.SCENum.Value = 0;

            this.SF.IsChecked = false;
            this.SF.IsEnabled = false;

            this.TOA.IsEnabled = true;

            this.DDAW.IsChecked = true;
            this.Colurs.IsEnabled = false;

            this.DG.IsChecked = false;
            this.DG.IsEnabled = false;
            this.AM.IsChecked = false;
            this.AM.IsEnabled = false;
        }

        /// <summary>
        /// Sets the colour letter as soon as DDAW is checked. Because ColChar is static, this
        /// change stays even if the dialog is then cancelled. The IsChecked test leaves ColChar
        /// alone if the control does not report checked.
        /// </summary>
        private void DDAW_Checked(object sender, RoutedEventArgs e)
        {
            if (this.DDAW.IsChecked == true)
            {
                ColChar = "W";
            }
        }

        /// <summary>
        /// Sets G the moment DDAG is checked. Like the other colour handlers, it changes the shared
        /// static right away, before OK or Cancel.
        /// </summary>
        private void DDAG_Checked(object sender, RoutedEventArgs e)
        {
            if (this.DDAG.IsChecked == true)
            {
                ColChar = "G";
            }
        }

        /// <summary>
        /// Sets C the moment DDAC is checked. The OK handler later re-reads all three colour
        /// controls, so the value saved is whatever they show at that time.
        /// </summary>
        private void DDAC_Checked(object sender, RoutedEventArgs e)
        {
            if (this.DDAC.IsChecked == true)
            {
                ColChar = "C";
            }
        }
        #endregion
    }
}
#pragma warning restore 1591
