/*
 * Records the last event's time and reports whether an interval has not yet passed since then.
 */
using System;

namespace Endure
{
    public interface IntervalChecker
    {
        bool tooSoon(TimeSpan interval);

        void setLastEventTime();

        void setLastEventTime(DateTime customTime);
    }
}
