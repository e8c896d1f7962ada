/*
 * Registers, at application startup, a handler for unhandled exceptions on the current app domain
 * that passes each exception's text to Logger.e.
 */
using System;
using System.Windows;

namespace BatteryTester_BT2400HD
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App() : base()
        {
            this.Startup += new StartupEventHandler(App_Startup);
        }

        void App_Startup(object sender, StartupEventArgs e)
        {
            // This subscription happens only once Startup fires, so exceptions thrown before that
            // point are not passed to the handler.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.e((e.ExceptionObject as Exception).ToString());
        }


        private void Application_Startup(object sender, StartupEventArgs e)
        {
        }

        private void Application_Deactivated(object sender, EventArgs e)
        {
        }
    }
}
