using SPDLogTool.ViewModel;
using System.Windows;

namespace SPDLogTool
{
    /// <summary>
    /// Started with the printer's name as its first argument; with none, it runs without a printer.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup( object sender, StartupEventArgs e )
        {
            MainWindowViewModel viewModel = new MainWindowViewModel();
            viewModel.Init( ( e.Args.Length > 0 ) ? e.Args[0] : "" );

            MainWindow window = new MainWindow();
            window.DataContext = viewModel;
            window.Show();
        }
    }
}
