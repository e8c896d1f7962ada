using System.Windows.Controls;

namespace BatteryTester_BT2400HD
{
    /// <summary>
    /// Puts a page into the main window (PageControl).
    /// </summary>
    public static class Switcher
    {
        public static PageControl pageSwitcher;

        public static void Switch(UserControl newPage)
        {
            pageSwitcher.Content = newPage;
        }
    }

    /// <summary>
    /// A page that Switcher can show.
    /// </summary>
    public interface ISwitchable
    {
        void UtilizeState(object state);
    }
}
