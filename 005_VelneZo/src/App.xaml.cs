/*
 * Startup handler that, after the base startup, makes the application shut down when its main
 * window closes.
 */
using System.Windows;

namespace VelneZo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            this.ShutdownMode = ShutdownMode.OnMainWindowClose;
        }
    }

}
