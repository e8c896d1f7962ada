/*
 * Watches for a tester and, in RECIEVE mode, downloads its test data; RENEW mode shows the same
 * detection screen with other images and no start button. On load a background thread polls the
 * shared Command, every 0.5 s or every 1 s once a device answers, and reports availability to
 * didFinishedDetection on the UI thread, which unlocks or locks the start button. Start subscribes
 * four Command events and calls getDeviceTestData; progress moves the bar, and end, empty or error
 * each remove all four and restore the page. Unload or dispatcher shutdown disposes the Command
 * and aborts the helper threads.
 */
using System;
using System.Diagnostics;
using System.Threading;
using BatteryTester_BT2400HD;
using BatteryTester_BT2400HD.DeviceCommand;
using HtmlAgilityPack;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace BatteryTester_BT2400HD
{
    public partial class RecieveBatteryDataWindow : UserControl, ISwitchable
    {
        /// <summary>
        /// Kept in emType; it picks the header and illustration images, decides whether the start
        /// button is shown, and decides whether a READ-only tester is sent back to the menu.
        /// </summary>
        public enum CONTROL_TYPE : int
        {
            RECIEVE = 1,
            RENEW = 2
        }

        /// <summary>
        /// Signature used to pass a detection result through Dispatcher.Invoke to
        /// didFinishedDetection.
        /// </summary>
        public delegate void didDetectDeviceFinished(bool isAvailable);


        private CONTROL_TYPE emType;
        /// <summary>
        /// Polling thread started on load; it runs until unload or shutdown aborts it.
        /// </summary>
        private Thread objDetectionDeviceThread = null;
        /// <summary>
        /// Animation thread that exists only between doStartTransmissionImageShow and
        /// doEndTransmissionImageShow.
        /// </summary>
        private Thread objTransmissionDataThread = null;
        /// <summary>
        /// Animates the linking icon after Command announces a connection; didFinishedDetection
        /// aborts it when the next detection result arrives.
        /// </summary>
        private Thread objConnectedDeviceThread = null;
        /// <summary>
        /// The one Command used by both the detection thread and the transfer; the teardown
        /// handlers dispose it and set the field to null.
        /// </summary>
        private Command objDeviceCommand = new Command();

        public RecieveBatteryDataWindow(CONTROL_TYPE emType)
        {
            InitializeComponent();
            // Hooked so that the threads and the Command are also released when the application's
            // dispatcher shuts down; unLoadWindow removes the hook again.
            this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;

            //set button event
            btnGoBack.MouseEnter += new MouseEventHandler(btnMouseEnter);
            btnGoBack.MouseLeave += new MouseEventHandler(btnMouseLeave);
            btnGoBack.MouseLeftButtonDown += new MouseButtonEventHandler(btnMouseDown);

            this.emType = emType;


            // RECIEVE shows the start button and wires its hover images; RENEW hides the button
            // and shows the notice bar in its place.
            if (emType == CONTROL_TYPE.RECIEVE)
            {
                ImageNoticeBar.Visibility = Visibility.Hidden;
                //set button event
                startReceiveButton.MouseEnter += new MouseEventHandler(btnMouseEnter);
                startReceiveButton.MouseLeave += new MouseEventHandler(btnMouseLeave);
                startReceiveButton.MouseLeftButtonDown += new MouseButtonEventHandler(btnMouseDown);
                // Each LocImageExtension binds the Image's Source to the named resource in
                // ResTexts, so the image comes from the localized resources rather than a fixed
                // file.
                new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:title_getBatterData").SetBinding(headImage, Image.SourceProperty);
                new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:ill_connect").SetBinding(canReceiveDataImage, Image.SourceProperty);
            }
            else
            {
                startReceiveButton.Visibility = Visibility.Hidden;
                ImageNoticeBar.Visibility = Visibility.Visible;
                new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:title_renewBatteryDatabase").SetBinding(headImage, Image.SourceProperty);
                new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:ill_connect_02").SetBinding(canReceiveDataImage, Image.SourceProperty);
            }
        }

        /// <summary>
        /// Hover, leave and press each bind a different resource image to whichever of the two
        /// buttons raised the event. The sender is compared by reference, so any other sender
        /// changes nothing.
        /// </summary>
        private void btnMouseEnter(object sender, EventArgs e)
        {
            try
            {
                if (sender == btnGoBack)
                {
                    new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:btn_back_hover").SetBinding(btnGoBack, Image.SourceProperty);
                }
                if (sender == startReceiveButton)
                {
                    new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:btn_start_hover").SetBinding(startReceiveButton, Image.SourceProperty);
                }
            }
            catch (Exception ex)
            {
                Logger.e("error : reason = {0}", ex.Message);
            }
        }

        private void btnMouseLeave(object sender, EventArgs e)
        {
            try
            {
                if (sender == btnGoBack)
                {
                    new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:btn_back").SetBinding(btnGoBack, Image.SourceProperty);
                }
                if (sender == startReceiveButton)
                {
                    new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:btn_start").SetBinding(startReceiveButton, Image.SourceProperty);
                }
            }
            catch (Exception ex)
            {
                Logger.e("error : reason = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Press shows the msover image and leave restores the plain one, so a pressed button keeps
        /// its pressed look until the pointer exits.
        /// </summary>
        private void btnMouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (sender == btnGoBack)
                {
                    new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:btn_back_msover").SetBinding(btnGoBack, Image.SourceProperty);
                }
                if (sender == startReceiveButton)
                {
                    new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:btn_start_msover").SetBinding(startReceiveButton, Image.SourceProperty);
                }
            }
            catch (Exception ex)
            {
                Logger.e("error : reason = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Starts the polling thread each time the page loads and stores it so that unLoadWindow
        /// and the shutdown handler can abort it.
        /// </summary>
        private void onLoadWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                objDetectionDeviceThread = new Thread(doDetection);
                objDetectionDeviceThread.Start();
            }
            catch (Exception ex)
            {
                Logger.e(ex.Message);
            }
        }

        /// <summary>
        /// State shown when no tester answers: the start button is disabled and dimmed, and the
        /// illustration and its border switch to the error images. It touches controls, so it must
        /// run on the UI thread, as it does through didFinishedDetection.
        /// </summary>
        private void doLockReceiveDataButton()
        {
            try
            {
                ImageConnectedBar.Visibility = Visibility.Hidden;
                startReceiveButton.IsEnabled = false;
                startReceiveButton.Opacity = 0.3;
                new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:ill_connect_error").SetBinding(canReceiveDataImage, Image.SourceProperty);
                new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:d_error").SetBinding(canReceiveDataBorderImage, Image.SourceProperty);
            }
            catch (Exception ex)
            {
                Logger.e(ex.Message);
            }
        }

        /// <summary>
        /// Ready state after a tester answers; the illustration is chosen by mode so that RENEW
        /// keeps its own picture.
        /// </summary>
        private void doUnlockReceiveDataButton()
        {
            try
            {
                startReceiveButton.IsEnabled = true;
                startReceiveButton.Opacity = 1.0;
                if (emType == CONTROL_TYPE.RECIEVE)
                {
                    new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:ill_connect").SetBinding(canReceiveDataImage, Image.SourceProperty);
                }
                else
                {
                    new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:ill_connect_02").SetBinding(canReceiveDataImage, Image.SourceProperty);
                }
                new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:d").SetBinding(canReceiveDataBorderImage, Image.SourceProperty);
                // Hides the linking animation bar that doWillConnectedImageShow made visible.
                ImageConnectedBar.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Logger.e(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the start button with the progress text and bar, then starts doSwitchImage. It
        /// must run on the UI thread, and it pairs with doEndTransmissionImageShow, which aborts
        /// that thread.
        /// </summary>
        private void doStartTransmissionImageShow()
        {
            startReceiveButton.Visibility = Visibility.Hidden;
            ImageTransmissionText.Visibility = Visibility.Visible;
            ImageTransmissionBar.Visibility = Visibility.Visible;
            objTransmissionDataThread = new Thread(doSwitchImage);
            objTransmissionDataThread.Start();
        }

        /// <summary>
        /// Brings the start button back only in RECIEVE mode. It expects
        /// doStartTransmissionImageShow to have run first, because it calls Abort on
        /// objTransmissionDataThread directly.
        /// </summary>
        private void doEndTransmissionImageShow()
        {
            if (emType == CONTROL_TYPE.RECIEVE)
            {
                startReceiveButton.Visibility = Visibility.Visible;
            }

            ImageTransmissionText.Visibility = Visibility.Hidden;
            ImageTransmissionBar.Visibility = Visibility.Hidden;
            objTransmissionDataThread.Abort();
            objTransmissionDataThread = null;
        }

        /// <summary>
        /// Reuses the menu page instance that PageControl created rather than building a new one;
        /// both arguments are ignored, so didFinishedDetection calls it with nulls.
        /// </summary>
        private void goBackMainWidnow(object sender, RoutedEventArgs e)
        {
            Switcher.Switch(Switcher.pageSwitcher.uiMainWindow);
        }

        /// <summary>
        /// Runs on the UI thread for each reported detection result and first stops any linking
        /// animation. If the tester is available but READ-only and the page is in RENEW mode, it
        /// shows an error and returns to the menu; otherwise available unlocks and unavailable
        /// locks the start button. Example: a READWRITE tester in RENEW mode unlocks it.
        /// </summary>
        private void didFinishedDetection(bool bIsAvailable)
        {
            try
            {
                if (objConnectedDeviceThread != null)
                {
                    objConnectedDeviceThread.Abort();
                    objConnectedDeviceThread = null;
                }

                if (bIsAvailable)
                {
                    if (objDeviceCommand.devicetype == DEVICE_TYPE.READ && emType == CONTROL_TYPE.RENEW)
                    {
                        // The detection thread stays blocked while this box is open, since it
                        // waits in Dispatcher.Invoke for this call to return.
                        MessageBox.Show(Translator.getCurrentValue("resNoSupportRenewFunction"), Translator.getCurrentValue("resNoSupportRenewFunctionTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                        goBackMainWidnow(null, null);
                        return;
                    }
                    doUnlockReceiveDataButton();
                }
                else
                {
                    doLockReceiveDataButton();
                }
            }
            catch (ThreadAbortException e)
            {
                // The same lock or unlock is applied on this path, so the button still matches the
                // result that was passed in.
                if (bIsAvailable)
                {
                    doUnlockReceiveDataButton();
                }
                else
                {
                    doLockReceiveDataButton();
                }
                Logger.e(e.Message);
            }
            catch (Exception e)
            {
                Logger.e(e.Message);
            }
        }

        /// <summary>
        /// Detection loop on its own thread. It subscribes willConnected once, then keeps asking
        /// the Command whether a tester answers. When one does, it reports true each time and waits
        /// 1000 ms. When none does, it waits 500 ms and reports false only while Command.detected
        /// is false, so while detected is true the page keeps its current state. The loop ends only
        /// by Thread.Abort, whose exception is logged.
        /// </summary>
        private void doDetection()
        {
            try
            {
                int iSleepTime = 500;
                objDeviceCommand.willConnectedDHCDevice += willConnected;
                while (true)
                {
                    // Copied to a local because the teardown handlers set the field to null from
                    // the UI thread; the null check then skips this poll instead of throwing.
                    Command objCommand = objDeviceCommand;
                    if (objCommand != null)
                    {
                        if (objCommand.isDeviceAvailable())
                        {
                            iSleepTime = 1000;
                            // Invoke blocks this thread until didFinishedDetection has run, so
                            // results are never queued faster than the UI handles them.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal
                                              , new didDetectDeviceFinished(didFinishedDetection), true);
                        }
                        else
                        {
                            iSleepTime = 500;
                            if (!objCommand.detected)
                            {
                                this.Dispatcher.Invoke(DispatcherPriority.Normal
                                              , new didDetectDeviceFinished(didFinishedDetection), false);
                            }
                        }
                    }
                    Thread.Sleep(iSleepTime);
                }
            }
            catch (ThreadAbortException e)
            {
                Logger.e(e.Message);
            }
        }

        /// <summary>
        /// Counts iImageId through 1 to 4 every 100 ms while a transfer runs, calling into the UI
        /// thread each step; it stops only when aborted.
        /// </summary>
        private void doSwitchImage()
        {
            int iImageId = 1;
            while (true)
            {
                iImageId = iImageId > 4 ? 1 : iImageId;

                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(
                    delegate
                    {
                    }
                    )
                );
                iImageId++;

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Starts a transfer. It greys out the back button so the page cannot be left mid-transfer,
        /// starts the progress display, subscribes the four Command events and then requests the
        /// data. The handlers are added before getDeviceTestData so that an outcome raised during
        /// that call is seen; an exception goes to didErrorReceive, which removes them again.
        /// </summary>
        private void startReceiveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnGoBack.Opacity = 0.3;
                btnGoBack.IsEnabled = false;

                doStartTransmissionImageShow();
                new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:ill_connect").SetBinding(canReceiveDataImage, Image.SourceProperty);

                // Each press adds the handlers anew; every end handler removes all four, so none
                // remain once a transfer has finished.
                objDeviceCommand.didEndReceivedDate += new Command.didEndReceivedDateByHTMLString(didEndReceive);
                objDeviceCommand.didErrorReceivedDate += new Command.didErrorDeceivedDate(didErrorReceive);
                objDeviceCommand.didEmptyReceivedDate += new Command.didEndReceivedDateEmpty(didEmptyReceive);
                objDeviceCommand.didReceivedProgressDate += new Command.didReceivedProgress(doReceivedData);
                objDeviceCommand.getDeviceTestData();
            }
            catch (Exception ex)
            {
                Logger.e(ex.Message);
                didErrorReceive();
            }
            finally
            {
                GC.Collect();
            }
        }


        /// <summary>
        /// Invoke sets the bar on the UI thread, which owns it, whichever thread Command raises the
        /// progress event from.
        /// </summary>
        private void doReceivedData(int iPercent)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(
                delegate
                {
                    ImageTransmissionBar.Value = iPercent;
                }
                )
            );
        }

        /// <summary>
        /// Called through willConnected when Command announces a connection. It disables the start
        /// button, shows the linking icon and error border, and starts the animation thread that
        /// didFinishedDetection later aborts.
        /// </summary>
        private void doWillConnectedImageShow()
        {
            try
            {
                ImageConnectedBar.Visibility = Visibility.Visible;
                startReceiveButton.IsEnabled = false;
                startReceiveButton.Opacity = 0.3;
                ImageConnectedBar.Visibility = Visibility.Visible;
                new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:icon_linking").SetBinding(canReceiveDataImage, Image.SourceProperty);
                new WPFLocalizeExtension.Extensions.LocImageExtension("ResourceAssembly:ResTexts:d_error").SetBinding(canReceiveDataBorderImage, Image.SourceProperty);
                objConnectedDeviceThread = new Thread(doSwitchConnectImage);
                objConnectedDeviceThread.Start();
            }
            catch (Exception ex)
            {
                Logger.e(ex.Message);
            }
        }

        /// <summary>
        /// Every 500 ms binds ImageConnectedBar to the next linking frame; it runs until aborted,
        /// and that abort, like any other exception, is caught and logged.
        /// </summary>
        private void doSwitchConnectImage()
        {
            try
            {
                int iImageId = 1;
                while (true)
                {
                    // Wraps 5 back to 1, so the frames cycle 1, 2, 3, 4, 1 and so on; for 3 the
                    // key becomes linking_03.
                    iImageId = iImageId > 4 ? 1 : iImageId;

                    this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(
                    delegate
                    {
                        // Reading iImageId inside the delegate gives the current frame, because
                        // Invoke runs the delegate before this thread increments the counter.
                        string sImageFile = string.Format("ResourceAssembly:ResTexts:linking_0{0}", iImageId.ToString());
                        new WPFLocalizeExtension.Extensions.LocImageExtension(sImageFile).SetBinding(ImageConnectedBar, Image.SourceProperty);
                    }
                    )
                    );


                    iImageId++;

                    Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                Logger.e(ex.Message);
            }



        }


        /// <summary>
        /// Handler for Command.willConnectedDHCDevice; it hands the work to the dispatcher because
        /// doWillConnectedImageShow touches controls.
        /// </summary>
        private void willConnected()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(
                delegate
                {
                    doWillConnectedImageShow();
                }
                )
            );
        }


        /// <summary>
        /// The tester had no data: removes the four handlers, restores the page on the UI thread,
        /// and then shows an information box directly on the thread that raised the event.
        /// </summary>
        private void didEmptyReceive()
        {
            // Removing with a new delegate works because delegates compare equal by target and
            // method, so this one matches the handler added in startReceiveButton_Click.
            objDeviceCommand.didEndReceivedDate -= new Command.didEndReceivedDateByHTMLString(didEndReceive);
            objDeviceCommand.didErrorReceivedDate -= new Command.didErrorDeceivedDate(didErrorReceive);
            objDeviceCommand.didEmptyReceivedDate -= new Command.didEndReceivedDateEmpty(didEmptyReceive);
            objDeviceCommand.didReceivedProgressDate -= new Command.didReceivedProgress(doReceivedData);
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(
                    delegate
                    {
                        doEndTransmissionImageShow();
                        btnGoBack.Opacity = 1.0;
                        btnGoBack.IsEnabled = true;
                    }
                    )
            );
            string sTitle = Translator.getCurrentValue("resInfoDialogTitle");
            string sContent = Translator.getCurrentValue("resDeviceNoData");
            MessageBoxResult objResult = MessageBox.Show(sContent, sTitle, MessageBoxButton.OK, MessageBoxImage.Information);
        }


        /// <summary>
        /// The transfer failed: removes the handlers, disposes the shared Command, then restores
        /// the page and shows the error on the UI thread. It is also called from the catch in
        /// startReceiveButton_Click, which already runs on the UI thread; there Invoke runs the
        /// action directly.
        /// </summary>
        private void didErrorReceive()
        {
            objDeviceCommand.didEndReceivedDate -= new Command.didEndReceivedDateByHTMLString(didEndReceive);
            objDeviceCommand.didErrorReceivedDate -= new Command.didErrorDeceivedDate(didErrorReceive);
            objDeviceCommand.didEmptyReceivedDate -= new Command.didEndReceivedDateEmpty(didEmptyReceive);
            objDeviceCommand.didReceivedProgressDate -= new Command.didReceivedProgress(doReceivedData);
            objDeviceCommand.Dispose();
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new Action(
                        delegate
                        {
                            doEndTransmissionImageShow();
                            btnGoBack.Opacity = 1.0;
                            btnGoBack.IsEnabled = true;
                            string sTitle = Translator.getCurrentValue("resErrorDialogTitle");
                            string sContent = Translator.getCurrentValue("resTransmissionFailure");
                            MessageBoxResult objResult = MessageBox.Show(sContent, sTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        )
            );
        }

        /// <summary>
        /// The transfer finished: removes the handlers, ends the progress display, asks before
        /// erasing the tester's memory, restores the back button and opens a new report page. Each
        /// step is a separate synchronous Invoke, so on the UI thread they run strictly in this
        /// order.
        /// </summary>
        private void didEndReceive(bool bReceiveStatus)
        {
            objDeviceCommand.didEndReceivedDate -= new Command.didEndReceivedDateByHTMLString(didEndReceive);
            objDeviceCommand.didErrorReceivedDate -= new Command.didErrorDeceivedDate(didErrorReceive);
            objDeviceCommand.didEmptyReceivedDate -= new Command.didEndReceivedDateEmpty(didEmptyReceive);
            objDeviceCommand.didReceivedProgressDate -= new Command.didReceivedProgress(doReceivedData);

            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new Action(
                        delegate
                        {
                            doEndTransmissionImageShow();
                        }
                        )
            );

            string sTitle = null;
            string sContent = null;
            MessageBoxResult objResult;

            sTitle = Translator.getCurrentValue("resNoticeDialogTitle");
            sContent = Translator.getCurrentValue("resDeleteDeviceData");

            this.Dispatcher.Invoke(DispatcherPriority.Normal,
            new Action(
            delegate
            {
                objResult = MessageBox.Show(sContent, sTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);

                // The data is erased only when both Yes/No boxes are answered Yes; either No keeps
                // the device data and moves on to the report page.
                if (objResult == MessageBoxResult.Yes)
                {
                    objResult = MessageBox.Show(Translator.getCurrentValue("resDeleteFinalNotice"), Translator.getCurrentValue("resWarningDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (objResult == MessageBoxResult.Yes)
                    {
                        // doEraseDeviceData runs inside this Invoke, so the UI thread waits for
                        // it; its true or false picks the success or failure box.
                        if (objDeviceCommand.doEraseDeviceData())
                        {
                            objResult = MessageBox.Show(Translator.getCurrentValue("resDeleteDeviceDataSuccess"), Translator.getCurrentValue("resDeleteDeviceDataSuccessTitle"), MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            objResult = MessageBox.Show(Translator.getCurrentValue("resDeleteDeviceDataError"), Translator.getCurrentValue("resDeleteDeviceDataErrorTitle"), MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
            }
            )
            );




            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(
                    delegate
                    {
                        //Set Button to normal
                        startReceiveButton.IsHitTestVisible = true;

                        btnGoBack.Opacity = 1.0;
                        btnGoBack.IsEnabled = true;
                    }
                    )
            );



            this.Dispatcher.Invoke(DispatcherPriority.Normal,
            new Action(
            delegate
            {
                // Comes after the erase step, so the report page opens only once any erase has
                // finished.
                Switcher.Switch(new ViewBatteryDataWindow());
            }
            )
            );
        }

        public void UtilizeState(object state)
        {
        }

        /// <summary>
        /// Teardown when the application's dispatcher shuts down. It disposes the Command first,
        /// then aborts each helper thread that is still set. Because the field is set to null, a
        /// detection poll that wakes up in between sees null and skips.
        /// </summary>
        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            try
            {
                if (objDeviceCommand != null)
                {
                    objDeviceCommand.Dispose();
                    objDeviceCommand = null;
                }

                if (objConnectedDeviceThread != null)
                {
                    objConnectedDeviceThread.Abort();
                    objConnectedDeviceThread = null;
                }

                if (objTransmissionDataThread != null)
                {
                    objTransmissionDataThread.Abort();
                    objTransmissionDataThread = null;
                }

                if (objDetectionDeviceThread != null)
                {
                    objDetectionDeviceThread.Abort();
                    objDetectionDeviceThread = null;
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
        /// Removes the shutdown hook first so the teardown cannot run again at exit, then disposes
        /// the Command and aborts the threads. It assumes onLoadWindow ran, since the Command and
        /// the detection thread are used without null checks.
        /// </summary>
        private void unLoadWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
                objDeviceCommand.Dispose();
                objDeviceCommand = null;

                if (objConnectedDeviceThread != null)
                {
                    objConnectedDeviceThread.Abort();
                    objConnectedDeviceThread = null;
                }

                if (objTransmissionDataThread != null)
                {
                    objTransmissionDataThread.Abort();
                    objTransmissionDataThread = null;
                }

                objDetectionDeviceThread.Abort();
                objDetectionDeviceThread = null;
            }
            catch (ThreadAbortException ex)
            {
                Logger.e(ex.Message);
            }
        }

    }

    /// <summary>
    /// Looks up a localized string in ResTexts by key. The ushort overload formats the number into
    /// the same key pattern, so 12 looks up the key "12".
    /// </summary>
    class Translator
    {

        public static string getCurrentValue(ushort iResKey)
        {
            string sContent = string.Format("ResourceAssembly:ResTexts:{0}", iResKey);
            WPFLocalizeExtension.Extensions.LocTextExtension objExtension = new WPFLocalizeExtension.Extensions.LocTextExtension(sContent);
            string sMessage = null;
            objExtension.ResolveLocalizedValue(out sMessage);
            return sMessage;
        }

        public static string getCurrentValue(string sResKey)
        {
            string sContent = string.Format("ResourceAssembly:ResTexts:{0}", sResKey);
            WPFLocalizeExtension.Extensions.LocTextExtension objExtension = new WPFLocalizeExtension.Extensions.LocTextExtension(sContent);
            string sMessage = null;
            objExtension.ResolveLocalizedValue(out sMessage);
            return sMessage;
        }

    }
}
