/*
 * Plain stand-in for the browser's document interfaces (mshtml), with only the members that
 * ViewBatteryDataDetailWindow calls. The host browser is not rebuilt.
 */
namespace mshtml
{
    public interface HTMLDocument
    {
        IHTMLElementCollection getElementsByName(string v);
    }

    public interface IHTMLElementCollection
    {
        int length { get; }
        object item(object name);
    }

    public interface IHTMLOptionButtonElement
    {
        bool @checked { get; }
    }

    public interface IHTMLElement
    {
        string id { get; }
    }
}
