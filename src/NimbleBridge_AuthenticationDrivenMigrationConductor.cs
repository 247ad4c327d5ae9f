/*
 * A conductor that can migrate progress between authenticators: it resolves logins, is told of
 * logouts, and resumes migrations left pending.
 */
public abstract class NimbleBridge_AuthenticationDrivenMigrationConductor : NimbleBridge_AuthenticationConductor
{
    public abstract void HandleLogin(NimbleBridge_MigrationLoginResolver resolver);

    public abstract void HandleLogout();

    public abstract void HandlePendingMigration(NimbleBridge_PendingMigrationResolver resolver);
}
