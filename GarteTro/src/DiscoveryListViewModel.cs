/*
 * Presents discovered LabQuest devices to the view. Each DiscoveryListItemViewModel wraps one
 * LabQuest and forwards its properties straight to the device's fields, so edits made through
 * bindings change the device itself. It also re-raises the device's PropertyChanged events as its
 * own. DiscoveryListViewModel keeps no list of its own: it hands out the model's collection of
 * item view models and passes removal requests through to the model.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace GarteTro
{
    public class DiscoveryListItemViewModel : INotifyPropertyChanged
    {
        private LabQuest theDevice;

        public int InternalDeviceNumber
        {
            get { return theDevice.mInternalDeviceID; }
        }

        public string HostName
        {
            get { return theDevice.HostName; }
            set { theDevice.HostName = value; }
        }

        public bool IsConnected
        {
            get { return theDevice.IsConnected; }
        }

        public string IPAddress
        {
            get { return theDevice.mIPAddress; }
            set { theDevice.mIPAddress = value; }
        }

        public string Port
        {
            get { return theDevice.mPortString; }
            set { theDevice.mPortString = value; }
        }

        public EnumDeviceViewState DeviceState
        {
            get { return theDevice.DeviceState; }
            set { theDevice.DeviceState = value; }
        }

        public bool IsUserEnteredHost
        {
            get {return theDevice.mIsUserAddedHost; }
            set { theDevice.mIsUserAddedHost = value; }
        }

        public bool IsInMyLab
        {
            get { return theDevice.IsInMyLab; }
            set { theDevice.IsInMyLab = value;}
        }

        public DiscoveryListItemViewModel(LabQuest theDevice)
        {
            this.theDevice = theDevice;
            // The event arguments pass through unchanged, so a binding on this wrapper refreshes
            // only when the device reports a property name that this wrapper also exposes.
            this.theDevice.PropertyChanged += OnPropertyChanged;
        }
     

            #region INTERFACE_INOTIFYPROPERTYCHANGED
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyInfo)
        {
            OnPropertyChanged(this, new PropertyChangedEventArgs(propertyInfo));
        }
        /// <summary>
        /// This signature matches PropertyChangedEventHandler so it can serve as the device's
        /// handler; the device as sender is replaced by this wrapper.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion
    }

    public class DiscoveryListViewModel
    {
        private Models.DiscoveryListModel mModel;

        public ObservableCollection<DiscoveryListItemViewModel> DiscoveryListItems
        {
            // The collection belongs to the model, so items the model adds or removes show up in
            // any view bound here.
            get { return mModel.DiscoveryListItems; }
        }

        public DiscoveryListViewModel(Models.DiscoveryListModel model)
        {
            mModel = model;
        }        

        public void RemoveAllDevicesFromList()
        {
            mModel.RemoveAllDevicesFromList();
        }
    }
}
