/*
 * Lets a derived view model postpone PropertyChanged reports and run named one-shot timers, using
 * DispatcherTimers that are created lazily and kept in one dictionary. Each timer is keyed by its
 * kind and its name, so scheduling the same property or name again restarts the existing timer
 * instead of adding another. When a timer ticks, it stops itself, decodes its key from its Tag,
 * and then either raises the property change or calls OnDispatchTimerOnce. Disposal and
 * finalization only stop the timers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;

namespace MVVM.ViewModels
{
    /// <summary>
    /// Provide DELAYED notification handling for PropertyChange events
    /// Provide DELAYED events handling (non-property changed)
    /// </summary>
    public abstract class ViewModelEx : ViewModel, IDisposable
    {
        private enum ETimerType { OnPropertyChanged = 1, Custom = 2, }
        /// <summary>
        /// Created on the first StartTimer call; null means nothing was ever scheduled, which every
        /// reader checks. Entries are never removed, so one timer persists per distinct kind and
        /// name.
        /// </summary>
        private Dictionary<string, DispatcherTimer> m_mapTimers = null;
        /// <summary>
        /// Repeated calls within the delay restart the same timer, so a burst of changes to one
        /// property yields a single notification ms after the last call.
        /// </summary>
        protected virtual void OnPropertyChangedDelayed(string propertyName, int ms = 1)
        {
            StartTimer(ETimerType.OnPropertyChanged, propertyName, ms);
        }
        protected override void OnPropertyChanged(string propertyName)
        {
            // Stopping any pending delayed timer first lets an immediate report cancel a queued
            // one for the same property, so no second, later notification follows.
            StopTimer(ETimerType.OnPropertyChanged, propertyName);
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Start custom timer
        /// </summary>
        protected void StartDispatchTimerOnce(string sName, int ms)
        {
            StartTimer(ETimerType.Custom, sName, ms);
        }
        protected void StopDispatchTimer(string sName)
        {
            StopTimer(ETimerType.Custom, sName);
        }
        protected bool IsDispatcherTimerEnabled(string sName)
        {
            DispatcherTimer timer = null;
            string sKey = BuildTimerKey(ETimerType.Custom, sName);
            // False when no map exists, no timer was ever started under this name, or the timer
            // has already fired or been stopped.
            return (m_mapTimers != null && m_mapTimers.TryGetValue(sKey, out timer) && timer.IsEnabled) ;
        }
        protected virtual void OnDispatchTimerOnce(string sName)
        { 
        }

        // KEY <-----> ETimerType + ":" + Tag
        private static string BuildTimerKey(ETimerType eType, string sName)
        {
            // The numeric kind prefix keeps a custom timer and a delayed notification with the
            // same name apart, for example "1:Title" versus "2:Title"; a null name formats as
            // empty, so null and "" share one timer and come back as "".
            return string.Format("{0}:{1}", ((int)eType).ToString(), sName);
        }
        private static bool ParseTimerKey(string sKey, out ETimerType eType, out string sName)
        {
            int index = -1, iType = -1;
            eType = ETimerType.OnPropertyChanged;
            sName = null;
            if (sKey == null) return false;
            index = sKey.IndexOf(':');
            // Rejects keys with no colon (-1) or with an empty type prefix (0).
            if (index <= 0) return false;
            string sType = sKey.Substring(0, index); 
            // Splits at the first colon, so "2:a:b" yields type 2 and name "a:b"; a trailing colon
            // yields an empty name.
            sName = (index + 1 < sKey.Length) ? sKey.Substring(index + 1) : string.Empty;
            if (!int.TryParse(sType, out iType)) return false;
            eType = (ETimerType)(iType);
            return true;
        }
        
        private void StopTimer(ETimerType eType, string sName)
        {
            string sKey = BuildTimerKey(eType, sName);
            DispatcherTimer timer = null;
            if (m_mapTimers != null && m_mapTimers.TryGetValue(sKey, out timer)
                && timer.IsEnabled)
            {
                timer.Stop();
            }                
        }

        private void StartTimer(ETimerType eType, string sName, int ms)
        {
            DispatcherTimer timer = null;
            string sKey = BuildTimerKey(eType, sName);
            if (m_mapTimers != null && m_mapTimers.TryGetValue(sKey, out timer))
            {
                // Stopping before the new interval is set makes the countdown restart from now.
                if (timer.IsEnabled) timer.Stop();
            }
            else
            {
                timer = new DispatcherTimer();
                timer.Tick += new EventHandler(OnTimer);
                // The Tag holds the key so the shared OnTimer handler can tell which kind and name
                // fired.
                timer.Tag = sKey;
                if (m_mapTimers == null) 
                    m_mapTimers = new Dictionary<string, DispatcherTimer>();
                m_mapTimers.Add(sKey, timer);
            }
            // Converts milliseconds to 100 ns ticks, e.g. 250 ms becomes 2,500,000 ticks.
            timer.Interval = new TimeSpan(ms * TimeSpan.TicksPerMillisecond);
            timer.Start();
        }
        private void OnTimer(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            ETimerType eType;
            string sName;

            Debug.Assert(timer != null);
            if (timer != null)
            {
                // Stopping on the first tick makes every timer one-shot; otherwise it would fire
                // again each interval.
                if (timer.IsEnabled) timer.Stop();
                if (ParseTimerKey((string)timer.Tag, out eType, out sName))
                {
                    switch (eType)
                    {
                        // Routed through the overridable OnPropertyChanged, so overrides also see
                        // delayed notifications.
                        case ETimerType.OnPropertyChanged: OnPropertyChanged(sName); break;
                        case ETimerType.Custom: OnDispatchTimerOnce(sName); break;
                    }
                }
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        protected virtual void DisposeHandler()
        {
            if (m_mapTimers != null)
            {
                foreach (KeyValuePair<string, DispatcherTimer> kvp in m_mapTimers)
                {
                    // Timers stay in the map with their Tick handler attached, so a later
                    // StartTimer can still reuse them.
                    if (kvp.Value.IsEnabled) kvp.Value.Stop();
                }
            }
        }
        void IDisposable.Dispose()
        {
            DisposeHandler();
            // DisposeHandler has already run, so the finalizer is skipped.
            System.GC.SuppressFinalize(this);
        }
        ~ViewModelEx()
        {
            DisposeHandler();
        }
    }
}
