/*
 * Keeps discovered device view models sorted by host name, case-insensitively in the current
 * culture, with every change made under a lock on the collection itself. An update first removes
 * any entry with the same internal device number and then adds and re-sorts; the removal methods
 * leave the remaining order as is.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace GarteTro.Models
{
    public class DiscoveryListModel
    {
        public ObservableCollection<DiscoveryListItemViewModel> DiscoveryListItems;

        public DiscoveryListModel()
        {
            DiscoveryListItems = new ObservableCollection<DiscoveryListItemViewModel>();
        }

        #region public operations

        public void CreateOrUpdateDeviceDiscoveryListItem(LabQuest theDevice)
        {
            var newDevice = new DiscoveryListItemViewModel(theDevice);
            lock (DiscoveryListItems)
            {
                // Matching on the internal device number, not the host name, lets a device whose
                // host name changed still replace its old entry.
                var devToRemove = DiscoveryListItems.FirstOrDefault(dd => dd.InternalDeviceNumber == theDevice.mInternalDeviceID);
                if (devToRemove != null)
                {
                    DiscoveryListItems.Remove(devToRemove);
                }
                // Added under the same lock, so two updates of one device cannot both add it.
                AddToDeviceListAndSort(newDevice);
            }
        }

        #endregion

        #region private methods

        protected void AddToDeviceListAndSort(DiscoveryListItemViewModel aDeviceToAdd)
        {
            // Re-entering this lock from CreateOrUpdateDeviceDiscoveryListItem works because a C#
            // lock is re-entrant on the same thread.
            lock (DiscoveryListItems)
            {
                DiscoveryListItems.Add(aDeviceToAdd);
                // ToList materializes the sorted copy before Clear, since the lazy OrderBy would
                // otherwise read the emptied collection; equal host names keep insertion order.
                var sortedList = DiscoveryListItems.OrderBy(dd => dd.HostName, StringComparer.Create(CultureInfo.CurrentCulture, true)).ToList();
                DiscoveryListItems.Clear();
                foreach (var sortedListItem in sortedList)
                {
                    DiscoveryListItems.Add(sortedListItem);
                }
            }
        }

        public void RemoveAllDevicesFromList()
        {
            lock (DiscoveryListItems)
            {
                // count is how many items remain to inspect; i advances only past kept items,
                // because a removal shifts the next item into slot i. For [user host A, B, user
                // host C]: A is kept (i=1), B is removed, and C, now at index 1, is kept.
                int count = DiscoveryListItems.Count();
                int i = 0;
                while (count > 0)
                {
                    var currentItemToRemove = DiscoveryListItems[i];
                    if (!currentItemToRemove.IsUserEnteredHost)
                    {
                        DiscoveryListItems.Remove(currentItemToRemove);
                    }
                    else
                    {
                        i++;
                    }
                    count--;
                }
            }
        }

        public bool RemoveDeviceFromListAndResort(string deviceHostName)
        {
            bool lastDeviceRemoved = false;

            lock (DiscoveryListItems)
            {
                foreach (var discoveryItem in DiscoveryListItems)
                {
                    if (discoveryItem.HostName == deviceHostName)
                    {
                        // The break right after Remove is required, as continuing the foreach over
                        // the changed collection would throw; only the first case-sensitive match
                        // goes.
                        DiscoveryListItems.Remove(discoveryItem);
                        lastDeviceRemoved = true;
                        break;
                    }
                }
            }
            return lastDeviceRemoved;
        }

        #endregion

    }
}
