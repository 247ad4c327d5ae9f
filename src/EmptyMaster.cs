/// <summary>
/// A MasterPower subclass that adds nothing, keeping only inherited behaviour.
/// </summary>
public class EmptyMaster : MasterPower
{
}
