using System.ComponentModel;

namespace SPDLogTool.ViewModel
{
    /// <summary>
    /// Base of the view models: tells the window's bindings which property changed.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged( string propertyName )
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }
    }
}
