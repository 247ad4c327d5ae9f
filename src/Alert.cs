/*
 * A native alert. A callback method, when named, is sent to the object named callbackClass with
 * callbackParam.
 */
public interface Alert
{
	void Show(string title, string text, string callbackClass, string callbackMethod, string callbackParam);
}
