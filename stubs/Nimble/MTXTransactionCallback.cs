// Stands in for the native SDK's store callback: it receives the transaction a store step finished.
public delegate void MTXTransactionCallback(NimbleBridge_MTXTransaction transaction);
