/*
 * A tracker the game registers with the tracking service through NimbleBridge_Tracker.
 */
public interface INimbleTracker
{
}
