/*
 * Debounces saves: each SettingChanged restarts a Windows Forms timer with the given delay, and
 * the action runs once when the timer finally ticks. Action runs it at once. Exceptions from the
 * action are only logged.
 */
using System;
using System.Windows.Forms;

namespace BulletinBoard
{
    class AutoSave
    {
        Action _action;
        int _saveSettingDelayMilliSec;
        private Timer _timer = new Timer();

        public AutoSave(Action action, int saveSettingDelayMilliSec)
        {
            _action = action;
            _timer.Tick += new EventHandler(timer_Tick);
            _saveSettingDelayMilliSec = saveSettingDelayMilliSec;
        }

        public void Action()
        {
            try
            {
                _action();
            }
            catch (Exception exc)
            {
                MyDebug.WriteLine(exc);
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // Disabling the timer first makes it one-shot, so one save runs per burst of changes.
            // For example, with a 1000 ms delay, changes at 0, 500 and 900 ms give one save near
            // 1900 ms.
            _timer.Enabled = false;
            try
            {
                _action();
            }
            catch (Exception exc)
            {
                MyDebug.WriteLine(exc);
            }
        }

        public void SettingChanged()
        {
            if (_timer.Enabled)
            {
                _timer.Enabled = false;
            }
            _timer.Interval = this._saveSettingDelayMilliSec;
            _timer.Enabled = true;
        }
    }
}
