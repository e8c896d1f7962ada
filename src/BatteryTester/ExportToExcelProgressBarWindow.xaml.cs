/*
 * Shows a fixed-size progress window while an ExportToExcelCommand runs. exportToExcel attaches
 * the window's progress, end and error handlers to the command's events and then starts the
 * export. Progress moves the bar. The end or error handler detaches all three handlers, closes the
 * window and shows a localized message box. Every UI change goes through Dispatcher.Invoke, so the
 * callbacks may arrive on any thread.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using landarenLib;
using System.Windows.Threading;
using BatteryTester_BT2400HD;
using Ionic.Zip;

namespace BatteryTester
{
    public partial class ExportToExcelProgressBarWindow : Window
    {
        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to read or replace the window's style
        /// bits.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;//窗体标题栏的关闭按钮

        #region 禁用窗口的关闭按钮与关闭快捷键
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        private void onLoadWindow(object sender, RoutedEventArgs e)
        {
            IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Clears the WS_SYSMENU bit from the window style, which removes the title-bar system
            // menu and close button so the user cannot dismiss the window during an export. It
            // runs on Loaded because the native handle exists only once the window is shown.
            SetWindowLong(hWnd, GWL_STYLE, GetWindowLong(hWnd, GWL_STYLE) & ~WS_SYSMENU);
        }
        #endregion
        private ExportToExcelCommand objExportToExcelCommand = new ExportToExcelCommand();
        public ExportToExcelProgressBarWindow()
        {
            this.InitializeComponent();
        }
        public void exportToExcel(string sFilePath, string sTmpHtml)
        {
            // The handlers are attached before the export starts, so an early progress or end
            // event is not missed; calling this method twice attaches each handler twice.
            objExportToExcelCommand.didExportProgressDate += doExportData;
            objExportToExcelCommand.didEndExportDate += didEndExport;
            objExportToExcelCommand.didErrorExportDate += didErrorExport;
            objExportToExcelCommand.exportToExcel(sFilePath, sTmpHtml);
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
            // Detaching before the UI work means any end or error event raised after this one is
            // no longer handled; the error handler below detaches the same three.
            objExportToExcelCommand.didExportProgressDate -= doExportData;
            objExportToExcelCommand.didEndExportDate -= didEndExport;
            objExportToExcelCommand.didErrorExportDate -= didErrorExport;
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    // The window closes before the message box opens, so the box is not owned by a
                    // window that is going away.
                    this.Close();
                    string sDialogTitle = null;
                    string sDialogMessage = null;
                    sDialogTitle = Translator.getCurrentValue("resExportSucceedTitle");
                    sDialogMessage = Translator.getCurrentValue("resExportSucceed") + "      ";
                    MessageBoxResult res = MessageBox.Show(sDialogMessage, sDialogTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            ));
        }
        private void didErrorExport(string sMessage)
        {
            objExportToExcelCommand.didExportProgressDate -= doExportData;
            objExportToExcelCommand.didEndExportDate -= didEndExport;
            objExportToExcelCommand.didErrorExportDate -= didErrorExport;
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    Close();
                    string sDialogTitle = Translator.getCurrentValue("resInfoDialogTitle");
                    string sDialogMessage = sMessage;
                    MessageBoxResult res = MessageBox.Show(sDialogMessage, sDialogTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            ));
        }
    }
}
