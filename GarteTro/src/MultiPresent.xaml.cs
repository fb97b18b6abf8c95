using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using GarteTro.Models;
using System.Timers;
using System.Windows.Threading;

namespace GarteTro
{
    public partial class MultiPresent : UserControl, IShareable, IMultiPurposeButtonDelegate
    {
        public event EventHandler OnZoomInInitiated;
        public event EventHandler OnZoomOutInitiated;
        public string PresentViewWindowTitle
        {
            get
            {
                // One device shows its host name. Any other count, including zero, shows the
                // generic heading.
                if(mDataContext.NumBeingPresented == 1)
                {
                    return mDataContext.PresentedDevices.First().HostName;
                }
                else
                {
                    return Localization.Resources.Strings.MultiPresentWindowHeading;
                }
            }
        }
        private MultiPresentViewModel mDataContext
        {
            get { return this.DataContext as MultiPresentViewModel; }
        }

        private LabQuestControl mLastFocusedDevice;

        public MultiPresent()
        {
            InitializeComponent();
            this.DataContextChanged += MultiPresent_DataContextChanged;
        }
        public MultiPresent(MultiPresentViewModel viewModel) : this()
        {
            this.DataContext = viewModel;
        }

        private void MultiPresent_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any DataContext that is not a MultiPresentViewModel, including null, leaves the view
            // unchanged.
            if (mDataContext == null) { return; }

            foreach(LabQuestControl l in mDataContext.PresentedDevices)
            {
                l.OnMyLabGotFocus += HandlePresentedDeviceGotFocus;
                l.MultiPurposeButtonDelegate = this; //Implement this to handle buttons getting clicked in this class of LabQuests.
                
                //In some cases, the device has a width / height explicitly set upon its buttons, ensure that we clear any local values for these specific fields, and program things to bind to the parent container.
                l.ClearValue(FrameworkElement.WidthProperty);
                l.ClearValue(FrameworkElement.HeightProperty);
            }


            SetLayout(MultiPresentGrid, mDataContext.PresentedDevices.Cast<FrameworkElement>().ToList());


            if (mDataContext.PresentedDevices.Count == 1)
            {
                // A lone device is put in the InFacingNoneSelected button state.
                mDataContext.PresentedDevices[0].MultiPurposeButtonState = EnumMultiPurposeButtonStates.InFacingNoneSelected;
            }

            if (mDataContext.PresentedDevices.Count > 0)
            {
                // This constructor starts the timer immediately. After 250 ms the first device's
                // screen gets focus, and the tick stops the timer so it fires only once.
                DispatcherTimer delayFocusTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(250), System.Windows.Threading.DispatcherPriority.Normal, (s, ea) =>
                    {
                        mDataContext.PresentedDevices[0].ScreenBufferImage.Focus();
                        (s as DispatcherTimer).Stop();
                    }, this.Dispatcher);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ReapplyFocus();
        }
        private void HandlePresentedDeviceGotFocus(LabQuestControl device)
        {
            mLastFocusedDevice = device;
        }

        /// <summary>
        /// Focuses only the device that last reported focus. If none has, nothing changes.
        /// </summary>
        public void ReapplyFocus()
        {
            foreach(LabQuestControl l in mDataContext.PresentedDevices)
            {
                if(mLastFocusedDevice != null && mLastFocusedDevice == l)
                {
                    l.ScreenBufferImage.Focus();
                }
            }
        }

        public void MultiPurposeButtonClick(LabQuestControl device, EnumMultiPurposeButtonStates stateWhenClicked)
        {
            //If you disable this, turn off zooming in LabQuestControl!
            HandleZoom(device);
        }


        //Wraps up zooming into one control instead of the LabQuestControl handling zooming in / out.
        public void HandleZoom(LabQuestControl device)
        {
            // With more than one device, a click asks to zoom in on that device. With one device,
            // it asks to zoom out. The device is the sender and the args are null.
            if(mDataContext.NumBeingPresented > 1)
            {
                if (OnZoomInInitiated != null) OnZoomInInitiated(device, null);
            }
            else
            {
                if (OnZoomOutInitiated != null) OnZoomOutInitiated(device, null); //Note, this assumes we have only one device, and it is the one being zoomed out...
            }
        }


        //Since the app is DPI aware, the rendering is accurate - we have to capture the screen as a RenderTargetBitmap at a high dpi size, and then draw it at that same size...
        public BitmapSource TakeSnapshot()
        {
            BitmapSource theBitmap = null;
            try
            {
                // A single device uses its own DeviceBitmap. Several devices are captured together
                // as this whole control at 96 dpi.
                if (mDataContext.PresentedDevices.Count() == 1) //Only take one screenshot if we're presenting a single LabQuest. Otherwise, draw a rectangle around everything we show, but don't rely on the parent container snagging all of the device pixels.
                {
                    theBitmap = (BitmapSource)mDataContext.PresentedDevices.First().DeviceBitmap;
                }
                else 
                {
                    theBitmap = Utilities.CaptureScreen(this, 96, 96); //Sneaky magic number here - this needs to match the renderTargetBitmap as implemented in ShareManager.ProgressReport methods. Ideally perform this snapshot in one place...
                }
            }
            catch (Exception e)
            {
                // A failed capture is only logged, and null is returned.
                System.Console.WriteLine(string.Format("Problem taking screenshot: {0}", e.ToString()));
            }

            // Runs after both success and failure.
            ReapplyFocus(); //Taking a screenshot steals focus, so return focus to whichever device was in focus previously.
            return theBitmap;
        }

        

        private void SetLayout(System.Windows.Controls.Primitives.UniformGrid destinationGrid, List<FrameworkElement> itemsToArrange)
        {
            // Clearing first removes the elements from this grid before they are added again, so
            // none is added twice.
            destinationGrid.Children.Clear();
            // 1 item gives 1x1, 2 items give 1 row by 2 columns, and 3 or more give 2x2. The grid
            // never grows past 2x2.
            destinationGrid.Rows = itemsToArrange.Count > 2 ? 2 : 1;
            destinationGrid.Columns = itemsToArrange.Count > 1 ? 2 : 1;
            foreach (FrameworkElement l in itemsToArrange)
            {
                destinationGrid.Children.Add(l);
            }
        }
    }
}
