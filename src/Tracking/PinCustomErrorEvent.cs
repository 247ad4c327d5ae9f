using SimpleJSON;

namespace Tracking
{
    /** Custom error event.  No parameter is required.
      */
    public class PinCustomErrorEvent : PinEvent
    {
        public PinCustomErrorEvent() : base("error_custom")
        {
        }
    }
}
