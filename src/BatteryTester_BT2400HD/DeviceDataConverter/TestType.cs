/*
 * Describes each kind of device test and uses those descriptions to turn device records into HTML
 * table rows and to keep one HTML report file per kind. The static constructor builds the
 * descriptors and the dictionaries that look them up by number or by upper-case name.
 * ConvertRawData fills a row template from a comma-separated record. importReportByString picks a
 * descriptor from a type marker in an imported page and passes the page to saveReportToFile, which
 * adds the rows at the top with new four-digit ids and skips rows already stored.
 * deleteDataByArray, editDataByArray and resortReportData rewrite the stored report with regular
 * expressions, and the static didProcessImportData event reports progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using static BatteryTester_BT2400HD.Constance;
using static BatteryTester_BT2400HD.Logger;

namespace BatteryTester_BT2400HD.DeviceDataConverter
{
    /// <summary>
    /// One instance per test kind and device family. The instance fields are set once in the static
    /// constructor and then read by the report methods below, so changing a template's column count
    /// means changing htmlITAG and the column arrays together.
    /// </summary>
    public class TestType
    {
        /// <summary>
        /// Display name of the test kind. Lookups use the upper-case keys of the name dictionaries,
        /// not this value.
        /// </summary>
        public string name;
        /// <summary>
        /// Number of "...&gt;" segments that follow a row's opening &lt;tr id="nnnn"&gt; tag, so it
        /// is the length of one row in the row-matching regexes. The first 12 of them are treated
        /// as a fixed head by resortReportData and saveReportToFile, so any value below 12 would
        /// give those patterns a negative repeat count.
        /// </summary>
        public ushort htmlITAG;
        public int columnNumber;
        /// <summary>
        /// Absolute path of the single-row table template that ConvertRawData fills. Placeholders
        /// in it look like &lt;{$COLUMN}&gt;.
        /// </summary>
        public string htmlPath;
        /// <summary>
        /// Absolute path of the page template. getThemeHTML returns it as text.
        /// </summary>
        public string themeHtmlPath;
        /// <summary>
        /// File name of the stored report. It is joined to the application folder for writing and
        /// to BATTERYTESTER_SAVE_FOLDER for reading.
        /// </summary>
        public string saveFileName;
        /// <summary>
        /// Key of this descriptor in the dicRepresentType dictionaries. Within one dictionary the
        /// numbers must differ, or the collection initializer throws on the duplicate key.
        /// </summary>
        public int representNumber;
        /// <summary>
        /// Placeholder names that ConvertRawData fills, in this order. A name with no matching case
        /// in its switch is replaced by "N/A".
        /// </summary>
        public string[] testResultColumns;
        /// <summary>
        /// Field names for the comma-separated device record, by position. Field i of the record is
        /// stored under rawDataColumns[i], so the order must match the device output exactly.
        /// </summary>
        public string[] rawDataColumns;

        #region StaticFields

        /// <summary>
        /// Set by importReportByString to the path of the report the import targets.
        /// </summary>
        static private string sLocalHtml = null;
        /// <summary>
        /// Shared descriptors, created once by the static constructor. The methods compare the
        /// current instance against them, for example to pick a data-full message.
        /// </summary>
        public static TestType batteryTest, batteryTestFor2200, systemTest, systemTestFor2200,
            StartStopTest, StartStopTestFor2200, batteryTestFor2400, systemTestFor2400, inVehicleTestFor2400,
            packTestFor2400, truckTestFor2400, warrantyCode;
        /// <summary>
        /// Looks up a descriptor by representNumber for the first device family.
        /// </summary>
        public static Dictionary<int, TestType> dicRepresentType;
        public static Dictionary<int, TestType> dicRepresentTypeFor2200;
        public static Dictionary<int, TestType> dicRepresentTypeFor2400;
        /// <summary>
        /// Looks up a descriptor by upper-case test name. Keys are compared case-sensitively, so
        /// "Battery Test" does not match "BATTERY TEST".
        /// </summary>
        public static Dictionary<string, TestType> dicTypeName;
        public static Dictionary<string, TestType> dicTypeNameFor2200;
        /// <summary>
        /// BT2400HD descriptors by the exact text of the imported page's type marker.
        /// importReportByString relies on this dictionary throwing KeyNotFoundException for an
        /// unknown type.
        /// </summary>
        public static Dictionary<string, TestType> dicTypeNameFor2400;

        #endregion StaticFields

        #region StaticInstance

        /// <summary>
        /// Runs once before the type is first used. It builds every descriptor and then the
        /// dictionaries that point at them. Paths are built from Environment.CurrentDirectory at
        /// that moment, so a later change of current directory does not move them.
        /// </summary>
        static TestType()
        {
            // Both arrays keep the record's date and time as separate fields, but the only date
            // case in ConvertRawData reads a single "date_time" key.
            batteryTest = new TestType()
            {
                name = "Battery Test",
                htmlITAG = 37,
                columnNumber = 15,
                rawDataColumns = new string[]{"test_type","battery_type","rating","tested_volt","rated_cca",
                                        "tested_cca","test_result","soh","soc","temp_c","test_code","jis","date","time"},
                testResultColumns = new string[]{"TEST_TYPE","BATTERY_TYPE","TESTED_VOLT",
                                        "CCA_RATING","SET_CCA","TESTED_CCA","SOH","SOC","TEMP_C","TEMP_F",
                                        "TEST_RESULT","DATE_TIME"},
                htmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatteryBTReport.html",
                themeHtmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatteryBTReportTheme.html",
                saveFileName = BATTERYTESTER_BT_REPORT_FILE_NAME,
                representNumber = 1
            };

            // The record carries 20 fields, including pack and user data, and the result
            // placeholders are the same as batteryTest's. Only the raw field order differs.
            batteryTestFor2200 = new TestType()
            {
                name = "Battery Test",
                htmlITAG = 37,
                columnNumber = 15,
                rawDataColumns = new string[]{"test_type","pack_test_number","pack_test_count", "battery_type","tested_volt",
                                        "rating","rated_cca","tested_cca","test_result","soh","soc","temp_c","temp_f","date_time",
                                        "test_code","ro", "vin", "set_rc","rc_judge","user_id"},
                testResultColumns = new string[]{"TEST_TYPE","BATTERY_TYPE","TESTED_VOLT",
                                        "CCA_RATING","SET_CCA","TESTED_CCA","SOH","SOC","TEMP_C","TEMP_F",
                                        "TEST_RESULT","DATE_TIME"},
                htmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatteryBTReport.html",
                themeHtmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatteryBTReportTheme.html",
                saveFileName = BATTERYTESTER_BT_REPORT_FILE_NAME,
                representNumber = 1
            };

            // Here the raw record holds separate "date" and "time" fields, while systemTestFor2200
            // below holds one "date_time" field.
            systemTest = new TestType()
            {
                name = "System Test",
                htmlITAG = 33,
                columnNumber = 13,
                rawDataColumns = new string[]{"test_type","cranking_result","cranking_volt","idle_result",
                                        "idle_volt","ripple_result","ripple_volt","load_result","load_volt","date","time"},
                testResultColumns = new string[]{"TEST_TYPE","CRANKING_VOLTAGE_State",
                                            "CRANKING_VOLTAGE","LOAD_OFF_VOLTAGE_State","LOAD_OFF_VOLTAGE","RIPPLE_VOLTAGE_State",
                                            "RIPPLE_VOLTAGE","LOAD_ON_VOLTAGE_State","LOAD_ON_VOLTAGE","DATE_TIME"},
                htmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\SystemReport.html",
                themeHtmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\SystemReportTheme.html",
                saveFileName = BATTERYTESTER_SYSTEM_REPORT_FILE_NAME,
                representNumber = 2
            };

            systemTestFor2200 = new TestType()
            {
                name = "System Test",
                htmlITAG = 33,
                columnNumber = 13,
                rawDataColumns = new string[]{"test_type","cranking_result","cranking_volt","idle_result",
                                        "idle_volt","ripple_result","ripple_volt","load_result","load_volt","date_time"},
                testResultColumns = new string[]{"TEST_TYPE","CRANKING_VOLTAGE_State",
                                            "CRANKING_VOLTAGE","LOAD_OFF_VOLTAGE_State","LOAD_OFF_VOLTAGE","RIPPLE_VOLTAGE_State",
                                            "RIPPLE_VOLTAGE","LOAD_ON_VOLTAGE_State","LOAD_ON_VOLTAGE","DATE_TIME"},
                htmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\SystemReport.html",
                themeHtmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\SystemReportTheme.html",
                saveFileName = BATTERYTESTER_SYSTEM_REPORT_FILE_NAME,
                representNumber = 2
            };

            StartStopTest = new TestType()
            {
                name = "Start-Stop Test",
                htmlITAG = 37,
                columnNumber = 15,
                rawDataColumns = new string[]{"test_type","battery_type","rating","tested_volt","rated_cca",
                                        "tested_cca","test_result","soh","soc","temp_c","test_code","jis","date","time"},
                testResultColumns = new string[]{"TEST_TYPE","BATTERY_TYPE","TESTED_VOLT",
                                        "CCA_RATING","SET_CCA","TESTED_CCA","SOH","SOC","TEMP_C","TEMP_F",
                                        "TEST_RESULT","DATE_TIME"},
                htmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatterySSReport.html",
                themeHtmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatterySSReportTheme.html",
                saveFileName = BATTERYTESTER_SS_REPORT_FILE_NAME,
                representNumber = 3
            };

            // representNumber is 0 here, unlike StartStopTest's 3. That keeps it apart from
            // batteryTestFor2200's key 1 and systemTestFor2200's key 2 in dicRepresentTypeFor2200.
            StartStopTestFor2200 = new TestType()
            {
                name = "Start-Stop Test",
                htmlITAG = 37,
                columnNumber = 15,
                rawDataColumns = new string[]{"test_type","pack_test_number","pack_test_count", "battery_type","tested_volt",
                                        "rating","rated_cca","tested_cca","test_result","soh","soc","temp_c","temp_f","date_time",
                                        "test_code","ro", "vin", "set_rc","rc_judge","user_id"},
                testResultColumns = new string[]{"TEST_TYPE","BATTERY_TYPE","TESTED_VOLT",
                                        "CCA_RATING","SET_CCA","TESTED_CCA","SOH","SOC","TEMP_C","TEMP_F",
                                        "TEST_RESULT","DATE_TIME"},
                htmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatterySSReport.html",
                themeHtmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatterySSReportTheme.html",
                saveFileName = BATTERYTESTER_SS_REPORT_FILE_NAME,
                representNumber = 0
            };

            // A row in this template has 45 segments after the row tag. The regexes split them as
            // the 12-segment head plus 33 more. The trailing comma after "vin" is allowed in a C#
            // array initializer and adds no element, so the record has 16 fields.
            batteryTestFor2400 = new TestType()
            {
                name = "Battery Test",
                htmlITAG = 45,
                columnNumber = 19,
                rawDataColumns = new string[]{"test_type","battery_type","voltage","system_voltage_channel" ,
                                        "cca_rating",
                                        "set_cca","test_cca",
                                        "ir",
                                        "test_result",
                                        "battery_in_vehicle" ,
                                        "battery_charged" ,
                                        "soh",
                                        "soc",
                                        "temp", 
                                        "date_time",
                                        "vin",},
                testResultColumns = new string[]{"TEST_TYPE","BATTERY_TYPE","TESTED_VOLT","SYSTEM_VOLTAGE_CHANNEL" ,
                                        "CCA_RATING","SET_CCA","TESTED_CCA",
                                        "IR",
                                        "BATTERY_IN_VEHICLE" ,
                                        "BATTERY_CHARGED" ,
                                        "SOH","SOC","TEMP",
                                        "VIN",
                                        "TEST_RESULT","DATE_TIME"},
                htmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatteryBTReport.html",
                themeHtmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatteryBTReportTheme.html",
                saveFileName = BATTERYTESTER_BT_REPORT_FILE_NAME,
                representNumber = 1
            };

            // The placeholder list puts VIN second, while the raw record has "vin" last.
            // ConvertRawData only uses names, so field order and placeholder order are
            // independent.
            systemTestFor2400 = new TestType()
            {
                name = "System Test",
                htmlITAG = 41,
                columnNumber = 17,
                rawDataColumns = new string[]{"test_type", "system_voltage_channel", 
                                        "cranking_result","cranking_volt","cranking_time",
                                        "idle_result","idle_volt",
                                        "ripple_result","ripple_volt",
                                        "load_result","load_volt",
                                        "disel_check",
                                        "date_time", "vin"},
                testResultColumns = new string[]{"TEST_TYPE",
                                        "VIN","SYSTEM_VOLTAGE_CHANNEL",
                                        "CRANKING_VOLTAGE_State","CRANKING_VOLTAGE","CRANKING_TIME",
                                        "LOAD_OFF_VOLTAGE_State","LOAD_OFF_VOLTAGE",
                                        "RIPPLE_VOLTAGE_State","RIPPLE_VOLTAGE",
                                        "LOAD_ON_VOLTAGE_State","LOAD_ON_VOLTAGE",
                                        "DISEL_CHECK",
                                        "DATE_TIME"},
                htmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\SystemReport.html",
                themeHtmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\SystemReportTheme.html",
                saveFileName = BATTERYTESTER_SYSTEM_REPORT_FILE_NAME,
                representNumber = 2
            };

            // Merges the battery fields and the system-test fields into one record of 27 fields.
            // It has two dates, "battery_date_time" and "system_date_time", which the DATE_TIME
            // case finds by lower-casing the placeholder name.
            inVehicleTestFor2400 = new TestType()
            {
                name = "In Vehicle Test",
                htmlITAG = 67,
                columnNumber = 30,
                rawDataColumns = new string[]{"test_type","battery_type","voltage","system_voltage_channel" ,
                                        "cca_rating", "set_cca", "test_cca",
                                        "ir",
                                        "test_result",
                                        "battery_in_vehicle",
                                        "battery_charged",
                                        "soh","soc","temp",
                                        "battery_date_time",
                                        "cranking_result","cranking_volt","cranking_time",
                                        "idle_result","idle_volt",
                                        "ripple_result","ripple_volt",
                                        "load_result","load_volt",
                                        "disel_check",
                                        "system_date_time", "vin"},
                testResultColumns = new string[]{"TEST_TYPE","BATTERY_TYPE","TESTED_VOLT",
                                        "SYSTEM_VOLTAGE_CHANNEL" ,
                                        "CCA_RATING","SET_CCA","TESTED_CCA",
                                        "IR",
                                        "BATTERY_IN_VEHICLE",
                                        "BATTERY_CHARGED",
                                        "SOH","SOC","TEMP",
                                        "BATTERY_DATE_TIME",
                                        "CRANKING_VOLTAGE_State","CRANKING_VOLTAGE","CRANKING_TIME",
                                        "LOAD_OFF_VOLTAGE_State","LOAD_OFF_VOLTAGE",
                                        "RIPPLE_VOLTAGE_State","RIPPLE_VOLTAGE",
                                        "LOAD_ON_VOLTAGE_State","LOAD_ON_VOLTAGE",
                                        "DISEL_CHECK","VIN","TEST_RESULT","SYSTEM_DATE_TIME"
                },
                htmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatteryInVehicleTestReport.html",
                themeHtmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatteryInVehicleTestReportTheme.html",
                saveFileName = BATTERYTESTER_IN_VEHICLE_TEST_REPORT_FILE_NAME,
                representNumber = 3
            };

            // Pack fields carry the "pack_" prefix. For this test type, ConvertRawData derives
            // SYSTEM_VOLTAGE_CHANNEL from "pack_number_of_test_data" rather than from
            // "system_voltage_channel".
            packTestFor2400 = new TestType()
            {
                name = "Pack Test",
                htmlITAG = 51,
                columnNumber = 22,
                rawDataColumns = new string[]{"test_type", "pack_info",
                                                "system_voltage_channel",
                                        "battery_type", "cca_rating" , "set_cca" ,
                                        "battery_in_vehicle" , "vin", "cable_resistance",
                                        "pack_number_of_test_data" ,
                                        "pack_battery_voltage" , 
                                        "pack_test_cca" , "pack_ir" ,  
                                        "pack_test_result" , "pack_battery_charged" , "pack_soh" , "pack_soc" , "pack_temp" , "date_time"},
                testResultColumns = new string[]{"TEST_TYPE","PACK_INFO",
                                        "SYSTEM_VOLTAGE_CHANNEL" ,
                                        "BATTERY_TYPE","CCA_RATING" ,"SET_CCA" ,
                                        "BATTERY_IN_VEHICLE" ,"VIN", "CABLE_RESISTANCE",
                                        "PACK_TEST_DATA" , "PACK_TESTED_VOLT" , 
                                        "PACK_TEST_CCA", "PACK_IR",
                                        "PACK_TEST_RESULT","PACK_DATA_BATTERY_CHARGED",
                                        "PACK_SOH","PACK_SOC","PACK_TEMP",
                                        "DATE_TIME"},
                htmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatteryPTReport.html",
                themeHtmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatteryPTReportTheme.html",
                saveFileName = BATTERYTESTER_PACK_TEST_REPORT_FILE_NAME,
                representNumber = 4
            };

            // The placeholders use TRUCK_ prefixes. ConvertRawData treats each one the same as its
            // unprefixed case, reading the same unprefixed raw fields such as "voltage" and
            // "test_cca".
            truckTestFor2400 = new TestType()
            {
                name = "Truck/Group31 Test",
                htmlITAG = 45,
                columnNumber = 19,
                rawDataColumns = new string[]{"test_type","group_info",
                                        "system_voltage_channel",
                                        "battery_type","cca_rating","set_cca",
                                        "battery_in_vehicle" , "vin",
                                        "number_of_test_data" ,
                                        "voltage" , 
                                        "test_cca",
                                        "ir",
                                        "test_result",
                                        "battery_charged" ,
                                        "soh",
                                        "soc",
                                        "temp",
                                        "date_time"},
                testResultColumns = new string[]{"TEST_TYPE","GROUP_INFO",
                                        "SYSTEM_VOLTAGE_CHANNEL" ,
                                        "BATTERY_TYPE","CCA_RATING","SET_CCA",
                                        "VIN",
                                        "TRUCK_TESTED_VOLT","TRUCK_TESTED_CCA",
                                        "TRUCK_IR",
                                        "TRUCK_TEST_RESULT",
                                        "TRUCK_BATTERY_CHARGED",
                                        "TRUCK_SOH","TRUCK_SOC","TRUCK_TEMP",
                                        "DATE_TIME"},
                htmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatteryTTReport.html",
                themeHtmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\BatteryTTReportTheme.html",
                saveFileName = BATTERYTESTER_TRUCK_TEST_REPORT_FILE_NAME,
                representNumber = 5
            };

            // rawDataColumns is empty, so ConvertRawData would fill dicData with nothing.
            // saveFileName is a literal here, not a constant. This descriptor is in none of the
            // dictionaries.
            warrantyCode = new TestType()
            {
                name = "Warranty Code",
                htmlITAG = 25,
                columnNumber = 9,
                rawDataColumns = new string[] { },
                testResultColumns = new string[] { "VOLTAGE", "SET_CCA", "TEST_CCA", "RATING", "RESULT", "TEMP_C", "DATE" },
                htmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\WarrantyCodeReport.html",
                themeHtmlPath = Environment.CurrentDirectory + "\\DeviceDataConverter\\Resource\\WarrantyCodeReportTheme.html",
                saveFileName = "WarrantyCodeReport.html",
                representNumber = 6
            };
            #endregion StaticInstance

            #region Dictionary
            // Keys come from the descriptors' own representNumber values, 1, 2 and 3 here.
            TestType.dicRepresentType = new Dictionary<int, TestType>()
            {
                { batteryTest.representNumber, batteryTest },
                { systemTest.representNumber, systemTest },
                { StartStopTest.representNumber, StartStopTest }
            };

            // Keys here are 1, 0 and 2, because StartStopTestFor2200 uses 0.
            TestType.dicRepresentTypeFor2200 = new Dictionary<int, TestType>()
            {
                { batteryTestFor2200.representNumber, batteryTestFor2200 },
                { StartStopTestFor2200.representNumber, StartStopTestFor2200 },
                { systemTestFor2200.representNumber, systemTestFor2200 }
            };

            // Keys 1 to 5, matching the numeric "test_type" codes that ConvertRawData maps to test
            // names for this family.
            TestType.dicRepresentTypeFor2400 = new Dictionary<int, TestType>()
            {
                { batteryTestFor2400.representNumber, batteryTestFor2400 },
                { systemTestFor2400.representNumber, systemTestFor2400 },
                { inVehicleTestFor2400.representNumber, inVehicleTestFor2400 },
                { packTestFor2400.representNumber, packTestFor2400 },
                { truckTestFor2400.representNumber, truckTestFor2400 }
            };

            // Same three names as the 2200 dictionary, but mapped to the first-family descriptors.
            TestType.dicTypeName = new Dictionary<string, TestType>()
            {
                { "BATTERY TEST", batteryTest },
                { "SYSTEM TEST", systemTest },
                { "START STOP TEST", StartStopTest }
            };

            TestType.dicTypeNameFor2200 = new Dictionary<string, TestType>()
            {
                { "BATTERY TEST", batteryTestFor2200 },
                { "START STOP TEST", StartStopTestFor2200 },
                { "SYSTEM TEST", systemTestFor2200 }
            };

            // These strings must equal the type marker text in imported files exactly, including
            // the slash in "TRUCK/GROUP31 TEST".
            TestType.dicTypeNameFor2400 = new Dictionary<string, TestType>()
            {
                { "BATTERY TEST", batteryTestFor2400 },
                { "SYSTEM TEST", systemTestFor2400 },
                { "IN VEHICLE TEST", inVehicleTestFor2400 },
                { "PACK TEST", packTestFor2400 },
                { "TRUCK/GROUP31 TEST", truckTestFor2400 }
            };
            #endregion Dictionary
        }

            #region Function
            /// <summary>
            /// Returns the row template, or "" if the file is absent. The template has its line
            /// breaks removed by readHtmlFile.
            /// </summary>
            public string getTableHTML()
            {
                return readHtmlFile(htmlPath);
            }

            /// <summary>
            /// Returns the page template the same way: "" when the file is absent, and no line
            /// breaks.
            /// </summary>
            public string getThemeHTML()
            {
                return readHtmlFile(themeHtmlPath);
            }

            /// <summary>
            /// Reads the stored report from BATTERYTESTER_SAVE_FOLDER. The write paths in this
            /// class use Functions.createApplicationFolder() instead, so the two folders have to
            /// match for edits to see their own output.
            /// </summary>
            public string getReportHTML()
            {
                return readHtmlFile(BATTERYTESTER_SAVE_FOLDER + saveFileName);
            }

            /// <summary>
            /// Returns "" for a missing file instead of throwing. Callers treat that as a report
            /// with no rows.
            /// </summary>
            private string readHtmlFile(string sPath)
            {
                string HTML = "";
                if (File.Exists(sPath))
                {
                    // Lines are joined with no separator, so the result is one line. The ".*" row
                    // patterns below depend on this, because "." does not match a line break.
                    foreach (string read in File.ReadLines(sPath))
                    {
                        HTML += read;
                    }
                    return HTML;
                }
                else
                {
                    return "";
                }
            }

            /// <summary>
            /// Removes the rows whose four-digit ids appear in arrIndex, renumbers the rest and
            /// saves them. If no data row is left, it deletes the report file instead. For example,
            /// with rows 0003, 0002 and 0001, deleting {"0002"} keeps the rows that were 0003 and
            /// 0001, and resortReportData renumbers them 0002 and 0001. Returns the resulting HTML.
            /// </summary>
            public string deleteDataByArray(string[] arrIndex)
            {
                String sLogFilePath = Functions.createApplicationFolder() + saveFileName;

                // A missing file is only logged. getReportHTML then yields "", so nothing matches
                // and the method goes on to the delete branch.
                if (!File.Exists(sLogFilePath))
                {
                    Logger.i("file not exists in folder , path = " + sLogFilePath);
                }
                // Reads from the save folder, while sLogFilePath above points into the application
                // folder.
                String HTML = getReportHTML();
                ushort iTagEndCount = htmlITAG;
                StringBuilder sData = new StringBuilder("");
                // Matches one whole row: the opening tag, whose id is captured, followed by
                // exactly htmlITAG segments that each end in ">". For htmlITAG 37 that is 37
                // segments after the <tr>.
                string pattern = "<tr id=\"(\\d{4})\">([^>]+>){" + iTagEndCount.ToString() + "}";
                Regex rgx = new Regex(pattern, RegexOptions.IgnoreCase);
                foreach (Match match in rgx.Matches(HTML))
                {
                    // Ids are compared as text, so the caller must pass zero-padded four-digit
                    // strings such as "0007".
                    if (!arrIndex.Contains(match.Groups[1].Value))
                    {
                        sData.Append(match.Groups[0].Value);
                    }
                }
                // Because the report is a single line and ".*" is greedy, this matches everything
                // from the first row's opening tag to the last "</tr>". That lets all rows be
                // swapped out in one replacement.
                String replacePattern = "(<tr id=\".{4}\">.*</tr>)";
                GC.Collect();
                // Dollar signs are doubled so that "$" inside row data stays literal and is not
                // read as a substitution token. When every row is removed, sData is empty and the
                // row block is simply cut out.
                HTML = Regex.Replace(HTML, replacePattern, sData.ToString().Replace("$", "$$"));

                //if the log file is null that delete it !!!! END
                string checkEmptyDataPattern = "<td>(\\d){4}</td>";
                Regex rgx2 = new Regex(checkEmptyDataPattern, RegexOptions.IgnoreCase);
                // A cell that holds exactly four digits is taken to mark a data row. With none
                // left, the report file is removed; File.Delete does not throw for a file that
                // does not exist.
                if (rgx2.Matches(HTML).Count == 0)
                {
                    File.Delete(sLogFilePath);
                }
                else {
                    // Renumbering closes the gaps left by the deleted ids before the file is
                    // written.
                    HTML = resortReportData(HTML, iTagEndCount);
                    saveTxtFile(sLogFilePath, HTML);
                }
                return HTML;
            }

            /// <summary>
            /// Renumbers every row in sExistsHtml from the row count down to 1, top to bottom, and
            /// rewrites the three id positions in each row. For example, with four rows the first
            /// becomes 0004 and the last 0001. It throws after showing a message when the count
            /// exceeds DATA_LIMIT_NUMBER.
            /// </summary>
            public string resortReportData(string sExistsHtml, int iTagEndCount)
            {
                // Group 1 is the row tag plus its first 12 segments, and the last group takes the
                // remaining htmlITAG minus 12. For htmlITAG 45 that is 12 plus 33. Only complete
                // rows of the expected length match.
                string iTagPattern = "(<tr id=\"\\d{4}\">([^>]+>){12})([^>]+>){" + (iTagEndCount - 12).ToString() + "}";
                Regex iRgx = new Regex(iTagPattern, RegexOptions.IgnoreCase);

                // Captures the text around three four-digit numbers in a row's head: the <tr> id,
                // the id of the first <input>, and the four digits after the second <input> and
                // three more segments. The id pieces are then rebuilt from groups 1, 3, 5, 6 and
                // 7.
                string pattern = "(<tr id=\")(\\d){4}(\">[^>]+>[\\s]*<input [^\\s]+ [^\\s]+ id=\")(\\d{4})(\"[^>]+>[^>]+>[^>]+>[^>]+>[^>]+>[^>]+>[^>]+>[\\s]*)(<input [^\\s]+ [^\\s]+ [^\\s]+ [^\\s]+ [^\\s]+ [^\\s]+ value=\"[^\"]*)(\"[^>]+>[^>]+>[^>]+>)(\\d{4})";
                int iDataCount = iRgx.Matches(sExistsHtml).Count;
                // Over the limit, the user sees a per-type message and an exception with an empty
                // message ends the call. Nothing has been written yet at this point.
                if (iDataCount > DATA_LIMIT_NUMBER)
                {
                    showDataCountOver();
                    throw new Exception("");
                }
                StringBuilder sbData = new StringBuilder("");
                int percentCounter = 0;
                // Held as a double so that the percentage division below is not integer division.
                double matchCount = iRgx.Matches(sExistsHtml).Count;
                foreach (Match match in iRgx.Matches(sExistsHtml))
                {
                    // Counts down from the total, so the first row gets the highest number. The
                    // value is read before it is decremented at the end of the loop.
                    int i = iDataCount;
                    string innerSource = match.Groups[0].Value;
                    string strI = string.Format("{0:0000}", i);
                    Regex rgx = new Regex(pattern, RegexOptions.IgnoreCase);
                    MatchCollection matches = rgx.Matches(innerSource);
                    // Placeholders stand in for the new id, so the four digits cannot run into the
                    // $1, $3 or $7 group references. matches[0] throws if a row lacks the expected
                    // inner shape.
                    string patternReplace = Regex.Replace(matches[0].ToString(), pattern, "$1<{@NUMBER}>$3<{@NUMBER}>$5$6$7<{@NUMBER}>");
                    // All three placeholders get the same padded number, so the row id, the input
                    // id and the shown index stay equal.
                    patternReplace = patternReplace.Replace("<{@NUMBER}>", strI);
                    innerSource = innerSource.Replace(matches[0].ToString(), patternReplace);
                    sbData.Append(innerSource);
                    // Moves the counter to the number for the next row.
                    iDataCount--;
                    if (didProcessImportData != null)
                    {
                        // Raises progress per row. With 4 rows the values are 25, 50, 75 and 100.
                        int percent = (int)(++percentCounter / matchCount * 100);
                        didProcessImportData(percent);
                    }
                }
                GC.Collect();
                String replaceString = sbData.ToString();
                String replacePattern = "<tr id=\".{4}\">.*</tr>";
                // Replaces the whole block, from the first row to the last "</tr>", with the
                // renumbered rows. Any "$" in the data is doubled so it stays literal.
                sExistsHtml = Regex.Replace(sExistsHtml, replacePattern, replaceString.Replace("$", "$$"));
                return sExistsHtml;

            }

            /// <summary>
            /// Returns only the complete rows of sHtml, concatenated in reverse order. Everything
            /// outside the matched rows is dropped. For example, rows A, B, C come back as C, B, A.
            /// </summary>
            public static string inverseDataSort(string sHtml, int iTagEndCount)
            {
                string iTagPattern = "(<tr id=\"\\d{4}\">([^>]+>){12})([^>]+>){" + (iTagEndCount - 12).ToString() + "}";
                Regex iRgx = new Regex(iTagPattern, RegexOptions.IgnoreCase);
                StringBuilder sbData = new StringBuilder("");
                List<string> dicDatas = new List<string>();
                foreach (Match match in iRgx.Matches(sHtml))
                {
                    dicDatas.Add(match.Groups[0].Value);
                }
                // Walks the list from the end to reverse the order.
                for (int i = dicDatas.Count() - 1; i >= 0; i--)
                {
                    sbData.Append(dicDatas[i]);
                }
                dicDatas.Clear();
                return sbData.ToString();
            }

            /// <summary>
            /// Merges an imported report page into the stored report. With no file, or a file with
            /// no data rows, the page is renumbered and written as the whole report. Otherwise each
            /// imported row not already stored gets the next id and goes above the existing rows,
            /// keeping the import's own order. For example, with newest stored id 0005 and imported
            /// rows R1, R2, R3, the result starts R1=0008, R2=0007, R3=0006, then the old 0005.
            /// </summary>
            public void saveReportToFile(string sHtml)
            {
                String sLogFilePath = Functions.createApplicationFolder() + saveFileName;
                ushort iTagEndCount = htmlITAG;
                // Existence is checked at the application-folder path, but the content is read
                // through getReportHTML from the save folder.
                if (File.Exists(sLogFilePath))
                {
                    string HTML = getReportHTML();
                    string checkEmptyDataPattern = "<td>(\\d){4}</td>";
                    Regex rgx2 = new Regex(checkEmptyDataPattern, RegexOptions.IgnoreCase);
                    // A stored file without any four-digit cell is overwritten with the renumbered
                    // import, not merged.
                    if (rgx2.Matches(HTML).Count == 0)//空檔 代表是空LOG
                    {
                        sHtml = resortReportData(sHtml, iTagEndCount);
                        saveTxtFile(sLogFilePath, sHtml);
                    }
                    else
                    {
                        // The rows are reversed first because each new row is inserted at the
                        // front of sbData. Processing R3, R2, R1 and prepending each one restores
                        // R1, R2, R3 with the highest id on R1.
                        sHtml = TestType.inverseDataSort(sHtml, iTagEndCount);
                        string iTagPattern = "(<tr id=\"\\d{4}\">([^>]+>){12})([^>]+>){" + (iTagEndCount - 12).ToString() + "}";
                        Regex iRgx = new Regex(iTagPattern, RegexOptions.IgnoreCase);
                        string pattern = "(<tr id=\")(\\d){4}(\">[^>]+>[\\s]*<input [^\\s]+ [^\\s]+ id=\")(\\d{4})(\"[^>]+>[^>]+>[^>]+>[^>]+>[^>]+>[^>]+>[^>]+>[\\s]*)(<input [^\\s]+ [^\\s]+ [^\\s]+ [^\\s]+ [^\\s]+ [^\\s]+ value=\"[^\"]*)(\"[^>]+>[^>]+>[^>]+>)(\\d{4})";
                        // Numbering continues from the id of the topmost stored row. That is 0
                        // when the report has none.
                        int iLastId = getInsertLastId();
                        int iCurrentID = iLastId;
                        int iDataCount = getAllIndexFromExistHtml(HTML);
                        StringBuilder sbData = new StringBuilder("");
                        int percentCounter = 0;
                        double matchCount = iRgx.Matches(sHtml).Count;
                        foreach (Match match in iRgx.Matches(sHtml))
                        {
                            // Removes the row's head text (group 1, which holds its ids) wherever
                            // it appears. Only the cells after the head are left to compare with
                            // the stored report.
                            string replaceMarkString = match.Groups[0].Value.Replace(match.Groups[1].Value, ""); //將日期使用到的數字先拿掉
                            // A row counts as a duplicate when its remaining cells already appear
                            // verbatim in the stored report. Warranty-code rows skip this check
                            // and are always added.
                            if (!HTML.Contains(replaceMarkString) || Equals(warrantyCode))
                            {
                                // The limit applies to stored plus added rows. When it is reached,
                                // the call throws before anything is written, so a partial import
                                // is never saved.
                                if ((iDataCount + 1) > DATA_LIMIT_NUMBER)
                                {
                                    showDataCountOver();
                                    throw new Exception("");
                                }
                                // Ids wrap around. When the previous id equals DATA_LIMIT_NUMBER,
                                // the next one is 1, which is written as "0001".
                                iCurrentID = (iCurrentID + 1) > DATA_LIMIT_NUMBER ? 1 : (iCurrentID + 1);
                                iDataCount++;
                                string innerSource = match.Groups[0].Value;
                                string strI = iCurrentID.ToString();
                                strI = strI.PadLeft(4, '0');
                                Regex rgx = new Regex(pattern, RegexOptions.IgnoreCase);
                                MatchCollection matches = rgx.Matches(innerSource);
                                string patternReplace = Regex.Replace(matches[0].ToString(), pattern, "$1<{@NUMBER}>$3<{@NUMBER}>$5$6$7<{@NUMBER}>");
                                patternReplace = patternReplace.Replace("<{@NUMBER}>", strI);
                                innerSource = innerSource.Replace(matches[0].ToString(), patternReplace);
                                // Prepending makes the row processed last sit first, which is why
                                // the input was reversed above.
                                sbData = sbData.Insert(0, innerSource);
                                iLastId = iCurrentID;
                            }
                            if (didProcessImportData != null)
                            {
                                int percent = (int)(++percentCounter / matchCount * 100);
                                didProcessImportData(percent);
                            }
                        }
                        String replaceString = sbData.ToString();
                        String replacePattern = "(<tr id=\".{4}\">.*</tr>)";
                        // The "$1" in the replacement puts the old row block back after the new
                        // rows, so new rows go on top. The whole file is then rewritten.
                        HTML = Regex.Replace(HTML, replacePattern, replaceString.Replace("$", "$$") + "$1");
                        saveTxtFile(sLogFilePath, HTML);
                    }
                }
                else {
                    // With no stored file, the import itself becomes the report, numbered from its
                    // row count down to 1.
                    sHtml = resortReportData(sHtml, iTagEndCount);
                    saveTxtFile(sLogFilePath, sHtml);
                }
            }
            //reportHTML data count
            public int getAllIndexFromExistHtml(string sExistHtml)
            {
                // Counts cells holding exactly four digits, which this class uses as the count of
                // data rows. A template that had other such cells would change the count.
                string checkEmptyDataPattern = "<td>(\\d{4})</td>";
                Regex rgx2 = new Regex(checkEmptyDataPattern, RegexOptions.IgnoreCase);
                int iCounter = 0;
                foreach (Match match in rgx2.Matches(sExistHtml))
                {
                    iCounter++;
                }
                return iCounter;
            }


            /// <summary>
            /// Shows the data-full message for the five BT2400HD test kinds only. Any other
            /// descriptor shows nothing before its caller throws.
            /// </summary>
            public void showDataCountOver()
            {
                if (Equals(batteryTestFor2400)) //BT
                {
                    MessageBox.Show(Translator.getCurrentValue("resBatteryTestDataFull"), Translator.getCurrentValue("resErrorDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (Equals(systemTestFor2400)) //ST
                {
                    MessageBox.Show(Translator.getCurrentValue("resSystemTestDataFull"), Translator.getCurrentValue("resErrorDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (Equals(inVehicleTestFor2400)) //IVT
                {
                    MessageBox.Show(Translator.getCurrentValue("resInVehicleTestDataFull"), Translator.getCurrentValue("resErrorDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (Equals(packTestFor2400)) //PT
                {
                    MessageBox.Show(Translator.getCurrentValue("resPackTestDataFull"), Translator.getCurrentValue("resErrorDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (Equals(truckTestFor2400)) //TT
                {
                    MessageBox.Show(Translator.getCurrentValue("resTruckTestDataFull"), Translator.getCurrentValue("resErrorDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            /// <summary>
            /// Returns the number in the first four-digit cell of the stored report, or 0 when
            /// there is none. Rows are kept newest first with the highest id on top, so this is the
            /// id to continue from.
            /// </summary>
            public ushort getInsertLastId()
            {
                ushort iId = 0;
                ushort iCounter = 1;
                string HTML = getReportHTML();
                string checkEmptyDataPattern = "<td>(\\d{4})</td>";
                Regex rgx = new Regex(checkEmptyDataPattern, RegexOptions.IgnoreCase);
                // The loop leaves after the first match, so only the topmost row is read.
                foreach (Match match in rgx.Matches(HTML))
                {
                    // The pattern has group names "0" and "1", so this count is 2.
                    if (rgx.GetGroupNames().Count() != 2)
                    {
                        Console.WriteLine("BatteryTester.DataConverter | BatteryResourceManagement | data count is not equal 2");
                    }
                    // System 0000~9999
                    iId = Convert.ToUInt16(match.Groups["1"].Value);
                    break;
                }
                return iId;
            }

            /// <summary>
            /// Replaces the value of one row's &lt;input&gt;, found by its id, with the
            /// HTML-encoded text in sValue, then saves the report. It returns false when the file
            /// is missing, when the id does not match exactly one row, or on any exception.
            /// </summary>
            public bool editDataByArray(string sIndex, string sValue)
            {
                try
                {
                    String sLogFilePath = Functions.createApplicationFolder() + saveFileName;
                    if (!File.Exists(sLogFilePath))
                    {
                        Logger.i("file not exists in folder , path = " + sLogFilePath);
                        throw new Exception("file not exists");
                    }
                    string HTML = getReportHTML();
                    // sIndex is placed into the pattern as it is. A four-digit id matches only the
                    // row with that id and a full htmlITAG segments.
                    string pattern = "<tr id=\"" + sIndex + "\">([^>]+>){" + htmlITAG.ToString() + "}";
                    Regex rgx = new Regex(pattern, RegexOptions.IgnoreCase);
                    MatchCollection match = rgx.Matches(HTML);
                    // 正規表達式112筆會有兩個問題
                    // 1. 如果一筆資料被比對到兩行
                    // 2. 時間長達8秒
                    // 解法:  只有找到一筆就退回
                    if (match.Count != 1)
                    {
                        Logger.e("get html tag error");
                        return false;
                    }
                    Match getHit = match[0];
                    string originalString = getHit.ToString();

                    // 每個td裡面為下格式, 要將text取代掉
                    //<td> input type="text" value="---" maxlength="3" class="mark" id="0001" /> </td>
                    string markPattern = string.Format("(<tr id=\"{0}\">[^>]+>[^>]+>[^>]+>[^>]+>[^>]+>[^>]+>[^>]+>[^>]+>[\\s]*)(<input.*value=\")([^\"]*)(\"[^>]*>)", sIndex);
                    // Puts a marker where the value goes, so sValue is never read as a
                    // substitution pattern.
                    string patternReplace = Regex.Replace(getHit.ToString(), markPattern, "$1$2@DHCPREPLACE$4");
                    // Encoding turns quotes, angle brackets and ampersands into entities, so the
                    // new value cannot end the attribute or the tag.
                    patternReplace = patternReplace.Replace("@DHCPREPLACE", System.Net.WebUtility.HtmlEncode(sValue));
                    HTML = HTML.Replace(originalString, patternReplace);
                    saveTxtFile(sLogFilePath, HTML);
                    return true;
                }
                catch (Exception)
                {
                    // Any failure, including the "file not exists" exception thrown above, ends
                    // here and yields false.
                    Logger.e("insert mark error");
                    return false;
                }
            }
            #endregion Function

        #region Event
        /// <summary>
        /// Static, so one subscription gets progress from every descriptor. It carries a
        /// whole-number percentage of rows processed in the current resort or merge.
        /// </summary>
        public static event didProcessImport didProcessImportData;
        /// <summary>
        /// Receives that percentage, from 1 to 100.
        /// </summary>
        public delegate void didProcessImport(int iPercent);
        #endregion Event

        #region Single Test Function

        /// <summary>
        /// Imports a saved report page. The page must contain exactly one type marker whose text is
        /// a key of dicTypeNameFor2400. The matching descriptor then merges the page into its
        /// stored report. Returns "SUCCEED", "FORMAT_NO_SUPPORT" for a missing file, bad format,
        /// unknown type or denied permission, and "KNOW_ERROR" for read errors or anything else,
        /// including the data-limit exception.
        /// </summary>
        public static String importReportByString(String sFilePath)
        {
            try
            {
                if (!File.Exists(sFilePath))
                {
                    Logger.i("file not exists in folder , path = " + sFilePath);
                    return "FORMAT_NO_SUPPORT";
                }

                // Code-access-security check for reading the file. A refusal raises
                // SecurityException, which the catch below turns into "FORMAT_NO_SUPPORT".
                new FileIOPermission(FileIOPermissionAccess.Read, sFilePath).Demand();

                String txtContent = File.ReadAllText(sFilePath);

                // The type text is captured greedily up to the last "\"/>" on the same line. The
                // key is case-sensitive even though the tag match ignores case.
                String pattern = "<landaren type=\"(.*)\"/>";
                Regex rgx = new Regex(pattern, RegexOptions.IgnoreCase);
                MatchCollection matches = rgx.Matches(txtContent);

                // Zero markers, or more than one, reject the file.
                if (!(matches.Count == 1))
                {
                    Logger.i("file not allow format , path = " + sFilePath);
                    return "FORMAT_NO_SUPPORT";
                }
                GroupCollection group = matches[0].Groups;
                if (!(group.Count == 2))
                {
                    Logger.i("file not allow format detail, path = " + sFilePath);
                    return "FORMAT_NO_SUPPORT";
                }

                String testTypeName = group[1].Value;
                // An unknown type throws KeyNotFoundException here, before anything is written.
                sLocalHtml = Functions.createApplicationFolder() + dicTypeNameFor2400[testTypeName].saveFileName;
                if (sLocalHtml == null)
                {
                    return "FORMAT_NO_SUPPORT";
                }
                // All row merging and the limit check happen inside saveReportToFile.
                dicTypeNameFor2400[testTypeName].saveReportToFile(txtContent);
                return "SUCCEED";
            }
            catch (KeyNotFoundException)
            {
                // Reached when the marker names a type missing from dicTypeNameFor2400.
                Logger.i("unknown test type, go check <landaren type = ?> in html, path = " + sFilePath);
                return "FORMAT_NO_SUPPORT";
            }
            catch (SecurityException)
            {
                Logger.i("file permission not allow , path = " + sFilePath);
                return "FORMAT_NO_SUPPORT";
            }
            catch (IOException)
            {
                Logger.i("read file exception, path = " + sFilePath);
                return "KNOW_ERROR";
            }
            catch (Exception)
            {
                Logger.i("other exception, path = " + sFilePath);
                // Catches the empty-message exception that the data-limit path throws, after its
                // message box has been shown.
                return "KNOW_ERROR";
            }
        }

        /// <summary>
        /// Fills this descriptor's row template from one comma-separated device record. Field i of
        /// the record is stored under rawDataColumns[i]. Then each placeholder named in
        /// testResultColumns is replaced with a formatted or translated value. A record with fewer
        /// fields than rawDataColumns throws IndexOutOfRangeException, and extra fields are
        /// ignored.
        /// </summary>
        public string ConvertRawData(string rawData)
        {
            Logger.i(rawData);
            string tableHtml = this.getTableHTML();
            // The row number placeholder is always filled with "0000". resortReportData and
            // saveReportToFile give rows their real ids later.
            tableHtml = tableHtml.Replace("<{$TEST_NO}>", string.Format("{0:0000}", 0));

            Dictionary<string, string> dicData = new Dictionary<string, string>();
            // Plain split on commas, so a field value cannot itself contain a comma.
            string[] splitData = rawData.Split(',');
            for (int i = 0; i < rawDataColumns.Length; i++)
            {
                // Dictionary.Add would throw if rawDataColumns named the same field twice.
                dicData.Add(rawDataColumns[i], splitData[i]);
            }

            foreach (var item in testResultColumns)
            {
                var process = "N/A";

                // Placeholders are only filled when the connected-device constant equals
                // DEVICE_NAME. Otherwise the template comes back with just <{$TEST_NO}> replaced.
                if (CONNECT_DEVICE == DEVICE_NAME)
                {
                    // process starts as "N/A", so a column with no case here prints "N/A". A case
                    // that reads a field absent from rawDataColumns throws KeyNotFoundException.
                    switch (item)
                    {
                        case "TEST_TYPE":
                            // Codes "1" to "5" are the same numbers used as representNumber keys
                            // in dicRepresentTypeFor2400.
                            if (dicData["test_type"] == "1")
                            {
                                process = Translator.getCurrentValue("resTestType_BT");
                            }
                            else if (dicData["test_type"] == "2")
                            {
                                process = Translator.getCurrentValue("resTestType_SysT");
                            }
                            else if (dicData["test_type"] == "3")
                            {
                                process = Translator.getCurrentValue("resTestType_IVT");
                            }
                            else if (dicData["test_type"] == "4")
                            {
                                process = Translator.getCurrentValue("resTestType_PT");
                            }
                            else if (dicData["test_type"] == "5")
                            {
                                process = Translator.getCurrentValue("resTestType_Truck");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "TEST_RESULT":
                        case "TRUCK_TEST_RESULT":
                            // Result codes are one higher than the resource suffix: "1" maps to
                            // resResultType_0 and "8" to resResultType_7.
                            if (dicData["test_result"] == "1")
                            {
                                process = Translator.getCurrentValue("resResultType_0");
                            }
                            else if (dicData["test_result"] == "2")
                            {
                                process = Translator.getCurrentValue("resResultType_1");
                            }
                            else if (dicData["test_result"] == "3")
                            {
                                process = Translator.getCurrentValue("resResultType_2");
                            }
                            else if (dicData["test_result"] == "4")
                            {
                                process = Translator.getCurrentValue("resResultType_3");
                            }
                            else if (dicData["test_result"] == "5")
                            {
                                process = Translator.getCurrentValue("resResultType_4");
                            }
                            else if (dicData["test_result"] == "6")
                            {
                                process = Translator.getCurrentValue("resResultType_5");
                            }
                            else if (dicData["test_result"] == "7")
                            {
                                process = Translator.getCurrentValue("resResultType_6");
                            }
                            else if (dicData["test_result"] == "8")
                            {
                                process = Translator.getCurrentValue("resResultType_7");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "BATTERY_TYPE":
                            if (dicData["battery_type"] == "0")
                            {
                                process = Translator.getCurrentValue("resBatteryType_0");
                            }
                            else if (dicData["battery_type"] == "1")
                            {
                                process = Translator.getCurrentValue("resBatteryType_1");
                            }
                            else if (dicData["battery_type"] == "2")
                            {
                                process = Translator.getCurrentValue("resBatteryType_2");
                            }
                            else if (dicData["battery_type"] == "3")
                            {
                                process = Translator.getCurrentValue("resBatteryType_3");
                            }
                            else if (dicData["battery_type"] == "4")
                            {
                                process = Translator.getCurrentValue("resBatteryType_4");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "DATE_TIME":
                        case "BATTERY_DATE_TIME":
                        case "SYSTEM_DATE_TIME":
                            // The raw key is the placeholder name in lower case, so
                            // "BATTERY_DATE_TIME" reads "battery_date_time". Parsing uses the
                            // current culture and throws FormatException on unreadable text. The
                            // "/" in the output format is the culture's date separator.
                            DateTime dtDateTime = DateTime.Parse(dicData[item.ToLower()]);
                            process = dtDateTime.ToString("yyyy/MM/dd HH:mm:ss");
                            break;

                        case "BATTERY1_DATE_TIME":
                            process = dicData["battery_date_time1"];
                            break;

                        case "BATTERY2_DATE_TIME":
                            process = dicData["battery_date_time2"];
                            break;

                        case "PACK_DATE_TIME":
                        case "PACK_TEST_DATE_TIME":
                            process = dicData["pack_date_time"];
                            break;

                        case "NUMBER_OF_TEST_DATA":
                            // A count of "0" shows only group_info. Otherwise it shows count/info,
                            // so "2" and "3" give "2/3". GROUP_INFO below does the same.
                            if (dicData["number_of_test_data"] == "0")
                            {
                                process = dicData["group_info"];
                            }
                            else
                            {
                                process = dicData["number_of_test_data"] + "/" + dicData["group_info"];
                            }
                            break;

                        case "BATTERY_CONDITION":
                            if (dicData["battery_condition"] == "1")
                            {
                                process = "GOOD & PASS";
                            }
                            else if (dicData["battery_condition"] == "2")
                            {
                                process = "GOOD & RECHARGE";
                            }
                            else if (dicData["battery_condition"] == "3")
                            {
                                process = "BAD & REPLACE";
                            }
                            else if (dicData["battery_condition"] == "4")
                            {
                                process = "CAUTION";
                            }
                            else if (dicData["battery_condition"] == "5")
                            {
                                process = "RECHARGE RETEST";
                            }
                            else if (dicData["battery_condition"] == "6")
                            {
                                process = "BADCELL REPLACE";
                            }
                            else if (dicData["battery_condition"] == "7")
                            {
                                process = "GOOD PACK";
                            }
                            else if (dicData["battery_condition"] == "8")
                            {
                                process = "CHECK PACK";
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "CCA_RATING":
                            if (dicData["cca_rating"] == "0")
                            {
                                process = Translator.getCurrentValue("resRateType_0");
                            }
                            else if (dicData["cca_rating"] == "1")
                            {
                                process = Translator.getCurrentValue("resRateType_1");
                            }
                            else if (dicData["cca_rating"] == "2")
                            {
                                process = Translator.getCurrentValue("resRateType_2");
                            }
                            else if (dicData["cca_rating"] == "3")
                            {
                                process = Translator.getCurrentValue("resRateType_3");
                            }
                            else if (dicData["cca_rating"] == "4")
                            {
                                process = Translator.getCurrentValue("resRateType_4");
                            }
                            else if (dicData["cca_rating"] == "5")
                            {
                                process = Translator.getCurrentValue("resRateType_5");
                            }
                            else if (dicData["cca_rating"] == "6")
                            {
                                process = Translator.getCurrentValue("resRateType_6");
                            }
                            else
                            {
                                process = "N/A";
                            }

                            break;

                        case "SET_CCA":
                            // For rating code "4" the raw text is kept as it is. Otherwise it goes
                            // through int.Parse, which drops leading zeros ("0540" gives "540")
                            // and throws on non-numeric text.
                            if (dicData["cca_rating"] == "4")/*1500 1350*/
                            {
                                process = dicData["set_cca"];
                            }
                            else
                            {
                                int testCca = int.Parse(dicData["set_cca"]);
                                process = testCca.ToString();
                            }
                            break;

                        case "TEST_CODE":
                            process = dicData["test_code"];
                            break;

                        case "TESTED_CCA":
                        case "TRUCK_TESTED_CCA":
                            // Read from the raw "test_cca" field and round-tripped through int, so
                            // "0612" prints as "612".
                            int tested_cca = int.Parse(dicData["test_cca"]);
                            process = tested_cca.ToString();
                            break;

                        case "TESTED_VOLT":
                        case "TRUCK_TESTED_VOLT":
                            process = dicData["voltage"] + "V";
                            break;

                        case "TEMP":
                        case "TRUCK_TEMP":
                            if (dicData["temp"] == ">0")
                            {
                                process = Translator.getCurrentValue("resTempAbove0");
                            }
                            else if (dicData["temp"] == "<0")
                            {
                                process = Translator.getCurrentValue("resTempUnder0");
                            }
                            else
                            {
                                // Temperatures other than ">0" and "<0" are whole Celsius degrees
                                // shown with Fahrenheit rounded to one decimal. For example, "25"
                                // gives "25°C / 77°F", and "-3" gives -3*1.8+32 = 26.6, so "-3°C /
                                // 26.6°F".
                                int tempc = Convert.ToInt32(dicData["temp"]);
                                double tempf = System.Math.Round(tempc * 1.8 + 32, 1, MidpointRounding.AwayFromZero);
                                process = tempc.ToString() + "°C" + " / " + tempf.ToString() + "°F";
                            }
                            break;

                        case "TEMP_F":
                            // Floors rather than rounds. For example, "21" gives 69.8, shown as
                            // "69°F", and "-1" gives 30.2, shown as "30°F".
                            process = dicData["temp_c"];
                            double Fahrenheit = int.Parse(process) * 1.8 + 32;
                            Int16 Fahrenheit_roundUp = Convert.ToInt16(Math.Floor(Fahrenheit));
                            process = Fahrenheit_roundUp.ToString() + "°F";
                            break;

                        case "SOH":
                        case "TRUCK_SOH":
                            process = dicData["soh"];
                            int soh = int.Parse(process);
                            process = soh.ToString() + "%";
                            break;

                        case "SOC":
                        case "TRUCK_SOC":
                            process = dicData["soc"];
                            int soc = int.Parse(process);
                            process = soc.ToString() + "%";
                            break;

                        case "SYSTEM_VOLTAGE_CHANNEL":
                            // Pack tests derive the channel from the pack count: "0" means 24V and
                            // any other value 12V. Other tests map codes 1, 2 and 3 to 6V, 12V and
                            // 24V.
                            if (dicData["test_type"] == "4")
                            {
                                if (dicData["pack_number_of_test_data"] == "0")
                                {
                                    process = "24V";
                                }
                                else
                                {
                                    process = "12V";
                                }
                            }
                            else
                            {
                                if (dicData["system_voltage_channel"] == "1")
                                {
                                    process = "6V";
                                }
                                else if (dicData["system_voltage_channel"] == "2")
                                {
                                    process = "12V";
                                }
                                else if (dicData["system_voltage_channel"] == "3")
                                {
                                    process = "24V";
                                }
                                else
                                {
                                    process = "N/A";
                                }
                            }
                            break;

                        case "IR":
                        case "TRUCK_IR":
                            // "high" and "low" reuse the system-test voltage texts 3 and 1. Any
                            // other value is shown as milliohms, so "5.2" gives "5.2mΩ".
                            if (dicData["ir"] == "high")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_3");
                            }
                            else if (dicData["ir"] == "low")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_1");
                            }
                            else
                            {
                                process = dicData["ir"] + "mΩ";
                            }
                            break;

                        case "BATTERY_IN_VEHICLE":
                            if (dicData["battery_in_vehicle"] == "0")
                            {
                                process = Translator.getCurrentValue("resColumnNO");
                            }
                            else if (dicData["battery_in_vehicle"] == "1")
                            {
                                process = Translator.getCurrentValue("resColumnYES");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "BATTERY_CHARGED":
                        case "TRUCK_BATTERY_CHARGED":
                            if (dicData["battery_charged"] == "0")
                            {
                                process = Translator.getCurrentValue("resColumnNO");
                            }
                            else if (dicData["battery_charged"] == "1")
                            {
                                process = Translator.getCurrentValue("resColumnYES");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "CABLE_RESISTANCE":
                            if (dicData["cable_resistance"] == ">1000")
                            {
                                process = Translator.getCurrentValue("resCableResistance_0");
                            }
                            else
                            {
                                process = dicData["cable_resistance"];
                            }
                            break;

                        // A cranking result of "0" hides the voltage, whatever value was recorded.
                        case "CRANKING_VOLTAGE":
                            if (dicData["cranking_result"] == "0")
                            {
                                process = "--.--V";
                            }
                            else
                            {
                                process = dicData["cranking_volt"] + "V";
                            }
                            break;

                        case "CRANKING_VOLTAGE_State":
                            if (dicData["cranking_result"] == "0")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_0");
                            }
                            else if (dicData["cranking_result"] == "1")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_1");
                            }
                            else if (dicData["cranking_result"] == "2")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_2");
                            }
                            else if (dicData["cranking_result"] == "3")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_3");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "LOAD_OFF_VOLTAGE":
                            // LOAD_OFF reads the idle fields. Both "0" and "--.--" show as
                            // "--.--V".
                            if (dicData["idle_volt"] == "0")
                            {
                                process = "--.--V";
                            }
                            else if (dicData["idle_volt"] == "--.--")
                            {
                                process = "--.--V";
                            }
                            else
                            {
                                process = dicData["idle_volt"] + "V";
                            }
                            break;

                        case "LOAD_OFF_VOLTAGE_State":
                            if (dicData["idle_result"] == "0")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_0");
                            }
                            else if (dicData["idle_result"] == "1")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_1");
                            }
                            else if (dicData["idle_result"] == "2")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_2");
                            }
                            else if (dicData["idle_result"] == "3")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_3");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "LOAD_ON_VOLTAGE":
                            if (dicData["load_volt"] == "0")
                            {
                                process = "--.--V";
                            }
                            else if (dicData["load_volt"] == "--.--")
                            {
                                process = "--.--V";
                            }
                            else
                            {
                                process = dicData["load_volt"] + "V";
                            }
                            break;

                        case "LOAD_ON_VOLTAGE_State":
                            if (dicData["load_result"] == "0")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_0");
                            }
                            else if (dicData["load_result"] == "1")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_1");
                            }
                            else if (dicData["load_result"] == "2")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_2");
                            }
                            else if (dicData["load_result"] == "3")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_3");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "RIPPLE_VOLTAGE":
                            if (dicData["ripple_result"] == "0")
                            {
                                process = "--.--V";
                            }
                            else
                            {
                                process = dicData["ripple_volt"] + "V";
                            }
                            break;

                        case "RIPPLE_VOLTAGE_State":
                            if (dicData["ripple_result"] == "0")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_0");
                            }
                            else if (dicData["ripple_result"] == "1")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_1");
                            }
                            else if (dicData["ripple_result"] == "2")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_2");
                            }
                            else if (dicData["ripple_result"] == "3")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_3");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "DISEL_CHECK":
                            if (dicData["disel_check"] == "0")
                            {
                                process = Translator.getCurrentValue("resColumnNO");
                            }
                            else if (dicData["disel_check"] == "1")
                            {
                                process = Translator.getCurrentValue("resColumnYES");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "TEST_DATA":
                            if (dicData["test_data"] == "0")
                            {
                                process = Translator.getCurrentValue("resTestData_0");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "GROUP_INFO":
                            if (dicData["number_of_test_data"] == "0")
                            {
                                process = dicData["group_info"];
                            }
                            else
                            {
                                process = dicData["number_of_test_data"] + "/" + dicData["group_info"];
                            }
                            break;

                        case "VIN":
                            process = dicData["vin"];
                            break;

                        case "CRANKING_TIME":
                            process = ((Convert.ToDouble(dicData["cranking_time"])) / 1000.0).ToString() + "(s)";
                            break;

                        case "CONNECTION_RESULT":
                            if (dicData["connection_result"] == "0")
                            {
                                process = Translator.getCurrentValue("resConnectionResult_0");
                            }
                            else if (dicData["connection_result"] == "1")
                            {
                                process = Translator.getCurrentValue("resConnectionResult_1");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "PACK_INFO":
                            if (dicData["pack_number_of_test_data"] == "0")
                            {
                                process = dicData["pack_info"];
                            }
                            else
                            {
                                process = dicData["pack_number_of_test_data"] + "/" + dicData["pack_info"];
                            }
                            break;

                        case "PACK_TEST_DATA":
                            if (dicData["pack_number_of_test_data"] == "0")
                            {
                                process = Translator.getCurrentValue("resTestData_0");
                            }
                            else if (dicData["pack_number_of_test_data"] == "1")
                            {
                                process = Translator.getCurrentValue("resTestData_1");
                            }
                            else if (dicData["pack_number_of_test_data"] == "2")
                            {
                                process = Translator.getCurrentValue("resTestData_2");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "PACK_BATTERY_TYPE":
                            if (dicData["pack_battery_type"] == "0")
                            {
                                process = Translator.getCurrentValue("resBatteryType_0");
                            }
                            else if (dicData["pack_battery_type"] == "1")
                            {
                                process = Translator.getCurrentValue("resBatteryType_1");
                            }
                            else if (dicData["pack_battery_type"] == "2")
                            {
                                process = Translator.getCurrentValue("resBatteryType_2");
                            }
                            else if (dicData["pack_battery_type"] == "3")
                            {
                                process = Translator.getCurrentValue("resBatteryType_3");
                            }
                            else if (dicData["pack_battery_type"] == "4")
                            {
                                process = Translator.getCurrentValue("resBatteryType_4");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "PACK_CCA_RATING":
                            if (dicData["pack_cca_rating"] == "0")
                            {
                                process = Translator.getCurrentValue("resRateType_0");
                            }
                            else if (dicData["pack_cca_rating"] == "1")
                            {
                                process = Translator.getCurrentValue("resRateType_1");
                            }
                            else if (dicData["pack_cca_rating"] == "2")
                            {
                                process = Translator.getCurrentValue("resRateType_2");
                            }
                            else if (dicData["pack_cca_rating"] == "3")
                            {
                                process = Translator.getCurrentValue("resRateType_3");
                            }
                            else if (dicData["pack_cca_rating"] == "4")
                            {
                                process = Translator.getCurrentValue("resRateType_4");
                            }
                            else if (dicData["pack_cca_rating"] == "5")
                            {
                                process = Translator.getCurrentValue("resRateType_5");
                            }
                            else if (dicData["pack_cca_rating"] == "6")
                            {
                                process = Translator.getCurrentValue("resRateType_6");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "PACK_SET_CCA":
                            if (dicData["pack_cca_rating"] == "4")/*1500 1350*/
                            {
                                process = dicData["pack_set_cca"];
                            }
                            else
                            {
                                int testCca = int.Parse(dicData["pack_set_cca"]);
                                process = testCca.ToString();
                            }
                            break;

                        case "PACK_BATTERY_CHARGED":
                            // Always shows the translated "no" and reads no raw field.
                            // PACK_DATA_BATTERY_CHARGED below is the one that reads
                            // "pack_battery_charged".
                            process = Translator.getCurrentValue("resColumnNO");
                            break;

                        case "PACK_DATA_BATTERY_CHARGED":
                            if (dicData["pack_battery_charged"] == "0")
                            {
                                process = Translator.getCurrentValue("resColumnNO");
                            }
                            else if (dicData["pack_battery_charged"] == "1")
                            {
                                process = Translator.getCurrentValue("resColumnYES");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;

                        case "PACK_TESTED_VOLT":
                            // "---" marks a missing pack reading and is passed through without a
                            // unit. The same rule holds for pack SOH, SOC, IR and CCA below.
                            if (dicData["pack_battery_voltage"] == "---")
                            {
                                process = dicData["pack_battery_voltage"];
                            }
                            else
                            {
                                process = dicData["pack_battery_voltage"] + "V";
                            }
                            break;

                        case "PACK_SOH":
                            if (dicData["pack_soh"] == "---")
                            {
                                process = dicData["pack_soh"];
                            }
                            else
                            {
                                int tempSoh = int.Parse(dicData["pack_soh"]);
                                process = tempSoh.ToString() + "%";
                            }
                            break;

                        case "PACK_SOC":
                            if (dicData["pack_soc"] == "---")
                            {
                                process = dicData["pack_soc"];
                            }
                            else
                            {
                                int tempSoc = int.Parse(dicData["pack_soc"]);
                                process = tempSoc.ToString() + "%";
                            }
                            break;

                        case "PACK_IR":
                            if (dicData["pack_ir"] == "---")
                            {
                                process = dicData["pack_ir"];
                            }
                            else if (dicData["pack_ir"] == "high")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_3");
                            }
                            else if (dicData["pack_ir"] == "low")
                            {
                                process = Translator.getCurrentValue("resSystemTestVoltType_1");
                            }
                            else
                            {
                                process = dicData["pack_ir"] + "mΩ";
                            }
                            break;

                        case "PACK_TEST_CCA":
                            if (dicData["pack_test_cca"] == "---")
                            {
                                process = dicData["pack_test_cca"];
                            }
                            else
                            {
                                int pack_tested_cca = int.Parse(dicData["pack_test_cca"]);
                                process = pack_tested_cca.ToString();
                            }
                            break;

                        case "PACK_TEMP":
                            if (dicData["pack_temp"] == ">0")
                            {
                                process = Translator.getCurrentValue("resTempAbove0");
                            }
                            else if (dicData["pack_temp"] == "<0")
                            {
                                process = Translator.getCurrentValue("resTempUnder0");
                            }
                            else
                            {
                                // Same conversion as TEMP. For example, "0" gives "0°C / 32°F".
                                int tempc = Convert.ToInt32(dicData["pack_temp"]);
                                double tempf = System.Math.Round(tempc * 1.8 + 32, 1, MidpointRounding.AwayFromZero);
                                process = tempc.ToString() + "°C" + " / " + tempf.ToString() + "°F";
                            }
                            break;

                        case "PACK_TEST_RESULT":
                            if (dicData["pack_test_result"] == "1")
                            {
                                process = Translator.getCurrentValue("resResultType_0");
                            }
                            else if (dicData["pack_test_result"] == "2")
                            {
                                process = Translator.getCurrentValue("resResultType_1");
                            }
                            else if (dicData["pack_test_result"] == "3")
                            {
                                process = Translator.getCurrentValue("resResultType_2");
                            }
                            else if (dicData["pack_test_result"] == "4")
                            {
                                process = Translator.getCurrentValue("resResultType_3");
                            }
                            else if (dicData["pack_test_result"] == "5")
                            {
                                process = Translator.getCurrentValue("resResultType_4");
                            }
                            else if (dicData["pack_test_result"] == "6")
                            {
                                process = Translator.getCurrentValue("resResultType_5");
                            }
                            else if (dicData["pack_test_result"] == "9")
                            {
                                // Codes "7" and "8" have no branch here and show "N/A". Codes 9,
                                // 10 and 11 map to resResultType_8, _9 and _10.
                                process = Translator.getCurrentValue("resResultType_8");
                            }
                            else if (dicData["pack_test_result"] == "10")
                            {
                                process = Translator.getCurrentValue("resResultType_9");
                            }
                            else if (dicData["pack_test_result"] == "11")
                            {
                                process = Translator.getCurrentValue("resResultType_10");
                            }
                            else
                            {
                                process = "N/A";
                            }
                            break;
                    }

                    // Replaces every copy of the placeholder. A placeholder the template does not
                    // contain is simply left out.
                    tableHtml = tableHtml.Replace("<{$" + item + "}>", process);
                }
            }

            return tableHtml;
        }
        /// <summary>
        /// Writes the report text to fileName, creating or overwriting the file, after making sure
        /// a line break follows the mark-of-the-web comment. readHtmlFile strips every line break,
        /// so this puts that one back.
        /// </summary>
        public static void saveTxtFile(String fileName, String txt)
        {
            //\r\n 會被轉成相同編碼 故用此方法轉換
            string sInsertCorrectPattern = "<!-- saved from url=(0016)http://localhost -->";
            // If the marker is missing, IndexOf returns -1 and the position becomes the marker
            // length minus one. Substring throws if fewer than two characters follow that
            // position.
            if (txt.Substring(txt.IndexOf(sInsertCorrectPattern) + sInsertCorrectPattern.Length, 2) != Environment.NewLine) {
                txt = txt.Insert(txt.IndexOf(sInsertCorrectPattern) + sInsertCorrectPattern.Length, Environment.NewLine);
            }

            // StreamWriter with no encoding given writes UTF-8 and truncates any existing file.
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                // Writes in slices of 100000 characters. A 250000-character text goes out as
                // 100000, 100000 and 50000. Empty text writes nothing and leaves an empty file.
                for (int i = 100000, j = 0; j < txt.Length; j += i)
                {
                    if (txt.Length - j < i)
                    {
                        writer.Write(txt.Substring(j, txt.Length - j));
                    }
                    else
                    {
                        writer.Write(txt.Substring(j, i));
                    }
                }
            }
        }
        #endregion Single Test Function

        #region BT2400HD Single Test Function

        /// <summary>
        /// Works like saveReportToFile, with two differences. Before the duplicate check, the
        /// seconds of each imported row's first date-time cell are replaced with the stored row
        /// count plus one, and an added row keeps that change. The id pattern also renumbers a
        /// fourth four-digit value, one that sits in single quotes inside the second &lt;input&gt;.
        /// </summary>
        public void saveTo9999(string sHtml)
        {
            string sLogFilePath = Functions.createApplicationFolder() + saveFileName;
            ushort iTagEndCount = htmlITAG;

            if (File.Exists(sLogFilePath))
            {
                string HTML = getReportHTML();
                string checkEmptyDataPattern = "<td>(\\d){4}</td>";
                Regex rgx2 = new Regex(checkEmptyDataPattern, RegexOptions.IgnoreCase);
                if (rgx2.Matches(HTML).Count == 0)//空檔 代表是空LOG
                {
                    sHtml = resortReportData(sHtml, iTagEndCount);
                    saveTxtFile(sLogFilePath, sHtml);
                }
                else
                {
                    sHtml = TestType.inverseDataSort(sHtml, iTagEndCount);
                    string iTagPattern = "(<tr id=\"\\d{4}\">([^>]+>){12})([^>]+>){" + (iTagEndCount - 12).ToString() + "}";
                    Regex iRgx = new Regex(iTagPattern, RegexOptions.IgnoreCase);
                    // Compared with the pattern in saveReportToFile, this one adds groups 7 and 8
                    // around a quoted four-digit value before value=", so four id positions are
                    // rebuilt from groups 1, 3, 5, 6, 8 and 9.
                    string pattern = "(<tr id=\")(\\d){4}(\">[^>]+>[\\s]*<input [^\\s]+ [^\\s]+ id=\")(\\d{4})(\"[^>]+>[^>]+>[^>]+>[^>]+>[^>]+>[^>]+>[^>]+>[\\s]*)(<input [^\\s]+ [^\\s]+ [^\\s]+ [^\\s]+ [^\\s]+ [^\\s]+ [^']+')(\\d{4})('[^\\s]+ value=\"[^\"]*)(\"[^>]+>[^>]+>[^>]+>)(\\d{4})";
                    int iLastId = getInsertLastId();
                    int iCurrentID = iLastId;
                    int iDataCount = getAllIndexFromExistHtml(HTML);
                    StringBuilder sbData = new StringBuilder("");
                    int percentCounter = 0;
                    double matchCount = iRgx.Matches(sHtml).Count;
                    foreach (Match match in iRgx.Matches(sHtml))
                    {
                        string replaceMarkString = match.Groups[0].Value.Replace(match.Groups[1].Value, ""); //將日期使用到的數字先拿掉

                        // at line time replace
                        int tempNewIndex = iDataCount + 1;
                        // Matches a date-time cell such as "1/2/3 4:5:06" and captures the seconds
                        // as group 2. Each imported row must contain one, or dateString[0] below
                        // throws.
                        string regexPat = "(<td>\\d+/\\d+/\\d+ \\d+:\\d+:)(\\d+)(</td>)";
                        Regex dateRgx = new Regex(regexPat, RegexOptions.IgnoreCase);
                        MatchCollection dateString = dateRgx.Matches(replaceMarkString);
                        // The new seconds value is the row count after this row would be added.
                        // With 7 stored rows, "4:5:06" becomes "4:5: 8". The space in "$1 " also
                        // keeps the digits apart from the group reference.
                        string tempReplace = Regex.Replace(dateString[0].ToString(), regexPat, "$1 " + tempNewIndex.ToString() + "$3");
                        replaceMarkString = Regex.Replace(replaceMarkString, regexPat, "$1 " + tempNewIndex.ToString() + "$3");
                        // The check uses the altered date, so a row counts as already present only
                        // when its stored copy carries the same replaced seconds. Unlike
                        // saveReportToFile, no descriptor is exempt.
                        if (!HTML.Contains(replaceMarkString))
                        {
                            if ((iDataCount + 1) > DATA_LIMIT_NUMBER)
                            {
                                showDataCountOver();
                                throw new Exception("");
                            }
                            // Same wrap-around as saveReportToFile: an id past DATA_LIMIT_NUMBER
                            // starts again at 1.
                            iCurrentID = (iCurrentID + 1) > DATA_LIMIT_NUMBER ? 1 : (iCurrentID + 1);
                            iDataCount++;
                            string innerSource = match.Groups[0].Value;
                            // The stored row gets the same seconds text that was used in the
                            // duplicate check.
                            innerSource = innerSource.Replace(dateString[0].ToString(), tempReplace);
                            string strI = iCurrentID.ToString();
                            strI = strI.PadLeft(4, '0');
                            Regex rgx = new Regex(pattern, RegexOptions.IgnoreCase);
                            MatchCollection matches = rgx.Matches(innerSource);
                            // All four placeholders get the same padded id, so every id position
                            // in the row agrees.
                            string patternReplace = Regex.Replace(matches[0].ToString(), pattern, "$1<{@NUMBER}>$3<{@NUMBER}>$5$6<{@NUMBER}>$8$9<{@NUMBER}>");
                            patternReplace = patternReplace.Replace("<{@NUMBER}>", strI);
                            innerSource = innerSource.Replace(matches[0].ToString(), patternReplace);
                            sbData = sbData.Insert(0, innerSource);
                            iLastId = iCurrentID;
                        }
                        if (didProcessImportData != null)
                        {
                            int percent = (int)(++percentCounter / matchCount * 100);
                            didProcessImportData(percent);
                        }
                    }
                    String replaceString = sbData.ToString();
                    String replacePattern = "(<tr id=\".{4}\">.*</tr>)";
                    // New rows are placed above the existing block, which "$1" puts back, and the
                    // whole file is rewritten.
                    HTML = Regex.Replace(HTML, replacePattern, replaceString.Replace("$", "$$") + "$1");
                    saveTxtFile(sLogFilePath, HTML);
                }
            }
            else
            {
                sHtml = resortReportData(sHtml, iTagEndCount);
                saveTxtFile(sLogFilePath, sHtml);
            }
        }

        #endregion Single Test Function
    }
}
