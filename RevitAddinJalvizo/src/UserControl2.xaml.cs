using System.Windows;

namespace RevitAddinJalvizo
{
    /// <summary>
    /// Coupler type and divider count for the cable tray commands; the caller reads the radio
    /// buttons when ShowDialog returns true.
    /// </summary>
    public partial class UserControl2 : Window
    {
        public UserControl2()
        {
            InitializeComponent();
        }

        private void button_OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
