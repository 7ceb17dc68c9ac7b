// Stand-in for PhoenixControlLib's NumericSpinnerControl: a WPF number box with Value, Minimum and
// Maximum (the members 003's dialogs use). Value stays within Minimum..Maximum; the box shows it.
using System;
using System.Windows.Controls;

namespace PhoenixControlLib
{
    public class NumericSpinnerControl : TextBox
    {
        private double value, minimum, maximum = 100;

        public NumericSpinnerControl()
        {
            Text = "0";
            TextChanged += (s, e) => { double v; if (double.TryParse(Text, out v)) Value = v; };
        }

        public double Minimum { get { return minimum; } set { minimum = value; Value = this.value; } }
        public double Maximum { get { return maximum; } set { maximum = value; Value = this.value; } }

        public double Value
        {
            get { return value; }
            set
            {
                this.value = Math.Max(minimum, Math.Min(maximum, value));
                string text = this.value.ToString();
                if (Text != text) Text = text;
            }
        }
    }
}
