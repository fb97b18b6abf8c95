/*
 * Shows one shared password prompt for a locked device. PromptForPassword creates that window, or
 * replaces it when a different device asks. Submit sends the typed password through the
 * controller's ConnectToLabQuest. The connect response must then reach
 * HandleConnectToDeviceResponse, which either dismisses the window on success or clears the box
 * and shows error text. Its bindable properties raise PropertyChanged so the window can follow
 * IsError, IsWorking and the derived IsContinueButtonEnabled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Localization.Resources;
using GarteTro.Models;

namespace GarteTro
{
    // THe window for entering a password
    public partial class PasswordEntry : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Guards the check-and-replace of mInstance in PromptForPassword when calls come from more
        /// than one thread.
        /// </summary>
        private static object threadSync = new object();

        private DORREZOConnectionModel mController;
        public LabQuest mLockedDevice;
        private string _errorText;
        private bool _isError;
        private bool _isValidInput;
        private bool _isWorking;
        /// <summary>
        /// The one open prompt. Dismiss and the Closed handler both set it back to null.
        /// </summary>
        private static PasswordEntry mInstance;

        public string HostName { get { return mLockedDevice.HostName; } }
        public string ErrorText { get { return _errorText; } set { _errorText = value; OnPropertyChanged("ErrorText"); } }
        public bool IsError { get { return _isError; } set { _isError = value; OnPropertyChanged("IsError"); } }
        /// <summary>
        /// Also raises IsContinueButtonEnabled, because that value is computed from this one and
        /// IsWorking.
        /// </summary>
        public bool IsValidInput { get { return _isValidInput; } set { _isValidInput = value; OnPropertyChanged("IsValidInput"); OnPropertyChanged("IsContinueButtonEnabled"); } }

        public bool IsWorking { get { return _isWorking; } set { _isWorking = value; OnPropertyChanged("IsWorking"); OnPropertyChanged("IsContinueButtonEnabled"); } }

        /// <summary>
        /// For example, after Submit sets IsWorking to true, this stays false even with a valid
        /// password until a response clears IsWorking.
        /// </summary>
        public bool IsContinueButtonEnabled { get { return !IsWorking && IsValidInput; } }

        public static PasswordEntry PromptForPassword(DORREZOConnectionModel controller, LabQuest lockedDevice)
        {
            lock(threadSync)
            {
                // Devices are compared by mInternalDeviceID. A call for the same device returns
                // the existing window unchanged, and the controller passed on that call is not
                // used.
                if(mInstance != null && lockedDevice.mInternalDeviceID != mInstance.mLockedDevice.mInternalDeviceID)
                {
                    Dismiss();//Holding up & need to prompt for a new device, so dismiss current window.
                }
                
                if (mInstance == null)
                {
                    mInstance = new PasswordEntry(controller, lockedDevice);
                }
            }
            return mInstance;
        }
        private PasswordEntry(DORREZOConnectionModel controller, LabQuest lockedDevice)
        {
            InitializeComponent();
            mController = controller;
            mLockedDevice = lockedDevice;
            // The window binds to its own properties such as ErrorText and
            // IsContinueButtonEnabled.
            this.DataContext = this;
            PasswordInputTextBox.Focus();
            // Closed any way, as by its title-bar X, the window is let go as Dismiss does, so the
            // next prompt makes a new one.
            Closed += (s, e) => { if (mInstance == this) mInstance = null; };
        }

        private bool Validate()
        {
            // An empty password or one of only whitespace counts as invalid.
            return !String.IsNullOrWhiteSpace(PasswordInputTextBox.Password);
        }

        private static void Dismiss() //Only dismiss if we're a singleton.
        {            
            // The null check lets Dismiss be called again, for example by Escape and then Cancel,
            // without error.
            if (mInstance != null)
            {
                mInstance.Close();
                mInstance = null;
            }
        }

        private void Submit()
        {
            // Clears any earlier error and marks the window busy, which disables continue until
            // the response arrives.
            IsError = false;
            IsWorking = true;
            mController.ConnectToLabQuest(mLockedDevice, true, PasswordInputTextBox.Password);
        }

        public void HandleConnectToDeviceResponse(RenbeNia.ConnectionRespArgs theArgs)
        {
            // Responses for other devices are ignored. Invoke runs the updates on this window's
            // dispatcher thread, because the response may arrive on another thread.
            if (theArgs.DeviceID == mLockedDevice.mInternalDeviceID)
            {
                this.Dispatcher.Invoke(() => 
                {
                    IsWorking = false;

                    if (!theArgs.IsConnected)
                    {
                        IsError = true;
                        // On failure the password is cleared and focus is returned, so the user
                        // can retype at once.
                        PasswordInputTextBox.Password = String.Empty;
                        PasswordInputTextBox.Focus();
                    }
                    else
                    {
                        IsError = false;
                        Dismiss();
                        // Leaves before ErrorText is set, so success changes no error text.
                        return;
                    }
                    ErrorText = GetErrorTextForStatus(theArgs.ConnectionStatusDetail);
                });
            }
        }

        //The error text box can display errors related to connecting & failure to authenticate, these errors should ideally never appear for the end user.        
        private string GetErrorTextForStatus(RenbeNia.EnumStatusFromCore status)
        {
            // AUTHENTICATION_FAILED and BLUETOOTH_CONNECTION_FAILED map to the connecting error.
            // NO_ERROR maps to an empty string. Every other status shows the incorrect-password
            // text.
            switch (status)
            {
                case RenbeNia.EnumStatusFromCore.AUTHENTICATION_FAILED:
                case RenbeNia.EnumStatusFromCore.BLUETOOTH_CONNECTION_FAILED:
                    return Strings.PasswordDialogErrorConnecting;

                case RenbeNia.EnumStatusFromCore.NO_ERROR:
                    return "";

                default:
                    return Strings.PasswordDialogIncorrectPassword;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Return only submits when continue is enabled, so a busy or empty prompt ignores it.
            if (e.Key == Key.Return && IsContinueButtonEnabled)
            {
                Submit();
            }
            if (e.Key == Key.Escape)
            {
                Dismiss();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Dismiss();
        }

        private void EnterButton_Click(object sender, RoutedEventArgs e)
        {
            Submit();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged( string propertyInfo)
        {
            OnPropertyChanged(this, new PropertyChangedEventArgs(propertyInfo) );
        }
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        private void PasswordInputTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Setting IsValidInput also refreshes IsContinueButtonEnabled.
            IsValidInput = Validate();
        }

        private void PasswordInputTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            IsValidInput = Validate();
        }
    }
}
