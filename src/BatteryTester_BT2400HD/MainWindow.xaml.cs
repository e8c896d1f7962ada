/*
 * Menu page shown inside PageControl. The two view handlers swap the window's content through
 * Switcher: one to a new receive page in RECIEVE mode, the other to a new report page. The update
 * handler first checks for a tester, then asks for a zip file. It then sets bDoingBootloader and
 * Command.isUpdating, greys out the report button, and hands the file to a
 * BootloaderProgressBarWindow that is given this page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BatteryTester_BT2400HD.DeviceCommand;

namespace BatteryTester_BT2400HD
{
    /// <summary>
    /// The menu page: receive data, view the reports, update the tester's firmware.
    /// </summary>
    public partial class MainWindow : UserControl, ISwitchable
    {
        public bool bDoingBootloader = false;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void doGetDataClick(object sender, MouseButtonEventArgs e)
        {
            // Each click builds a fresh receive page, so its detection thread starts anew when
            // that page loads.
            Switcher.Switch(new RecieveBatteryDataWindow(RecieveBatteryDataWindow.CONTROL_TYPE.RECIEVE));
        }

        private void doViewPageClick(object sender, MouseButtonEventArgs e)
        {
            Switcher.Switch(new ViewBatteryDataWindow());
        }

        private void doRenewClick(object sender, MouseButtonEventArgs e)
        {
            // Sets the port and the tester's firmware version that ExtractZipFile compares.
            if (!new Command().isDeviceAvailable())
            {
                MessageBox.Show(Translator.getCurrentValue("resCanNotFindDevice"), Translator.getCurrentValue("resErrorDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            using (System.Windows.Forms.OpenFileDialog objOpenDialog = new System.Windows.Forms.OpenFileDialog())
            {
                objOpenDialog.Title = Translator.getCurrentValue("resChooseFileTitle");
                objOpenDialog.Filter = "Zip archive (*.zip)|*.zip";

                if (objOpenDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                // The flags and the greyed report button are set before the progress window opens,
                // so they are already in place while ExtractZipFile runs.
                bDoingBootloader = true;
                Command.isUpdating = true;
                btnViewPage.IsEnabled = false;
                btnViewPage.Opacity = 0.3;

                BootloaderProgressBarWindow objBootloaderWindow = new BootloaderProgressBarWindow(this);
                objBootloaderWindow.Owner = Switcher.pageSwitcher;
                objBootloaderWindow.Show();
                objBootloaderWindow.ExtractZipFile(objOpenDialog.FileName);
            }
        }

        public void UtilizeState(object state)
        {
        }
    }
}
