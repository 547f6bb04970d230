using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace GarriDex
{
    /// <summary>
    /// Interaction logic for MyControl.xaml
    /// </summary>
    public partial class MyControl : UserControl
    {
        /// <summary>
        /// Loads the layout from MyControl.xaml, which wires button1 to button1_Click.
        /// </summary>
        public MyControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles click on the button by displaying a message box.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Formats with the current UI culture, which is what the CA1300 suppression above
            // refers to.
            MessageBox.Show(
                string.Format(System.Globalization.CultureInfo.CurrentUICulture, "We are inside {0}.button1_Click()", this.ToString()),
                "Egret Tool");
        }
    }
}
