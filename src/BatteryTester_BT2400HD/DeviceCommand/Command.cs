/*
 * Drives a battery tester over a serial port at 115200 baud, 8 data bits, no parity and one stop
 * bit. It finds the device's COM port through WMI Plug and Play entries that match a VID and PID,
 * then confirms model and customer code with a text handshake. Once the port is confirmed, it
 * downloads test records, erases device memory, switches to bootloader mode or writes a firmware
 * image. The static sComPortName is set by TryHandshake or RewriteFlash, and every other command
 * refuses to run while it is empty, so a successful isDeviceAvailable call must come first.
 * Downloads are asynchronous: getDeviceTestData only sends the request, cbPortDataReceived gathers
 * the reply, and Convert2HTMLAndSave turns it into per-type HTML reports, with results reported
 * through the events. Firmware writing instead pairs DataReceivedHandler, which appends to
 * sReceiveString, with ReadData, which polls that buffer for an '@' terminator.
 */
using BatteryTester_BT2400HD.DeviceDataConverter;
using landarenLib;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace BatteryTester_BT2400HD.DeviceCommand
{
    class Command
    {
        #region 變數定義
        /// <summary>
        /// Command strings are written unchanged through SerialPort.Write with UTF-8 encoding, so
        /// the trailing carriage return is sent as part of each command.
        /// </summary>
        private const string RECEIVE_DATA_COMMAND = "r^\r"; //獲取測試資料
        private const char RENEW_DATE_COMMAND = 'b';//更新電腦日期到設備

        public const string CHECK_DEVICE_IS_LANDAREN_COMMAND = "zf\r";//底層只要做比對["zf\r"]的這個字串資料後給相對應的回應就可以了
        private const string ERASE_DEVICE_DATA_COMMAND = "call\r";//清楚裝置記憶體資訊

        private const string SEND_PRINT_TITLE_TO_DEVICE_COMMAND = "p";
        private const string ERASE_PRINT_TITLE = "g";

        private const string SEND_END_TO_PRINT_TITLE_TO_DEVICE_COMMAND = "@";
        private const string BREAKLINE_CHAR = "0D";
        private const string CHANGE_TO_BOOTLOADER_MODE_COMMAND = "d^\r";//開啟燒錄模式(要在開燒錄視窗前就先下此指令後進到後進bootloader模式)
        private const string SIGN_OF_DATA_IS_FULL = "full";
        /// <summary>
        /// These four settings plus BAUD_RATE are used for every SerialPort this class opens,
        /// including the firmware port in RewriteFlash.
        /// </summary>
        private const System.IO.Ports.Parity DEFAULT_PARITY = System.IO.Ports.Parity.None;
        private const System.IO.Ports.StopBits DEFAULT_STOPBITS = System.IO.Ports.StopBits.One;
        private const int DATA_TYPE = 8;
        private const int BAUD_RATE = 115200;
        /// <summary>
        /// In TryHandshake the loop breaks once the counter exceeds this value, so a silent port
        /// gets 6 sleeps of 200 ms (about 1.2 s) and 5 extra reads after the first.
        /// </summary>
        private const int GET_DEVICE_STATUS_RETRY_TIMES = 5;// 重試次數

        /// <summary>
        /// Static, so it is shared by all instances. ScanComNamesByPIDVID sets it on any VID/PID
        /// match, even if the handshake later fails; isDeviceAvailable and Dispose clear it.
        /// </summary>
        private static bool isDetected = false;
        /// <summary>
        /// True while cbPortDataReceived is still collecting a reply; cleared once the full record
        /// count has arrived.
        /// </summary>
        private static bool isStartTransmission = false;
        public delegate void didEndReceivedDateByHTMLString(bool bReceiveStatus);//傳資料的事件回報
        public delegate void didEndReceivedDateEmpty();
        public delegate void didErrorDeceivedDate();//發生錯誤的回報
        public delegate void didReceivedProgress(int iPercent);//接收進度的Percen
        /// <summary>
        /// Static and shared. A non-empty value means an earlier handshake succeeded, and
        /// DetectAndHandshake then skips the handshake entirely.
        /// </summary>
        public static string sComPortName = null; //com port name
        private static string sHtml;
        /// <summary>
        /// Keyed by test-type number. Convert2HTMLAndSave rebuilds it on every conversion, so it
        /// holds only the latest download.
        /// </summary>
        public Dictionary<int, string> dictTempHTML;//save temp html with all test data
        /// <summary>
        /// Seconds. In cbPortDataReceived it limits silence between chunks; in doEraseDeviceData it
        /// limits the total wait from the start.
        /// </summary>
        private int timeoutTime = 10;
        /// <summary>
        /// Each command creates a new SerialPort and overwrites this field, so only the most recent
        /// port is reachable through it.
        /// </summary>
        private SerialPort objPort = null;
        /// <summary>
        /// Shared receive buffer. The download path and the firmware path (DataReceivedHandler and
        /// ReadData) both append to it and reset it.
        /// </summary>
        private string sReceiveString = null;
        /// <summary>
        /// cbPortDataReceived switches on this value once a reply is complete; only
        /// COMMAND_TYPE_GET_DATA closes the port and converts the data.
        /// </summary>
        private COMMAND_TYPE iCMD = COMMAND_TYPE.COMMAND_TYPE_GET_ERROR;
        public static DEVICE_TYPE emDeviceType = DEVICE_TYPE.UNKNOWN_DEVICE;
        public event didEndReceivedDateByHTMLString didEndReceivedDate;
        public event didErrorDeceivedDate didErrorReceivedDate;
        public event didReceivedProgress didReceivedProgressDate;//接收資料的進度回報
        private readonly object balanceLock = new object();
        private static int iLineNumber = 0;
        /// <summary>
        /// While this is true, isDeviceAvailable returns false at once without querying USB devices
        /// or opening any port.
        /// </summary>
        public static bool isUpdating = false;

        public delegate void willConnectedDevice();//開始連接設備的事件回報
        public event willConnectedDevice willConnectedDHCDevice;
        public event didEndReceivedDateEmpty didEmptyReceivedDate;

        /// <summary>
        /// Restarted whenever ReadExisting returns new characters, so the timeout measures a quiet
        /// period rather than the whole transfer.
        /// </summary>
        private DateTime startTiming;

        #endregion


        #region 解構子

        public Command()
        {
        }
        ~Command()
        {

        }

        public bool detected
        {
            get { return isDetected; }
        }
        public bool isStartTransmiss
        {
            get { return isStartTransmission; }
        }
        public DEVICE_TYPE devicetype
        {
            get { return emDeviceType; }
        }
        #endregion

        #region Method

        #region Flash燒錄

        /// <summary>
        /// Clears the shared detection flag and suppresses the empty finalizer; the serial port
        /// field is not touched here.
        /// </summary>
        public void Dispose()
        {
            isDetected = false;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Get data from connected battery device.
        /// </summary>
        public void getDeviceTestData()
        {
            // Returns right after writing the request. Results arrive later on the SerialPort
            // event thread through cbPortDataReceived and are reported by didEndReceivedDate,
            // didEmptyReceivedDate or didErrorReceivedDate.
            try
            {

                if (sComPortName == null || sComPortName.Length == 0)
                {
                    Logger.e("com port is not detection");
                    throw new System.IO.IOException("com port not avaliable");
                }

                objPort = new SerialPort(sComPortName, Command.BAUD_RATE, Command.DEFAULT_PARITY, Command.DATA_TYPE, Command.DEFAULT_STOPBITS);
                objPort.Encoding = System.Text.Encoding.UTF8;
                // The handlers are attached before Open, so a reply arriving immediately after the
                // write is still delivered to cbPortDataReceived.
                objPort.DataReceived += new SerialDataReceivedEventHandler(cbPortDataReceived);
                objPort.ErrorReceived += new SerialErrorReceivedEventHandler(cbPortErrorReceived);
                objPort.Open();

                // Clearing the buffer keeps text from an earlier command out of the header count
                // parsed by cbPortDataReceived.
                this.sReceiveString = "";//reset data

                if (objPort.IsOpen)
                {
                    // Set before the write so that the callback, which may fire as soon as the
                    // reply arrives, already sees the download command type.
                    this.iCMD = COMMAND_TYPE.COMMAND_TYPE_GET_DATA;
                    objPort.Write(RECEIVE_DATA_COMMAND);
                }
                else
                {
                    Logger.e("device port is not open");
                    throw new System.IO.IOException("device port is not open");
                }
            }
            catch (System.IO.IOException e)
            {
                Logger.e(e.ToString());
                this.didErrorReceivedDate.Invoke();
            }
        }



        /// <summary>
        /// Sends the bootloader request and closes the port at once, without reading a reply or
        /// attaching handlers. IO errors are only logged, so callers get no failure signal.
        /// </summary>
        public void doBootLoader()
        {
            try
            {
                if (sComPortName == null || sComPortName.Length == 0)
                {
                    Logger.e("com port is not detection");
                    throw new System.IO.IOException("com port not avaliable");
                }

                objPort = new SerialPort(sComPortName, Command.BAUD_RATE, Command.DEFAULT_PARITY, Command.DATA_TYPE, Command.DEFAULT_STOPBITS);
                objPort.Encoding = System.Text.Encoding.UTF8;
                objPort.Open();

                this.sReceiveString = null;//reset data

                if (objPort.IsOpen)
                {
                    this.iCMD = COMMAND_TYPE.COMMAND_TYPE_GET_DATA;
                    objPort.Write(CHANGE_TO_BOOTLOADER_MODE_COMMAND);
                    objPort.Close();
                }
                else
                {
                    Logger.e("device port is not open");
                    throw new System.IO.IOException("device port is not open");
                }
            }
            catch (System.IO.IOException e)
            {
                Logger.e(e.Message);
                return;
            }
        }
        #endregion

        #region 裝置偵測

        /// <summary>
        /// 主要偵測是否有正常的裝置，或者是檢測裝置是否是Bootloader模式
        /// </summary>
        /// <returns></returns>
        public bool isDeviceAvailable()
        {
            // Checks the bootloader VID/PID first. If EZUSB returns any entry, the device counts
            // as bootloader-only and no serial handshake is tried. Otherwise the normal IDs go
            // through DetectAndHandshake.
            try
            {
                if (isUpdating)
                    return false;

                PnPEntityInfo[] objBootloaderDevices = EZUSB.WhoUsbDevice(Constance.DHC_BOOTLOADER_VID, Constance.DHC_BOOTLOADER_PID);

                if(objBootloaderDevices != null)
                {
                    emDeviceType = DEVICE_TYPE.BOOTLOAD_ONLY;
                    return true;
                }
                else
                {
                    var bResult = DetectAndHandshake(Constance.sDHC_BT2400_PID, Constance.sDHC_BT2400_VID);

                    if(bResult)
                    {
                        Constance.CONNECT_DEVICE = Constance.DEVICE_NAME;
                        return true;
                    }

                    // On failure the shared state is cleared, so the next call scans and
                    // handshakes from scratch instead of trusting a stale port name.
                    emDeviceType = DEVICE_TYPE.UNKNOWN_DEVICE;
                    sComPortName = null;
                    isDetected = false;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Logger.e(ex.Message);
                return false;
            }
        }


        /// <summary>
        /// 使用握手協議來確認到底是指向哪個裝置
        /// </summary>
        /// <param name="comNameList"></param>
        /// <returns></returns>
        public bool TryHandshake(List<string> comNameList)
        {
            // This local variable shadows the objPort field, so probing ports never replaces the
            // port used by other commands.
            SerialPort objPort = null;

            try
            {
                // Candidate ports are tried in scan order. The first one whose reply matches
                // returns true, and the rest are left untried.
                foreach (string comPortName in comNameList)
                {
                    Logger.i("get com port list {0}", comPortName);
                    var tryCount = 0;
                    this.iCMD = COMMAND_TYPE.COMMAND_TYPE_GET_STATUS;
                    objPort = new SerialPort(comPortName, Command.BAUD_RATE, Command.DEFAULT_PARITY, Command.DATA_TYPE, Command.DEFAULT_STOPBITS);
                    objPort.Encoding = System.Text.Encoding.UTF8;
                    // ReadExisting does not block and ignores ReadTimeout; the wait comes from the
                    // sleep-and-retry loop below.
                    objPort.ReadTimeout = 2000;
                    System.Console.WriteLine(objPort.IsOpen);
                    objPort.Open();

                    objPort.Write(CHECK_DEVICE_IS_LANDAREN_COMMAND); //send zf
                    Logger.i(comPortName + " write:" + CHECK_DEVICE_IS_LANDAREN_COMMAND);

                    //read it and wait read all data finish
                    string sResponseResult = objPort.ReadExisting();
                    Logger.i("first handshake result:" + sResponseResult);

                    // Keeps reading until a carriage return has arrived or the retries run out.
                    // Either way, whatever text was collected is parsed next.
                    while (sResponseResult.Length == 0 || !sResponseResult.Contains("\r"))
                    {
                        Thread.Sleep(200);
                        tryCount++;

                        if (tryCount > GET_DEVICE_STATUS_RETRY_TIMES)
                            break;

                        sResponseResult += objPort.ReadExisting();
                        Logger.i("retry get result:" + sResponseResult + ", " + tryCount);
                    }
                    Logger.i("final handshake result:" + sResponseResult);

                    //解析回復的Name Pattern
                    string[] responseArray = sResponseResult.Split(',');
                    // Only the first comma-separated field is checked. The regex runs on it
                    // untrimmed, then the trimmed field loses its first two characters before
                    // being split on underscores.
                    Regex objProductCodePattern = new Regex(Constance.DHC_PRODUCT_CODE_PATTERN);
                    Match objProductCodeResult = objProductCodePattern.Match(responseArray[0]);

                    if (objProductCodeResult.Success)
                    {
                        string productCode = responseArray[0].Trim().Substring(2);

                        string[] productCodeArray = productCode.Split(new string[] { "_" }, StringSplitOptions.None);

                        // Taking the first, second-to-last and last parts means a code such as
                        // "BT2400_ww_1.2" gives model "BT2400", customer "ww" and version "1.2";
                        // any extra middle parts are ignored.
                        var productCodeModelNamePart = productCodeArray.First();//比如說BT2400
                        var productCodeCustomerCodePart = productCodeArray[productCodeArray.Length - 2];//比如說ww
                        var productCodeVersionPart = productCodeArray.Last();//比如說variable

                        // Both the model and the customer code must match exactly. The return goes
                        // through finally, which closes this local port, so later commands reopen
                        // it by name.
                        if (productCodeModelNamePart == Constance.DEVICE_NAME && productCodeCustomerCodePart == Constance.CUSTOMER_CODE)
                        {
                            Logger.i("Device is match: " + productCode);
                            emDeviceType = DEVICE_TYPE.READWRITE;
                            Constance.currentFirmwareVersion = productCodeVersionPart;//當前Device的FW版本號
                            sComPortName = comPortName;
                            Logger.i("get com port succeed");
                            return true;
                        }
                    }


                    Logger.i("Device is not match: " + responseArray[0]);
                    // The port is closed before the next candidate is opened; finally covers ports
                    // left open by a match or an exception.
                    objPort.Close();
                }
            }
            catch (System.Exception ex)
            {
                // Any exception ends the whole scan with false, including for ports not yet tried.
                Logger.e(ex.Message);
                return false;
            }
            finally
            {
                if (objPort != null && objPort.IsOpen)
                {
                    objPort.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// 前綴為PID_vid
        /// </summary>
        /// <param name="PID"></param>
        /// <param name="VID"></param>
        /// <returns></returns>
        public bool DetectAndHandshake(string PID, string VID)
        {
            // detect com port from pid and vid
            List<string> comNameList = ScanComNamesByPIDVID(PID, VID);
            // An empty scan means no connected device has the IDs, so the result is false even if
            // a port name is still remembered.
            if (comNameList != null && comNameList.Count > 0)
            {
                // A remembered name means a handshake already succeeded, so here only the presence
                // of some matching port is required.
                if (sComPortName != null && sComPortName.Length > 0) // old device is available, it means checksum success, so it's the same device, return true
                {
                    return true;
                }
                else // change device, need handshake again
                {
                    // Raised only when a fresh handshake is about to run, before the ports are
                    // probed.
                    willConnectedDHCDevice?.Invoke();
                    var bRet = TryHandshake(comNameList);
                    if (bRet)
                    {
                        return true;
                    }
                    else
                        return false;
                }
            }

            return false; //this means no detect any device on list                         
        }

        /// <summary>
        /// 針對欲找出的裝置，輸入fuzzy vid,fuzzy pid，扣搜尋到有關鍵字的Com所對應的ComPort list
        /// </summary>
        /// <param name="PID"></param>
        /// <param name="VID"></param>
        /// <returns></returns>
        private List<string> ScanComNamesByPIDVID(string PID, string VID)
        {
            // Filters every Win32_PnPEntity entry: the Caption must contain "(COM" and the
            // DeviceID must contain both the VID and PID strings as substrings.
            List<string> comNameList = new List<string>();

            //it don't support VCOM but it can detect VCOM too in here.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", @"SELECT * FROM Win32_PnPEntity");
            foreach (ManagementObject queryObj in searcher.Get())
            {
                if (queryObj["Caption"] != null)
                {
                    if (queryObj["Caption"].ToString().Contains("(COM"))
                    {
                        bool isDevice = (queryObj["DeviceID"].ToString().Contains(VID) && queryObj["DeviceID"].ToString().Contains(PID));
                        if (!isDevice)
                            continue;

                        // The port name is the text between the first '(' and the first ')', so
                        // "USB Serial Device (COM5)" yields "COM5".
                        int indexOfStart = queryObj["Caption"].ToString().IndexOf('(') + 1;//可以顯示COM

                        int indexOfEnd = queryObj["Caption"].ToString().IndexOf(')');
                        string comName = queryObj["Caption"].ToString().Substring(indexOfStart, indexOfEnd - indexOfStart);
                        comNameList.Add(comName);
                        isDetected = true;
                    }
                }
            }

            return comNameList;
        }

        /// <summary>
        /// Erase test data from connected battery device.
        /// </summary>
        /// <returns></returns>
        public bool doEraseDeviceData()
        {
            // Synchronous: no DataReceived handler is attached, so the reply is polled here with
            // ReadExisting.
            try
            {
                if (sComPortName == null || sComPortName.Length == 0)
                {
                    Logger.e("com port is not detection");
                    throw new System.IO.IOException("com port not avaliable");
                }

                objPort = new SerialPort(sComPortName, Command.BAUD_RATE, Command.DEFAULT_PARITY, Command.DATA_TYPE, Command.DEFAULT_STOPBITS);
                objPort.Encoding = System.Text.Encoding.UTF8;
                objPort.Open();

                if (objPort.IsOpen)
                {
                    this.iCMD = COMMAND_TYPE.COMMAND_TYPE_ERASE_DATA;
                    this.objPort.Write(ERASE_DEVICE_DATA_COMMAND);
                    this.objPort.ReadTimeout = 2000;
                    string tempResponse = this.objPort.ReadExisting();
                    DateTime startErase = DateTime.Now;
                    // Each ReadExisting replaces tempResponse rather than appending to it, so the
                    // loop ends when the latest chunk ends in '\r'. The reply's content is not
                    // examined.
                    while (tempResponse.Length == 0 || !tempResponse.Last().Equals('\r'))
                    {
                        // Measured from when the command was sent. The TimeoutException is caught
                        // by the general catch below, which returns false.
                        if ((DateTime.Now - startErase).TotalSeconds > timeoutTime)
                            throw new TimeoutException("device did not answer the erase command");
                        Thread.Sleep(500);
                        tempResponse = this.objPort.ReadExisting();
                    }

                    this.objPort.Close();
                    return true;
                }
                else
                {
                    Logger.e("device port is not open");
                    throw new System.IO.IOException("device port is not open");
                }
            }
            catch (System.IO.IOException e)
            {
                Logger.e(e.Message);
                if (objPort != null && objPort.IsOpen)
                    objPort.Close();
                return false;
            }
            catch (System.Exception e2)
            {
                Logger.e(e2.Message);
                objPort.Close();
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Convert ReceiveData to HTML and Save.
        /// </summary>
        /// <param name="sCSVString"></param>
        protected void Convert2HTMLAndSave(string sCSVString)
        {
            // Parses the reply from cbPortDataReceived. The first line (the count header) is
            // dropped, and each following '\r'-terminated record starts with a digit naming its
            // test type. Types 4 and 5 pack a fixed prefix plus ten-field groups into one line;
            // each group is joined with the prefix and converted on its own.
            try
            {
                // Seeded with the five known types as empty strings. A record of any other type
                // makes the dictionary read throw, which the catch turns into
                // didErrorReceivedDate.
                dictTempHTML = new Dictionary<int, string>()
                {
                    {TestType.batteryTestFor2400.representNumber,""},
                    {TestType.systemTestFor2400.representNumber,""},
                    {TestType.inVehicleTestFor2400.representNumber,""},
                    {TestType.packTestFor2400.representNumber,""},
                    {TestType.truckTestFor2400.representNumber,""}
                };

                // Everything up to and including the first '\r' is the header that
                // cbPortDataReceived already used for counting.
                string data = sCSVString.Substring(sCSVString.IndexOf('\r') + 1);
                string[] DataArray = data.Split('\r');
                // The piece after the final '\r' is not a record, so "1,a\r2,b\r" splits into
                // three pieces and gives 2 records.
                UInt16 DataArrayCount = Convert.ToUInt16(DataArray.Length - 1);
                for (UInt16 GetCount = 0; GetCount < DataArrayCount; GetCount++)
                {
                    // The type comes from the first character of the remaining text, which each
                    // branch advances past its record. A non-digit there throws FormatException.
                    char cType = data.First();
                    int iType = Convert.ToInt32(cType.ToString());
                    UInt16 SplitPosition = Convert.ToUInt16(data.IndexOf("\r"));
                    if (iType == 5)
                    {
                        string sCSVList_Single = data.Substring(0, SplitPosition);
                        string[] CSVList_Single = sCSVList_Single.Split(',');
                        string sResponseData1 = "";

                        // Type 5 prefix is fields 0 through 7, each followed by a comma.
                        for (int i = 0; i <= 7; i++)
                        {
                            sResponseData1 = sResponseData1 + CSVList_Single[i] + ",";
                        }
                        // Field 1 is the group count. The loop runs from 0 to TotalCount
                        // inclusive, and group a covers fields 8+10a to 17+10a, so a=0 takes 8–17
                        // and a=1 takes 18–27.
                        int TotalCount = Convert.ToInt32(CSVList_Single[1]);
                        for (int a = 0; a <= TotalCount; a++)
                        {
                            string sResponseData2 = "";
                            for (int i = 0 + 8 + (a * 10); i <= 7 + 10 + (a * 10); i++)
                            {
                                sResponseData2 = sResponseData2 + CSVList_Single[i] + ",";
                            }

                            string sCSVData = sResponseData1 + sResponseData2;
                            // Drops the trailing comma left by the concatenation.
                            sCSVData = sCSVData.Substring(0, sCSVData.Length - 1);
                            sHtml = TestType.dicRepresentTypeFor2400[iType].ConvertRawData(sCSVData);
                            // Prepending puts the last converted record first in each type's HTML.
                            dictTempHTML[iType] = sHtml + dictTempHTML[iType];//do this because it need factory's header

                            // Field 12 lies in the first group and does not depend on a, so when
                            // it is "7" only group 0 is converted.
                            if (CSVList_Single[12] == "7") break;
                        }
                        data = data.Substring(SplitPosition + 1);
                    }
                    else if (iType == 4)
                    {
                        string sCSVList_Single = data.Substring(0, SplitPosition);
                        string[] CSVList_Single = sCSVList_Single.Split(',');
                        string sResponseData1 = "";
                        // Type 4 prefix is fields 0 through 8, so its groups start at field 9: a=0
                        // takes 9–18 and a=1 takes 19–28.
                        for (int i = 0; i <= 8; i++)
                        {
                            sResponseData1 = sResponseData1 + CSVList_Single[i] + ",";
                        }

                        int TotalCount = Convert.ToInt32(CSVList_Single[1]);
                        for (int a = 0; a <= TotalCount; a++)
                        {
                            string sResponseData2 = "";
                            for (int i = 0 + 9 + (a * 10); i <= 8 + 10 + (a * 10); i++)
                            {
                                sResponseData2 = sResponseData2 + CSVList_Single[i] + ",";
                            }

                            string sCSVData = sResponseData1 + sResponseData2;
                            sCSVData = sCSVData.Substring(0, sCSVData.Length - 1);
                            sHtml = TestType.dicRepresentTypeFor2400[iType].ConvertRawData(sCSVData);
                            dictTempHTML[iType] = sHtml + dictTempHTML[iType];//do this because it need factory's header

                            // Same fixed check on field 13: a value of "9" stops after group 0.
                            if (CSVList_Single[13] == "9") break;
                        }
                        data = data.Substring(SplitPosition + 1);
                    }
                    else
                    {
                        // Other types pass the whole record line, without the '\r', to their
                        // converter.
                        sHtml = TestType.dicRepresentTypeFor2400[iType].ConvertRawData(data.Substring(0, SplitPosition));
                        dictTempHTML[iType] = sHtml + dictTempHTML[iType];//do this because it need factory's header
                        data = data.Substring(SplitPosition + 1);
                    }
                }

                // The reports' image URL points at the folder this call fills, so the images are
                // copied before any HTML is written.
                copyHtmlImageIfNeed();

                //create HTML big string and save to html file
                foreach (var keyValuePair in dictTempHTML)
                {
                    // Each type's theme template gets its collected rows and the image folder path
                    // substituted into placeholders.
                    sHtml = TestType.dicRepresentTypeFor2400[keyValuePair.Key].getThemeHTML().Replace("<{$CONTENT}>", keyValuePair.Value);
                    sHtml = sHtml.Replace("<{$IMAGE_URL}>",
                        Functions.EscapeToCssUrl(Constance.BATTERYTESTER_SAVE_FOLDER) + Functions.EscapeToCssUrl(Constance.BATTERYTESTER_IMAGE_SAVE_FOLDER));

                    // Types that received no records keep an empty string and produce no file.
                    if (keyValuePair.Value != "")
                    {
                        TestType.dicRepresentTypeFor2400[keyValuePair.Key].saveReportToFile(sHtml);
                    }
                }
            }
            catch (Exception e)
            {
                this.didErrorReceivedDate.Invoke();
                Logger.e(e.ToString());
            }
        }

        public static bool copyHtmlImageIfNeed()
        {
            // The source is DeviceDataConverter\Resource\Images\ under the executable's directory.
            // Path.Combine with one argument returns it unchanged, so it is appended directly to
            // the directory name.
            string assemblyPath = string.Format("{0}{1}", new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName, System.IO.Path.Combine("\\DeviceDataConverter\\Resource\\Images\\"));

            DirectoryInfo d = new DirectoryInfo(assemblyPath);
            // A missing source folder throws here. Inside Convert2HTMLAndSave that ends up as
            // didErrorReceivedDate.
            FileInfo[] Files = d.GetFiles();

            string appInfoSavePath = Functions.createApplicationFolder();
            foreach (FileInfo file in Files)
            {
                if (!Directory.Exists(appInfoSavePath + Constance.BATTERYTESTER_IMAGE_SAVE_FOLDER))
                {
                    Directory.CreateDirectory(appInfoSavePath + Constance.BATTERYTESTER_IMAGE_SAVE_FOLDER);
                }

                string filePath = string.Format("{0}{1}{2}", appInfoSavePath, Constance.BATTERYTESTER_IMAGE_SAVE_FOLDER, file.Name);

                // Existing files are skipped, so repeated calls only add missing images. Each
                // image is re-saved through Bitmap rather than copied byte for byte.
                if (!System.IO.File.Exists(filePath))
                {
                    using (Image sourceImg = new Bitmap(file.FullName))
                        sourceImg.Save(filePath);
                }
            }

            return true;
        }

        #endregion

        #region 輔助觸發Function

        /// <summary>
        /// When data receive is error.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbPortErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
        {
            // Only logs; the receive loop in cbPortDataReceived keeps running.
            Logger.e("data received error");
        }

        /// <summary>
        /// When data receive is doing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbPortDataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            // The reply is framed as two characters, a decimal record count and '\r', then one
            // '\r'-terminated record per line. The first event stays in this loop, polling every
            // 100 ms, until the count is met or timeoutTime seconds pass with no new data.
            try
            {
                int iLineQueueLength = 0;
                bool isReceiveAllData = false;
                startTiming = DateTime.Now;
                while (!isReceiveAllData && (DateTime.Now - startTiming).TotalSeconds < timeoutTime)
                {
                    isStartTransmission = true;
                    string tempData = objPort.ReadExisting();
                    if (tempData.Length > 0)
                        startTiming = DateTime.Now;

                    this.sReceiveString += tempData;
                    Console.WriteLine("目前資料為:" + this.sReceiveString);

                    if (this.sReceiveString.Contains('\r'))//首先看看是否有\r
                    {
                        // Splitting on '\r' gives the header, the records and one trailing piece,
                        // hence minus 2. For a buffer whose first line is two characters then 3,
                        // with two records in, there are 4 pieces, so 2 of 3 are counted and
                        // progress is 67; a third record makes it complete.
                        int command_args_len = this.sReceiveString.IndexOf('\r') - 2;//扣除break line總共還有多少資料
                        // A header that is not a number throws here; the outer catch then closes
                        // the port and raises didErrorReceivedDate.
                        iLineQueueLength = Convert.ToInt32(this.sReceiveString.Substring(2, command_args_len));//總共有幾筆資料(扣除break line)
                        int iLastCommandCount = this.sReceiveString.Split('\r').Length - 2;//最後一筆資料有幾個(扣除break line與head char)
                        if (iLineQueueLength == iLastCommandCount)//如果總共有幾筆資料符合當最後一筆資料的筆數則為接收完所有資料
                        {
                            isReceiveAllData = true;
                        }
                        else
                        {
                            // Progress is raised only while counts differ, so 100 is never
                            // reported from here; completion is signalled by the end events
                            // instead.
                            int iReceivePercent = Convert.ToInt16(((double)iLastCommandCount / iLineQueueLength) * 100.0);
                            if (didReceivedProgressDate != null)
                            {
                                didReceivedProgressDate(iReceivePercent);
                            }
                        }
                    }

                    Console.WriteLine("等待完整的資料到齊");
                    Thread.Sleep(100);
                }

                if (this.sReceiveString.Contains('\r') & isReceiveAllData)//確定資料到齊
                {
                    Logger.e("資料已到齊");
                    iLineNumber = 0; //reset
                    isStartTransmission = false;
                    // Only COMMAND_TYPE_GET_DATA releases the port and converts.
                    // COMMAND_TYPE_GET_STATUS just prints the reply and leaves the port open.
                    switch (this.iCMD)
                    {
                        case COMMAND_TYPE.COMMAND_TYPE_GET_STATUS:
                            Console.WriteLine(this.sReceiveString);
                            break;
                        case COMMAND_TYPE.COMMAND_TYPE_GET_DATA:
                            //---Close when command is send.
                            this.objPort.Close();
                            // Removing with a new delegate works because delegates compare by
                            // target and method, not by instance.
                            this.objPort.DataReceived -= new SerialDataReceivedEventHandler(cbPortDataReceived);
                            this.objPort.ErrorReceived -= new SerialErrorReceivedEventHandler(cbPortErrorReceived);
                            objPort = null;

                            // A count of zero completes at once, since a header with no records
                            // splits into 2 pieces (0 == 0), and leads to didEmptyReceivedDate.
                            if (iLineQueueLength > 0)
                            {
                                // Convert2HTMLAndSave handles its own exceptions, so
                                // didEndReceivedDate(true) follows even after it has raised the
                                // error event.
                                this.Convert2HTMLAndSave(this.sReceiveString);
                                this.didEndReceivedDate?.Invoke(true);
                            }
                            else
                            {
                                this.didEmptyReceivedDate?.Invoke();
                            }
                            break;
                    }
                }
                else
                {
                    // Reached after timeoutTime seconds of silence before the header count was
                    // met.
                    Logger.e("持續" + timeoutTime + "秒都等不到回傳訊息");

                    try
                    {
                        this.objPort.DataReceived -= new SerialDataReceivedEventHandler(cbPortDataReceived);
                        this.objPort.ErrorReceived -= new SerialErrorReceivedEventHandler(cbPortErrorReceived);

                        if (objPort != null && objPort.IsOpen)
                        {
                            Thread.Sleep(500);
                            objPort.Close();
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.e(exc.ToString());
                        GC.Collect();
                    }

                    this.didErrorReceivedDate();
                }

            }
            catch (Exception exc)
            {
                // Any exception in parsing or event handlers lands here. The port is unhooked and
                // closed, then the error event is raised.
                Logger.e(exc.Message);
                iLineNumber = 0; //reset error
                if (objPort != null)
                {
                    objPort.DataReceived -= new SerialDataReceivedEventHandler(cbPortDataReceived);
                    objPort.ErrorReceived -= new SerialErrorReceivedEventHandler(cbPortErrorReceived);
                    objPort.Close();
                }
                this.didErrorReceivedDate();
            }
        }




        /// <summary>
        /// Write LANDAREN flash bin to MCU.
        /// </summary>
        public void RewriteFlash(BootloaderCommand.didChangeToBootloaderModeProgress controlProgressBar, int startPercent, string flashFilePath)
        {
            // Clears the shared buffer so leftovers from earlier commands cannot satisfy the first
            // ReadData.
            sReceiveString = "";

            PnPEntityInfo[] resultBootloaderDevices = null;
            int tryCount = 0;
            // Polls EZUSB for the standard VID/PID about every 100 ms and gives up with a
            // localized error on the 100th try, roughly 10 s.
            do
            {
                Thread.Sleep(100);
                resultBootloaderDevices = EZUSB.WhoUsbDevice(Constance.DHC_STANDARD_VID, Constance.DHC_STANDARD_PID);
                Console.WriteLine("tryCount = " + tryCount);
                if (++tryCount == 100)
                {
                    throw new Exception(Translator.getCurrentValue("resCanNotFindDevice"));
                }
            } while (resultBootloaderDevices == null);

            if (resultBootloaderDevices != null)
            {
                int indexOfStart = 0;
                int indexOfEnd = 0;
                // The COM name is cut from between the parentheses of each entry's Name; with
                // several entries, the last one wins.
                foreach (PnPEntityInfo DeviceId in resultBootloaderDevices)
                {
                    indexOfStart = DeviceId.Name.IndexOf('(') + 1;
                    indexOfEnd = DeviceId.Name.IndexOf(')');
                    sComPortName = DeviceId.Name.Substring(indexOfStart, indexOfEnd - indexOfStart);
                }
            }
            try
            {
                this.objPort = new SerialPort(sComPortName, BAUD_RATE, DEFAULT_PARITY, DATA_TYPE, DEFAULT_STOPBITS);
                this.objPort.Encoding = System.Text.Encoding.UTF8;
                // DataReceivedHandler fills sReceiveString, and ReadData consumes it. Every reply
                // in this exchange ends with '@'.
                this.objPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);
                this.objPort.Open();

                string response = Constance.sTimeOut;
                int retryCount = 0;
                // Sends "z" up to 10 times, waiting 1 s each time. Any reply other than the
                // timeout sentinel counts as a successful handshake.
                do
                {
                    this.objPort.Write("z");
                    response = ReadData(timeOut: 1);
                    Console.WriteLine("handshake失敗 = " + retryCount.ToString() + "次");
                    retryCount++;
                    //回應TimeOut或regular string
                } while (response == Constance.sTimeOut && retryCount < 10);


                if (response == Constance.sTimeOut)
                {
                    Logger.e("handshake失敗，handshake失敗" + retryCount.ToString() + "次");
                    throw new Exception(Translator.getCurrentValue("resFWUpdateFail_TryAgain"));
                }


                DateTime currentDT = DateTime.Now;


                //準備要燒錄的資料，4096的倍數
                int MCUSwitchAddr = 0;
                // MCUSwitchAddr stays 0 and is sent as the first argument of the write request.
                long bufferLen = 0;//要寫入的bin的長度
                byte[] byteArr = null;
                using (FileStream fileStream = new FileStream(flashFilePath, FileMode.Open))
                {
                    using (BinaryReader reader = new BinaryReader(fileStream))
                    {
                        bufferLen = fileStream.Length; //要寫入的bin的長度
                        byteArr = reader.ReadBytes((int)bufferLen);
                    }
                }

                // Zero padding to a 4096 multiple keeps every block copy in range. A 10000-byte
                // file has remainder 1808, gets 2288 zeros and becomes 12288 bytes, or 3 blocks.
                byteArr = FillArrayToMultipleOf4096(byteArr);
                bufferLen = byteArr.Length;
                //flash checksum
                byte[] resultbyteArr = FlashCRC(byteArr);
                // The checksum bytes are reversed before hex formatting. A running XOR of 11 22 33
                // 44 is sent as "44332211".
                Array.Reverse(resultbyteArr);
                string hexCRC = BitConverter.ToString(resultbyteArr).Replace("-", "");

                // The request is "rf,0,<length in hex>,<checksum>@", so 12288 bytes gives
                // "rf,0,3000,44332211@". The device must answer exactly "rf" once '@' is removed.
                string hexbufferLen = MCUSwitchAddr.ToString() + "," + bufferLen.ToString("X");
                this.objPort.Write("rf" + "," + hexbufferLen + "," + hexCRC + "@");//要求燒錄

                string rfResponse = ReadData(timeOut: 10);

                if (rfResponse != "rf")
                {
                    Logger.e("要求燒錄失敗，response = " + rfResponse);
                    throw new Exception(Translator.getCurrentValue("resFWUpdateFail_TryAgain"));
                }


                startPercent += 2;
                controlProgressBar(startPercent);

                Int32 messageLen = 0x1000; //每一包的bytes數
                // Blocks of 0x1000 bytes are sent one at a time, and each must be acknowledged
                // with "rs" within 10 s before the next is written.
                for (int i = 0; i < bufferLen; i += messageLen)
                {
                    byte[] array_4096 = new byte[messageLen];
                    Array.Copy(byteArr, i, array_4096, 0, messageLen);
                    this.objPort.Write(array_4096, 0, messageLen);

                    rfResponse = ReadData(timeOut: 10);

                    if (rfResponse != "rs")
                    {
                        Logger.e("燒錄第" + (i / messageLen) + "包失敗，response = " + rfResponse);
                        throw new Exception(Translator.getCurrentValue("resFWUpdateFail_TryAgain"));
                    }

                    // Uses the offset before the block just sent. With startPercent 12 and 12288
                    // bytes, values are 12, 41 and 70, so 100 is never reached here.
                    int percent = startPercent + (int)((float)i / bufferLen * (100 - startPercent));
                    controlProgressBar(percent);
                }
                Logger.i("燒錄flash成功");

                string rewritespan = (DateTime.Now - currentDT).TotalMilliseconds.ToString();
                Console.WriteLine("flash rewrite耗時" + rewritespan + "ms");
            }
            finally
            {
                // There is no catch, so failures reach the caller; this only closes and unhooks
                // the port after a 500 ms pause.
                if (objPort != null && objPort.IsOpen)
                {
                    Thread.Sleep(500);
                    objPort.Close();
                    this.objPort.DataReceived -= new SerialDataReceivedEventHandler(DataReceivedHandler);
                }
            }
        }

        private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on the SerialPort event thread and appends every arrival to the buffer that
            // ReadData polls.
            SerialPort sp = (SerialPort)sender;
            this.sReceiveString += sp.ReadExisting();
        }

        private string ReadData(int timeOut = 10)
        {
            // Waits in 100 ms steps for an '@' or timeOut seconds. On timeout the sentinel is
            // returned and the buffer is not cleared, so partial text carries into the next call.
            DateTime start = DateTime.Now;
            while (!sReceiveString.Contains("@") && (DateTime.Now - start).TotalSeconds < timeOut)
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(10);

            if (!sReceiveString.Contains("@"))
            {
                return Constance.sTimeOut;
            }

            // Every '@' is removed and the buffer is emptied, so each successful call returns one
            // reply.
            string result = this.sReceiveString.Replace("@", "");
            Logger.i("燒錄過程，收到=" + this.sReceiveString);
            this.sReceiveString = "";
            return result;
        }


        private byte[] FlashCRC(byte[] fullArray)
        {
            // Padding again changes nothing for an already padded array, but guarantees that i+3
            // stays in range.
            fullArray = FillArrayToMultipleOf4096(fullArray);

            // Starts from zero and XORs each 4-byte word into the result byte by byte: 01 02 03 04
            // then 10 20 30 40 gives 11 22 33 44.
            byte[] result = new byte[4];
            for (int i = 0; i < fullArray.Length; i += 4)
            {
                byte[] tmp = { fullArray[i], fullArray[i + 1], fullArray[i + 2], fullArray[i + 3] };
                for (int t = 0; t < 4; t++)
                    result[t] = (byte)(tmp[t] ^ result[t]);
            }
            return result;
        }

        private byte[] FillArrayToMultipleOf4096(byte[] readBin_ByteArray)
        {
            // An array whose length is already a multiple, including an empty one, is returned as
            // the same instance; otherwise a new padded array is built.
            if (readBin_ByteArray.Length % 4096 != 0)
            {
                Int32 MultipleOf4096 = 4096 - readBin_ByteArray.Length % 4096;
                List<byte> subByteList = new List<byte>();
                subByteList.AddRange(readBin_ByteArray);
                for (int i = 0; i < MultipleOf4096; i++)
                {
                    subByteList.Add(0);
                }
                return subByteList.ToArray();
            }
            return readBin_ByteArray;
        }

        #endregion
    }
}
