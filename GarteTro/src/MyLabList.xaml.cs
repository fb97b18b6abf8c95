/*
 * Code-behind for the My Lab list. It mirrors the MyLabListViewModel's item collection into a
 * drag-reorderable panel and scrolls the surrounding ScrollViewer while an item is dragged near
 * its top or bottom edge. When a drag ends it hands the new order back to the view model. Clicking
 * items toggles their highlight, limited to connected devices and to MULTIPRESENT_MAX_NUM at once,
 * and every selection or collection change recomputes the multipurpose button shown on each item.
 * Edit mode blocks selection and shows a trash can on every item instead.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WPFSpark;

namespace GarteTro
{
    public partial class MyLabList : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The owner must set this before any drag starts, because each timer tick reads the
        /// pointer position, height and offset from it.
        /// </summary>
        public ScrollViewer ContainingScrollViewer;
        public delegate void MyLabListChangedHandler();
        /// <summary>
        /// Raised on every change to the item collection, reorders included; OnMyLabListAdded is
        /// raised only for additions made outside a drag rearrangement.
        /// </summary>
        public event MyLabListChangedHandler OnMyLabListChanged;
        public event MyLabListChangedHandler OnMyLabListAdded;

        /// <summary>
        /// Upper bound on highlighted devices, and also the count at which the four-selected icon
        /// is shown.
        /// </summary>
        const int MULTIPRESENT_MAX_NUM = 4;
        /// <summary>
        /// A pointer within this many pixels of the viewer's top or bottom edge makes each tick
        /// scroll by SCROLL_PIXELS_PER_TICK.
        /// </summary>
        private const double SCROLL_OFFSET = 30;
        private const double SCROLL_PIXELS_PER_TICK = 30.0;
        const int SCROLL_INTERVAL = 50;

        DispatcherTimer scrollTimer;
        /// <summary>
        /// True only while the view model applies a drag result, so the collection changes it
        /// causes are not reported as additions.
        /// </summary>
        private bool isRearranging;

        /// <summary>
        /// Null until a MyLabListViewModel is bound; every member except EditMode expects it to be
        /// set.
        /// </summary>
        private MyLabListViewModel mDataContext
        {
            get { return DataContext as MyLabListViewModel; }
        }

        public bool EditMode
        {
            get { return mDataContext != null && mDataContext.EditMode; }
        }

        public MyLabList()
        {
            InitializeComponent();
            DataContextChanged += MyLabList_DataContextChanged;

            // Fires every SCROLL_INTERVAL milliseconds (50), but runs only between drag begin and
            // drag end.
            scrollTimer = new DispatcherTimer(); 
            scrollTimer.Tick += ScrollTimer_tick;
            scrollTimer.Interval = new TimeSpan(0, 0, 0, 0, SCROLL_INTERVAL);
        }

        private void MyLabList_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The list left behind lets go of this control, and the panel's handlers are added
            // once, however often the data context changes.
            MyLabListViewModel oldDataContext = e.OldValue as MyLabListViewModel;
            if (oldDataContext != null)
            {
                oldDataContext.MyLabListItems.CollectionChanged -= MyLabListItems_CollectionChanged;
            }
            MyLabWrapPanel.OnDragEnd -= MyLabWrapPanel_OnDragEnd;
            MyLabWrapPanel.OnDragBegin -= MyLabWrapPanel_OnDragBegin;
            if (mDataContext != null) //Check for non-null because the app may be in the middle of changing the data context.
            {
                MyLabWrapPanel.OnDragEnd += MyLabWrapPanel_OnDragEnd;
                MyLabWrapPanel.OnDragBegin += MyLabWrapPanel_OnDragBegin;
                // The panel draws directly from the view model's collection.
                MyLabWrapPanel.ItemsSource = mDataContext.MyLabListItems;
                mDataContext.MyLabListItems.CollectionChanged += MyLabListItems_CollectionChanged;
            }
        }

        private void ScrollTimer_tick(object sender, EventArgs e)
        {
            Point thePoint = Mouse.GetPosition(ContainingScrollViewer);
            // Nothing scrolls while the pointer is above or below the viewer.
            if (thePoint.Y > ContainingScrollViewer.ActualHeight || thePoint.Y < 0)
            {
                return;
            }

            // Example with ActualHeight 400: Y of 20 scrolls up 30 pixels, Y of 385 (past 370)
            // scrolls down 30, and anything in between leaves the offset alone.
            if (thePoint.Y < SCROLL_OFFSET)
            {
                ContainingScrollViewer.ScrollToVerticalOffset(ContainingScrollViewer.VerticalOffset - SCROLL_PIXELS_PER_TICK);
            }
            if (thePoint.Y > ContainingScrollViewer.ActualHeight - SCROLL_OFFSET) //Go down
            {
                ContainingScrollViewer.ScrollToVerticalOffset(ContainingScrollViewer.VerticalOffset + SCROLL_PIXELS_PER_TICK);
            }
        }

        void MyLabWrapPanel_OnDragBegin(object sender, EventArgs e)
        {
            scrollTimer.Start();
        }

        private void MyLabWrapPanel_OnDragEnd(object sender, FluidDragEndArgs e)
        {
            // A drag that yields no new order only stops the timer.
            if (e.NewlyOrderedElements != null && e.NewlyOrderedElements.Count > 0)
            {
                isRearranging = true; //prevent event from being raised because we just moved stuff around.
                mDataContext.HandleListRearranged(e.NewlyOrderedElements.Cast<LabQuestControl>().ToList());
                isRearranging = false;
            }
            scrollTimer.Stop();
        }

        private void MyLabListItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //THIS METHOD IS CALLED WHEN A NEW ITEM IS ADDED, REMOVED, or MOVED.
            //CollectionChanged also gets called when the items in the ObservableCollection change.
            MyLabWrapPanel.ItemsSource = null;
            // Assigning the collection again after null makes the panel rebuild its children from
            // the collection as it now stands.
            MyLabWrapPanel.ItemsSource = mDataContext.MyLabListItems;
            if (OnMyLabListChanged != null)
            {
                OnMyLabListChanged();
            }
            // Changes that HandleListRearranged causes arrive while isRearranging is true, so they
            // never count as additions.
            if (OnMyLabListAdded != null
                && e.Action == NotifyCollectionChangedAction.Add
                && !isRearranging)
            {
                //This event does not track when an object is simply repositioned within the list
                OnMyLabListAdded();
            }
            // Additions and removals can change which devices have focus, so the icons are
            // refreshed on every collection change.
            UpdateAllDeviceMultipurposeIcons(); 
        }


        public void HandleClickMyLabListItem(object sender, MouseButtonEventArgs e)
        {
            // In edit mode the click is left unhandled and no highlight changes.
            if (mDataContext.EditMode) { return; }
            LabQuestControl theControl = (LabQuestControl)sender;
            if (theControl.Highlighted)
            {
                DeselectMylabItem(theControl);
            }
            else
            {
                TrySelectMylabItem(theControl);
            }
            // Marked handled so the click does not go on to the containing elements.
            e.Handled = true;
        }


        public void SetEditMode(bool isInEditMode)
        {
            mDataContext.EditMode = isInEditMode;
            if (mDataContext.EditMode)
            {
                // Entering edit mode clears every highlight, and the icon refresh inside that call
                // shows the trash can; leaving edit mode recomputes icons from the current
                // highlights.
                DeselectAllDevicesInMyLab();
            }
            else
            {
                UpdateAllDeviceMultipurposeIcons();
            }
        }


        public void DeselectAllDevicesInMyLab()
        {
            foreach (LabQuestControl theDevice in mDataContext.MyLabListItems)
            {
                theDevice.Highlighted = false;
            }
            UpdateAllDeviceMultipurposeIcons();            
        }

        public void DeselectMylabItem(LabQuestControl device)
        {
            device.Highlighted = false;
            UpdateAllDeviceMultipurposeIcons();
        }

        public void TrySelectMylabItem(LabQuestControl device)
        {
            // Selection is silently refused for a device that is not Connected, or once
            // MULTIPRESENT_MAX_NUM devices already have focus.
            if (device.DeviceState == EnumDeviceViewState.Connected &&
                mDataContext.DevicesWithFocus.Count() < MULTIPRESENT_MAX_NUM)
            {
                device.Highlighted = true;
                UpdateAllDeviceMultipurposeIcons();
            }
        }

        public void UpdateAllDeviceMultipurposeIcons()
        {
            //The button state is to be the same for all devices.
            int count = mDataContext.DevicesWithFocus.Count();
            // Every highlighted device shows the same icon, chosen by count: 2 focused devices
            // give OutFacingTwoSelected, 4 or more give OutFacingFourSelected, and 0 or 1 leave
            // OutFacingOneSelected.
            EnumMultiPurposeButtonStates state = EnumMultiPurposeButtonStates.OutFacingOneSelected;
            if (count == 1)
            {
                state = EnumMultiPurposeButtonStates.OutFacingOneSelected;
            }
            else if (count == 2)
            {
                state = EnumMultiPurposeButtonStates.OutFacingTwoSelected;
            }
            else if (count == 3)
            {
                state = EnumMultiPurposeButtonStates.OutFacingThreeSelected;
            }
            else if (count >= MULTIPRESENT_MAX_NUM)
            {
                state = EnumMultiPurposeButtonStates.OutFacingFourSelected;
            }

            foreach (LabQuestControl theDevice in mDataContext.MyLabListItems)
            {
                // Edit mode overrides highlight, so every item shows the trash can.
                if (mDataContext.EditMode)
                {
                    theDevice.MultiPurposeButtonState = EnumMultiPurposeButtonStates.TrashCan; 
                    continue;
                }
                if (theDevice.Highlighted) 
                { 
                    theDevice.MultiPurposeButtonState = state; 
                    continue;
                }
                // Outside edit mode, devices that are not highlighted show no button.
                theDevice.MultiPurposeButtonState = EnumMultiPurposeButtonStates.Hidden;
            }
        }


        #region INPC
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyInfo)
        {
            OnPropertyChanged(this, new PropertyChangedEventArgs(propertyInfo));
        }
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion
    }
}
