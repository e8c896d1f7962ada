using System;
using System.Windows;

namespace BatteryTester_BT2400HD
{
    /// <summary>
    /// The start window: shows the launch image, then opens the main window and closes itself.
    /// </summary>
    public partial class LaunchWindow : Window
    {
        public LaunchWindow()
        {
            InitializeComponent();
        }

        private void onContentRendered(object sender, EventArgs e)
        {
            new PageControl().Show();
            this.Close();
        }
    }
}
