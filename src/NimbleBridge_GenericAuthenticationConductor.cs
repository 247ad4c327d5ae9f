/*
 * A conductor that settles logins and logouts through the resolver the native side hands it.
 */
public abstract class NimbleBridge_GenericAuthenticationConductor : NimbleBridge_AuthenticationConductor
{
    public abstract void HandleLogin(NimbleBridge_GenericLoginResolver resolver);

    public abstract void HandleLogout(NimbleBridge_GenericLogoutResolver resolver);
}
