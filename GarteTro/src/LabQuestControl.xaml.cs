/*
 * Defines a tile control that shows one remote device's screen bitmap and relays the user's mouse
 * and keyboard input to that device, together with small value structs, list view models,
 * design-time mocks and XAML value converters. LabQuestControl wraps a LabQuest and an
 * ILabQuestInteractionDelegate. It binds to itself and re-raises the device's property-change
 * events as its own. Mouse positions are rescaled from the displayed image size to the device's
 * resize size before ProcessMouseEvent is called. Key presses go through KeyboardClass to
 * ProcessKeyEvent, with modifier keys checked first. MyLabListViewModel exposes MyLabModel's
 * ordered tile list to the panel, and the converters pick the multipurpose button icon and shorten
 * long names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using RenbeNia;
using WPFSpark;
using System.ComponentModel;
using System.Windows.Markup;
using GarteTro.Models;
using GarteTro;
using System.Globalization;
using System.Timers;

namespace GarteTro
{
    /// <summary>
    /// Result of a version check: a status plus the latest version, build and an optional download
    /// URL.
    /// </summary>
    public struct SLatestVersionInfo
    {
        public Models.EnumVersionStatusSW mResultFromCheckingWithLatestVerionFromJalmeza;
        public string mLatestVersion;
        public string mLatestBuild;
        public string mDownloadURL;

        /// <summary>
        /// Chains to the four-argument constructor with a null download URL, so callers without a
        /// link still get every field assigned.
        /// </summary>
        public SLatestVersionInfo(Models.EnumVersionStatusSW theStatus, string theVersion, string theBuild)
            : this(theStatus, theVersion, theBuild, null)
        {
        }

        public SLatestVersionInfo(Models.EnumVersionStatusSW theStatus, string theVersion, string theBuild, string theDownloadURL)
        {
            mResultFromCheckingWithLatestVerionFromJalmeza = theStatus;
            mLatestVersion = theVersion;
            mLatestBuild = theBuild;
            mDownloadURL = theDownloadURL;
        }
    }

    /// <summary>
    /// Carries either a resize of the remote screen or one rectangle of new pixels to draw.
    /// mIsResize tells the consumer which of the two it holds.
    /// </summary>
    public struct SUpdateDeviceData
    {
        public int mDeviceID;
        public byte[] mImageData;
        public int mtargetX;
        public int mtargetY;
        public int mWidth;
        public int mHeight;
        public bool mIsResize;

        /// <summary>
        /// Resize form: there is no image data, the target is (0,0), and mWidth/mHeight hold the
        /// new full screen size rather than an update rectangle. deviceID defaults to 1.
        /// </summary>
        public SUpdateDeviceData(int newWidth, int newHeight, int deviceID = 1)
        {
            mDeviceID = deviceID;
            mImageData = null;
            mtargetX = 0;
            mtargetY = 0;
            mWidth = newWidth;
            mHeight = newHeight;
            mIsResize = true;
        }
        /// <summary>
        /// Update form: theData is drawn at (destX, destY) with the given rectangle size, and
        /// mIsResize is false.
        /// </summary>
        public SUpdateDeviceData(byte[] theData, int destX, int destY, int widthUpdateRect, int heightUpdateRect, int deviceID = 1)
        {
            mDeviceID = deviceID;
            mImageData = theData;
            mtargetX = destX;
            mtargetY = destY;
            mWidth = widthUpdateRect;
            mHeight = heightUpdateRect;
            mIsResize = false;
        }
    }

    /// <summary>
    /// Holds the tiles currently presented together. The collection is observable so that views
    /// bound to it refresh when tiles are added or removed.
    /// </summary>
    public class MultiPresentViewModel
    {
        public System.Collections.ObjectModel.ObservableCollection<LabQuestControl> PresentedDevices;
        public int NumBeingPresented { get { return PresentedDevices.Count; } }

        /// <summary>
        /// Copies the given tiles into a new collection in enumeration order; a null argument
        /// yields an empty collection, so NumBeingPresented is then 0.
        /// </summary>
        public MultiPresentViewModel(IEnumerable<LabQuestControl> presentedDevices)
        {
            PresentedDevices = new System.Collections.ObjectModel.ObservableCollection<LabQuestControl>();

            if (null != presentedDevices)
            {
                foreach(LabQuestControl lqc in presentedDevices)
                {
                    PresentedDevices.Add(lqc);
                }
            }
        }
    }

    public class MockMultiPresent : MultiPresentViewModel
    {
        private static int numDevices =  2;
            
        /// <summary>
        /// Builds a new list on every read, with numDevices (2) freshly constructed mock tiles, so
        /// each MockMultiPresent gets its own tile instances.
        /// </summary>
        private static List<LabQuestControl> mockItems
        {
            get
            {
                List<LabQuestControl> toRet = new List<LabQuestControl>();
                for (int i=0; i<numDevices; i++)
                {
                    toRet.Add(new MockMyLabListItem());
                }
                return toRet;
            }
        }

        public MockMultiPresent() : base(mockItems) {}
    }

    public partial class LabQuestControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The device this tile shows. Most properties below read straight through to it, so it
        /// must be non-null before they are bound.
        /// </summary>
        private LabQuest theDevice;
        bool _mHighlighted = false;

        private EnumMultiPurposeButtonStates _multiPurposeButtonState;

        /// <summary>
        /// Tracks modifier state and maps WPF keys to the key codes that are sent to the device.
        /// </summary>
        KeyboardClass mKeyboard;

        public IMultiPurposeButtonDelegate MultiPurposeButtonDelegate;
        public ILabQuestInteractionDelegate mLabQuestInteractionDelegate;

        #region public properties
        public LabQuest TheDevice { get { return theDevice; } }
        public int DeviceId { get { return theDevice.mInternalDeviceID; } }
        public string HostName { get { return theDevice.HostName; } }
        public int DeviceWidth { get { return theDevice.ResizeWidth; } }
        public int DeviceHeight { get { return theDevice.ResizeHeight; } }
        public EnumDeviceViewState DeviceState { get { return theDevice.DeviceState; } }
        #endregion

        #region bindable backing fields
        /// <summary>
        /// Falls back to the placeholder image whenever the device has no bitmap yet; a new
        /// BitmapImage is created on each such read. The setter stores the value on the device, not
        /// on this control.
        /// </summary>
        public ImageSource DeviceBitmap
        {
            get
            {
                return (theDevice.DeviceBitmap != null) ? theDevice.DeviceBitmap : new BitmapImage(new Uri("/Images/emptyLQ.png", UriKind.RelativeOrAbsolute));
            }
            set { theDevice.DeviceBitmap = value; }
        }

        /// <summary>
        /// True only when the device has a bitmap but its state is not Connected, i.e. a frame
        /// exists yet the device is not currently connected.
        /// </summary>
        public bool ShowDeviceOverlay
        {
            get
            {
                if ((TheDevice.DeviceBitmap != null) && (DeviceState != EnumDeviceViewState.Connected))
                    return true;
                else
                    return false;
            }
        }

        public bool Highlighted
        {
            get { return _mHighlighted; }
            // Raises the notification on every set, even when the value does not change.
            set { _mHighlighted = value; OnPropertyChanged("Highlighted");}
        }

        public event MyLabFocusHandler OnMyLabGotFocus;

        public EnumMultiPurposeButtonStates MultiPurposeButtonState
        {
            get { return _multiPurposeButtonState; }
            set
            {
                // Notifies only on a real change, so bindings are not refreshed by repeated
                // assignments of the same state.
                if (_multiPurposeButtonState != value)
                {
                    _multiPurposeButtonState = value;
                    OnPropertyChanged("MultiPurposeButtonState");
                } 
            }
        }
        #endregion

        /// <summary>
        /// Order matters here: InitializeComponent creates ScreenBufferImage, which
        /// attachMouseHandlers then uses. Input handlers are attached only when a delegate is
        /// given. The mocks pass null, which leaves them display-only, and the handlers below call
        /// the delegate without checking it for null.
        /// </summary>
        public LabQuestControl(LabQuest theDevice, ILabQuestInteractionDelegate labQuestInteractionDelegate)
        {
            InitializeComponent();

            this.theDevice = theDevice;

            // Binding to itself lets the XAML bind directly to DeviceBitmap, Highlighted,
            // MultiPurposeButtonState and the other properties.
            this.DataContext = this;

            //always need to monitor for connection changes
            this.theDevice.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);

            // Created before any key handler can run, because HandleKeyEvent and
            // SendModifierKeyEventIfNeeded use it on every key event.
            mKeyboard = new KeyboardClass();

            // Assigned to the field directly, so no change notification is raised during
            // construction.
            _multiPurposeButtonState = EnumMultiPurposeButtonStates.OutFacingNoneSelected;
            mLabQuestInteractionDelegate = labQuestInteractionDelegate;
            if (null != mLabQuestInteractionDelegate)
            {
                attachMouseHandlers();
                attachKeyboardHandlers();
            }
        }

        /// <summary>
        /// The clone shares the same LabQuest and delegate. It subscribes to the device separately,
        /// so both tiles receive its change events.
        /// </summary>
        public LabQuestControl(LabQuestControl itemToClone) : this(itemToClone.TheDevice, itemToClone.mLabQuestInteractionDelegate) {}

        void attachMouseHandlers()
        {
            //only capturing mouse events and do not actually need a physical component under the mouse (like a button entirely covering the surface under it
            //  so just attaching click handlers here in MyLab vs using on button click handlers
            MouseDown += (object s, MouseButtonEventArgs a) =>
                         {
                             // Clicking anywhere on the tile moves focus to the screen image. Key
                             // events raised there bubble up to this control's KeyDown/KeyUp
                             // handlers.
                             if (null != ScreenBufferImage)
                             {
                                 ScreenBufferImage.Focus();
                             }
                         };
            
            // Both button-down handlers and the shared up handler are attached to the image, so
            // the coordinates are measured against the image that GetTranslatedPositionCoordinates
            // casts the source to.
            ScreenBufferImage.MouseLeftButtonDown += LeftMouseButton_Down;
            ScreenBufferImage.MouseRightButtonDown += RightMouseButton_Down;

            ScreenBufferImage.MouseLeftButtonUp += MouseButton_Up;
            ScreenBufferImage.MouseRightButtonUp += MouseButton_Up;

            //for edgecase where the mouse is "pressed" when moving into this window. Happens when stopping a drag event by moving off.
            ScreenBufferImage.MouseMove += Mouse_Move;

            ScreenBufferImage.MouseLeave += Mouse_Leave;
        }

        void attachKeyboardHandlers()
        {
            KeyDown += new KeyEventHandler(Key_Down);
            KeyUp += new KeyEventHandler(Key_Up);
        }

        #region mouse handlers
        /// <summary>
        /// Forwards a left press to the device at the translated position.
        /// </summary>
        void LeftMouseButton_Down(object sender, MouseButtonEventArgs eArgs) { mouseButton(EnumButtonMask.LeftBtnDown, eArgs); }

        void MouseButton_Up(object sender, MouseButtonEventArgs eArgs)
        {
            mouseButton(EnumButtonMask.BtnUp, eArgs);
            // Manually performed (Instead of OnFocus handler) to correctly indicate keyboard focused device after, after clicking MultiplePressButton
            Keyboard.Focus(ScreenBufferImage);
        }

        void RightMouseButton_Down(object sender, MouseButtonEventArgs eArgs) { mouseButton(EnumButtonMask.RightBtnDown, eArgs); }
        /// <summary>
        /// Sends a button-up at (0,0) about 200 ms after the pointer leaves, so the device does not
        /// keep a button held. System.Timers.Timer raises Elapsed on a thread-pool thread, not the
        /// UI thread.
        /// </summary>
        void Mouse_Leave(object sender, MouseEventArgs eArgs)
        {
            System.Timers.Timer t = new System.Timers.Timer(200);
            
            t.Elapsed += new ElapsedEventHandler((object o, ElapsedEventArgs args) =>
                                                             {
                                                                 //because stamping commands are prototyped into the same ILabQuestInteractionDelegate.ProcessMouseEvent, the client can see the (0,0)
                                                                 //  coordinate and cancel any pending stamps (rudimenatary MultipleEventPresented logic, as the called in the Server App still has stamping logic)
                                                                 mLabQuestInteractionDelegate.ProcessMouseEvent(theDevice.mInternalDeviceID, (int)EnumButtonMask.BtnUp, 0, 0);
                                                             });
            t.Enabled = true;
            // With AutoReset false the timer fires once instead of every 200 ms.
            t.AutoReset = false;


        }
        /// <summary>
        /// Rebuilds the button mask from the live button states, so a move with the left button
        /// held reports a drag. This also covers a button already pressed when the pointer entered.
        /// </summary>
        void Mouse_Move(object sender, MouseEventArgs eArgs)
        {
            EnumButtonMask button = EnumButtonMask.BtnUp;
            if (eArgs.LeftButton == MouseButtonState.Pressed)
                button |= EnumButtonMask.LeftBtnDown;
            if (eArgs.RightButton == MouseButtonState.Pressed)
                button |= EnumButtonMask.RightBtnDown;
            mouseButton(button, eArgs);
        }

        /// <summary>
        /// Shared by all mouse handlers: it rescales the position and passes the device id, the
        /// mask as an int, and the coordinates to the delegate.
        /// </summary>
        void mouseButton(EnumButtonMask buttonMask, MouseEventArgs eArgs)
        {
            if (null != theDevice)
            {
                // computing a translated scaled coordinate to deal with the fact that the source device may have been resized to fit size Limitations on Bitmap (255x255)
                Point syncCoordinates = GetTranslatedPositionCoordinates(eArgs);
                mLabQuestInteractionDelegate.ProcessMouseEvent(theDevice.mInternalDeviceID, (int)buttonMask, syncCoordinates.X, syncCoordinates.Y);
            }
        }

        /// <summary>
        /// Scales the click position from the image's on-screen size to the device's resize size.
        /// For example, an image 400 wide with ResizeWidth 320 maps X=200 to 200*320/400 = 160.
        /// When either resize dimension is 0, the raw image-relative position is returned
        /// unchanged.
        /// </summary>
        private Point GetTranslatedPositionCoordinates(MouseEventArgs eArgs)
        {
            Image i = (Image)eArgs.Source;
            Point clickedLocation = eArgs.GetPosition(i);
            Point normalizedClickedLocation = clickedLocation;

            if ((null != theDevice) && theDevice.ResizeWidth != 0 && theDevice.ResizeHeight != 0)
            {
                normalizedClickedLocation.X = (clickedLocation.X * theDevice.ResizeWidth) / i.ActualWidth;
                normalizedClickedLocation.Y = (clickedLocation.Y * theDevice.ResizeHeight) / i.ActualHeight;
            }
            return normalizedClickedLocation;
        }
        #endregion

        #region Keyboard handlers
        void Key_Down(object sender, KeyEventArgs eArgs) { HandleKeyEvent(sender, eArgs, true); }
        void Key_Up(object sender, KeyEventArgs eArgs) { HandleKeyEvent(sender, eArgs, false); }
        /// <summary>
        /// Modifier keys are handled first and end processing. Other keys are sent only if
        /// KeyboardClass can map them to a code.
        /// </summary>
        void HandleKeyEvent(object sender, KeyEventArgs eArgs, bool isKeyDown)
        {
            if (null != theDevice)
            {
                //check and send modifier events first, as they are a special case, when held down the up/down keystate change is not sent
                if (false == SendModifierKeyEventIfNeeded(theDevice.mInternalDeviceID, eArgs, isKeyDown))
                {
                    int keysym;
                    bool handled;
                    if (mKeyboard.GetUnicodeChar(eArgs.Key, out keysym, out handled))
                    {
                        // An auto-repeated key-down is sent as an up then a down, so the device
                        // sees a separate press for each repeat instead of one long hold.
                        if (eArgs.IsRepeat && isKeyDown)
                        {
                            mLabQuestInteractionDelegate.ProcessKeyEvent(theDevice.mInternalDeviceID, keysym, false);
                        }
                        mLabQuestInteractionDelegate.ProcessKeyEvent(theDevice.mInternalDeviceID, keysym, isKeyDown);

                        // Only keys that KeyboardClass reports as handled stop WPF routing; the
                        // others continue to other handlers even though they were also sent.
                        if (handled)
                        {
                            eArgs.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the updated modifier mask equals exactly one of Shift, Ctrl or
        /// Alt. In that case it sends the matching left-side code with the current up/down state.
        /// Any other mask returns false, and the caller then treats the key as an ordinary key.
        /// </summary>
        bool SendModifierKeyEventIfNeeded(int presentedDeviceID, KeyEventArgs eArgs, bool isKeyDown)
        {
            const int X11LSHIFT = (int)EnumModifierKey.XK_Shift_L;
            const int X11LCTRL = (int)EnumModifierKey.XK_Control_L;
            const int X11LALT = (int)EnumModifierKey.XK_Alt_L;

            bool handled = true;
            EnumModifierKeyMask modifierKeyMask = mKeyboard.UpdateModifierStateGivenEvent(eArgs.KeyboardDevice, isKeyDown);
            if (modifierKeyMask == EnumModifierKeyMask.ShiftModifier)
            {
                //using left shift as an arbitrary key to represent shift generally; may not be the exact key that was pressed but would result in the desired behavior
                mLabQuestInteractionDelegate.ProcessKeyEvent(presentedDeviceID, X11LSHIFT, isKeyDown);
            }
            else if (modifierKeyMask == EnumModifierKeyMask.CtrlModifier)
            {
                //using left ctrl as an arbitrary key to represent ctrl generally; may not be the exact key that was pressed but would result in the desired behavior
                mLabQuestInteractionDelegate.ProcessKeyEvent(presentedDeviceID, X11LCTRL, isKeyDown);
            }
            else if (modifierKeyMask == EnumModifierKeyMask.AltModifier)
            {
                //using left alt as an arbitrary key to represent alt generally; may not be the exact key that was pressed but would result in the desired behavior
                mLabQuestInteractionDelegate.ProcessKeyEvent(presentedDeviceID, X11LALT, isKeyDown);
            }
            else
            {
                handled = false;
            }

            return handled;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Raises OnMyLabGotFocus with this tile, letting listeners track which tile has keyboard
        /// focus.
        /// </summary>
        void MyLabListItem_GotFocus(object sender, RoutedEventArgs e)
        {
            //need this for tab navigaton support (as opposed to using our own mProtoDevicesWithInputFocus property)
            if (OnMyLabGotFocus != null)
                OnMyLabGotFocus(this);
        }

        private void MultipurposeButton_MouseMove(object sender, MouseEventArgs e)
        {
        }
        #endregion

        #region Standard UX/Util Methods
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for one of this control's own properties.
        /// </summary>
        private void OnPropertyChanged(string propertyInfo)
        {
            OnPropertyChanged(this, new PropertyChangedEventArgs(propertyInfo));
        }

        /// <summary>
        /// Also serves as the handler for the device's PropertyChanged. It re-raises the device's
        /// event arguments with this control as sender, so a change to a device property reaches
        /// bindings to the same-named property here.
        /// </summary>
        private void OnPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, e);
            }
        }
        #endregion
        #region auto-generated method overrides
        /// <summary>
        /// Handles the MouseUp event on the multipurposeButton control.
        /// </summary>
        private void MultipurposeButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            //Various options, but mutually exclusive
            if (null != MultiPurposeButtonDelegate)
            {
                // The delegate receives the current state, so the same click can mean expand,
                // collapse or delete depending on the icon shown.
                MultiPurposeButtonDelegate.MultiPurposeButtonClick(this, MultiPurposeButtonState);
            }
            // The click ends here, so the tile's own MouseUp handlers do not act on it as well.
            e.Handled = true;
        }

        #endregion
    }

    /// <summary>
    /// Design-time tile with no interaction delegate, so it attaches no mouse or keyboard handlers.
    /// </summary>
    public class MockMyLabListItem : LabQuestControl
    {
        /// <summary>
        /// Static, so every mock tile shares this one LabQuest instance and sees any change made to
        /// it through another mock.
        /// </summary>
        private static LabQuest mockDeviceParams = new LabQuest(1, "MockLabQuest1", "5900", false, "192.168.1.1");

        public MockMyLabListItem() : base(mockDeviceParams, null)
        {
            BitmapImage mockBitmap = new BitmapImage(new Uri("/Images/emptyLQ.png", UriKind.RelativeOrAbsolute));
            // Writes through to the shared mock device's bitmap.
            DeviceBitmap = mockBitmap;
        }
    }

    /// <summary>
    /// View model for the tile list. Item storage and ordering live in MyLabModel, and this class
    /// forwards edits to it.
    /// </summary>
    public class MyLabListViewModel : INotifyPropertyChanged
    {
        private Models.MyLabModel mModel;

        /// <summary>
        /// Outside edit mode the discovery panel width is split evenly between left and right
        /// margins. In edit mode the full width goes on the left, leaving room for the discovery
        /// panel.
        /// </summary>
        public static Thickness MYLAB_SIDE_MARGIN_NO_EDITMODE = new Thickness(MainWindow.DISCOVERY_LIST_PANEL_WIDTH / 2, 10, ((MainWindow.DISCOVERY_LIST_PANEL_WIDTH / 2)), 0);
        public static Thickness MYLAB_SIDE_MARGIN_IN_EDITMODE = new Thickness(MainWindow.DISCOVERY_LIST_PANEL_WIDTH, 10, 0, 0);
        public static Thickness ZERO_MARGIN = new Thickness(0,0, 0,0);
        
        public ObservableCollection<LabQuestControl> MyLabListItems
        {
            get { return mModel.MyLabListItems;  }
        }

        public IEnumerable<LabQuestControl> DevicesWithFocus
        {
            get { return mModel.DevicesWithFocus; }
        }

        bool _editMode = false;

        /// <summary>
        /// The notification is raised on every set, even when the value is unchanged, so bound
        /// views refresh on each assignment.
        /// </summary>
        public bool EditMode
        {
            get { return _editMode; }
            set
            {
                if (_editMode != value)
                {
                    _editMode = value;
                }
                OnPropertyChanged("EditMode");
            }
        }

        public MyLabListViewModel(Models.MyLabModel model)
        {
            mModel = model;
        }

        /// <summary>
        /// Replaces the model's list with the tiles in their new order. A null or empty sequence is
        /// ignored, so the list is never cleared by an empty rearrangement.
        /// </summary>
        public void HandleListRearranged(IEnumerable<LabQuestControl> newlyOrderedItems)
        {
            if ((null != newlyOrderedItems) && newlyOrderedItems.Any())
            {
                mModel.MyLabListItems.Clear();
                mModel.AddItemsToMyLab(newlyOrderedItems.ToList());
            }
        }

        /// <summary>
        /// Removal by device id goes through the model so its list and focus set stay in step.
        /// </summary>
        public void RemoveItem(int deviceId)
        {
            mModel.RemoveItemFromMyLab(deviceId);
        }

        public void RemoveAllItems()
        {
            mModel.RemoveAllItemsFromMyLab();
        }

        #region Standard UX/Util Methods
        //To enable binding to this viewmodel
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with this view model as sender.
        /// </summary>
        private void OnPropertyChanged(string propertyInfo)
        {
            OnPropertyChanged(this, new PropertyChangedEventArgs(propertyInfo));
        }

        private void OnPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, e);
            }
        }
        #endregion
    }

    public class MockMyLabListViewModel
    {
        public System.Collections.ObjectModel.ObservableCollection<LabQuestControl> MyLabListItems;

        public IEnumerable<LabQuestControl> DevicesWithFocus
        {
            get { return MyLabListItems; }
        }

        public MockMyLabListViewModel()
        {
            MyLabListItems = new System.Collections.ObjectModel.ObservableCollection<LabQuestControl>();
            for (int i = 0; i < 5; i++)
            {
                MockMyLabListItem mockItem = new MockMyLabListItem();
                MyLabListItems.Add(mockItem);
            }
        }
     }


    // DORREZOMyLab Adapter Classes - subclassing generic panel with non generic behavior, etc to make discoverable in xaml through reflection
    public class DORREZOMyLabWrapPanelView : DORREZOMyLabWrapPanel<LabQuestControl>
    {
        /// <summary>
        /// Non-generic subclass so the generic wrap panel can be named in XAML.
        /// </summary>
        public DORREZOMyLabWrapPanelView() : base()
        {
        }
    }

    public class DORREZOMyLabMouseDragBehaviorView : DORREZOMyLabMouseDragBehavior<LabQuestControl>
    {
        /// <summary>
        /// Non-generic subclass so the generic drag behavior can be named in XAML.
        /// </summary>
        public DORREZOMyLabMouseDragBehaviorView() : base() { }
    }
    // End Adapter Classes

    [System.Windows.Data.ValueConversion(typeof(EnumMultiPurposeButtonStates), typeof(BitmapImage))]
    public class MultipurposeButtonIconConverter : IValueConverter
    {
        /// <summary>
        /// Maps each button state to its icon. A null value, or a state not in the switch, yields
        /// null, so no image is shown.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                var state = (EnumMultiPurposeButtonStates)value;

                switch (state)
                {
                    case EnumMultiPurposeButtonStates.OutFacingNoneSelected:
                        return new BitmapImage(new Uri("/Images/expand.png", UriKind.Relative));
                    case EnumMultiPurposeButtonStates.OutFacingOneSelected:
                        return new BitmapImage(new Uri("/Images/expand-1.png", UriKind.Relative));
                    case EnumMultiPurposeButtonStates.OutFacingTwoSelected:
                        return new BitmapImage(new Uri("/Images/expand-2.png", UriKind.Relative));
                    case EnumMultiPurposeButtonStates.OutFacingThreeSelected:
						return new BitmapImage(new Uri("/Images/expand-3.png", UriKind.Relative));
                    case EnumMultiPurposeButtonStates.OutFacingFourSelected:
						return new BitmapImage(new Uri("/Images/expand-4.png", UriKind.Relative));
                    case EnumMultiPurposeButtonStates.InFacingNoneSelected:
                        return new BitmapImage(new Uri("/Images/collapse.png", UriKind.Relative));
                    case EnumMultiPurposeButtonStates.TrashCan:
                        return new BitmapImage(new Uri("/Images/trash-dark.png", UriKind.Relative));
                }
            }

            return null;
        }

        /// <summary>
        /// The binding is one-way only; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    //Truncates strings kind of like how ECMAScript's truncate function works.
    [ValueConversion(typeof(string), typeof(string))]
    public class StringTruncateMiddleConverter : IValueConverter
    {
        /// <summary>
        /// Keeps the start and the last 3 characters with "..." between them, so the result is
        /// exactly maxLengthToDisplay long. Example: a 20-character name with the default 15 gives
        /// 9 leading characters, "...", then the last 3 = 15. A string parameter replaces the
        /// default limit, and a null value returns null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int maxLengthToDisplay = 15;  // defaults to show 15 letters (12 chars for leading and trailing characters  + 3 ellipsis characters)
            string displayString = null;

            if (parameter != null && parameter is string)
            {
                int.TryParse((string)parameter, out maxLengthToDisplay);
            }

            if (value != null)
            {
                string stringToDisplay = (string)value;
                if (stringToDisplay.Length <= maxLengthToDisplay)
                {

                    displayString = stringToDisplay;
                }
                else
                {
                    // Subtracting 6 reserves 3 characters for the ellipsis and 3 for the trailing
                    // part.
                    int leadingChars = maxLengthToDisplay - 6;
                    string trailingChars = stringToDisplay.Substring(stringToDisplay.Length - 3);
                    displayString = stringToDisplay.Substring(0, leadingChars) + "..." + trailingChars;
                }
            }

            return displayString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
