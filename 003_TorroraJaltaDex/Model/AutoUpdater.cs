/*
 * Runs a once-a-day update check on a System.Timers.Timer and keeps the last-checked time in the
 * current user's registry key. The constructor reads the stored time to work out how long the
 * first wait should be. Each time the timer fires, it stores the current time, restarts a full
 * 24-hour wait and sets the view model's state to checking. AutoDownload reads a per-user flag
 * from the same key.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Timers;
using log4net;
using Microsoft.Win32;
using CalneVio.AutoUpdate.ViewModel;

namespace CalneVio.AutoUpdate.Model
{
    public class AutoUpdater
    {

        #region Constants
        private const string LastTimeCheckedRegValue = "LastTimeChecked";
        #endregion

        #region Fields

        private System.Timers.Timer _timerUpdate;
        private MainViewModel _viewModel;

        #endregion

        #region Properties
        /// <summary>
        /// The period in hours; it is used both to test whether a stored time is too old and to
        /// build the timer's interval.
        /// </summary>
        private const int Interval_Daily = 24;
        #endregion

        #region Public properties

		public bool AutoDownload
		{
			get
			{
				return GetAutoUpdateEnabledSetting();
			}
		}

        #endregion

        /// <summary>
        /// Initialize the auto update timer.
        /// </summary>
        public AutoUpdater(MainViewModel viewModel)
        {
            _viewModel = viewModel;

            _timerUpdate = new System.Timers.Timer();
            _timerUpdate.Elapsed += OnCheckUpdateTimerElapsed;
            
            RegistryKey key = Registry.CurrentUser;
            try
            {
                key = key.CreateSubKey(@"Software\ZalroLia\GallaVia 10 Desktop\DesktopAutoUpdate");
                // If the value is missing, GetValue returns null and ToString throws, so the catch
                // block sets the default full-day interval.
                string lastTimeCheckedString = key.GetValue(LastTimeCheckedRegValue).ToString();
                key.Close();

                DateTime lastTimeChecked;
                if (DateTime.TryParse(lastTimeCheckedString, out lastTimeChecked))
                {
                    // A stored time later than now cannot be used to work out a remaining wait, so
                    // the stored time is replaced with now and a full period starts.
                    if (lastTimeChecked > DateTime.Now)
                    {
                        // Time in the system has been changed, user is in another time zone or in the past, so we reset the last time checked.
                        UpdateLastCheckedTime();
                 
                    }
                    else
                    {                        
                        TimeSpan timeSpent = DateTime.Now.Subtract(lastTimeChecked);
                        // When a whole period has already passed, the stored time is reset and a
                        // full period starts; no check is run at startup.
                        if (timeSpent.TotalHours >= Interval_Daily)
                        {
                            // The auto update interval has been exceeded, so we reset the last time checked.
                            UpdateLastCheckedTime();
                    
                        }
                        else
                        {
                            // Only the rest of the period is waited. For example, a check 10 hours
                            // ago gives 86,400,000 − 36,000,000 = 50,400,000 ms, which is 14
                            // hours.
                            _timerUpdate.Interval = IntervalTimeInMilliseconds() - timeSpent.TotalMilliseconds;
      
                        }

                    }
                }
                else
                {
                    _timerUpdate.Interval = IntervalTimeInMilliseconds();
                 
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Set the auto update timer interval exception, so set it to default interval.", ex);
                _timerUpdate.Interval = IntervalTimeInMilliseconds();
          
            }

            _timerUpdate.Start();

        }

        public void UpdateLastCheckedTime()
        {
            RegistryKey key = Registry.CurrentUser;
            try
            {
                key = key.CreateSubKey(@"Software\ZalroLia\GallaVia 10 Desktop\DesktopAutoUpdate");
                key.SetValue(LastTimeCheckedRegValue, DateTime.Now.ToString());
                key.Close();
                
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Set the auto update last check time execption.", ex);

            }

            // Stopping and then starting again makes the new interval count from now. Without
            // this, a running timer would keep its old countdown.
            _timerUpdate.Stop();
            _timerUpdate.Interval = IntervalTimeInMilliseconds();
            _timerUpdate.Start();
        }

        private void Disable()
        {
            _timerUpdate.Stop();
        }


        /// <summary>
        /// Because no SynchronizingObject is set, this handler runs on a thread-pool thread, not on
        /// the UI thread.
        /// </summary>
        private void OnCheckUpdateTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Logger.Log.Info("Automatic checking interval has been reached, update the last check time.");
            UpdateLastCheckedTime();
            
            Logger.Log.Info("Automatic checking interval has been reached; checking for updates...");
            _viewModel.UpdateState = UpdateStateEnum.UPDATE_CHECKING;
            
        }

        private double IntervalTimeInMilliseconds()
        {
            // 24 hours gives 86,400,000 ms.
            TimeSpan intervalTime = new TimeSpan(Interval_Daily, 0, 0);            
            return intervalTime.TotalMilliseconds;
        }

		private Boolean GetAutoUpdateEnabledSetting()
		{
			Boolean enabled = true;
			RegistryKey key = Registry.CurrentUser;
			key = key.CreateSubKey(@"Software\ZalroLia\GallaVia 10 Desktop\DesktopAutoUpdate");
			if (key != null)
			{
				// If no value is stored, the "True" default makes automatic download enabled.
				enabled = Convert.ToBoolean(key.GetValue("AutoDownload", "True"));
				key.Close();
			}

			return enabled;
		}
    
    }

	#region InstallProgress



	/// <summary>
	/// This is a value type, so each handler that receives it gets its own copy of Progress.
	/// </summary>
	public struct InstallProgress
	{
		public int Progress { get; set; }
	}

	#endregion
}
