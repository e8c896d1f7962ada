using System.ComponentModel;
using System.Windows;

namespace BatteryTester_BT2400HD
{
    /// <summary>
    /// The main window: holds the page that Switcher shows, the menu page first.
    /// </summary>
    public partial class PageControl : Window
    {
        // True while the firmware is being updated; a close request is then cancelled.
        public static bool pageControlCloseDisable = false;

        public MainWindow uiMainWindow;

        public PageControl()
        {
            InitializeComponent();
            Switcher.pageSwitcher = this;
            uiMainWindow = new MainWindow();
            Switcher.Switch(uiMainWindow);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (pageControlCloseDisable)
            {
                e.Cancel = true;
            }
        }
    }
}
