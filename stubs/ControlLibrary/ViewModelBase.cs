// Stand-in for ControlLibrary (the maker's window helpers), written for this repository from its callers.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ControlLibrary
{
    /// <summary>Property change notification for view models (no WPF types, see MruManage).</summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
