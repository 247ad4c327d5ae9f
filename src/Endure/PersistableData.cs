namespace Endure
{
    /// <summary>
    /// Data that Endure stores on the server. Each type names the server bucket it is kept in.
    /// </summary>
    public interface PersistableData
    {
        string getServerBucket();
    }
}
