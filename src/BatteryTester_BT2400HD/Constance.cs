using System;

namespace BatteryTester_BT2400HD
{
    public class Constance
    {
        // Indicate whether this program is a product or development.
        public static Boolean IS_PRODUCT = true;//Production version (comment this line when debugging)//

        // DHC Firmware

        //This makes sure that if thinks go wrong with the initial connection the device will reconnect the correct amount of times
        public static int SEND_DATA_RETRY_TIMES = 2;
        public static int INIT_DEVICE_RETRY_TIMES =2;


        /*1. ENCRYPT_KEY The length of the encrypted key must be 8.
        2. Encrypt Key must Contain numbers and letters.*/
        public static string ENCRYPT_KEY = "CHANGE01";
        public static string SHOW_HIDDEN_KEY = "<SHOW_HIDDEN_KEY>";
        
        // MIDO1 DHC standard VID PID.
        public static ushort DHC_STANDARD_PID = 0x5740;  
        public static ushort DHC_STANDARD_VID = 0x12D1;
        public static string sDHC_STANDARD_PID = "5740";
        public static string sDHC_STANDARD_VID = "12D1";

        // MIDO1 DHC stardard VID PID.
        public static string sDHC_BT2000_PID = "57A1";
        public static string sDHC_BT2000_VID = "12D1";

        // DHC260-N168
        public static string sDHC_BT2400_PID = "57AE";
        public static string sDHC_BT2400_VID = "12D1";

        // DHC Boot Loader
        public static ushort DHC_BOOTLOADER_PID = 0x4000;
        public static ushort DHC_BOOTLOADER_VID = 0x12D1;
        public static string sDHC_BOOTLOADER_PID = "4000";
        public static string sDHC_BOOTLOADER_VID = "12D1";

        // MASH Name in the cap of DHC.
        public static string MASH_NAME = "MASH";

        // for performance of the software
        public static int DATA_LIMIT_NUMBER = 300;

        // Save Battery Tester CoPy
        public static string BATTERY_COPY_PATH = "";

        // Save Battery Tester file path
        public static string BATTERYTESTER_SAVE_FOLDER = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BatteryTester_BT2400HD") + System.IO.Path.DirectorySeparatorChar;//created on demand by Functions.createApplicationFolder
        public static string BATTERYTESTER_COPY_SAVE_FOLDER = ".";//relative to the save folder: the images are copied into the save folder
        public static string BATTERYTESTER_IMAGE_SAVE_FOLDER = BATTERYTESTER_COPY_SAVE_FOLDER + @"\" + "Images";
        public static string LAST_INDEX_FILE_NAME = BATTERYTESTER_SAVE_FOLDER + @"\" + "lastIndex.ini";//Saves the last saved file Name Number generated in the static method in DHCModel.cs
        public static string INI_LAST_INDEX_KEY = "num";//This is within the .ini file in the same method throughout DHCModel.cs

        //Excel Export FileName
        public static string BATTERYTESTER_BT_REPORT_FILE_NAME = "BT2400HD Data Report";
        public static string BATTERYTESTER_SYSTEM_REPORT_FILE_NAME = "System BT2400HD Data Report";
        public static string BATTERYTESTER_IN_VEHICLE_TEST_REPORT_FILE_NAME = "In-Vehicle Test Report";
        public static string BATTERYTESTER_PACK_TEST_REPORT_FILE_NAME = "Pack Test Report";
        public static string BATTERYTESTER_TRUCK_TEST_REPORT_FILE_NAME = "Truck Test Report";
        public static string BATTERYTESTER_SS_REPORT_FILE_NAME = "Spot Size Report";

        //For System users to see full info on the programme
        public static string BATTERYTESTER_SYSTEM_LOGGER_FILE_NAME = BATTERYTESTER_SAVE_FOLDER + @"\" + "LoggerFile.txt";

        public static string PREV_EXPORT_FILE_PATH_RECORD = "pre_export_dir.ini";

        // File filter.
        public static string EXCEL_FILTER = "Excel workbook (*.xlsx;*.xlsm;*.xls;*.xlt)|*.xlsx;*.xlsm;*.xls;*.xlt";

        // export and import file extension.
        public static string EXPORT_FILE_EXT = ".xlsx";
        public static string IMPORT_FILE_EXT = ".dnl";
        public static string IMPORT_PRINT_TITLE_IMAGE_FILE_EXT = ".print";
        public static string IMPORT_BIN_FILE_EXT = ".bin";
        public static string DATE_FILE_EXT = ".dt";

        public static string ENCRYPT_FILE_EXT = ".lic";
        public static string ENCRYPT_OUT_FILE = @"pnc.pnc";
        public static string ENCRYPT_OUT_FILE_EXT = ".pnc";

        public static string ZIP_Password = "<ZIP_PASSWORD>";

        public static string currentFirmwareVersion = "v3.00";
        public static Boolean IS_FIRST_USE = false;
        public static int TEST_REPORT_COLUMN_NUMBER = 12;
        public static int availableExcelVersion;

        // import print title image file size.
        public const int IMPORT_IMAGE_WIDTH = 384;
        public const int IMPORT_IMAGE_HEIGHT = 80;

        public static string sTimeOut = "1000";
        public static string DEVICE_NAME { get; } = "IMAGER BATTERY TESTER BT2400HD";
        public static string CUSTOMER_CODE { get; } = "BatteryTester_BT2400HD";
        public static string handshakeCmd = "0D 01 0D 00 21 09 00 1B EC";

        // Current connect device is BT2000 or not.
        public static string CONNECT_DEVICE { get; set; }

        //BT2400HD Regular Expression
        public static string DHC_PRODUCT_CODE_PATTERN { get; } = @"^((30)\d{2})";
    }
}
