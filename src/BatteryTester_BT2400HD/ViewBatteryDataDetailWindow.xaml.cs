/*
 * Shows a stored battery-test report for one test type in an embedded browser, with search, print,
 * export, delete and, for warranty codes, add and decode. The constructor translates the column
 * headings, writes the result back to the report file and loads that file. Every later view change
 * goes through SetHtml: a worker thread shows the loading mask, then navigates, and
 * wbResultView_LoadCompleted hides the mask again. Script in the page calls back through
 * ObjectForScriptingHelper into the region of public methods below, which edit, delete or decode
 * rows. The print and export handlers use the same row filter, doGetSelectedHtml. That filter
 * reads the page's "cbdelete" checkboxes and keeps only the checked rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;
using WPFLocalizeExtension.Extensions;
using BatteryTester;
using System.Windows.Threading;
using HtmlAgilityPack;
using TestType = BatteryTester_BT2400HD.DeviceDataConverter.TestType;

namespace BatteryTester_BT2400HD
{
    /// <summary>
    /// Interaction logic for ViewBatteryDataDetailWindow.xaml
    /// </summary>
    public partial class ViewBatteryDataDetailWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Progress window for an Excel export; it is created fresh for each export in
        /// doExportListClick.
        /// </summary>
        private ExportToExcelProgressBarWindow showBarWindow;

        /// <summary>
        /// Full report HTML that search and delete work from; it is reloaded from the test type
        /// after edits and replaced by the result of a delete or an add.
        /// </summary>
        private String sHtml = null;

        /// <summary>
        /// Filtered page from the most recent search; print and export use it in place of the full
        /// report while bIsSearchMode is true.
        /// </summary>
        private String sSearchHtml = null;

        /// <summary>
        /// Report type this window was opened for; it selects the HTML sources, the file name, the
        /// heading set and the row tag count.
        /// </summary>
        private TestType iReportType;

        /// <summary>
        /// Id of the page element that had focus, stored for the page script through saveTextID and
        /// getTextID; it lives on the window, so it outlasts each navigation of the browser.
        /// </summary>
        private String focusingID;
        /// <summary>
        /// Caret position that pairs with focusingID, stored and returned for the page script in
        /// the same way.
        /// </summary>
        private int focusingCursorPos;

        // Equals to true when the html contant is modified.
        private bool bIsModify = false; // Use it to detemine whether need to create HTML contant.
        /// <summary>
        /// True after a non-empty search has rendered a filtered page; cleared by an empty search
        /// and by doClearSearch.
        /// </summary>
        private bool bIsSearchMode = false;

        /// <summary>
        /// Set once an Excel export has been handed to the progress window, so the generic success
        /// box is skipped for that export; it is reset right after.
        /// </summary>
        private bool isExportExcel = false;

        /// <summary>
        /// Parent control set by the caller; the delete path casts it to ViewBatteryDataWindow once
        /// every row has been removed.
        /// </summary>
        public UserControl uiControl = null;

        /// <summary>
        /// Named mutex, one name per test type; it is disposed in clearMutex or when the window
        /// closes.
        /// </summary>
        private Mutex objMutex;

        /// <summary>
        /// Receives createdNew from the Mutex constructor: true only when this window created the
        /// named mutex, false when another live handle already holds that name.
        /// </summary>
        private bool bFlag = false;


        /// <summary>
        /// The setup order matters: the image files and the translated report file must exist
        /// before SetHtml navigates to that file at the end.
        /// </summary>
        public ViewBatteryDataDetailWindow(TestType testType)
        {
            //Check whether there is another window running.
            objMutex = new Mutex(false, "ViewBatteryDataDetailWindow" + testType.ToString(), out bFlag);

            // Named controls such as SearchText and the buttons exist only after
            // InitializeComponent, so every statement below that touches them must stay after this
            // call.
            InitializeComponent();

            // Fills the search box with the translated placeholder; doSearchTextFocus clears the
            // box only when it holds exactly "search..".
            SearchText.Text       = Translator.getCurrentValue("resSearch");
            lbLoading.Content = Translator.getCurrentValue("resLoading");

            // Only the warranty-code view shows the add button, and doAddClick writes only into
            // the warranty-code report.
            if (testType == TestType.warrantyCode)
            {
                btnAddReport.Visibility = Visibility.Visible;
            }

            // All six image buttons share the three handlers, which pick the image by comparing
            // the sender against each button.
            btnExportReport.MouseEnter += btnMouseEnter;
            btnExportReport.MouseLeave += btnMouseLeave;
            btnExportReport.MouseLeftButtonDown += btnMouseDown;

            btnPrintReport.MouseEnter += btnMouseEnter;
            btnPrintReport.MouseLeave += btnMouseLeave;
            btnPrintReport.MouseLeftButtonDown += btnMouseDown;

            btnSearch.MouseEnter += btnMouseEnter;
            btnSearch.MouseLeave += btnMouseLeave;
            btnSearch.MouseLeftButtonDown += btnMouseDown;

            ClearSearch.MouseEnter += btnMouseEnter;
            ClearSearch.MouseLeave += btnMouseLeave;
            ClearSearch.MouseLeftButtonDown += btnMouseDown;


            btnDeleteReport.MouseEnter += btnMouseEnter;
            btnDeleteReport.MouseLeave += btnMouseLeave;
            btnDeleteReport.MouseLeftButtonDown += btnMouseDown;

            btnAddReport.MouseEnter += btnMouseEnter;
            btnAddReport.MouseLeave += btnMouseLeave;
            btnAddReport.MouseLeftButtonDown += btnMouseDown;

            // With a null brush the search box draws no border of its own.
            SearchText.BorderBrush = null;


            // iReportType must be set before the next lines, which all read report data and
            // settings through it.
            this.iReportType = testType;

            // sHtml keeps the report as stored, with headings not yet translated; the translated
            // copy goes only to the file.
            this.sHtml = this.iReportType.getReportHTML();

            // The report HTML refers to images in the image save folder, so they are copied before
            // any page loads.
            BatteryTester_BT2400HD.DeviceCommand.Command.copyHtmlImageIfNeed();  // Assure the image file exists.


            // With saveOrNot true, the translated report is written over the report file, and
            // SetHtml() at the end then loads that file; the return value is not used here.
            ConvertColumnsName(this.sHtml,true);

            // The helper's events route the page's script calls to this window's methods: edit,
            // delete, warranty decode, and saving or restoring focus and caret.
            ObjectForScriptingHelper objForScriptHelper = new ObjectForScriptingHelper();
            objForScriptHelper.didDeleteData += new ObjectForScriptingHelper.didDeleteDataByArray(didDeleteData);
            objForScriptHelper.didEditData += new ObjectForScriptingHelper.didEditDataWithString(didEditData);
            objForScriptHelper.decodeWarrantyCode += new ObjectForScriptingHelper.decodeEvent(decodeWarrantyCode);

            // These four handlers let the page hand over its focused element id and caret
            // position, and read them back later.
            objForScriptHelper.saveTextID += new ObjectForScriptingHelper.saveIDEvent(saveTextID);
            objForScriptHelper.getTextID += new ObjectForScriptingHelper.getIDEvent(getTextID);
            objForScriptHelper.saveCursorPos += new ObjectForScriptingHelper.saveCursorPosEvent(saveCursorPos);
            objForScriptHelper.getCursorPos += new ObjectForScriptingHelper.getCursorPosEvent(getCursorPos);

            // must to set its thread is same with WebBrowser, otherwise UnauthorizedAccessException will throws.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                wbResultView.ObjectForScripting = objForScriptHelper;
            }));


            // Loads from the report file on a worker thread rather than from sHtml in memory.
            this.SetHtml();
        }


        //Convert the first row of text to the corresponding machine type.
        private string ConvertColumnsName(string theHtml,bool saveOrNot)
        {
            //Get the first row of the original html.
            string pattern      = "<tr class=\"blackBG w01\">.*<dhcbreak />";
            // Without RegexOptions.Singleline the dot stops at a line break, so the match runs
            // from the heading row's opening tag to the last "<dhcbreak />" on that same line. At
            // least one match is expected in both the report and the theme, because col[0] and
            // matches[0] are read without a count check. The report's heading row is swapped for
            // the theme's row, and then each "{$NAME}" token is replaced by its translation. Each
            // token includes its braces, so for example "{$DATE}" can't match inside
            // "{$DATE_TIME}". When saveOrNot is true, the result is also saved as this type's
            // report file.
            Regex oldRow        = new Regex(pattern, RegexOptions.IgnoreCase);
            MatchCollection col = oldRow.Matches(theHtml);
            string oldRowText   = col[0].ToString();


            //Get the first row of the theme HTML.
            string themeHTML        = this.iReportType.getThemeHTML();
            MatchCollection matches = oldRow.Matches(themeHTML);
            string themeHTMLRow     = matches[0].ToString();

            //Substitution.
            theHtml = theHtml.Replace(oldRowText, themeHTMLRow);
            // The image placeholder carries angle brackets around the token, unlike the heading
            // tokens, and becomes the escaped save folder followed by the escaped image folder.
            theHtml = theHtml.Replace("<{$IMAGE_URL}>",
                Functions.EscapeToCssUrl(Constance.BATTERYTESTER_SAVE_FOLDER) + Functions.EscapeToCssUrl(Constance.BATTERYTESTER_IMAGE_SAVE_FOLDER));

            // Each branch covers the token set of one test type; a type with no branch only gets
            // the row swap and the image path.
            if (iReportType == TestType.batteryTestFor2400)
            {
                theHtml = theHtml.Replace("{$SELECT_ALL}", Translator.getCurrentValue("resColumnSelectAll"));
                theHtml = theHtml.Replace("{$TEST_INFORMATION}", Translator.getCurrentValue("resColumnTestInformation"));
                theHtml = theHtml.Replace("{$TEST_NO}", Translator.getCurrentValue("resColumnNumber"));
                theHtml = theHtml.Replace("{$TEST_TYPE}", Translator.getCurrentValue("resColumnTestType"));
                theHtml = theHtml.Replace("{$VIN}", Translator.getCurrentValue("resColumnVIN"));
                theHtml = theHtml.Replace("{$SYSTEM_VOLTAGE_CHANNEL}", Translator.getCurrentValue("resColumnSystemVoltageChannel"));
                theHtml = theHtml.Replace("{$BATTERY_TYPE}", Translator.getCurrentValue("resColumnBatteryType"));
                theHtml = theHtml.Replace("{$CCA_RATING}", Translator.getCurrentValue("resColumnCCARating"));
                theHtml = theHtml.Replace("{$SET_CCA}", Translator.getCurrentValue("resColumnSetCCA"));
                theHtml = theHtml.Replace("{$BATTERY_IN_VEHICLE}", Translator.getCurrentValue("resColumnBatteryInVehicle"));
                theHtml = theHtml.Replace("{$BATTERY_CHARGED}", Translator.getCurrentValue("resColumnBatteryCharged"));
                theHtml = theHtml.Replace("{$TESTED_VOLT}", Translator.getCurrentValue("resColumnTestedVolt"));
                theHtml = theHtml.Replace("{$SOH}", Translator.getCurrentValue("resColumnSOH"));
                theHtml = theHtml.Replace("{$SOC}", Translator.getCurrentValue("resColumnSOC"));
                theHtml = theHtml.Replace("{$IR}", Translator.getCurrentValue("resColumnIR"));
                theHtml = theHtml.Replace("{$TESTED_CCA}", Translator.getCurrentValue("resColumnTestedCCA"));
                theHtml = theHtml.Replace("{$TEMP}", Translator.getCurrentValue("resColumnTempC"));
                theHtml = theHtml.Replace("{$TEST_RESULT}", Translator.getCurrentValue("resColumnTestResult"));
                theHtml = theHtml.Replace("{$DATE_TIME}", Translator.getCurrentValue("resColumnDateTime"));

                if(saveOrNot)
                {
                    // Writes to the same path that LoadingHtmlFileThread later builds into a URI,
                    // so the browser shows the translated headings.
                    TestType.saveTxtFile(Constance.BATTERYTESTER_SAVE_FOLDER + TestType.batteryTestFor2400.saveFileName, theHtml); // For convenience of changing columns name immediately.
                }
            }
            else if (iReportType == TestType.inVehicleTestFor2400)
            {
                theHtml = theHtml.Replace("{$SELECT_ALL}", Translator.getCurrentValue("resColumnSelectAll"));
                theHtml = theHtml.Replace("{$TEST_INFORMATION}", Translator.getCurrentValue("resColumnTestInformation"));
                theHtml = theHtml.Replace("{$TEST_NO}", Translator.getCurrentValue("resColumnNumber"));
                theHtml = theHtml.Replace("{$TEST_TYPE}", Translator.getCurrentValue("resColumnTestType"));
                theHtml = theHtml.Replace("{$VIN}", Translator.getCurrentValue("resColumnVIN"));
                theHtml = theHtml.Replace("{$SYSTEM_VOLTAGE_CHANNEL}", Translator.getCurrentValue("resColumnSystemVoltageChannel"));
                theHtml = theHtml.Replace("{$BATTERY_TYPE}", Translator.getCurrentValue("resColumnBatteryType"));
                theHtml = theHtml.Replace("{$CCA_RATING}", Translator.getCurrentValue("resColumnCCARating"));
                theHtml = theHtml.Replace("{$SET_CCA}", Translator.getCurrentValue("resColumnSetCCA"));
                theHtml = theHtml.Replace("{$BATTERY_IN_VEHICLE}", Translator.getCurrentValue("resColumnBatteryInVehicle"));
                theHtml = theHtml.Replace("{$BATTERY_CHARGED}", Translator.getCurrentValue("resColumnBatteryCharged"));
                theHtml = theHtml.Replace("{$TESTED_VOLT}", Translator.getCurrentValue("resColumnTestedVolt"));
                theHtml = theHtml.Replace("{$SOH}", Translator.getCurrentValue("resColumnSOH"));
                theHtml = theHtml.Replace("{$SOC}", Translator.getCurrentValue("resColumnSOC"));
                theHtml = theHtml.Replace("{$IR}", Translator.getCurrentValue("resColumnIR"));
                theHtml = theHtml.Replace("{$TESTED_CCA}", Translator.getCurrentValue("resColumnTestedCCA"));
                theHtml = theHtml.Replace("{$TEMP}", Translator.getCurrentValue("resColumnTempC"));
                theHtml = theHtml.Replace("{$TEST_RESULT}", Translator.getCurrentValue("resColumnTestResult"));
                // Both date tokens of this type map to the same translated "date time" heading.
                theHtml = theHtml.Replace("{$BATTERY_DATE_TIME}", Translator.getCurrentValue("resColumnDateTime"));
                theHtml = theHtml.Replace("{$CRANKING_VOLTAGE_State}", Translator.getCurrentValue("resColumnCrankingResult"));
                theHtml = theHtml.Replace("{$CRANKING_VOLTAGE}", Translator.getCurrentValue("resColumnCrankingVolt"));
                theHtml = theHtml.Replace("{$CRANKING_TIME}", Translator.getCurrentValue("resColumnCrankingTime"));
                theHtml = theHtml.Replace("{$LOAD_OFF_VOLTAGE_State}", Translator.getCurrentValue("resColumnLoadOffResult"));
                theHtml = theHtml.Replace("{$LOAD_OFF_VOLTAGE}", Translator.getCurrentValue("resColumnLoadOffVolt"));
                theHtml = theHtml.Replace("{$RIPPLE_VOLTAGE_State}", Translator.getCurrentValue("resColumnRippleResult"));
                theHtml = theHtml.Replace("{$RIPPLE_VOLTAGE}", Translator.getCurrentValue("resColumnRippleVolt"));
                theHtml = theHtml.Replace("{$LOAD_ON_VOLTAGE_State}", Translator.getCurrentValue("resColumnLoadOnResult"));
                theHtml = theHtml.Replace("{$LOAD_ON_VOLTAGE}", Translator.getCurrentValue("resColumnLoadOnVolt"));
                theHtml = theHtml.Replace("{$DISEL_CHECK}", Translator.getCurrentValue("resColumnDiselCheck"));
                theHtml = theHtml.Replace("{$SYSTEM_DATE_TIME}", Translator.getCurrentValue("resColumnDateTime"));

                if (saveOrNot)
                {
                    TestType.saveTxtFile(Constance.BATTERYTESTER_SAVE_FOLDER + TestType.inVehicleTestFor2400.saveFileName, theHtml); // For convenience of changing columns name immediately.
                }
            }
            else if (iReportType == TestType.systemTestFor2400)
            {
                theHtml = theHtml.Replace("{$SELECT_ALL}", Translator.getCurrentValue("resColumnSelectAll"));
                theHtml = theHtml.Replace("{$TEST_INFORMATION}", Translator.getCurrentValue("resColumnTestInformation"));
                theHtml = theHtml.Replace("{$TEST_NO}", Translator.getCurrentValue("resColumnNumber"));
                theHtml = theHtml.Replace("{$TEST_TYPE}", Translator.getCurrentValue("resColumnTestType"));
                theHtml = theHtml.Replace("{$VIN}", Translator.getCurrentValue("resColumnVIN"));
                theHtml = theHtml.Replace("{$SYSTEM_VOLTAGE_CHANNEL}", Translator.getCurrentValue("resColumnSystemVoltageChannel"));
                theHtml = theHtml.Replace("{$CRANKING_VOLTAGE_State}", Translator.getCurrentValue("resColumnCrankingResult"));
                theHtml = theHtml.Replace("{$CRANKING_VOLT}", Translator.getCurrentValue("resColumnCrankingVolt"));
                theHtml = theHtml.Replace("{$CRANKING_TIME}", Translator.getCurrentValue("resColumnCrankingTime"));
                theHtml = theHtml.Replace("{$LOAD_OFF_VOLTAGE_State}", Translator.getCurrentValue("resColumnLoadOffResult"));
                theHtml = theHtml.Replace("{$LOAD_OFF_VOLTAGE}", Translator.getCurrentValue("resColumnLoadOffVolt"));
                theHtml = theHtml.Replace("{$RIPPLE_VOLTAGE_State}", Translator.getCurrentValue("resColumnRippleResult"));
                theHtml = theHtml.Replace("{$RIPPLE_VOLTAGE}", Translator.getCurrentValue("resColumnRippleVolt"));
                theHtml = theHtml.Replace("{$LOAD_ON_VOLTAGE_State}", Translator.getCurrentValue("resColumnLoadOnResult"));
                theHtml = theHtml.Replace("{$LOAD_ON_VOLTAGE}", Translator.getCurrentValue("resColumnLoadOnVolt"));
                theHtml = theHtml.Replace("{$DISEL_CHECK}", Translator.getCurrentValue("resColumnDiselCheck"));
                theHtml = theHtml.Replace("{$DATE_TIME}", Translator.getCurrentValue("resColumnDateTime"));

                if (saveOrNot)
                {
                    TestType.saveTxtFile(Constance.BATTERYTESTER_SAVE_FOLDER + TestType.systemTestFor2400.saveFileName, theHtml); // For convenience of changing columns name immediately.
                }
            }
            else if (iReportType == TestType.packTestFor2400)
            {
                theHtml = theHtml.Replace("{$SELECT_ALL}", Translator.getCurrentValue("resColumnSelectAll"));
                theHtml = theHtml.Replace("{$TEST_INFORMATION}", Translator.getCurrentValue("resColumnTestInformation"));
                theHtml = theHtml.Replace("{$TEST_NO}", Translator.getCurrentValue("resColumnNumber"));
                theHtml = theHtml.Replace("{$TEST_TYPE}", Translator.getCurrentValue("resColumnTestType"));
                theHtml = theHtml.Replace("{$VIN}", Translator.getCurrentValue("resColumnVIN"));
                theHtml = theHtml.Replace("{$PACK_INFO}", Translator.getCurrentValue("resColumnGroupInfo"));
                theHtml = theHtml.Replace("{$SYSTEM_VOLTAGE_CHANNEL}", Translator.getCurrentValue("resColumnSystemVoltageChannel"));
                theHtml = theHtml.Replace("{$BATTERY_TYPE}", Translator.getCurrentValue("resColumnBatteryType"));
                theHtml = theHtml.Replace("{$CCA_RATING}", Translator.getCurrentValue("resColumnCCARating"));
                theHtml = theHtml.Replace("{$SET_CCA}", Translator.getCurrentValue("resColumnSetCCA"));
                theHtml = theHtml.Replace("{$BATTERY_IN_VEHICLE}", Translator.getCurrentValue("resColumnBatteryInVehicle"));
                theHtml = theHtml.Replace("{$CABLE_RESISTANCE}", Translator.getCurrentValue("resColumnCableResistance"));
                theHtml = theHtml.Replace("{$PACK_TEST_DATA}", Translator.getCurrentValue("resTestData"));
                theHtml = theHtml.Replace("{$PACK_TESTED_VOLT}", Translator.getCurrentValue("resColumnTestedVolt"));
                theHtml = theHtml.Replace("{$PACK_TEST_CCA}", Translator.getCurrentValue("resColumnTestedCCA"));
                theHtml = theHtml.Replace("{$PACK_IR}", Translator.getCurrentValue("resColumnIR"));
                theHtml = theHtml.Replace("{$PACK_TEST_RESULT}", Translator.getCurrentValue("resColumnTestResult"));
                theHtml = theHtml.Replace("{$PACK_DATA_BATTERY_CHARGED}", Translator.getCurrentValue("resColumnBatteryCharged"));
                theHtml = theHtml.Replace("{$PACK_SOH}", Translator.getCurrentValue("resColumnSOH"));
                theHtml = theHtml.Replace("{$PACK_SOC}", Translator.getCurrentValue("resColumnSOC"));
                theHtml = theHtml.Replace("{$PACK_TEMP}", Translator.getCurrentValue("resColumnTempC"));
                theHtml = theHtml.Replace("{$DATE_TIME}", Translator.getCurrentValue("resColumnDateTime"));

                if (saveOrNot)
                {
                    TestType.saveTxtFile(Constance.BATTERYTESTER_SAVE_FOLDER + TestType.packTestFor2400.saveFileName, theHtml); // For convenience of changing columns name immediately.
                }
            }
            else if (iReportType == TestType.truckTestFor2400)
            {
                theHtml = theHtml.Replace("{$SELECT_ALL}", Translator.getCurrentValue("resColumnSelectAll"));
                theHtml = theHtml.Replace("{$TEST_INFORMATION}", Translator.getCurrentValue("resColumnTestInformation"));
                theHtml = theHtml.Replace("{$TEST_NO}", Translator.getCurrentValue("resColumnNumber"));
                theHtml = theHtml.Replace("{$TEST_TYPE}", Translator.getCurrentValue("resColumnTestType"));
                theHtml = theHtml.Replace("{$VIN}", Translator.getCurrentValue("resColumnVIN"));
                theHtml = theHtml.Replace("{$GROUP_INFO}", Translator.getCurrentValue("resColumnGroupInfo"));
                theHtml = theHtml.Replace("{$SYSTEM_VOLTAGE_CHANNEL}", Translator.getCurrentValue("resColumnSystemVoltageChannel"));
                theHtml = theHtml.Replace("{$BATTERY_TYPE}", Translator.getCurrentValue("resColumnBatteryType"));
                theHtml = theHtml.Replace("{$CCA_RATING}", Translator.getCurrentValue("resColumnCCARating"));
                theHtml = theHtml.Replace("{$SET_CCA}", Translator.getCurrentValue("resColumnSetCCA"));
                theHtml = theHtml.Replace("{$TRUCK_BATTERY_CHARGED}", Translator.getCurrentValue("resColumnBatteryCharged"));
                theHtml = theHtml.Replace("{$NUMBER_OF_TEST_DATA}", Translator.getCurrentValue("resTestData"));
                theHtml = theHtml.Replace("{$TRUCK_TESTED_VOLT}", Translator.getCurrentValue("resColumnTestedVolt"));
                theHtml = theHtml.Replace("{$TRUCK_SOH}", Translator.getCurrentValue("resColumnSOH"));
                theHtml = theHtml.Replace("{$TRUCK_SOC}", Translator.getCurrentValue("resColumnSOC"));
                theHtml = theHtml.Replace("{$TRUCK_IR}", Translator.getCurrentValue("resColumnIR"));
                theHtml = theHtml.Replace("{$TRUCK_TESTED_CCA}", Translator.getCurrentValue("resColumnTestedCCA"));
                theHtml = theHtml.Replace("{$TRUCK_TEMP}", Translator.getCurrentValue("resColumnTempC"));
                theHtml = theHtml.Replace("{$TRUCK_TEST_RESULT}", Translator.getCurrentValue("resColumnTestResult"));
                theHtml = theHtml.Replace("{$DATE_TIME}", Translator.getCurrentValue("resColumnDateTime"));

                if (saveOrNot)
                {
                    TestType.saveTxtFile(Constance.BATTERYTESTER_SAVE_FOLDER + TestType.truckTestFor2400.saveFileName, theHtml); // For convenience of changing columns name immediately.
                }
            }
            else if (iReportType == TestType.warrantyCode)
            {
                theHtml = theHtml.Replace("{$SELECT_ALL}", Translator.getCurrentValue("resColumnSelectAll"));
                theHtml = theHtml.Replace("{$TEST_CODE}", Translator.getCurrentValue("resColumnTestCode"));
                theHtml = theHtml.Replace("{$TEST_NO}", Translator.getCurrentValue("resColumnNumber"));
                theHtml = theHtml.Replace("{$VOLTAGE}", Translator.getCurrentValue("resColumnTestedVolt"));
                theHtml = theHtml.Replace("{$SET_CCA}", Translator.getCurrentValue("resColumnSetCCA"));
                theHtml = theHtml.Replace("{$TESTED_CCA}", Translator.getCurrentValue("resColumnTestedCCA"));
                theHtml = theHtml.Replace("{$TEST_RESULT}", Translator.getCurrentValue("resColumnTestResult"));
                theHtml = theHtml.Replace("{$CELSIUS}", Translator.getCurrentValue("resColumnTempC"));
                theHtml = theHtml.Replace("{$DATE}", Translator.getCurrentValue("resColumnDate"));

                if (saveOrNot)
                {
                    TestType.saveTxtFile(Constance.BATTERYTESTER_SAVE_FOLDER + TestType.warrantyCode.saveFileName, theHtml); // For convenience of changing columns name immediately.
                }
            }

            // Returns the translated HTML whether or not it was saved; search and add use this
            // value without saving.
            return theHtml;
        }


        /// <summary>
        /// Shows HTML held in memory; the work runs on a new thread, so this returns before the
        /// page loads.
        /// </summary>
        private void SetHtml(string sHtml)
        {
            Thread th = new Thread(LoadingHtmlThread);

            th.Start(sHtml);
        }

        /// <summary>
        /// Shows the current report file from disk instead of a string, so it reflects whatever was
        /// last saved there.
        /// </summary>
        private void SetHtml()
        {
            Thread th = new Thread(LoadingHtmlFileThread);
            th.Start();
        }

        /// <summary>
        /// Runs off the UI thread, so every control access goes through the Dispatcher. It hides
        /// the browser and shows the loading mask, waits in 10 ms steps until the mask no longer
        /// reads as Hidden, and then navigates. The navigation is queued at Background priority,
        /// below rendering, so the mask can be drawn first. wbResultView_LoadCompleted later hides
        /// the mask and shows the browser again.
        /// </summary>
        private void LoadingHtmlThread(object html)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                wbResultView.Visibility = Visibility.Hidden;

                LoadingMask.Visibility = Visibility.Visible;

            }));

            // The first Invoke is synchronous, so this check normally passes at once; it only
            // waits if something else has hidden the mask again in between.
            while(this.Dispatcher.Invoke(() => LoadingMask.Visibility) == Visibility.Hidden)
            {
                Thread.Sleep(10);
            }

            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate ()
            {
                wbResultView.NavigateToString((string)html);
            }));
        }

        /// <summary>
        /// Same mask-then-navigate sequence as LoadingHtmlThread, but it builds a file URI from the
        /// save folder and this type's file name.
        /// </summary>
        private void LoadingHtmlFileThread()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                wbResultView.Visibility = Visibility.Hidden;

                LoadingMask.Visibility = Visibility.Visible;

            }));

            while (this.Dispatcher.Invoke(() => LoadingMask.Visibility) == Visibility.Hidden)
            {
                Thread.Sleep(10);
            }

            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate ()
            {
                // Uri needs an absolute path here, so the save folder constant must be a full path
                // for the navigation to work.
                Uri uri = new Uri(Constance.BATTERYTESTER_SAVE_FOLDER + iReportType.saveFileName);
                wbResultView.Navigate(uri);
            }));

        }

        /// <summary>
        /// Disposes this window's mutex handle and drops the reference.
        /// </summary>
        public void clearMutex()
        {
            this.objMutex.Dispose();
            this.objMutex = null;
        }
        /// <summary>
        /// Returns createdNew from the constructor: false means a mutex of this test type's name
        /// already existed when this window was built.
        /// </summary>
        public bool canUse()
        {
            return this.bFlag;
        }

        /// <summary>
        /// Swaps the hovered button's image for its localized "_hover" resource. Any failure in
        /// building the binding is logged rather than thrown, so a missing image does not break the
        /// window.
        /// </summary>
        private void btnMouseEnter(object sender, EventArgs e)
        {
            try
            {
                if (sender == this.btnExportReport)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_exportNEO_hover").SetBinding(this.btnExportReport, Image.SourceProperty);
                }
                if (sender == this.btnPrintReport)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_printNEO_hover").SetBinding(this.btnPrintReport, Image.SourceProperty);
                }
                if (sender == this.btnSearch)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_search_hover").SetBinding(this.btnSearch, Image.SourceProperty);
                }
                if (sender == this.ClearSearch)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_searchReset_hover").SetBinding(this.ClearSearch, Image.SourceProperty);
                }
                if (sender == this.btnDeleteReport)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_delete_hover1").SetBinding(this.btnDeleteReport, Image.SourceProperty);
                }
                if (sender == this.btnAddReport)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_add_hover1").SetBinding(this.btnAddReport, Image.SourceProperty);
                }
            }
            catch (Exception ex)
            {
                Logger.e("error : reason = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Restores each button's normal localized image when the pointer leaves; the resource
        /// names must match the ones the hover and press handlers use.
        /// </summary>
        private void btnMouseLeave(object sender, EventArgs e)
        {
            try
            {
                if (sender == this.btnExportReport)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_exportNEO").SetBinding(this.btnExportReport, Image.SourceProperty);
                }

                if (sender == this.btnPrintReport)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_printNEO").SetBinding(this.btnPrintReport, Image.SourceProperty);
                }
                if (sender == this.btnSearch)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_search").SetBinding(this.btnSearch, Image.SourceProperty);
                }
                if (sender == this.ClearSearch)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_searchReset").SetBinding(this.ClearSearch, Image.SourceProperty);
                }

                if (sender == this.btnDeleteReport)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_delete1").SetBinding(this.btnDeleteReport, Image.SourceProperty);
                }
                if (sender == this.btnAddReport)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_add").SetBinding(this.btnAddReport, Image.SourceProperty);
                }
            }
            catch (Exception ex)
            {
                Logger.e("error : reason = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Shows the "_msover" pressed image on a left press; the leave handler later puts back the
        /// normal image.
        /// </summary>
        private void btnMouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (sender == this.btnExportReport)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_exportNEO_msover").SetBinding(this.btnExportReport, Image.SourceProperty);
                }
                if (sender == this.btnPrintReport)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_printNEO_msover").SetBinding(this.btnPrintReport, Image.SourceProperty);
                }
                if (sender == this.btnSearch)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_search_msover").SetBinding(this.btnSearch, Image.SourceProperty);
                }
                if (sender == this.ClearSearch)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_searchReset_msover").SetBinding(this.ClearSearch, Image.SourceProperty);
                }
                if (sender == this.btnDeleteReport)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_delete_msover1").SetBinding(this.btnDeleteReport, Image.SourceProperty);
                }
                if (sender == this.btnAddReport)
                {
                    new LocImageExtension("ResourceAssembly:ResTexts:btn_add_msover1").SetBinding(this.btnAddReport, Image.SourceProperty);
                }

            }
            catch (Exception ex)
            {
                Logger.e("error : reason = {0}", ex.Message);
            }
        }
        #region ObjectForScript method implement
        /// <summary>
        /// Called from page script through the helper: stores the id of the element that had focus.
        /// </summary>
        public void saveTextID(String id)
        {
            this.focusingID = id;
        }

        /// <summary>
        /// Returns the id last stored by saveTextID, or null if none was stored.
        /// </summary>
        public String getTextID()
        {
            return this.focusingID;
        }

        /// <summary>
        /// Stores the caret index from the page alongside the focused id.
        /// </summary>
        public void saveCursorPos(int cursorPos)
        {
            this.focusingCursorPos = cursorPos;
        }

        /// <summary>
        /// Returns the stored caret index; it is 0 until saveCursorPos has been called.
        /// </summary>
        public int getCursorPos()
        {
            return this.focusingCursorPos;
        }

        /// <summary>
        /// Writes one edited value through the test type. A failed write is only logged, and
        /// bIsModify is set either way, so the next search reloads sHtml from the type.
        /// </summary>
        public void didEditData(String sIndex, String sValue)
        {
            if (!this.iReportType.editDataByArray(sIndex, sValue))
                Logger.i("insert data error ");
            this.bIsModify = true;
        }

        /// <summary>
        /// Decodes a warranty code typed into row sIndex and rewrites that row in the saved report.
        /// Input with any character outside A-Z, a-z and 0-9 is ignored. The method only acts for
        /// the warranty-code type.
        /// </summary>
        public void decodeWarrantyCode(String sIndex, String sValue)
        {
            // We need to check whether is an special char.
            Regex regex = new Regex("[^A-Za-z0-9]");

            // An empty string has no character that matches, so it passes this check;
            // TransformWarrantyCode then blanks the row because its length is not 12.
            if (regex.IsMatch(sValue))
            {
                //We could not allow special chars.
                return;
            }
            if (null != sValue && this.iReportType.Equals(TestType.warrantyCode))
            {
                // Template for a single warranty row; its placeholders are filled below.
                string theTableHTML = TestType.warrantyCode.getTableHTML();

                theTableHTML = this.TransformWarrantyCode(sValue, theTableHTML);

                // The row index must parse as an integer; parity picks the band colour, so even
                // rows get "#d5d5d5" and odd rows get "#e9e9e9".
                int id = Convert.ToInt32(sIndex);
                if (id % 2 == 0)
                {
                    theTableHTML = theTableHTML.Replace("{$CELL_COLOR}", "#d5d5d5");
                }
                else
                {
                    theTableHTML = theTableHTML.Replace("{$CELL_COLOR}", "#e9e9e9");
                }
                // Test numbers are shown with four digits, so id 7 becomes "0007"; the row
                // patterns elsewhere rely on four-digit ids.
                theTableHTML = theTableHTML.Replace("<{$TEST_NO}>", string.Format("{0:0000}", id));

                string reportHTML = TestType.warrantyCode.getReportHTML();
                // Finds the row whose id equals sIndex and takes exactly htmlITAG tag ends after
                // its opening tag, that is, one whole row when the count matches the layout.
                string theRowPattern = "<tr id=\"" + sIndex + "\">([^>]+>){" + TestType.warrantyCode.htmlITAG.ToString() + "}";
                Regex regex2 = new Regex(theRowPattern, RegexOptions.IgnoreCase);

                MatchCollection mc = regex2.Matches(reportHTML);

                foreach (Match m in mc)
                {
                    // Both offsets point at the cell whose text is the row index, ">" + sIndex +
                    // "<", so everything from that cell onward is taken from the new row, while
                    // the row's opening part stays as stored.
                    int ind1 = m.ToString().IndexOf(">" + sIndex + "<");
                    int ind2 = theTableHTML.IndexOf(">" + sIndex + "<");

                    reportHTML = reportHTML.Replace(m.ToString().Substring(ind1), theTableHTML.Substring(ind2));
                }

                // The image placeholder is resolved before writing, so the saved file links to the
                // image folder directly.
                reportHTML = reportHTML.Replace("<{$IMAGE_URL}>",
                Functions.EscapeToCssUrl(Constance.BATTERYTESTER_SAVE_FOLDER) + Functions.EscapeToCssUrl(Constance.BATTERYTESTER_IMAGE_SAVE_FOLDER));
                // The save goes to the application folder with the warranty file name, and the
                // same string is then shown from memory.
                File.WriteAllText(Functions.createApplicationFolder() + TestType.warrantyCode.saveFileName, reportHTML);
                this.SetHtml(reportHTML);
            }
        }

        /// <summary>
        /// A code of any length other than 12 clears every result cell. Otherwise each of the 12
        /// characters becomes a group of binary digits and the groups are joined into one string.
        /// Fixed slices of that string are reversed and parsed in base 2 to fill voltage, rating,
        /// set and tested CCA, result, temperature and date.
        /// </summary>
        public String TransformWarrantyCode(String code, String warrantyCodeHtml)
        {
            if (code.Length != 12)
            {
                // Removes each "<{$column}>" placeholder listed in testResultColumns, leaving
                // empty cells.
                foreach (String col in TestType.warrantyCode.testResultColumns)
                {
                    warrantyCodeHtml = warrantyCodeHtml.Replace("<{$" + col + "}>", "");
                }
                return warrantyCodeHtml;
            }

            String temp = "";
            for (int i = 0; i < code.Length; i++)
            {
                BigInteger valueOfChar = new BigInteger(0);
                // Letters are upper-cased first. Digits map to 0-9 (for example '7' has ASCII 55,
                // and 55-48 gives 7), and letters map to 10 and up (for example 'B' has ASCII 66,
                // and 66-55 gives 11).
                int theAsciiCode = Convert.ToByte(char.ToUpperInvariant(code[i]));
                if (theAsciiCode <= 48 + 9)
                    valueOfChar += theAsciiCode - 48;
                else
                    valueOfChar += theAsciiCode - 55;

                // Pads to five digits: 11 gives "1011", padded to "01011" and reversed to "11010",
                // and 7 gives "111", padded to "00111" and reversed to "11100".
                String aBinaryOfChar = BigIntToBinaryString(valueOfChar).PadLeft(5, '0');
                String reverseString = ReverseString(aBinaryOfChar);
                temp = temp + reverseString;
            }

            // Digits 0-10 plus the last digit of the string are reversed and parsed as binary,
            // then divided by 100 to give volts; a parsed value of 1264 shows as "12.64V".
            warrantyCodeHtml = warrantyCodeHtml.Replace("<{$VOLTAGE}>", (Convert.ToDouble(Convert.ToInt32(ReverseString(temp.Substring(0, 11) + temp.Substring(temp.Length - 1, 1)), 2)) / 100d).ToString() + "V");

            // Digits 11-13, reversed, give a number that picks a translated rating name; values
            // outside 0-6 show "N/A".
            int rating = Convert.ToInt32(ReverseString(temp.Substring(11, 3)), 2);
            string ratingString = rating.ToString();
            switch (ratingString)
            {
                case "0":
                    ratingString = Translator.getCurrentValue("resRateType_0");
                    break;
                case "1":
                    ratingString = Translator.getCurrentValue("resRateType_1");
                    break;
                case "2":
                    ratingString = Translator.getCurrentValue("resRateType_2");
                    break;
                case "3":
                    ratingString = Translator.getCurrentValue("resRateType_3");
                    break;
                case "4":
                    ratingString = Translator.getCurrentValue("resRateType_0");
                    break;
                case "5":
                    ratingString = Translator.getCurrentValue("resRateType_5");
                    break;
                case "6":
                    ratingString = Translator.getCurrentValue("resRateType_6");
                    break;
                default:
                    ratingString = "N/A";
                    break;
            }
            warrantyCodeHtml = warrantyCodeHtml.Replace("<{$RATING}>", ratingString);

            // Set CCA is digit 14 plus digits 16-23 (nine bits), reversed, parsed and multiplied
            // by 10; a parsed 65 shows as "650".
            warrantyCodeHtml = warrantyCodeHtml.Replace("<{$SET_CCA}>", (Convert.ToInt32(ReverseString(temp.Substring(14, 1) + temp.Substring(16, 8)), 2) * 10).ToString());
            // Tested CCA follows the same scheme with digit 15 plus digits 24-31.
            warrantyCodeHtml = warrantyCodeHtml.Replace("<{$TEST_CCA}>", (Convert.ToInt32(ReverseString(temp.Substring(15, 1) + temp.Substring(24, 8)), 2) * 10).ToString());

            // Digits 55-58 give the result code; 0-10 map to translated result names and anything
            // else shows "N/A".
            int theResultValue = Convert.ToInt32(ReverseString(temp.Substring(55, 4)), 2);
            String theResult = theResultValue.ToString();
            switch (theResult)
            {
                case "0":
                    theResult = Translator.getCurrentValue("resResultType_0");
                    break;
                case "1":
                    theResult = Translator.getCurrentValue("resResultType_1");
                    break;
                case "2":
                    theResult = Translator.getCurrentValue("resResultType_2");
                    break;
                case "3":
                    theResult = Translator.getCurrentValue("resResultType_3");
                    break;
                case "4":
                    theResult = Translator.getCurrentValue("resResultType_4");
                    break;
                case "5":
                    theResult = Translator.getCurrentValue("resResultType_5");
                    break;
                case "6":
                    theResult = Translator.getCurrentValue("resResultType_6");
                    break;
                case "7":
                    theResult = Translator.getCurrentValue("resResultType_7");
                    break;
                case "8":
                    theResult = Translator.getCurrentValue("resResultType_8");
                    break;
                case "9":
                    theResult = Translator.getCurrentValue("resResultType_9");
                    break;
                case "10":
                    theResult = Translator.getCurrentValue("resResultType_10");
                    break;
                default:
                    theResult = "N/A";
                    break;
            }
            warrantyCodeHtml = warrantyCodeHtml.Replace("<{$RESULT}>", theResult);

            // Digits 32-38 give a raw value with 20 subtracted; a raw 45 gives 25 °C, and 25 * 9 /
            // 5 + 32 gives 77 °F, rounded to one decimal with midpoints rounded away from zero.
            int tempCelsius = Convert.ToInt32(ReverseString(temp.Substring(32, 7)), 2) - 20;
            double tempFahrenheit = Math.Round(Convert.ToDouble(tempCelsius) * 9 / 5 + 32, 1, MidpointRounding.AwayFromZero);
            warrantyCodeHtml = warrantyCodeHtml.Replace("<{$TEMP_C}>", tempCelsius.ToString() + "°C / " + tempFahrenheit.ToString() + "°F");

            // The year is digits 48-54 plus 2000; the month (digits 44-47) and the day (digits
            // 39-43) follow, each padded to two digits, as in "2000/03/07".
            int rawDateValue = Convert.ToInt32(ReverseString(temp.Substring(48, 7)), 2) + 2000;
            String DateYear = rawDateValue.ToString();

            rawDateValue = Convert.ToInt32(ReverseString(temp.Substring(44, 4)), 2);
            String DateMonth = rawDateValue.ToString().PadLeft(2, '0');

            rawDateValue = Convert.ToInt32(ReverseString(temp.Substring(39, 5)), 2);
            String DateDay = rawDateValue.ToString().PadLeft(2, '0');
            warrantyCodeHtml = warrantyCodeHtml.Replace("<{$DATE}>", DateYear + "/" + DateMonth + "/" + DateDay);

            return warrantyCodeHtml;
        }

        /// <summary>
        /// Convert.ToInt32(s, 2) reads the first character as the most significant bit, so the
        /// slices above are reversed first to give the later positions the higher weight.
        /// </summary>
        private static string ReverseString(string text)
        {
            char[] cArray = text.ToCharArray();
            Array.Reverse(cArray);
            return new string(cArray);
        }

        //Not be used anymore.
        private String XorBins(String bin1,String bin2)
        {
            // Pads both strings with leading zeros to the longer length and puts '0' where the
            // digits agree and '1' where they differ: "101" and "11" become "101" and "011",
            // giving "110".
            int resultLength = Math.Max(bin1.Length, bin2.Length);
            String res="";

            bin1 = bin1.PadLeft(resultLength,'0');
            bin2 = bin2.PadLeft(resultLength, '0');
            for (int i = 0; i < resultLength; i++)
                res += bin1[i]==bin2[i]?'0':'1';

            return res;
        }

        /// <summary>
        /// ToByteArray is little-endian, so the last byte is written first without padding and each
        /// earlier byte follows padded to eight digits. For 11 that gives "1011", and for 0 it
        /// gives "0". Every character value here is at most 35, so a single byte is produced.
        /// </summary>
        public string BigIntToBinaryString(BigInteger bigint)
        {
            byte[] bytes = bigint.ToByteArray();
            int idx = bytes.Length - 1;
            StringBuilder base2 = new StringBuilder(bytes.Length * 8);
            String binary = Convert.ToString(bytes[idx], 2);

            base2.Append(binary);

            for (idx--; idx >= 0; idx--)
            {
                base2.Append(Convert.ToString(bytes[idx], 2).PadLeft(8, '0'));
            }
            return base2.ToString();
        }

        /// <summary>
        /// Receives the selected row ids as a string array, deletes them through the test type and
        /// shows the returned report; sHtml is replaced by that result.
        /// </summary>
        public void didDeleteData(Object objects)
        {
            String[] indexArray = (String[])objects;
            this.sHtml = this.iReportType.deleteDataByArray(indexArray);


            // A four-digit cell is taken as a row's test number; when none is left, the report has
            // no rows.
            String checkEmptyDataPattern = "<td>(\\d){4}</td>";
            Regex regex = new Regex(checkEmptyDataPattern, RegexOptions.IgnoreCase);

            if (regex.Matches(this.sHtml).Count == 0)
            {
                // For every type except warranty code, the parent list window is asked to recheck
                // its files; uiControl must then be set to a ViewBatteryDataWindow, or the cast
                // fails.
                if (!this.iReportType.Equals(TestType.warrantyCode))
                {
                    ViewBatteryDataWindow window = (ViewBatteryDataWindow)uiControl;
                    window.doCheckFileExists();
                }

                // Navigates directly, not through SetHtml, so the loading mask is not shown for a
                // delete.
                this.wbResultView.NavigateToString(this.sHtml);
            }
            else
            {
                try
                {
                    // An exception from this navigation is written to the console instead of being
                    // raised.
                    this.wbResultView.NavigateToString(this.sHtml);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("XXX" + ex.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs the page function "doPrint" in the second browser, which holds the filtered print
        /// copy; MaskWindow raises didPrint to call this.
        /// </summary>
        public void doAgreePrintClick()
        {
            try
            {
                this.wbResultView2.InvokeScript("doPrint");
            }
            catch (Exception exception)
            {
                Logger.e("print failed, reason = " + exception.Message);
            }
        }

        /// <summary>
        /// The second browser holds only the checked rows, from the full report or from the search
        /// page, and printing starts only through the dialog's didPrint event.
        /// </summary>
        private void doPrintClick(object sender, RoutedEventArgs e)
        {
            try
            {
                String html;

                // Outside search mode the report is read fresh from the type, so unsaved edits
                // that sHtml lacks are included.
                if (!bIsSearchMode)
                {
                    html = this.iReportType.getReportHTML();
                }
                else
                {
                    html = sSearchHtml;
                }

                html = this.doGetSelectedHtml(html);
                // doGetSelectedHtml returns this exact string as a marker when nothing is checked,
                // after it has already shown the warning.
                if (html == "No data was selected") return;

                // NavigateToString loads asynchronously, so the page is usually ready by the time
                // the user confirms in the modal dialog.
                this.wbResultView2.NavigateToString(html);

                // The dialog is modal and centred on this window; closing it without raising
                // didPrint prints nothing.
                MaskWindow mask = new MaskWindow();
                mask.didPrint += doAgreePrintClick;
                mask.Owner = this;
                mask.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                mask.ShowDialog();
            }
            catch (Exception exception)
            {
                Logger.e("print failed, reason = " + exception.Message);
            }
        }

        /// <summary>
        /// Saves the checked rows as a report file, an Excel workbook, a 97-2003 workbook or a PDF,
        /// chosen by the filter index. The last saved path is recorded so the next dialog opens in
        /// the same folder. Errors are logged with the full exception and shown in an error box.
        /// </summary>
        private void doExportListClick(object sender, RoutedEventArgs e)
        {
            try
            {
                String html = null;

                if (bIsSearchMode)
                {
                    html = sSearchHtml;
                }
                else
                {
                    // Outside search mode the report is reloaded and its column count stored in
                    // the shared Constance field before the rows are filtered.
                    this.sHtml = this.iReportType.getReportHTML();

                    Constance.TEST_REPORT_COLUMN_NUMBER = this.iReportType.columnNumber;
                    html = this.sHtml;
                }



                html = this.doGetSelectedHtml(html);
                if (html == "No data was selected") return;


                using (System.Windows.Forms.SaveFileDialog fileDialog = new System.Windows.Forms.SaveFileDialog())
                {
                    string currentPath = null;

                    // The record file holds the full path of the last export; only its folder is
                    // reused as the dialog's starting directory.
                    string recordFile = Functions.createApplicationFolder() + Constance.PREV_EXPORT_FILE_PATH_RECORD;
                    if (File.Exists(recordFile))
                        currentPath = File.ReadAllText(recordFile);

                    fileDialog.Title = Translator.getCurrentValue("resSpecifyFileTitle");
                    // FilterIndex is 1-based in this order: 1 is the report file, 2 and 3 are the
                    // two Excel formats, and 4 is PDF, which the final else branch handles.
                    fileDialog.Filter = "Report file (*" + Constance.IMPORT_FILE_EXT + ")|*" + Constance.IMPORT_FILE_EXT + "|Excel workbook (*" + Constance.EXPORT_FILE_EXT + ")|*" + Constance.EXPORT_FILE_EXT + "|Excel 97-2003 workbook (*.xls)|*.xls|PDF (*.pdf)|*.pdf";
                    fileDialog.FilterIndex = 1;

                    if (currentPath != null)
                        fileDialog.InitialDirectory = Path.GetDirectoryName(currentPath);

                    fileDialog.FileName = "file name";
                    fileDialog.OverwritePrompt = true;

                    if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The chosen path is recorded before the export itself, so it is kept even
                        // if the export then fails.
                        File.WriteAllText(recordFile, fileDialog.FileName);
                        if (fileDialog.FilterIndex == 2 || fileDialog.FilterIndex == 3)
                        {
                            //Check whether Excel installed.
                            //If there is no Microsoft Excel installed, Type.GetTypeFromProgID will return null.
                            Type excelType = Type.GetTypeFromProgID("Excel.Application");

                            String title, msg;
                            MessageBoxResult res;

                            // Without a registered "Excel.Application" ProgID, no Excel export can
                            // run; the user is told and the method returns.
                            if (excelType == null)
                            {
                                title = Translator.getCurrentValue("resNoInstalledExcelTitle");
                                msg = Translator.getCurrentValue("resNoInstalledExcel");
                                res = MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Information);
                                Console.WriteLine("No Excel Installed");
                                return;
                            }

                            string excelVersion = excelType.AssemblyQualifiedName;
                            string versionPrefix = "Version=";
                            excelVersion = excelVersion.Substring(excelVersion.IndexOf(versionPrefix) + versionPrefix.Length).Split('.')[0];
                            var currentExcelVersion = Convert.ToInt32(excelVersion);
                            if (currentExcelVersion < Constance.availableExcelVersion)
                            {
                                title = Translator.getCurrentValue("resExcelVersionTooOldTitle");
                                msg = Translator.getCurrentValue("resExcelVersionTooOld");
                                res = MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Information);
                                Console.WriteLine("Currently Excel Version too old");
                                return;
                            }
                            else
                            {
                                if (String.IsNullOrEmpty(html))
                                {
                                    String theTitle = Translator.getCurrentValue("resInfoDialogTitle");
                                    String theMsg = Translator.getCurrentValue("resDeviceNoData");
                                    MessageBoxResult theRes = MessageBox.Show(theMsg, theTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                                    return;
                                }

                                // The progress window is shown topmost and then told to write the
                                // workbook; isExportExcel makes the code below skip the generic
                                // success box.
                                showBarWindow = new ExportToExcelProgressBarWindow();
                                showBarWindow.Topmost = true;
                                showBarWindow.Show();
                                showBarWindow.exportToExcel(fileDialog.FileName, html);
                                isExportExcel = true;
                            }
                        }

                        else if (fileDialog.FilterIndex == 1)
                        {
                            /// Specify a path to save the html file.
                            if (String.IsNullOrEmpty(html))
                            {
                                String theTitle = Translator.getCurrentValue("resInfoDialogTitle");
                                String theMsg = Translator.getCurrentValue("resDeviceNoData");
                                MessageBoxResult theRes = MessageBox.Show(theMsg, theTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }

                            // The report format is the filtered HTML written as text.
                            File.WriteAllText(fileDialog.FileName, html);
                        }
                        else
                        {
                            ///Convert html into pdf file.
                            if (String.IsNullOrEmpty(html))
                            {
                                String theTitle = Translator.getCurrentValue("resInfoDialogTitle");
                                String theMsg = Translator.getCurrentValue("resDeviceNoData");
                                MessageBoxResult theRes = MessageBox.Show(theMsg, theTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }
                            // Pechkin converts the HTML to PDF bytes in memory, and the bytes are
                            // then written to the chosen file.
                            var pechkin = new Pechkin.SimplePechkin(new Pechkin.GlobalConfig());
                            var pdf = pechkin.Convert(html);
                            File.WriteAllBytes(fileDialog.FileName, pdf);
                        }
                        // An Excel export only resets the flag; every other format gets the
                        // success message here.
                        if (isExportExcel)
                        {
                            isExportExcel = false;
                        }
                        else
                        {
                            // Notice the user that export process is successful.
                            MessageBox.Show(Translator.getCurrentValue("resExportSucceed") +
                                        "      ", Translator.getCurrentValue("resExportSucceedTitle"),
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information);
                            //With 6px margin.
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log gets the full exception text, while the user sees only its message.
                Logger.e("error : reason = {0}", ex.ToString());
                MessageBox.Show(ex.Message, Translator.getCurrentValue("resErrorDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears the placeholder on focus, but only when the box holds exactly "search..".
        /// </summary>
        private void doSearchTextFocus(object sender, RoutedEventArgs e)
        {
            if (SearchText.Text == "search..")
                SearchText.Text = "";
        }

        /// <summary>
        /// Filters the report to the rows whose markup contains the search text, ignoring case, and
        /// shows them inside the theme page. An empty box shows the full report again and ends
        /// search mode. Matching runs over the whole row text, tags included.
        /// </summary>
        private void doSearchHTML(object sender, RoutedEventArgs e)
        {
            // After an edit, sHtml is stale, so it is reloaded once and the flag cleared.
            if (bIsModify)
            {
                this.sHtml = this.iReportType.getReportHTML();
                this.bIsModify = false;
            }


            if (SearchText.Text.Length == 0)
            {
                SetHtml(this.sHtml);
                sSearchHtml = sHtml;
                bIsSearchMode = false;
                return;
            }


            ushort itag = this.iReportType.htmlITAG;
            // Each row is matched as its "<tr id" opening tag plus exactly htmlITAG more tag ends.
            // For example, with a count of 3 the row <tr id="0001"><td>0001</td></tr> matches as
            // "<td>", "0001</td>" and "</tr>".
            string theTRIDPattern = "<tr id[^>]+>([^>]+>){" + itag.ToString() + "}";
            Regex regex1 = new Regex(theTRIDPattern, RegexOptions.IgnoreCase);

            String themeHtml = this.iReportType.getThemeHTML();
            StringBuilder builder = new StringBuilder("");

            themeHtml = themeHtml.Replace("<{$IMAGE_URL}>",
                Functions.EscapeToCssUrl(Constance.BATTERYTESTER_SAVE_FOLDER) + Functions.EscapeToCssUrl(Constance.BATTERYTESTER_IMAGE_SAVE_FOLDER));

            foreach (Match tMatch in regex1.Matches(this.sHtml))
            {
                String thePattern = SearchText.Text;
                // Regex.Escape makes the text match literally, so a search for "12.5" only finds a
                // real dot.
                Regex regex2 = new Regex(Regex.Escape(thePattern), RegexOptions.IgnoreCase);

                if (regex2.Matches(tMatch.ToString()).Count > 0)
                {
                    builder.Append(tMatch.ToString());
                }
            }

            GC.Collect();
            // Matching rows replace the theme's content placeholder; with no match the page shows
            // only the header.
            themeHtml = themeHtml.Replace("<{$CONTENT}>", builder.ToString());


            // Headings are translated without saving, so the report file on disk is not
            // overwritten by search results.
            themeHtml = ConvertColumnsName(themeHtml,false);
            SetHtml(themeHtml);

            // Kept so that print and export work on this filtered page while bIsSearchMode stays
            // true.
            sSearchHtml = themeHtml;
            bIsSearchMode = true;

        }

        /// <summary>
        /// Pressing Return in the search box runs the same search as the search button, with null
        /// event arguments.
        /// </summary>
        private void doSearchTextDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.doSearchHTML(this.btnSearch, null);
            }
        }

        private void doClearSearch(object sender, MouseButtonEventArgs e)
        {
            // Reloads the full report from its file; sSearchHtml is left as it was but is not used
            // once the flag is false.
            SearchText.Text = "";
            this.SetHtml();
            this.bIsSearchMode = false;
        }

        /// <summary>
        /// Collects the ids of the checked "cbdelete" boxes from the live MSHTML document, asks for
        /// confirmation, and then deletes those rows through didDeleteData.
        /// </summary>
        private void doDeleteClick(object sender, MouseButtonEventArgs e)
        {
            List<String> selectedIdList = new List<String>();

            // Reads the page that the main browser currently shows, so the selection reflects what
            // is on screen, search results included.
            mshtml.HTMLDocument doc = (mshtml.HTMLDocument)(wbResultView.Document);
            mshtml.IHTMLElementCollection ec = doc.getElementsByName("cbdelete");

            for (int i = 0; i < ec.length; i++)
            {
                mshtml.IHTMLOptionButtonElement item = (mshtml.IHTMLOptionButtonElement)ec.item(i);

                // The checkbox element id is used as the row id that is passed to
                // deleteDataByArray.
                if (item.@checked == true)
                {
                    selectedIdList.Add(((mshtml.IHTMLElement)ec.item(i)).id);
                }
            }
            if (selectedIdList.Count == 0)
            {
                MessageBox.Show(Translator.getCurrentValue("resNoDataWasSelected"), Translator.getCurrentValue("resNoticeDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                String title = Translator.getCurrentValue("resNoticeDialogTitle");
                String msg = Translator.getCurrentValue("resDeleteDataMessage");
                MessageBoxResult res = MessageBox.Show(msg, title, MessageBoxButton.YesNo, MessageBoxImage.Warning);

                // Any answer other than Yes leaves the data untouched.
                if (res == MessageBoxResult.Yes)
                {
                    this.didDeleteData(selectedIdList.ToArray());
                }
            }
        }

        /// <summary>
        /// Builds one empty warranty row under the next id, wraps it in the theme with translated
        /// headings, hands it to saveReportToFile, and then reloads the report file.
        /// </summary>
        private void doAddClick(object sender, MouseButtonEventArgs e)
        {
            int id = TestType.warrantyCode.getInsertLastId();
            this.sHtml = TestType.warrantyCode.getTableHTML();
            // The new id is formatted to four digits, as decodeWarrantyCode does, so that the row
            // patterns find it.
            this.sHtml = this.sHtml.Replace("<{$TEST_NO}>", string.Format("{0:0000}", id));
            // Result cells start empty; a decode later fills them.
            foreach (String col in TestType.warrantyCode.testResultColumns)
            {
                this.sHtml = this.sHtml.Replace("<{$" + col + "}>", "");
            }
            this.sHtml = this.iReportType.getThemeHTML().Replace("<{$CONTENT}>", this.sHtml);


            this.sHtml = ConvertColumnsName(this.sHtml, false);

            TestType.warrantyCode.saveReportToFile(this.sHtml);
            this.SetHtml();
        }

        /// <summary>
        /// Returns theHtml with its row block cut down to the rows whose checkbox is checked. When
        /// no box is checked, including when the page has none, it shows a warning and returns the
        /// "No data was selected" marker.
        /// </summary>
        private String doGetSelectedHtml(String theHtml)
        {
            List<String> unselectedIdList = new List<String>();

            mshtml.HTMLDocument doc = (mshtml.HTMLDocument)(wbResultView.Document);
            mshtml.IHTMLElementCollection ec = doc.getElementsByName("cbdelete");

            for (int i = 0; i < ec.length; i++)
            {
                mshtml.IHTMLOptionButtonElement item = (mshtml.IHTMLOptionButtonElement)ec.item(i);
                if (item.@checked == false)
                {
                    unselectedIdList.Add(((mshtml.IHTMLElement)ec.item(i)).id);
                }
            }

            // When every box is unchecked, this count equals ec.length; a page with no checkboxes
            // gives 0 == 0 and takes the same path.
            if (unselectedIdList.Count == ec.length)
            {
                MessageBox.Show(Translator.getCurrentValue("resNoDataWasSelected"), Translator.getCurrentValue("resNoticeDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return "No data was selected";
            }
            else
            {
                StringBuilder builder = new StringBuilder("");

                /// The number of cell is FINAL for each type.
                ushort itag = this.iReportType.htmlITAG;
                // Group 1 captures the four-digit row id that is compared with the unchecked list;
                // group 0 is the whole row, sized by htmlITAG tag ends.
                string theTRIDPattern = "<tr id=\"(\\d{4})\">([^>]+>){" + itag.ToString() + "}";
                Regex regex1 = new Regex(theTRIDPattern, RegexOptions.IgnoreCase);

                foreach (Match tMatch in regex1.Matches(theHtml))
                {
                    // With rows 0001, 0002 and 0003 where only 0002 is checked, only row 0002 is
                    // appended.
                    if (!unselectedIdList.Contains(tMatch.Groups[1].Value))
                    {
                        builder.Append(tMatch.Groups[0].Value);
                    }
                }

                // Greedy within a line: it covers from the first "<tr id=" with a four-character
                // id to the last "</tr>" on that line.
                String regex = "(<tr id=\".{4}\">.*</tr>)";

                GC.Collect();
                // The "$" signs are doubled, so dollar signs in the row text are not read as group
                // references in the replacement.
                theHtml = Regex.Replace(theHtml, regex, builder.ToString().Replace("$", "$$"));

                return theHtml;
            }
        }

        /// <summary>
        /// Disposes the browser and the mutex handle on close, so a new window of this test type
        /// can create the named mutex again.
        /// </summary>
        private void doWindowClose(object sender, EventArgs e)
        {
            this.wbResultView.Dispose();

            GC.Collect();

            this.objMutex.Dispose();
            this.objMutex = null;
        }

        /// <summary>
        /// Ends each loading sequence begun by SetHtml: the browser is shown again and the loading
        /// mask is hidden.
        /// </summary>
        private void wbResultView_LoadCompleted(object sender, NavigationEventArgs e)
        {
            wbResultView.Visibility = Visibility.Visible;

            LoadingMask.Visibility = Visibility.Hidden;
        }
    }
}
