/*
 * Records the time of the last event and tells whether a given interval has passed since then,
 * reading the present time through a NowWrapper.
 */
using System;

namespace Endure
{
    public class IntervalCheckerImpl : IntervalChecker
    {
        private NowWrapper nowWrapper;
        private DateTime lastEvent;

        public IntervalCheckerImpl(NowWrapper nowWrapper)
        {
            this.nowWrapper = nowWrapper;
        }

        /// <summary>
        /// True while now is earlier than lastEvent plus interval; before any event is set,
        /// lastEvent is DateTime.MinValue, so this is false.
        /// </summary>
        public bool tooSoon(TimeSpan interval)
        {
            return nowWrapper.get().CompareTo(lastEvent + interval) < 0;
        }

        public void setLastEventTime()
        {
            lastEvent = nowWrapper.get();
        }

        public void setLastEventTime(DateTime customTime)
        {
            lastEvent = customTime;
        }
    }
}
