using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BatteryTester_BT2400HD;
using BatteryTester_BT2400HD.DeviceCommand;
using BatteryTester_BT2400HD.DeviceDataConverter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Hands a whole device answer to Command.Convert2HTMLAndSave, as cbPortDataReceived does once
/// the answer is complete.
/// </summary>
class TestDevice : Command
{
    public bool errorRaised;

    public TestDevice()
    {
        didErrorReceivedDate += () => errorRaised = true;
    }

    public void Answer(params string[] records)
    {
        Convert2HTMLAndSave("r^" + records.Length + "\r" + string.Concat(records.Select(r => r + "\r")));
    }
}

/// <summary>Starts each test with an empty store and the tester connected.</summary>
public abstract class StoreTest
{
    public const string BATTERY = "1,1,12.65,2,0,600,580,4.52,1,1,1,95,90,25,2026/12/01 10:20:30,VIN0001";
    public const string BATTERY_2 = "1,0,12.30,2,0,550,500,5.10,2,0,1,85,70,20,2026/12/02 09:00:00,VIN0002";
    public const string SYSTEM = "2,2,1,9.85,1200,2,13.20,2,0.12,2,14.10,0,2026/12/01 10:25:00,VIN0001";
    public const string IN_VEHICLE = "3,0,12.40,2,1,500,450,5.10,2,1,0,80,70,20,2026/12/01 11:00:00,1,10.10,900,2,13.00,2,0.10,2,14.00,1,2026/12/01 11:05:00,VIN0002";
    public const string PACK = "4,2,2,0,0,600,0,VIN0003,12,"
        + "0,24.80,---,---,1,1,---,---,25,2026/12/01 12:00:00,"
        + "1,12.40,590,4.60,1,1,95,90,25,2026/12/01 12:00:00,"
        + "2,12.40,580,4.70,2,1,90,85,25,2026/12/01 12:00:00";
    public const string TRUCK = "5,2,2,0,0,600,1,VIN0004,"
        + "0,12.60,1200,2.10,1,1,95,90,25,2026/12/01 13:00:00,"
        + "1,12.60,600,4.20,1,1,95,90,25,2026/12/01 13:00:00,"
        + "2,12.50,590,4.30,3,1,60,90,25,2026/12/01 13:00:00";

    protected StoreTest()
    {
        Constance.CONNECT_DEVICE = Constance.DEVICE_NAME;
        foreach (TestType type in TestType.dicRepresentTypeFor2400.Values)
        {
            File.Delete(Functions.createApplicationFolder() + type.saveFileName);
        }
    }

    /// <summary>The row ids of a stored report, top first.</summary>
    protected static string[] RowIds(TestType type)
    {
        return Regex.Matches(type.getReportHTML(), "<tr id=\"(\\d{4})\">").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    /// <summary>The texts of a row's cells after the mark cell: its number, then one per column.</summary>
    protected static string[] Cells(string rowsHtml, string id)
    {
        string row = Regex.Match(rowsHtml, "<tr id=\"" + id + "\">.*?</tr>").Value;
        return Regex.Matches(row, "<td>([^<]*)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }
}
