/*
 * Holds the saved settings, meaning the My Lab device list and the main window's placement, in one
 * process-wide instance that loads them through PersistenceProvider on first use. The device list
 * is written to disk at once when it is replaced. Window moves and resizes only update memory and
 * restart a short DispatcherTimer countdown, so a burst of changes ends in a single save. One
 * shared lock object guards creation, every update and every save.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace GarteTro
{
    public class MyLabSettings
    {
        /// <summary>
        /// Guards instance creation as well as each change to the data store and each save of it.
        /// </summary>
        static object threadSync=new object();

        private PersistenceProvider mPersistenceProvider;
        private DORREZODataStore mDataStore;
        private DispatcherTimer mSaveCountdownTimer;
        /// <summary>
        /// Quiet period after the last window move or resize before the store is written.
        /// </summary>
        private const int SAVE_COUNTDOWN_MILLIS = 250;

        #region SINGLETON
        private static MyLabSettings mInstance;
        public static MyLabSettings Instance
        {
            get {
                lock (threadSync)
                {
                    if (mInstance == null)
                    {
                        mInstance = new MyLabSettings();
                    }
                }
                return mInstance; }
        }

        private MyLabSettings()
        {
            mPersistenceProvider = new PersistenceProvider();
            mSaveCountdownTimer = new DispatcherTimer();
            mSaveCountdownTimer.Tick += SaveCountdownTimer_Finished;
            // Load returns null when no writable file was found or the file could not be read;
            // either way a fresh store is built and written at once.
            mDataStore = mPersistenceProvider.Load();
            if (mDataStore == null)
            {
                mDataStore = new DORREZODataStore();
                mDataStore.MyLabList = new List<LabQuest>();
                mDataStore.MainWindowBounds = Utilities.CenterRectInWorkArea(MainWindow.WINDOW_WIDTH, MainWindow.WINDOW_HEIGHT); //use the suggested size for the window. Note that this will be updated when the datastore saves.
                mDataStore.Maximized = false;
                mPersistenceProvider.Save(mDataStore);
            }
        }
        #endregion

        public List<LabQuest> GetMyLab()
        {
            return mDataStore.MyLabList;
        }

        public Rect GetMainWindowBounds()
        {
            return mDataStore.MainWindowBounds;
        }

        public Rect GetMainWindowRestoreBounds()
        {
            return mDataStore.MainWindowRestoreBounds;
        }

        public bool GetMaximized()
        {
            return mDataStore.Maximized;
        }

        public void PersistMyLab(IEnumerable<LabQuest> newList)
        {
            lock (threadSync)
            {
                // The list object is kept and refilled, so references obtained from GetMyLab see
                // the new contents.
                mDataStore.MyLabList.Clear();
                mDataStore.MyLabList.AddRange(newList);
                mPersistenceProvider.Save(mDataStore);
            }
        }

        public void PersistMainWindowLocationChange(double left, double top, WindowState windowState)
        {
            lock (threadSync)
            {
                // Only the position changes here; width and height stay as the last size change
                // left them.
                mDataStore.MainWindowBounds = new Rect(left, top, mDataStore.MainWindowBounds.Width, mDataStore.MainWindowBounds.Height);
                mDataStore.Maximized = windowState == WindowState.Maximized;
                // Each call restarts the countdown, so if moves arrive every 100 ms nothing is
                // saved until 250 ms after the last one.
                resetCountdown();
            }
        }

        public void PersistMainWindowSizeChange(Size newSize, Rect restoreBounds, WindowState windowState)
        {
            lock (threadSync)
            {
                mDataStore.MainWindowBounds.Width = newSize.Width;
                mDataStore.MainWindowBounds.Height = newSize.Height;
                mDataStore.MainWindowRestoreBounds = restoreBounds;
                mDataStore.Maximized = windowState == WindowState.Maximized;
                resetCountdown();
            }
        }

        private void resetCountdown()
        {
            if (mSaveCountdownTimer.IsEnabled)
            {
                mSaveCountdownTimer.Stop();
            }
            mSaveCountdownTimer.Interval = new TimeSpan(0,0,0,0,SAVE_COUNTDOWN_MILLIS);
            mSaveCountdownTimer.Start();

        }
        private void SaveCountdownTimer_Finished(object sender, EventArgs e)
        {
            lock (threadSync)
            {
                mPersistenceProvider.Save(mDataStore);
                // Stopping the timer makes the countdown fire once per burst instead of every 250
                // ms.
                mSaveCountdownTimer.Stop();
            }
        }
    }
}
