using System;
using System.Windows.Input;

namespace SPDLogTool.ViewModel
{
    /// <summary>
    /// Button command that runs a view model's handler. It is always executable: the window
    /// enables the buttons through the view model's IsEnabled_ properties.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action mExecute;

        public DelegateCommand( Action execute )
        {
            mExecute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute( object parameter )
        {
            return true;
        }

        public void Execute( object parameter )
        {
            mExecute();
        }
    }
}
