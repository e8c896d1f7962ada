/*
 * Feeds whole device answers through TestDevice, which wraps the records in the 'r^count' frame,
 * and checks what gets filed. It covers one save file per test type, the converted cell texts, row
 * numbering and order, the split of pack and truck lines into an overall row plus battery rows,
 * and the error event on a short record. StoreTest empties the store before each test.
 */
using System.IO;
using System.Linq;
using BatteryTester_BT2400HD;
using BatteryTester_BT2400HD.DeviceDataConverter;
using Xunit;

public class ReceiveTests : StoreTest
{
    [Fact]
    public void AnswerWithEveryTypeIsFiledAsFiveReportsWithConvertedCells()
    {
        TestDevice device = new TestDevice();
        device.Answer(BATTERY, SYSTEM, IN_VEHICLE, PACK, TRUCK);

        Assert.False(device.errorRaised);
        foreach (TestType type in TestType.dicRepresentTypeFor2400.Values)
        {
            Assert.True(File.Exists(Constance.BATTERYTESTER_SAVE_FOLDER + type.saveFileName), type.name);
        }
        // BATTERY traced column by column: code 1 gives AGM Flat Plate, 2 gives 12V and 0 gives
        // CCA. 4.52 gains mΩ, the 1,1 pair gives YES, YES, 25 is shown in both scales and result 1
        // gives GOOD & PASS. The VIN moves ahead of the result and the date moves to the end.
        Assert.Equal(new[] { "0001", "Battery Test", "AGM Flat Plate", "12.65V", "12V", "CCA", "600", "580", "4.52mΩ", "YES", "YES",
                             "95%", "90%", "25°C / 77°F", "VIN0001", "GOOD & PASS", "2026/12/01 10:20:30" },
                     Cells(TestType.batteryTestFor2400.getReportHTML(), "0001"));
        // In SYSTEM, the 1200 field is shown as 1.2(s), code 2 reads NORMAL and the final 0 reads
        // NO. The VIN moves from the end to right after the test name.
        Assert.Equal(new[] { "0001", "System Test", "VIN0001", "12V", "LOW", "9.85V", "1.2(s)", "NORMAL", "13.20V", "NORMAL", "0.12V",
                             "NORMAL", "14.10V", "NO", "2026/12/01 10:25:00" },
                     Cells(TestType.systemTestFor2400.getReportHTML(), "0001"));
        Assert.Equal("In-Vehicle Test", Cells(TestType.inVehicleTestFor2400.getReportHTML(), "0001")[1]);
        Assert.Equal("2026/12/01 11:05:00", Cells(TestType.inVehicleTestFor2400.getReportHTML(), "0001").Last());
        // PACK and TRUCK each hold an overall line plus two battery lines, so each gives three
        // rows.
        Assert.Equal(3, RowIds(TestType.packTestFor2400).Length);
        Assert.Equal(3, RowIds(TestType.truckTestFor2400).Length);
    }

    [Fact]
    public void SameAnswerAgainAddsNoRowAndNewRecordGoesOnTopWithNextNumber()
    {
        // The same record sent in two separate answers is filed once, because a record already in
        // the report isn't added again.
        new TestDevice().Answer(BATTERY);
        new TestDevice().Answer(BATTERY);
        Assert.Equal(new[] { "0001" }, RowIds(TestType.batteryTestFor2400));

        // Only BATTERY_2 is new here; it takes the next number, 0002, and goes above 0001.
        new TestDevice().Answer(BATTERY, BATTERY_2);
        Assert.Equal(new[] { "0002", "0001" }, RowIds(TestType.batteryTestFor2400));
        string html = TestType.batteryTestFor2400.getReportHTML();
        Assert.Equal("VIN0002", Cells(html, "0002")[14]);
        Assert.Equal("VIN0001", Cells(html, "0001")[14]);
    }

    [Fact]
    public void PackAndTruckLinesGiveOverallRecordAndOnePerBattery()
    {
        new TestDevice().Answer(PACK, TRUCK);

        string pack = TestType.packTestFor2400.getReportHTML();
        Assert.Equal(new[] { "0003", "0002", "0001" }, RowIds(TestType.packTestFor2400));
        Assert.Equal(new[] { "Pack", "24.80V", "---", "---" }, Cells(pack, "0001").Skip(10).Take(4));
        Assert.Equal(new[] { "2", "24V" }, Cells(pack, "0001").Skip(2).Take(2));
        Assert.Equal(new[] { "Battery 2", "12.40V", "580", "4.70mΩ", "GOOD & RECHARGE" }, Cells(pack, "0003").Skip(10).Take(5));
        Assert.Equal(new[] { "2/2", "12V" }, Cells(pack, "0003").Skip(2).Take(2));

        string truck = TestType.truckTestFor2400.getReportHTML();
        Assert.Equal(new[] { "2", "2/2" }, new[] { Cells(truck, "0001")[2], Cells(truck, "0003")[2] });
        Assert.Equal("BAD & REPLACE", Cells(truck, "0003")[11]);
    }

    [Fact]
    public void PackOrTruckWhoseFirstResultSaysSoKeepsOnlyTheOverallRecord()
    {
        // Setting the overall line's first result code to 9 for the pack and 7 for the truck stops
        // its battery lines from being filed. The overall row then shows PACK PASS or GOOD PACK
        // instead.
        new TestDevice().Answer(PACK.Replace("---,---,1,1,---", "---,---,9,1,---"), TRUCK.Replace("2.10,1,1", "2.10,7,1"));

        Assert.Single(RowIds(TestType.packTestFor2400));
        Assert.Equal("PACK PASS", Cells(TestType.packTestFor2400.getReportHTML(), "0001")[14]);
        Assert.Single(RowIds(TestType.truckTestFor2400));
        Assert.Equal("GOOD PACK", Cells(TestType.truckTestFor2400.getReportHTML(), "0001")[11]);
    }

    [Fact]
    public void MalformedAnswerRaisesTheErrorEvent()
    {
        TestDevice device = new TestDevice();
        // A battery record with only three fields can't be converted, so the error event fires and
        // no battery report file is written.
        device.Answer("1,1,12.65");

        Assert.True(device.errorRaised);
        Assert.False(File.Exists(Constance.BATTERYTESTER_SAVE_FOLDER + TestType.batteryTestFor2400.saveFileName));
    }
}
