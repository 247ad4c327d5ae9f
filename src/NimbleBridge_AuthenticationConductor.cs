/*
 * Base of the game's authentication conductors, which decide what happens when an authenticator logs
 * in or out. NimbleBridge_Identity.SetAuthenticationConductor accepts the plain, generic and
 * authentication-driven migration kinds and routes the native events to their handlers.
 */
public abstract class NimbleBridge_AuthenticationConductor
{
}
