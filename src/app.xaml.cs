/*
 * Shows the full text of any exception nobody catches in a message box, by subscribing to the
 * application domain's unhandled-exception event before normal startup runs.
 */
using System;
using System.Windows;

namespace Import2015TP_WPF
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            base.OnStartup(e);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.ExceptionObject.ToString());
        }
    }

}
