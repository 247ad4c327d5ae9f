// Stands in for the native SDK's store transaction: its id, the sku bought, its state and its error (a no-error object when it succeeded).
public class NimbleBridge_MTXTransaction
{
    public enum State
    {
        PURCHASING,
        PURCHASED,
        FAILED,
        GRANTED,
        FINALIZED,
    }

    private readonly string _transactionId;
    private readonly string _itemSku;
    internal State state = State.PURCHASING;
    internal NimbleBridge_Error error = new NimbleBridge_Error();
    internal MTXTransactionCallback finalizeCallback;

    internal NimbleBridge_MTXTransaction(string transactionId, string itemSku)
    {
        _transactionId = transactionId;
        _itemSku = itemSku;
    }

    public string GetTransactionId()
    {
        return _transactionId;
    }

    public string GetItemSku()
    {
        return _itemSku;
    }

    public State GetTransactionState()
    {
        return state;
    }

    public NimbleBridge_Error GetError()
    {
        return error;
    }
}
