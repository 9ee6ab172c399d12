/*
 * Creates the main window, sets a new main-window view model as its data context, shows it and
 * registers it as the application's main window.
 */
using System.Windows;
using JaldeBex.Wpf.ViewModel;

namespace JaldeBexGuiWpf {
    public partial class App : Application {

        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            Window1 window1 = new Window1();
            window1.DataContext = new JaldeBex.Wpf.ViewModel.MainWindow();
            window1.Show();
            MainWindow = window1;
        }

    }
}
