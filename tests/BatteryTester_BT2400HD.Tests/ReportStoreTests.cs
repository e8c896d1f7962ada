/*
 * Checks the stored reports after records are filed: deleting rows, marking a row, and importing
 * an exported report. Row ids count up from 0001 at the bottom with the newest on top, and the
 * rest are renumbered after a delete or a merge. A report left with no rows loses its file.
 */
using System.IO;
using BatteryTester_BT2400HD;
using BatteryTester_BT2400HD.DeviceDataConverter;
using Xunit;

public class ReportStoreTests : StoreTest
{
    /// <summary>
    /// A third battery record whose VIN differs from BATTERY and BATTERY_2, so it adds a row of its
    /// own.
    /// </summary>
    private const string BATTERY_3 = "1,2,12.10,2,0,500,400,6.00,3,0,0,50,60,15,2026/12/03 08:00:00,VIN0005";

    [Fact]
    public void DeletingRowsRenumbersTheRestAndDeletingTheLastRemovesTheFile()
    {
        new TestDevice().Answer(BATTERY, BATTERY_2, BATTERY_3);
        Assert.Equal(new[] { "0003", "0002", "0001" }, RowIds(TestType.batteryTestFor2400));

        // The rows are 0003 (BATTERY_3), 0002 (BATTERY_2) and 0001 (BATTERY); deleting 0002 drops
        // BATTERY_2, and BATTERY_3 moves down to 0002.
        TestType.batteryTestFor2400.deleteDataByArray(new[] { "0002" });
        Assert.Equal(new[] { "0002", "0001" }, RowIds(TestType.batteryTestFor2400));
        string html = TestType.batteryTestFor2400.getReportHTML();
        Assert.Equal("VIN0005", Cells(html, "0002")[14]);
        Assert.Equal("VIN0001", Cells(html, "0001")[14]);

        // Deleting every remaining row removes the save file instead of keeping an empty report.
        TestType.batteryTestFor2400.deleteDataByArray(new[] { "0001", "0002" });
        Assert.False(File.Exists(Constance.BATTERYTESTER_SAVE_FOLDER + TestType.batteryTestFor2400.saveFileName));
    }

    [Fact]
    public void MarkLandsInItsRowOnlyAndUnknownRowGivesFalse()
    {
        new TestDevice().Answer(BATTERY, BATTERY_2);

        // The mark goes into the value of row 0001's input only, so row 0002 keeps an empty value,
        // and an id with no row gives false.
        Assert.True(TestType.batteryTestFor2400.editDataByArray("0001", "checked ok"));
        string html = TestType.batteryTestFor2400.getReportHTML();
        Assert.Contains("value=\"checked ok\"", System.Text.RegularExpressions.Regex.Match(html, "<tr id=\"0001\">.*?</tr>").Value);
        Assert.Contains("value=\"\"", System.Text.RegularExpressions.Regex.Match(html, "<tr id=\"0002\">.*?</tr>").Value);

        Assert.False(TestType.batteryTestFor2400.editDataByArray("0099", "lost"));
    }

    [Fact]
    public void ImportingAnotherStoresReportMergesItsRows()
    {
        new TestDevice().Answer(BATTERY, BATTERY_2);
        string exported = Path.GetTempFileName();
        // The exported copy holds BATTERY and BATTERY_2, and the store is then rebuilt from
        // BATTERY_2 and BATTERY_3. The import therefore adds only BATTERY, which goes on top as
        // 0003 while the duplicate BATTERY_2 is skipped.
        File.Copy(Constance.BATTERYTESTER_SAVE_FOLDER + TestType.batteryTestFor2400.saveFileName, exported, true);
        TestType.batteryTestFor2400.deleteDataByArray(new[] { "0001", "0002" });
        new TestDevice().Answer(BATTERY_2, BATTERY_3);

        Assert.Equal("SUCCEED", TestType.importReportByString(exported));

        Assert.Equal(new[] { "0003", "0002", "0001" }, RowIds(TestType.batteryTestFor2400));
        Assert.Equal("VIN0001", Cells(TestType.batteryTestFor2400.getReportHTML(), "0003")[14]);
    }

    [Fact]
    public void ImportOfMissingUntaggedOrUnknownFileIsNotSupported()
    {
        string untagged = Path.GetTempFileName();
        File.WriteAllText(untagged, "<html><body><table></table></body></html>");
        string unknown = Path.GetTempFileName();
        File.WriteAllText(unknown, "<html><body><landaren type=\"WARRANTY CODE\"/></body></html>");

        // A path that doesn't exist, a report without a landaren tag, and one whose tag names an
        // unknown type are each refused with FORMAT_NO_SUPPORT.
        Assert.Equal("FORMAT_NO_SUPPORT", TestType.importReportByString(untagged + ".missing"));
        Assert.Equal("FORMAT_NO_SUPPORT", TestType.importReportByString(untagged));
        Assert.Equal("FORMAT_NO_SUPPORT", TestType.importReportByString(unknown));
    }
}
