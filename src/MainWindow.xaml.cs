using SPDLogTool.ViewModel;
using System.ComponentModel;
using System.Windows;

namespace SPDLogTool
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void ExitButton_Click( object sender, RoutedEventArgs e )
        {
            this.Close();
        }

        private void Window_Closing( object sender, CancelEventArgs e )
        {
            // The view model stops a running trace session, or keeps the window open on Cancel.
            if( !( (MainWindowViewModel)this.DataContext ).OutputCloseMessage() )
            {
                e.Cancel = true;
            }
        }
    }
}
