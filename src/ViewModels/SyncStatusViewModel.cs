/*
 * Holds a sync status text, starting as Not started, and raises PropertyChanged only when a
 * different value is assigned, with the caller's member name filled in by CallerMemberName.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SwarmS3MAUI.ViewModels
{
    public class SyncStatusViewModel : INotifyPropertyChanged
    {
        private string _syncStatus = "Not started";

        public string SyncStatus
        {
            get => _syncStatus;
            set
            {
                if (_syncStatus != value)
                {
                    _syncStatus = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
