/*
 * Runs exportToExcel where Excel can't start and expects the failure through didErrorExportDate.
 * Either event releases the wait handle, so the test fails after ten seconds instead of hanging.
 */
using System.IO;
using System.Threading;
using BatteryTester_BT2400HD;
using Xunit;

public class ExportToExcelTests
{
    [Fact]
    public void ExcelThatCannotStartIsReportedAsAnError()
    {
        ExportToExcelCommand command = new ExportToExcelCommand();
        ManualResetEvent ended = new ManualResetEvent(false);
        string error = null;
        command.didErrorExportDate += message => { error = message; ended.Set(); };
        command.didEndExportDate += status => ended.Set();

        command.exportToExcel(Path.GetTempFileName(), "<table><tr><td>0001</td></tr></table>");

        Assert.True(ended.WaitOne(10000));
        Assert.NotNull(error);
    }
}
