/*
 * didPrint is raised only from the OK handler, and before Close, so a subscriber runs while the
 * dialog is still open; the other button closes without raising anything.
 */
using System.Windows;
using System.Windows.Input;

namespace BatteryTester_BT2400HD
{
    /// <summary>
    /// Asks to confirm printing; OK raises didPrint and closes.
    /// </summary>
    public partial class MaskWindow : Window
    {
        public delegate void didPrintEvent();
        public event didPrintEvent didPrint;

        public MaskWindow()
        {
            InitializeComponent();
        }

        private void doOKClick(object sender, MouseButtonEventArgs e)
        {
            didPrint?.Invoke();
            this.Close();
        }

        private void doCloseClick(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
