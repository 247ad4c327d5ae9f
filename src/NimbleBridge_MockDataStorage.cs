/// <summary>
/// Has no fields or behavior; only a public parameterless constructor exists.
/// </summary>
public class NimbleBridge_MockDataStorage
{
    public NimbleBridge_MockDataStorage() { }
}
