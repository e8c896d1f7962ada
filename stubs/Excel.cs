/*
 * Plain stand-in for the Excel interop types that ExportToExcelCommand uses, with only the members
 * it calls. Excel is a host program and is not rebuilt.
 */
namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        bool Visible { get; set; }
        bool DisplayAlerts { get; set; }
        Workbooks Workbooks { get; }
        Range Cells { get; }
        void Quit();
    }

    public interface Application : _Application { }

    public interface Workbooks
    {
        Workbook Add(object Template);
        Workbook this[object Index] { get; }
    }

    public interface _Workbook
    {
        Sheets Worksheets { get; }
        void Activate();
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
        void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup,
            XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local);
    }

    public interface Workbook : _Workbook { }

    public interface Sheets
    {
        object this[object Index] { get; }
    }

    public interface _Worksheet
    {
        string Name { get; set; }
        Range Range { get; }
        Range Cells { get; }
        void Activate();
    }

    public interface Worksheet : _Worksheet { }

    public interface Range
    {
        dynamic this[object RowIndex, object ColumnIndex] { get; set; }
        Range EntireColumn { get; }
        Range Columns { get; }
        object NumberFormat { get; set; }
        object HorizontalAlignment { get; set; }
        Interior Interior { get; }
        Font Font { get; }
        object Select();
        object AutoFit();
    }

    public interface Interior
    {
        object Color { get; set; }
    }

    public interface Font
    {
        object Color { get; set; }
        object Bold { get; set; }
        object Name { get; set; }
    }

    /// <summary>
    /// Here xlHAlignCenter, as the first member, is 0, whereas Excel's interop assigns it -4108.
    /// </summary>
    public enum XlHAlign { xlHAlignCenter }

    /// <summary>
    /// xlNoChange is 0 in this stub; Excel's interop gives it 1.
    /// </summary>
    public enum XlSaveAsAccessMode { xlNoChange }
}
