/*
 * A WPF dialog window that reads checkbox and numeric inputs when OK is pressed and closes with a
 * true or false dialog result. Three Checked handlers write one letter into a static field, so the
 * choice is shared by every instance and still holds the next time the window opens.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RevitAddinJalvizoTrunking
{
    /// <summary>
    /// Interaction logic for UserControl3.xaml
    /// </summary>
    public partial class UserControl3 : Window
    {
        /// <summary>
        /// Static and starting at "W", so a letter picked in one dialog carries over to later
        /// dialogs until another handler overwrites it.
        /// </summary>
        public static string ColChar = "W";

        public UserControl3()
        {
            InitializeComponent();
        }

        private void button_OK_Click(object sender, RoutedEventArgs e)
        {
            String Type = "";
            String Size = "000W";
            String dj = "0";
            String cj = "0";
            String ej = "0";

            if (SA.IsChecked == true)
            {
                Type = "S";
            }

            if (DIV.IsChecked == true)
            {
                Type += "D";
                // The "0." format rounds to a whole number, so 2.6 gives "3".
                dj = DIVNum.Value.ToString("0.");
            }
            else
            { dj = "0"; }

            if (SC.IsChecked == true)
            {
                Type += "C";
                cj = SCNum.Value.ToString("0.");
            }
            else
            { cj = "0"; }

            if (SCE.IsChecked == true)
            {
                Type += "E";
                ej = SCENum.Value.ToString("0.");
            }
            else
            { ej = "0"; }

            if (SF.IsChecked == true)
            {
                Type += "F";
            }
            if (AM.IsChecked == true)
            {
                Type += "M";
            }
            if (DG.IsChecked == true)
            {
                Type += "G";
            }

            Size = dj + cj + ej + ColChar;

            // Setting DialogResult closes the window and makes ShowDialog return true.
            this.DialogResult = true;
        }

        private void button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Only a box that is actually checked sets the letter.
        /// </summary>
        private void DDAW_Checked(object sender, RoutedEventArgs e)
        {
            if (DDAW.IsChecked == true)
            { ColChar = "W"; }
        }

        private void DDAG_Checked(object sender, RoutedEventArgs e)
        {
            if (DDAG.IsChecked == true)
            { ColChar = "G"; }
        }

        private void DDAC_Checked(object sender, RoutedEventArgs e)
        {
            if (DDAC.IsChecked == true)
            { ColChar = "C"; }
        }
    }
}
