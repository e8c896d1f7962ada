/*
 * Runs the firmware update on a background thread and reports back through four events.
 * ChangeToBootloadMode asks the running firmware to enter the bootloader and polls USB until the
 * bootloader appears. It then calls DoSTM32FirmwareUpdate for the internal image up to 50 percent
 * and for the external image up to 100, and finally ResetProgram to start the new program. Each
 * stage reads the listener's bar value through didGetProgressEvent and sends new values through
 * didBootloaderModeProgress, so both need subscribers before starting. Success raises
 * didEndBootloaderMode; every failure goes through ShowBootloaderErrorMSG to
 * didErrorBootloaderMode.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.CompilerServices;
using landarenLib;
using System.Windows;
using BatteryTester_BT2400HD.DeviceCommand;
using BatteryTester;
using System.IO;


namespace BatteryTester_BT2400HD
{
    class BootloaderCommand
    {
        #region 委派事件consts
        //change to bootloader
        #region 切bootloader進度callback
        //宣告
        public delegate void didChangeToBootloaderModeProgress(int iPercent);
        //事件
        public event didChangeToBootloaderModeProgress didBootloaderModeProgress;
        #endregion
        #region 切bootloader結束callback
        //宣告
        public delegate void didEndChangeToBootloaderMode(bool bReceiveStatus);
        //事件
        public event didEndChangeToBootloaderMode didEndBootloaderMode;
        #endregion
        #region 切bootloader失敗callback
        //宣告
        public delegate void didErrorChangeToBootloaderMode(string sMessage);
        //事件
        public event didErrorChangeToBootloaderMode didErrorBootloaderMode;
        #endregion
        /// <summary>
        /// Pulls the listener's current bar value so that a stage continues from where the last one
        /// stopped; with several subscribers, only the last one's return value is used.
        /// </summary>
        public delegate int didGetProgress();
        public event didGetProgress didGetProgressEvent;
        #endregion

        public void ChangeToBootloadMode(string intProgramFilePath, string extProgramFilePath)
        {
            // The work runs on a new thread, so this method returns at once and every event below
            // is raised from that thread.
            new Thread(() =>
            {
                try
                {
                    //STM32Cube 更新FW:
                    Command command = new Command();
                    // A device already in bootloader-only mode skips the switch command and goes
                    // straight to the USB search.
                    if (command.devicetype != DEVICE_TYPE.BOOTLOAD_ONLY)
                    {
                        command.doBootLoader();
                    }

                    //Program will stop 然後尋找bootloader UID
                    int failtimes = 0;
                    PnPEntityInfo[] usb = null;
                    // Polls every 100 ms for the bootloader's USB VID and PID, at most 150 times
                    // or about 15 seconds; search errors are logged and count as a miss.
                    while(usb == null && failtimes <150)
                    {
                        try
                        {
                            failtimes++;
                            Thread.Sleep(100);
                            Logger.e("try to find bootloader");
                            usb = EZUSB.WhoUsbDevice(Constance.DHC_BOOTLOADER_VID, Constance.DHC_BOOTLOADER_PID);
                        }
                        catch (Exception ext)
                        {
                            Logger.e($"{ext},fail times = {failtimes}");
                        }
                    }

                    if (usb == null)
                    {
                        Logger.e("fail to find bootloader when changing to bootloader mode ,fail times = " + failtimes);
                        // Thrown only to leave the try; the catch logs it and reports the same
                        // localized failure text.
                        throw new Exception(Translator.getCurrentValue("resFWUpdateFail_TryAgain"));
                    }

                    // Each stage takes a step delay, an inactivity timeout, an image, a target
                    // address and an end percent, and the external image is tried only after the
                    // internal one succeeds. With 600 ms per step the internal bar needs about 30
                    // seconds to reach 50, and with 1200 ms the external one about a minute from
                    // 50 to 100.
                    bool updateInternalStatus = DoSTM32FirmwareUpdate(600, 200000, intProgramFilePath, "0x08010000", 50);

                    if(updateInternalStatus)
                    {
                        bool updateExternalStatus = DoSTM32FirmwareUpdate(1200, 200000, extProgramFilePath, "0x90000000", 100);
                        if (updateExternalStatus)
                        {
                            // A zero exit code from the start command is the only path to the
                            // success event.
                            int ResetState = ResetProgram("0x08010000");
                            if(ResetState != 0)
                            {
                                Logger.e("Reset program failed");
                                ShowBootloaderErrorMSG(Translator.getCurrentValue("resFWUpdateFail_TryAgain"));
                            }
                            else
                            {
                                if (didEndBootloaderMode != null)
                                {
                                    didEndBootloaderMode(true);
                                }
                            }

                        } else
                        {
                            ShowBootloaderErrorMSG(Translator.getCurrentValue("resFWUpdateFail_TryAgain"));
                        }

                    } else
                    {
                        ShowBootloaderErrorMSG(Translator.getCurrentValue("resFWUpdateFail_TryAgain"));
                    }


                }
                catch (Exception ext)
                {
                    Logger.e(ext.ToString());

                    ShowBootloaderErrorMSG(Translator.getCurrentValue("resFWUpdateFail_TryAgain"));
                }
                finally
                {
                    // The extracted images are deleted after success and failure alike, and an
                    // empty path is skipped.
                    if (intProgramFilePath != "")
                    {
                        File.Delete(intProgramFilePath);
                    }
                    if (extProgramFilePath != "")
                    {
                        File.Delete(extProgramFilePath);
                    }
                }
            }).Start();
        }
        public void ShowBootloaderErrorMSG(string Message)
        {
            Logger.e(Message);
            //建立MessageBox作為結果
            if (didErrorBootloaderMode != null)
            {
                // Raised on the worker thread; when no one listens, only the log and console
                // output remain.
                didErrorBootloaderMode(Message);
            }
            Console.WriteLine("匯入檔案出錯" + Environment.NewLine + Message);
        }

        public bool DoSTM32FirmwareUpdate(int speed, int timeout, string binPath,string address,  int endPercent)
        {

            // This stage's starting value comes from the listener, so didGetProgressEvent must
            // have a subscriber before this runs.
            int iBarValue = didGetProgressEvent();
            int ret = 999;
            // Moved forward by every output or error line, so after the start it marks the tool's
            // last sign of life rather than its start.
            DateTime startTime = DateTime.Now;
            using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
            using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
            {
                Process myProcess = new Process();


                myProcess.StartInfo.FileName = @"STM32CubeProgrammer\bin\STM32_Programmer_CLI.exe";
                // Writes the image to the given address over the first USB port and verifies it;
                // the path is quoted so spaces in the save folder survive.
                myProcess.StartInfo.Arguments = "-c port=usb1 -w \"" + binPath + "\" " + address + " -v";

                myProcess.StartInfo.UseShellExecute = false;
                myProcess.StartInfo.RedirectStandardOutput = true;
                myProcess.StartInfo.RedirectStandardError = true;
                myProcess.StartInfo.CreateNoWindow = true;
                try
                {
                    myProcess.OutputDataReceived += (sender, e) =>
                    {
                        // A null line marks the end of the stream, and setting the handle lets the
                        // finally block stop waiting early.
                        if (e.Data == null)
                        {
                            outputWaitHandle.Set();
                        }
                        else
                        {
                            Logger.e(e.Data);
                            startTime = DateTime.Now;
                        }
                    };
                    myProcess.ErrorDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            errorWaitHandle.Set();
                        }
                        else
                        {
                            startTime = DateTime.Now;
                            Logger.e(e.Data);
                        }
                    };

                    myProcess.Start();
                    Logger.e("start to execute STM32_Programmer_CLI.exe");
                    myProcess.BeginOutputReadLine();
                    myProcess.BeginErrorReadLine();

                    // The bar moves one step per pass, sleeping speed ms, until it reaches
                    // endPercent. After that the loop only watches the tool. With timeout 200000
                    // the tool is abandoned once no line has arrived for 230000 ms.
                    while (!myProcess.HasExited && timeout > 0)
                    {
                        if (iBarValue < endPercent)
                        {
                            iBarValue = iBarValue + 1;
                            didBootloaderModeProgress(iBarValue);
                            Thread.Sleep(speed);
                        }
                        var interval = (DateTime.Now - startTime).TotalMilliseconds;
                        Logger.e("時間戳戳戳戳戳戳戳: " + interval);
                        
                        if (interval >= timeout + 30000)
                        {
                            break;
                        }

                    }
                    if (!myProcess.HasExited)
                    {
                        // A tool still running here has been silent past the limit and is killed;
                        // if its exit code cannot then be read, the catch sets ret to 999, which
                        // counts as failure.
                        myProcess.Kill();
                     
                    }
                    else
                    {
                        // On a normal exit the bar fills to endPercent in 10 ms steps, whatever
                        // the exit code.
                        while (iBarValue < endPercent)
                        {
                            iBarValue = iBarValue + 1;
                            didBootloaderModeProgress(iBarValue);
                            Thread.Sleep(10);
                        }
                    }

                    ret = myProcess.ExitCode;
                }
                catch (Exception ext)
                {
                    Logger.e(ext.Message);
                    ret = 999;
                }
                finally
                {
                    // Waits up to timeout/10, 20 seconds for 200000, for each stream's end so the
                    // last tool lines reach the log before the handles are disposed.
                    outputWaitHandle.WaitOne(timeout/10);
                    errorWaitHandle.WaitOne(timeout / 10);
                    myProcess.Dispose();
                }
            }
            var durTime =  ( DateTime.Now - startTime).TotalMilliseconds.ToString();
            Logger.e("主程式更新耗時" + durTime + "ms");
            if (ret == 0)
                return true;
            else
                return false;
        }

        public int ResetProgram(string address)
        {
            int ret = 0;
            try
            {
                DateTime dt1 = DateTime.Now;
                // The -g option starts execution at the address; the tool's exit code is returned
                // unchanged, and -1 means it could not be run.
                ret = RunEXE(@"STM32CubeProgrammer\bin\STM32_Programmer_CLI.exe", "-c port=usb1 -g " + address);
                string durTime = (DateTime.Now - dt1).TotalMilliseconds.ToString();
                Console.WriteLine("reset耗時" + durTime + "ms");
                Logger.e("STM32_Programmer_CLI.exe return = " + ret);
                // Gives the device half a second after the start command before the caller acts on
                // the result.
                Thread.Sleep(500);
                return ret;
            }
            catch (Exception)
            {
                ret = -1;
                return ret;
            }

        }

        public int RunEXE(string filename, string arg)
        {
            try
            {
                Process myProcess = new Process();
                int ret = -1;
                myProcess.StartInfo.FileName = filename;
                myProcess.StartInfo.Arguments = arg;
                myProcess.StartInfo.UseShellExecute = false;
                myProcess.StartInfo.RedirectStandardOutput = true;
                myProcess.StartInfo.RedirectStandardError = true;
                //不跳出cmd視窗
                myProcess.StartInfo.CreateNoWindow = true;
                myProcess.OutputDataReceived += new DataReceivedEventHandler(p_DataReceived);
                myProcess.ErrorDataReceived += new DataReceivedEventHandler(p_DataReceived);
                myProcess.Start();
                myProcess.BeginErrorReadLine();
                myProcess.BeginOutputReadLine();
                // Blocks the worker thread until the tool exits, with no inactivity limit as in
                // DoSTM32FirmwareUpdate.
                myProcess.WaitForExit();
                // 直到跑完了，才會停在這一行
                ret = myProcess.ExitCode;
                myProcess.Close();
                return ret;
            }
            catch (Exception ex)
            {
                Logger.e(ex.ToString());
                return -1;
            }
         
        }
        private void p_DataReceived(object sender, DataReceivedEventArgs e)
        {
            Process myPro = sender as Process;
            // Lines from both streams go to the log; anything not sent by a Process is ignored.
            if (myPro == null)
            { return; }
            Logger.e(e.Data);
        }


    }
}
