/*
 * Holds the controls added to the lab list, deduplicated by host name and then by device id.
 * Removing a control, singly or all at once, also resets its device's connection arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GarteTro.Models
{
    public class MyLabModel
    {
        public ObservableCollection<LabQuestControl> MyLabListItems;

        /// <summary>
        /// Re-evaluated on each enumeration, so it reflects the current Highlighted flags and list
        /// contents.
        /// </summary>
        public IEnumerable<LabQuestControl> DevicesWithFocus => from dd in MyLabListItems where dd.Highlighted select dd;

        public MyLabModel()
        {
            MyLabListItems = new ObservableCollection<LabQuestControl>();
        }

        #region public operations

        public void AddItemsToMyLab(List<LabQuestControl> items)
        {
            foreach (var item in items)
            {
                var existingControlWithSameHost = MyLabListItems.FirstOrDefault(mm => mm.HostName == item.HostName);
                if (existingControlWithSameHost != null)
                {
                    // A device with the same hostname already exists — replace it.
                    int idx = MyLabListItems.IndexOf(existingControlWithSameHost);
                    // Assigning through the indexer keeps the replaced control's position in the
                    // list.
                    MyLabListItems[idx] = item;
                }
                else if (!MyLabListItems.Any(mm => mm.DeviceId == item.DeviceId))
                {
                    // Only add if no other device in the list has the same DeviceId.
                    MyLabListItems.Add(item);
                }
            }
        }

        public void RemoveItemFromMyLab(int deviceId)
        {
            var toBeRemoved = MyLabListItems.FirstOrDefault(mm => mm.DeviceId == deviceId);
            // An unknown id leaves the list and every device unchanged.
            if (toBeRemoved != null)
            {
                MyLabListItems.Remove(toBeRemoved);
                toBeRemoved.TheDevice.ResetConnectionArgs();
            }
        }

        public void RemoveAllItemsFromMyLab()
        {
            // Reset connection args of each device
            foreach (LabQuestControl device in MyLabListItems)
            {
                // Done before Clear, because afterwards the controls can no longer be reached
                // through the list.
                device.TheDevice.ResetConnectionArgs();
            }

            MyLabListItems.Clear();
        }

        #endregion

    }
}
