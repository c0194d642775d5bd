/*
 * Builds the single controller shared with the main window, then runs a WPF application whose
 * shutdown follows closing that window.
 */
using System;
using MelbeLio.MSN.ClientController;
using System.Windows;
using System.Windows.Controls;

namespace MSNClientDemonstration
{
    public abstract class EntryPoint
    {
        [STAThread]
        public static void Main(string[] args)
        {
            MSNController controller = new MSNController();
            MainWindow mainWindow = new MainWindow(controller);

            Application app = new Application();
            app.ShutdownMode = ShutdownMode.OnMainWindowClose;

            app.Run(mainWindow);
        }
    }
}
