/*
 * Runs a page that lists saved test reports and lets the user open or import them. On load,
 * doCheckFileExists enables a report button when its report file exists in the save folder and
 * dims it otherwise. Six report handlers keep one detail window per test type in static fields, so
 * a repeat click brings back the same window, and each window's Closed handler clears its field.
 * Importing lets the user pick a file, then runs the import on a worker thread that updates a
 * progress bar through didProcessData and the Dispatcher. When the import ends, the worker shows
 * the result and the button states are refreshed. The worker is kept in mAlertThread so dispatcher
 * shutdown and page unload can abort it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Input;
using System.Threading;
using System.Diagnostics;
using WPFLocalizeExtension.Extensions;
using Microsoft.Win32;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Media.Media3D;

namespace BatteryTester_BT2400HD
{
    /// <summary>
    /// ViewBatteryDataWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ViewBatteryDataWindow : UserControl, ISwitchable
    {
        /// <summary>
        /// These fields are static, so at most one window per test type is tracked across every
        /// instance of this control. Null means no window is open for that type. The matching
        /// Closed handler sets the field back to null after the window closes.
        /// </summary>
        private static ViewBatteryDataDetailWindow uiBatteryTestWindow = null;
        private static ViewBatteryDataDetailWindow uiSystemTestWindow = null;
        private static ViewBatteryDataDetailWindow uiStartStopTestWindow = null;
        private static ViewBatteryDataDetailWindow uiInVehicleTestWindow = null;
        private static ViewBatteryDataDetailWindow uiPackTestWindow = null;
        private static ViewBatteryDataDetailWindow uiTruckTestWindow = null;

        /// <summary>
        /// Holds the worker thread of the most recent import, so Dispatcher_ShutdownStarted and
        /// doWindowUnload can abort it. It is replaced on each import and is not cleared when the
        /// thread finishes.
        /// </summary>
        private Thread mAlertThread = null;
        MessageBox mbImportBox = null;
        public ViewBatteryDataWindow()
        {
            InitializeComponent();
            // Make sure we are told to shutdown as we can close extra thread
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;

            // Each of the seven buttons gets the same three image handlers, and those handlers
            // tell the buttons apart by comparing sender by reference. Only the image swaps are
            // subscribed in this constructor; opening reports and importing are not.
            btnImport.MouseEnter += new MouseEventHandler(this.btnMouseEnter);
            btnImport.MouseLeave += new MouseEventHandler(this.btnMouseLeave);
            btnImport.MouseLeftButtonDown += new MouseButtonEventHandler(this.btnMouseDown);

            btnGoBack.MouseEnter += new MouseEventHandler(this.btnMouseEnter);
            btnGoBack.MouseLeave += new MouseEventHandler(this.btnMouseLeave);
            btnGoBack.MouseLeftButtonDown += new MouseButtonEventHandler(this.btnMouseDown);

            btnBTReport.MouseEnter += new MouseEventHandler(this.btnMouseEnter);
            btnBTReport.MouseLeave += new MouseEventHandler(this.btnMouseLeave);
            btnBTReport.MouseLeftButtonDown += new MouseButtonEventHandler(this.btnMouseDown);

            btnSYSReport.MouseEnter += new MouseEventHandler(this.btnMouseEnter);
            btnSYSReport.MouseLeave += new MouseEventHandler(this.btnMouseLeave);
            btnSYSReport.MouseLeftButtonDown += new MouseButtonEventHandler(this.btnMouseDown);

            btnIVTReport.MouseEnter += new MouseEventHandler(this.btnMouseEnter);
            btnIVTReport.MouseLeave += new MouseEventHandler(this.btnMouseLeave);
            btnIVTReport.MouseLeftButtonDown += new MouseButtonEventHandler(this.btnMouseDown);

            btnPTReport.MouseEnter += new MouseEventHandler(this.btnMouseEnter);
            btnPTReport.MouseLeave += new MouseEventHandler(this.btnMouseLeave);
            btnPTReport.MouseLeftButtonDown += new MouseButtonEventHandler(this.btnMouseDown);

            btnTTReport.MouseEnter += new MouseEventHandler(this.btnMouseEnter);
            btnTTReport.MouseLeave += new MouseEventHandler(this.btnMouseLeave);
            btnTTReport.MouseLeftButtonDown += new MouseButtonEventHandler(this.btnMouseDown);
        }

        #region 按鈕事件

        /// <summary>
        /// Swaps the hovered button's image to its _hover resource. The checks are separate ifs
        /// rather than else-if, but sender can match at most one button, so only one binding is
        /// set. LocImageExtension.SetBinding binds Image.Source to a localized resource, so the
        /// picture follows the current culture instead of staying a fixed bitmap. A sender that
        /// matches none of the seven buttons changes nothing.
        /// </summary>
        void btnMouseEnter(object sender, EventArgs e)
        {
            // Failures while building or applying the binding are caught here, so a bad resource
            // key does not escape the mouse event.
            try
            {
                if (sender == btnGoBack)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:btn_back_hover");
                    locExtension.SetBinding(btnGoBack, Image.SourceProperty);
                }

                if (sender == btnImport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:btn_importList_hover");
                    locExtension.SetBinding(btnImport, Image.SourceProperty);
                }

                if (sender == btnBTReport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:Battery_Test_hover");
                    locExtension.SetBinding(btnBTReport, Image.SourceProperty);
                }

                if (sender == btnSYSReport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:System_Test_hover");
                    locExtension.SetBinding(btnSYSReport, Image.SourceProperty);
                }

                if (sender == btnIVTReport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:In_Vehicle_Test_hover");
                    locExtension.SetBinding(btnIVTReport, Image.SourceProperty);
                }

                if (sender == btnPTReport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:Pack_Test_hover");
                    locExtension.SetBinding(btnPTReport, Image.SourceProperty);
                }

                if (sender == btnTTReport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:Truck_Test_hover");
                    locExtension.SetBinding(btnTTReport, Image.SourceProperty);
                }
            }
            catch (Exception u)
            {
                Logger.e("error : reason = {0}", u.Message);
            }
        }

        /// <summary>
        /// Puts back the plain image when the pointer leaves. This undoes either the _hover image
        /// set by btnMouseEnter or the _msover image set by btnMouseDown, whichever was showing.
        /// </summary>
        void btnMouseLeave(object sender, EventArgs e)
        {
            try
            {
                if (sender == btnGoBack)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:btn_back");
                    locExtension.SetBinding(btnGoBack, Image.SourceProperty);
                }

                if (sender == btnImport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:btn_importList");
                    locExtension.SetBinding(btnImport, Image.SourceProperty);
                }

                if (sender == btnBTReport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:Battery_Test");
                    locExtension.SetBinding(btnBTReport, Image.SourceProperty);
                }

                if (sender == btnSYSReport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:System_Test");
                    locExtension.SetBinding(btnSYSReport, Image.SourceProperty);
                }

                if (sender == btnIVTReport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:In_Vehicle_Test");
                    locExtension.SetBinding(btnIVTReport, Image.SourceProperty);
                }

                if (sender == btnPTReport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:Pack_Test");
                    locExtension.SetBinding(btnPTReport, Image.SourceProperty);
                }

                if (sender == btnTTReport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:Truck_Test");
                    locExtension.SetBinding(btnTTReport, Image.SourceProperty);
                }
            }
            catch (Exception u)
            {
                Logger.e("error : reason = {0}", u.Message);
            }
        }

        /// <summary>
        /// Shows the pressed-state _msover image on left button down. Nothing here restores the
        /// image on button up, so the pressed image stays until MouseLeave swaps in the plain one.
        /// </summary>
        void btnMouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (sender == btnGoBack)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:btn_back_msover");
                    locExtension.SetBinding(btnGoBack, Image.SourceProperty);
                }

                if (sender == btnImport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:btn_importList_msover");
                    locExtension.SetBinding(btnImport, Image.SourceProperty);
                }

                if (sender == btnBTReport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:Battery_Test_msover");
                    locExtension.SetBinding(btnBTReport, Image.SourceProperty);
                }

                if (sender == btnSYSReport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:System_Test_msover");
                    locExtension.SetBinding(btnSYSReport, Image.SourceProperty);
                }

                if (sender == btnIVTReport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:In_Vehicle_Test_msover");
                    locExtension.SetBinding(btnIVTReport, Image.SourceProperty);
                }

                if (sender == btnPTReport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:Pack_Test_msover");
                    locExtension.SetBinding(btnPTReport, Image.SourceProperty);
                }

                if (sender == btnTTReport)
                {
                    var locExtension = new LocImageExtension("ResourceAssembly:ResTexts:Truck_Test_msover");
                    locExtension.SetBinding(btnTTReport, Image.SourceProperty);
                }
            }
            catch (Exception u)
            {
                Logger.e("error : reason = {0}", u.Message);
            }
        }

        /// <summary>
        /// Hands navigation to Switcher, which replaces this page with the main window instance
        /// held by pageSwitcher.
        /// </summary>
        private void goBackMainWidnow(object sender, RoutedEventArgs e)
        {
            Switcher.Switch(Switcher.pageSwitcher.uiMainWindow);
        }

        /// <summary>
        /// Refreshes the report buttons from the files on disk when the page loads, so the buttons
        /// match whatever reports are already saved.
        /// </summary>
        private void onLoadWindow(object sender, RoutedEventArgs e)
        {
            doCheckFileExists();
        }

        /// <summary>
        /// Sets each of the five report buttons from whether its file exists: enabled at full
        /// opacity, or disabled at 0.3 so it looks greyed out. The folder and file name are joined
        /// by plain string concatenation, so the folder constant needs a trailing separator for the
        /// check to look inside it. The method is public and is also called after a successful
        /// import. Every call reads the disk again, so it catches files added or removed since the
        /// last call. The start-stop report has no button state here.
        /// </summary>
        public void doCheckFileExists()
        {
            if (File.Exists(Constance.BATTERYTESTER_SAVE_FOLDER + Constance.BATTERYTESTER_BT_REPORT_FILE_NAME))
            {
                btnBTReport.IsEnabled = true;
                btnBTReport.Opacity = 1;
            }
            else
            {
                btnBTReport.IsEnabled = false;
                btnBTReport.Opacity = 0.3;
            }

            if (File.Exists(Constance.BATTERYTESTER_SAVE_FOLDER + Constance.BATTERYTESTER_SYSTEM_REPORT_FILE_NAME))
            {
                btnSYSReport.IsEnabled = true;
                btnSYSReport.Opacity = 1;
            }
            else
            {
                btnSYSReport.IsEnabled = false;
                btnSYSReport.Opacity = 0.3;
            }

            if (File.Exists(Constance.BATTERYTESTER_SAVE_FOLDER + Constance.BATTERYTESTER_IN_VEHICLE_TEST_REPORT_FILE_NAME))
            {
                btnIVTReport.IsEnabled = true;
                btnIVTReport.Opacity = 1;
            }
            else
            {
                btnIVTReport.IsEnabled = false;
                btnIVTReport.Opacity = 0.3;
            }

            if (File.Exists(Constance.BATTERYTESTER_SAVE_FOLDER + Constance.BATTERYTESTER_PACK_TEST_REPORT_FILE_NAME))
            {
                btnPTReport.IsEnabled = true;
                btnPTReport.Opacity = 1;
            }
            else
            {
                btnPTReport.IsEnabled = false;
                btnPTReport.Opacity = 0.3;
            }

            if (File.Exists(Constance.BATTERYTESTER_SAVE_FOLDER + Constance.BATTERYTESTER_TRUCK_TEST_REPORT_FILE_NAME))
            {
                btnTTReport.IsEnabled = true;
                btnTTReport.Opacity = 1;
            }
            else
            {
                btnTTReport.IsEnabled = false;
                btnTTReport.Opacity = 0.3;
            }
        }

        private void gotoViewBTReportWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                // On the first click this builds the window, subscribes to Closed and shows it
                // non-modally, so this page stays usable while the report is open.
                if (uiBatteryTestWindow == null)
                {
                    uiBatteryTestWindow = new ViewBatteryDataDetailWindow(DeviceDataConverter.TestType.batteryTestFor2400);
                    uiBatteryTestWindow.Title = Translator.getCurrentValue("resTitleBatteryTester_BatteryTester");
                    // uiControl gives the detail window a reference back to this page.
                    uiBatteryTestWindow.uiControl = this;
                    uiBatteryTestWindow.Closed += new EventHandler(uiBatteryTestWindow_Closed);

                    uiBatteryTestWindow.Show();
                }
                else
                {
                    // A later click reuses the open window. A minimized window is restored first,
                    // because Focus does not change WindowState.
                    if (uiBatteryTestWindow.WindowState == System.Windows.WindowState.Minimized)
                    {
                        uiBatteryTestWindow.WindowState = System.Windows.WindowState.Normal;
                    }
                    uiBatteryTestWindow.Focus();
                }
            }
            catch (Exception u)
            {
                Console.WriteLine(u.Message);
            }
        }

        /// <summary>
        /// Uses the same single-window pattern as the battery report, for the system test type.
        /// Failures here are passed to Logger.e as the full exception text instead of going to the
        /// console.
        /// </summary>
        private void gotoViewSYSReportWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                if (uiSystemTestWindow == null)
                {
                    uiSystemTestWindow = new ViewBatteryDataDetailWindow(DeviceDataConverter.TestType.systemTestFor2400);
                    uiSystemTestWindow.Title = Translator.getCurrentValue("resTitleBatteryTester_SystemTester");
                    uiSystemTestWindow.uiControl = this;
                    uiSystemTestWindow.Closed += new EventHandler(uiSystemTestWindow_Closed);

                    uiSystemTestWindow.Show();
                }
                else
                {
                    if (uiSystemTestWindow.WindowState == System.Windows.WindowState.Minimized)
                    {
                        uiSystemTestWindow.WindowState = System.Windows.WindowState.Normal;
                    }
                    uiSystemTestWindow.Focus();
                }

            }
            catch (Exception u)
            {
                Logger.e(u.ToString());
            }
        }

        /// <summary>
        /// Start-stop variant. Its title is the fixed string "Battery Tester" rather than a
        /// translation key, so it does not change with the UI language.
        /// </summary>
        private void gotoViewStartStopTestReportWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                if (uiStartStopTestWindow == null)
                {
                    uiStartStopTestWindow = new ViewBatteryDataDetailWindow(DeviceDataConverter.TestType.StartStopTest);
                    uiStartStopTestWindow.Title = "Battery Tester";
                    uiStartStopTestWindow.uiControl = this;
                    uiStartStopTestWindow.Closed += new EventHandler(uiStartStopWindow_Closed);

                    uiStartStopTestWindow.Show();
                }
                else
                {
                    if (uiStartStopTestWindow.WindowState == System.Windows.WindowState.Minimized)
                    {
                        uiStartStopTestWindow.WindowState = System.Windows.WindowState.Normal;
                    }
                    uiStartStopTestWindow.Focus();
                }

            }
            catch (Exception u)
            {
                Logger.e(u.ToString());
            }
        }

        /// <summary>
        /// Takes MouseButtonEventArgs, unlike the RoutedEventArgs handlers above, so it can only be
        /// attached to a mouse button event. The same signature is used by the pack and truck
        /// handlers.
        /// </summary>
        private void gotoViewInVehicleTestReportWindow(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (uiInVehicleTestWindow == null)
                {
                    uiInVehicleTestWindow = new ViewBatteryDataDetailWindow(DeviceDataConverter.TestType.inVehicleTestFor2400);
                    uiInVehicleTestWindow.Title = Translator.getCurrentValue("resTitleBatteryTester_InVehicleTester");
                    uiInVehicleTestWindow.uiControl = this;
                    uiInVehicleTestWindow.Closed += new EventHandler(uiInVehicleTestWindow_Closed);

                    uiInVehicleTestWindow.Show();
                }
                else
                {
                    if (uiInVehicleTestWindow.WindowState == System.Windows.WindowState.Minimized)
                    {
                        uiInVehicleTestWindow.WindowState = System.Windows.WindowState.Normal;
                    }
                    uiInVehicleTestWindow.Focus();
                }

            }
            catch (Exception u)
            {
                Logger.e(u.ToString());
            }
        }

        /// <summary>
        /// Same single-window pattern, for the pack test type.
        /// </summary>
        private void gotoViewPackTestReportWindow(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (uiPackTestWindow == null)
                {
                    uiPackTestWindow = new ViewBatteryDataDetailWindow(DeviceDataConverter.TestType.packTestFor2400);
                    uiPackTestWindow.Title = Translator.getCurrentValue("resTitleBatteryTester_PackTester");
                    uiPackTestWindow.uiControl = this;
                    uiPackTestWindow.Closed += new EventHandler(uiPackTestWindow_Closed);

                    uiPackTestWindow.Show();
                }
                else
                {
                    if (uiPackTestWindow.WindowState == System.Windows.WindowState.Minimized)
                    {
                        uiPackTestWindow.WindowState = System.Windows.WindowState.Normal;
                    }
                    uiPackTestWindow.Focus();
                }

            }
            catch (Exception u)
            {
                Logger.e(u.ToString());
            }
        }

        /// <summary>
        /// Same single-window pattern, for the truck test type.
        /// </summary>
        private void gotoViewTruckTestReportWindow(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (uiTruckTestWindow == null)
                {
                    uiTruckTestWindow = new ViewBatteryDataDetailWindow(DeviceDataConverter.TestType.truckTestFor2400);
                    uiTruckTestWindow.Title = Translator.getCurrentValue("resTitleBatteryTester_TruckTester");
                    uiTruckTestWindow.uiControl = this;
                    uiTruckTestWindow.Closed += new EventHandler(uiTruckTestWindow_Closed);

                    uiTruckTestWindow.Show();
                }
                else
                {
                    if (uiTruckTestWindow.WindowState == System.Windows.WindowState.Minimized)
                    {
                        uiTruckTestWindow.WindowState = System.Windows.WindowState.Normal;
                    }
                    uiTruckTestWindow.Focus();
                }

            }
            catch (Exception u)
            {
                Logger.e(u.ToString());
            }
        }

        /// <summary>
        /// Unsubscribes and clears the static field, so the next click builds a fresh window. A WPF
        /// window cannot be shown again after it has closed, so reusing the old reference would
        /// throw on Show.
        /// </summary>
        private void uiBatteryTestWindow_Closed(object sender, EventArgs e)
        {
            uiBatteryTestWindow.Closed -= new EventHandler(uiBatteryTestWindow_Closed);
            uiBatteryTestWindow = null;
        }

        /// <summary>
        /// Same cleanup for the in-vehicle window. Without it, the null check in
        /// gotoViewInVehicleTestReportWindow would keep finding the closed window.
        /// </summary>
        private void uiInVehicleTestWindow_Closed(object sender, EventArgs e)
        {
            uiInVehicleTestWindow.Closed -= new EventHandler(uiInVehicleTestWindow_Closed);
            uiInVehicleTestWindow = null;
        }

        private void uiPackTestWindow_Closed(object sender, EventArgs e)
        {
            uiPackTestWindow.Closed -= new EventHandler(uiPackTestWindow_Closed);
            uiPackTestWindow = null;
        }

        private void uiTruckTestWindow_Closed(object sender, EventArgs e)
        {
            uiTruckTestWindow.Closed -= new EventHandler(uiTruckTestWindow_Closed);
            uiTruckTestWindow = null;
        }

        private void uiSystemTestWindow_Closed(object sender, EventArgs e)
        {
            uiSystemTestWindow.Closed -= new EventHandler(uiSystemTestWindow_Closed);
            uiSystemTestWindow = null;
        }

        /// <summary>
        /// The handler name differs from its field's name, but it clears uiStartStopTestWindow, the
        /// field set up in gotoViewStartStopTestReportWindow.
        /// </summary>
        private void uiStartStopWindow_Closed(object sender, EventArgs e)
        {
            uiStartStopTestWindow.Closed -= new EventHandler(uiStartStopWindow_Closed);
            uiStartStopTestWindow = null;
        }

        /// <summary>
        /// Unlike the handlers above, this opens a new window on every call, using the batteryTest
        /// type and a fixed English title. The window is not stored in a field, so several can be
        /// open at once and nothing is cleared when they close.
        /// </summary>
        private void gotoViewSSReportWindow(object sender, RoutedEventArgs e)
        {
            ViewBatteryDataDetailWindow w = new ViewBatteryDataDetailWindow(DeviceDataConverter.TestType.batteryTest);
            w.uiControl = this;
            w.Title = "Battery Tester-Start Stop Test";
            w.Show();
        }

        /// <summary>
        /// Same as gotoViewSSReportWindow except for the title.
        /// </summary>
        private void gotoViewIRReportWindow(object sender, RoutedEventArgs e)
        {
            ViewBatteryDataDetailWindow w = new ViewBatteryDataDetailWindow(DeviceDataConverter.TestType.batteryTest);
            w.uiControl = this;
            w.Title = "Battery Tester-IR Test";
            w.Show();
        }

        /// <summary>
        /// Builds the window first and shows it only if canUse returns true. Otherwise clearMutex
        /// is called on the unused instance before the reference is dropped. No title is set on
        /// this path.
        /// </summary>
        private void gotoViewEVReportWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewBatteryDataDetailWindow w = new ViewBatteryDataDetailWindow(DeviceDataConverter.TestType.batteryTest);
                if (w.canUse() == true)
                {
                    w.uiControl = this;
                    w.Show();
                }
                else
                {
                    w.clearMutex();
                    w = null;
                }
            }
            catch (Exception u)
            {
                Console.WriteLine(u.Message);
            }
        }

        #endregion

        /// <summary>
        /// Progress callback for the import, raised on the worker thread. Dispatcher.Invoke moves
        /// the bar update onto the UI thread and blocks the worker until the value is set. The
        /// percentage reaches the bar unchanged; for example, 40 sets Value to 40.
        /// </summary>
        private void didProcessData(int iPercent)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    this.ImageTransmissionBar.Value = iPercent;
                }
                                    ));
        }

        /// <summary>
        /// Lets the user pick a file, then imports it on a background thread while ImportMask
        /// covers the page. On the worker the order is: subscribe to progress, import, show the
        /// outcome on the UI thread, hide the mask and reset the bar, then unsubscribe. If the
        /// dialog is cancelled, nothing happens.
        /// </summary>
        private void doImportList(object sender, RoutedEventArgs e)
        {
            // The WinForms dialog is disposed when the using block ends.
            using (System.Windows.Forms.OpenFileDialog objOpenDialog = new System.Windows.Forms.OpenFileDialog())
            {
                objOpenDialog.Title = Translator.getCurrentValue("resChooseImportTitle");
                // The filter uses the label|pattern form. With the extension constant inserted,
                // the label reads "Report file (*" plus the extension plus ")", and the pattern
                // matches files ending in that extension, the only choice offered.
                objOpenDialog.Filter = "Report file (*" + Constance.IMPORT_FILE_EXT + ")|*" + Constance.IMPORT_FILE_EXT;
                objOpenDialog.FilterIndex = 1;

                if (objOpenDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The mask is shown on the UI thread before the worker starts. It is hidden
                    // only by the worker's final Invoke.
                    ImportMask.Visibility = Visibility.Visible;

                    try
                    {
                        // mAlertThread is overwritten on every import. A new Thread is a
                        // foreground thread by default, which is why shutdown and unload abort it.
                        mAlertThread = new Thread(delegate ()
                        {
                            // Subscribing inside the worker ties progress reports to this import.
                            // The removal at the end works even though it uses a new delegate,
                            // because delegates compare equal by target and method.
                            DeviceDataConverter.TestType.didProcessImportData += new DeviceDataConverter.TestType.didProcessImport(didProcessData);

                            // Runs the import synchronously on this worker and returns a status
                            // string. Only "SUCCEED" and "FORMAT_NO_SUPPORT" get their own
                            // messages; any other value, including an empty one, is reported as a
                            // failure.
                            string status = DeviceDataConverter.TestType.importReportByString(objOpenDialog.FileName);

                            if (status == "SUCCEED")
                            {
                                // On success, buttons whose report files now exist are enabled,
                                // the notice is shown, and then doCheckFileExists re-checks all
                                // five buttons. MessageBox.Show is modal inside Invoke, so the
                                // worker waits for the user to dismiss the dialog before the mask
                                // is hidden.
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                delegate
                                {
                                    if (File.Exists(Constance.BATTERYTESTER_SAVE_FOLDER + Constance.BATTERYTESTER_BT_REPORT_FILE_NAME))
                                    {
                                        this.btnBTReport.IsEnabled = true;
                                        this.btnBTReport.Opacity = 1;
                                    }
                                    if (File.Exists(Constance.BATTERYTESTER_SAVE_FOLDER + Constance.BATTERYTESTER_SYSTEM_REPORT_FILE_NAME))
                                    {
                                        this.btnSYSReport.IsEnabled = true;
                                        this.btnSYSReport.Opacity = 1;
                                    }
                                    if (File.Exists(Constance.BATTERYTESTER_SAVE_FOLDER + Constance.BATTERYTESTER_IN_VEHICLE_TEST_REPORT_FILE_NAME))
                                    {
                                        this.btnIVTReport.IsEnabled = true;
                                        this.btnIVTReport.Opacity = 1;
                                    }
                                    if (File.Exists(Constance.BATTERYTESTER_SAVE_FOLDER + Constance.BATTERYTESTER_PACK_TEST_REPORT_FILE_NAME))
                                    {
                                        this.btnPTReport.IsEnabled = true;
                                        this.btnPTReport.Opacity = 1;
                                    }
                                    if (File.Exists(Constance.BATTERYTESTER_SAVE_FOLDER + Constance.BATTERYTESTER_TRUCK_TEST_REPORT_FILE_NAME))
                                    {
                                        this.btnTTReport.IsEnabled = true;
                                        this.btnTTReport.Opacity = 1;
                                    }
                                    MessageBox.Show(Translator.getCurrentValue("resImportSucceed"), Translator.getCurrentValue("resNoticeDialogTitle"),
                                                                                                                                     MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    doCheckFileExists();
                                }
                                                            ));
                            }
                            else if (status == "FORMAT_NO_SUPPORT")
                            {
                                // Shows the format error with the error icon. As on success, the
                                // worker waits for the dialog to close before it continues.
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                delegate
                                {
                                    MessageBox.Show(Translator.getCurrentValue("resImportFormatError"), Translator.getCurrentValue("resErrorDialogTitle"),
                                                                                                                                     MessageBoxButton.OK, MessageBoxImage.Hand);
                                }
                                                            ));
                            }
                            else
                            {
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                delegate
                                {
                                    MessageBox.Show(Translator.getCurrentValue("resImportFailed"), Translator.getCurrentValue("resErrorDialogTitle"),
                                                                                                                                     MessageBoxButton.OK, MessageBoxImage.Hand);
                                }
                                                            ));
                            }

                            // Runs after every status, so the mask is removed and the bar is reset
                            // to 0, ready for the next import.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate
                            {
                                this.ImportMask.Visibility = Visibility.Hidden;
                                this.ImageTransmissionBar.Value = 0;
                            }
                                                ));

                            DeviceDataConverter.TestType.didProcessImportData -= new DeviceDataConverter.TestType.didProcessImport(didProcessData);
                        }
                    );

                        // Start returns at once. The catches below cover only creating and
                        // starting the thread; exceptions inside the worker are raised on that
                        // thread, not here.
                        mAlertThread.Start();
                    }
                    catch (ThreadAbortException ex)
                    {
                        Logger.e(ex.Message);
                    }
                    catch (Exception ex)
                    {
                        Logger.e(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a process on the folder path returned by Functions.createAppCopyFolder. On
        /// Windows, passing a folder path opens it in the shell's file browser.
        /// </summary>
        private void doOpenFileFolder(object sender, RoutedEventArgs e)
        {
            Process.Start(Functions.createAppCopyFolder());
        }

        #region "ISwitchable interface members"
        /// <summary>
        /// ISwitchable member. Any state passed in when switching to this page is ignored.
        /// </summary>
        public void UtilizeState(object state)
        {
        }

        #endregion

        /// <summary>
        /// Aborts the import worker when the dispatcher shuts down, so a running import does not
        /// keep the process alive after the UI is gone. The field is cleared so a later unload
        /// skips the abort.
        /// </summary>
        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            try
            {
                if (mAlertThread != null)
                {
                    mAlertThread.Abort();
                    mAlertThread = null;
                }
            }
            catch (ThreadAbortException ex)
            {
                Logger.e(ex.Message);
            }
            catch (Exception ex)
            {
                Logger.e(ex.Message);
            }
        }

        /// <summary>
        /// Runs when the page unloads. It aborts any import worker and removes the progress
        /// handler, because an aborted worker never reaches its own removal at the end of the
        /// thread. After a finished import the field still holds the stopped thread, and aborting a
        /// stopped thread has no effect. Removing a handler that is not subscribed leaves a
        /// standard event's list unchanged.
        /// </summary>
        private void doWindowUnload(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mAlertThread != null)
                {
                    mAlertThread.Abort();
                    mAlertThread = null;
                }
                DeviceDataConverter.TestType.didProcessImportData -= new DeviceDataConverter.TestType.didProcessImport(didProcessData);
            }
            catch (ThreadAbortException ex)
            {
                Logger.e(ex.Message);
            }
            catch (Exception ex)
            {
                Logger.e(ex.Message);
            }
        }
    }
}
