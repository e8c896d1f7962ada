/*
 * Drives a firmware update from a password-protected archive and shows its progress.
 * ExtractZipFile checks each .bin entry for the product pattern, device name, customer code and a
 * newer version. It extracts the accepted images into the save folder and hands their paths to
 * DoChangeToBootloadMode, which wires this window to a BootloaderCommand and starts it. The
 * command reads and sets the bar through doGetBarPercentValue and doExportData from its worker
 * thread. It finishes with didEndExport or didErrorExport, which detach the events, allow the
 * window to close and re-enable the main window's view-page button.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.IO;
using landarenLib;
using System.Windows.Threading;
using BatteryTester;
using Ionic.Zip;
using System.Text.RegularExpressions;
using System.Linq;
using System.ComponentModel;

namespace BatteryTester_BT2400HD
{
    public partial class BootloaderProgressBarWindow : Window
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;//窗体标题栏的关闭按钮
        /// <summary>
        /// Read by Window_Closing and stays true until didEndExport or didErrorExport clears it
        /// just before closing, so the window cannot be closed while flashing.
        /// </summary>
        private bool CloseDisable = true;
        #region 禁用窗口的关闭按钮与关闭快捷键
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        private void onLoadWindow(object sender, RoutedEventArgs e)
        {
            IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Hides the close button by removing WS_SYSMENU; Window_Closing still has to block
            // Alt+F4 and other close requests.
            SetWindowLong(hWnd, GWL_STYLE, GetWindowLong(hWnd, GWL_STYLE) & ~WS_SYSMENU);
            titleName.Content = Translator.getCurrentValue("resBootloaderWindowTitle");
        }
        #endregion
        string FLS_version = "";
        string Main_version = "";
        private MainWindow mMainWindow;
        private BootloaderCommand objBootloaderCommand = new BootloaderCommand();
        public BootloaderProgressBarWindow(MainWindow mw)
        {
            // Set before the window is built; Window_Closing clears it again only when this window
            // really closes.
            PageControl.pageControlCloseDisable = true;
            this.InitializeComponent();
            // The status flags and view-page button of this MainWindow are reset when the update
            // ends or fails.
            mMainWindow = mw;
        }
        public void ExtractZipFile(string objOpenFilePath)
        {
            string NowFolder = Constance.BATTERYTESTER_SAVE_FOLDER;
            // Normalised to a full path so the prefix test on each entry's destination compares
            // paths in the same form.
            NowFolder = Path.GetFullPath(NowFolder);

            using (ZipFile zip = new ZipFile(objOpenFilePath))
            {
                // Applies to every entry extracted afterwards; a wrong password makes Extract
                // throw inside the try below, which reports the file-not-found message.
                zip.Password = Constance.ZIP_Password;
                int extractFileCount = 0;
                string intProgramFilePath = "";
                string extProgramFilePath = "";
                foreach (ZipEntry e in zip)
                {

                    // Only .bin entries are considered and other entries are skipped silently,
                    // while any .bin entry that fails a check stops the whole update with an
                    // error.
                    if (e.FileName.EndsWith(".bin", StringComparison.OrdinalIgnoreCase))
                    {

                        var destinationPath = Path.GetFullPath(Path.Combine(NowFolder, e.FileName));
                        // An entry whose resolved path falls outside the save folder, such as a
                        // name with ../ parts, is skipped without error.
                        if (destinationPath.StartsWith(NowFolder, StringComparison.Ordinal))
                        {
                            try
                            {
                                Match regMatch = Regex.Match(e.FileName, Constance.DHC_PRODUCT_CODE_PATTERN);

                                if (regMatch.Success)
                                {
                                    string modelInfo = e.FileName.Trim();
                                    // The name is split on underscores: the first part is the
                                    // device name, the second-to-last the customer code and the
                                    // last the version. For example, AAA_FLS_CC_V01.B.bin gives
                                    // device AAA, customer CC and version V01.B once the extension
                                    // is removed.
                                    string[] modelPartArr = modelInfo.Split('_');
                                    string deviceName = modelPartArr.First();
                                    string customerCode = modelPartArr[modelPartArr.Length - 2];
                                    string appVersion = modelPartArr.Last();
                                    appVersion = Regex.Replace(appVersion, ".bin", "", RegexOptions.IgnoreCase);

                                    if (deviceName == Constance.DEVICE_NAME)
                                    {
                                        if ((customerCode == Constance.CUSTOMER_CODE))
                                        {
                                            if (CheckVersion(Constance.currentFirmwareVersion, appVersion))
                                            {
                                                e.Extract(NowFolder, ExtractExistingFileAction.OverwriteSilently);
                                                // An entry whose name contains FLS becomes the
                                                // external image and any other accepted entry the
                                                // internal one; if several entries of one kind are
                                                // present, the last one read wins.
                                                if(e.FileName.Contains("FLS"))
                                                {
                                                    extProgramFilePath = destinationPath;
                                                }
                                                else {
                                                    intProgramFilePath = destinationPath;
                                                }
                                                
                                                extractFileCount = extractFileCount + 1;
                                            }
                                            else
                                            {
                                                // Returning here stops the loop at the first
                                                // rejected .bin entry, so flashing never starts.
                                                didErrorExport(Translator.getCurrentValue("resVersionNumberDoesNotMatch"));
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            didErrorExport(Translator.getCurrentValue("resCannotFindAnyFile"));
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        didErrorExport(Translator.getCurrentValue("resCannotFindAnyFile"));
                                        return;
                                    }
                                }
                                else
                                {
                                    didErrorExport(Translator.getCurrentValue("resCannotFindAnyFile"));
                                    return;
                                }
                            }
                            catch (Exception)
                            {
                                didErrorExport(Translator.getCurrentValue("resCannotFindAnyFile"));
                                return;
                            }
                        }
                    }
                }
                // The internal image is required, while the external path may stay empty and is
                // passed on as it is.
                if ((extractFileCount == 0)|| intProgramFilePath == "")
                {
                    didErrorExport(Translator.getCurrentValue("resCannotFindAnyFile"));
                }
                else
                {
                    DoChangeToBootloadMode(intProgramFilePath, extProgramFilePath);
                }
            }
        }
        public void DoChangeToBootloadMode(string intProgramFilePath, string extProgramFilePath)
        {
            objBootloaderCommand.didGetProgressEvent += new BootloaderCommand.didGetProgress(doGetBarPercentValue);
            objBootloaderCommand.didBootloaderModeProgress += new BootloaderCommand.didChangeToBootloaderModeProgress(doExportData);
            objBootloaderCommand.didEndBootloaderMode += new BootloaderCommand.didEndChangeToBootloaderMode(didEndExport);
            objBootloaderCommand.didErrorBootloaderMode += new BootloaderCommand.didErrorChangeToBootloaderMode(didErrorExport);

            // Returns as soon as the command has started its own thread; the outcome arrives later
            // through the end or error event.
            objBootloaderCommand.ChangeToBootloadMode(intProgramFilePath, extProgramFilePath);
        }

        private int doGetBarPercentValue()
        {

            int percent = 0;

            // Called from the command's worker thread. Invoke blocks until the UI thread has read
            // the bar, so the value returned is current and each flash stage continues from where
            // the previous one stopped.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                 delegate
                 {
                     percent = (int)exportBar.Value;
                 }
             ));
            return percent;
        }

        private void doExportData(int iPercent)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    exportBar.Value = iPercent;
                }
            ));
        }
        private void didEndExport(bool bReceiveStatus)
        {
            objBootloaderCommand.didGetProgressEvent -= new BootloaderCommand.didGetProgress(doGetBarPercentValue);
            objBootloaderCommand.didBootloaderModeProgress -= doExportData;
            objBootloaderCommand.didEndBootloaderMode -= didEndExport;
            objBootloaderCommand.didErrorBootloaderMode -= didErrorExport;
            // Invoke waits for this delegate, so the worker thread stays blocked while the success
            // box is open and deletes the extracted images only after the user dismisses it.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    // Cleared before Close so that Window_Closing lets the close through instead
                    // of cancelling it.
                    CloseDisable = false;
                    this.Close();
                    string sDialogTitle = null;
                    string sDialogMessage = null;
                    sDialogTitle = Translator.getCurrentValue("resInfoDialogTitle");
                    sDialogMessage = Translator.getCurrentValue("resFWUpdateSuccess");
                    MessageBoxResult res = MessageBox.Show(sDialogMessage, sDialogTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    DeviceCommand.Command.isUpdating = false;
                    mMainWindow.bDoingBootloader = false;
                    mMainWindow.btnViewPage.IsEnabled = true;
                    mMainWindow.btnViewPage.Opacity = 1;
                    string tableName = "Stellaris Device Firmware Upgrade";
                    string selectSqlCmd = $"select * from {tableName}";
                }
            ));
        }
        private void didErrorExport(string sMessage)
        {
            // Runs on whichever thread reported the failure, including the UI thread when
            // ExtractZipFile rejects the archive. The device type is reset before the handlers are
            // detached.
            DeviceCommand.Command.emDeviceType = DeviceCommand.DEVICE_TYPE.READWRITE;
            objBootloaderCommand.didGetProgressEvent -= new BootloaderCommand.didGetProgress(doGetBarPercentValue);
            objBootloaderCommand.didBootloaderModeProgress -= doExportData;
            objBootloaderCommand.didEndBootloaderMode -= didEndExport;
            objBootloaderCommand.didErrorBootloaderMode -= didErrorExport;
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    CloseDisable = false;
                    Close();
                    string sDialogTitle = Translator.getCurrentValue("resErrorDialogTitle");
                    string sDialogMessage = sMessage;
                    MessageBoxResult res = MessageBox.Show(sDialogMessage, sDialogTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    DeviceCommand.Command.isUpdating = false;
                    mMainWindow.bDoingBootloader = false;
                    mMainWindow.btnViewPage.IsEnabled = true;
                    mMainWindow.btnViewPage.Opacity = 1;
                }
            ));
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {

            if (CloseDisable)
            {
                // Any close request, including Alt+F4, is cancelled while the update is running.
                e.Cancel = true;
            }
            else
            {
                // Released here, so the page control becomes closable again only once this window
                // is really closing.
                PageControl.pageControlCloseDisable = false;
            }
        }



        //檢查更新app_version版本資訊 (currentVersion < newVersion)
        private bool CheckVersion(string currentVersion, string targetVersion)
        {
            //若是沒有版號。表示一律更新
            if (string.IsNullOrEmpty(currentVersion) == true)
            {
                // An empty current version accepts any archive version, even one too short for the
                // checks below.
                return true;
            }
            // Both strings need at least five characters, because the comparison reads characters
            // 1 to 2 as a two-digit main number and character 4 as the sub-version.
            if (string.IsNullOrEmpty(targetVersion) || targetVersion.Length < 5 || currentVersion.Length < 5)
            {
                return false;
            }
            //若是版號一樣就不做更新動作
            if (targetVersion == currentVersion)
            {
                return false;
            }
            else
            {
                // For example, with current V01.A the target V01.B has an equal main number and B
                // comes after A, so the update is allowed. Target V02.A wins on the main number
                // alone, while V01.A and V00.Z are refused. Sub-versions compare by character
                // code. A non-numeric main part makes int.Parse throw, and ExtractZipFile reports
                // that as a missing-file error.
                int currentMainVersion = int.Parse(currentVersion.Substring(1, 2));
                int targetMainVersion = int.Parse(targetVersion.Substring(1, 2));

                char currentSubVersion = Convert.ToChar(currentVersion.Substring(4, 1));
                char targetSubVersion = Convert.ToChar(targetVersion.Substring(4, 1));

                if (currentMainVersion > targetMainVersion)
                {
                    return false;
                }
                else if (currentMainVersion == targetMainVersion)
                {
                    if (currentSubVersion >= targetSubVersion)
                    {
                        return false;
                    }
                }
            }
            return true;
        }




    }

}
