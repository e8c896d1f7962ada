/*
 * Checks how ConvertRawData turns a single device record into a report row. Temperature and IR
 * markers become words, '---' values in a pack line pass through untouched, and codes outside the
 * known ranges give N/A. Each case reads the cells of the row with id 0000, the id that
 * ConvertRawData's output carries.
 */
using BatteryTester_BT2400HD.DeviceDataConverter;
using Xunit;

public class ConvertRawDataTests : StoreTest
{
    [Fact]
    public void TemperatureAndIrMarkersBecomeTexts()
    {
        // BATTERY with its IR field 4.52 swapped for 'high' and its temperature 25 for '>0'. Cell
        // 8 is the IR column and cell 13 the temperature, because Cells counts the row number as
        // cell 0.
        string above = TestType.batteryTestFor2400.ConvertRawData(BATTERY.Replace(",4.52,", ",high,").Replace(",25,2026", ",>0,2026"));
        Assert.Equal(new[] { "HIGH", "Above 0°C" }, new[] { Cells(above, "0000")[8], Cells(above, "0000")[13] });

        string below = TestType.batteryTestFor2400.ConvertRawData(BATTERY.Replace(",4.52,", ",low,").Replace(",25,2026", ",<0,2026"));
        Assert.Equal(new[] { "LOW", "Below 0°C" }, new[] { Cells(below, "0000")[8], Cells(below, "0000")[13] });
    }

    [Fact]
    public void PackDashValuesStayAsTheyAre()
    {
        // A pack line whose voltage, CCA and IR fields are '---' must show them unchanged in cells
        // 11 to 13, and likewise the two percentage cells 16 and 17.
        string html = TestType.packTestFor2400.ConvertRawData("4,2,2,0,0,600,0,VIN0003,12,1,---,---,---,1,1,---,---,25,2026/12/01 12:00:00");
        Assert.Equal(new[] { "---", "---", "---" }, new[] { Cells(html, "0000")[11], Cells(html, "0000")[12], Cells(html, "0000")[13] });
        Assert.Equal(new[] { "---", "---" }, new[] { Cells(html, "0000")[16], Cells(html, "0000")[17] });
    }

    [Fact]
    public void UnknownCodesGiveNotAvailable()
    {
        // Compared with BATTERY, this record uses codes 9, 7 and 9 in the type fields, 0 as the
        // result and 5 in both yes/no fields. Each of these lands in its own N/A cell, while the
        // numeric readings still convert.
        string html = TestType.batteryTestFor2400.ConvertRawData("1,9,12.65,7,9,600,580,4.52,0,5,5,95,90,25,2026/12/01 10:20:30,VIN0001");
        string[] cells = Cells(html, "0000");
        Assert.Equal(new[] { "N/A", "N/A", "N/A", "N/A", "N/A", "N/A" }, new[] { cells[2], cells[4], cells[5], cells[9], cells[10], cells[15] });
    }
}
