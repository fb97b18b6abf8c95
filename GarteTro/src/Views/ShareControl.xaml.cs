/*
 * Hosts the share buttons for the ShareModel given as DataContext; each click runs one model
 * action and then raises OnShareComplete.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarteTro.Models;

namespace GarteTro.Views
{
    /// <summary>
    /// Interaction logic for ShareControl.xaml
    /// </summary>
    public partial class ShareControl : UserControl
    {
        #region Private members

        /// <summary>
        /// Reads DataContext on each access, so it follows later DataContext changes; anything
        /// there other than a ShareModel throws on the cast.
        /// </summary>
        private ShareModel mShareModel
        {
            get
            {
                return (ShareModel)DataContext;
            }
        }

        #endregion

        public delegate void ShareCompleteHandler(object sender, EventArgs e);
        public event ShareCompleteHandler OnShareComplete;

        public ShareControl(ShareModel model)
        {
            InitializeComponent();
            DataContext = model;
        }

        private void ShareSave_Click(object sender, MouseButtonEventArgs e)
        {
            mShareModel.Save();
            ShareComplete();
        }

        private void ShareCopy_Click(object sender, MouseButtonEventArgs e)
        {
            mShareModel.Copy();
            ShareComplete();
        }

        private void ShareEmail_Click(object sender, MouseButtonEventArgs e)
        {
            mShareModel.Email();
            ShareComplete();
        }

        private void SharePrint_Click(object sender, MouseButtonEventArgs e)
        {
            mShareModel.Print();
            ShareComplete();
        }

        /// <summary>
        /// Raised after every action, whether it succeeded, failed or was cancelled; Save and Print
        /// return only after their modal dialogs close, while Email returns as soon as the mail
        /// thread has started.
        /// </summary>
        private void ShareComplete()
        {
            if (OnShareComplete != null)
            {
                OnShareComplete(this, new EventArgs());
            }
        }
    }
}
