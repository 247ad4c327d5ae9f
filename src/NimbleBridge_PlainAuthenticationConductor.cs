/*
 * A conductor that is only told that a login or a logout happened.
 */
public abstract class NimbleBridge_PlainAuthenticationConductor : NimbleBridge_AuthenticationConductor
{
    public abstract void HandleLogin();

    public abstract void HandleLogout();
}
