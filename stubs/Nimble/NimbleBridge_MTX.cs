// Stands in for the native SDK's store (billing) component. The catalog comes from the game's data file data/mtxCatalog.json; every purchase answers unpaid: on the next frame the purchase callback gets a failed transaction whose error says purchases are unavailable.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

public class NimbleBridge_MTX
{
    public const string NOTIFICATION_REFRESH_CATALOG_FINISHED = "nimble.notification.mtx.refreshcatalogfinished";
    private const string CatalogFileName = "mtxCatalog.json";

    private static NimbleBridge_MTX _component = new NimbleBridge_MTX();

    private NimbleBridge_MTXCatalogItem[] _catalogItems;
    private readonly Dictionary<string, NimbleBridge_MTXTransaction> _transactions = new Dictionary<string, NimbleBridge_MTXTransaction>();
    private int _lastTransactionId = 0;

    protected NimbleBridge_MTX()
    {
    }

    public static NimbleBridge_MTX GetComponent()
    {
        return _component;
    }

    /// <summary>
    /// Reloads the catalog and, on the next frame, posts the refresh-finished notification; its user
    /// data holds an "error" entry when the catalog could not be read.
    /// </summary>
    public void RefreshAvailableCatalogItems()
    {
        var userData = new Dictionary<string, object>();
        try
        {
            _catalogItems = LoadCatalog();
        }
        catch (Exception e)
        {
            userData["error"] = e.Message;
        }
        Later(() => NimbleBridge_NotificationCenter.Post(NOTIFICATION_REFRESH_CATALOG_FINISHED, userData));
    }

    public NimbleBridge_MTXCatalogItem[] GetAvailableCatalogItems()
    {
        if (_catalogItems == null)
        {
            try
            {
                _catalogItems = LoadCatalog();
            }
            catch (Exception e)
            {
                PDebug.LogError("Store catalog not available: " + e.Message);
                return new NimbleBridge_MTXCatalogItem[0];
            }
        }
        return _catalogItems;
    }

    /// <summary>
    /// Transactions left unfinished by an earlier run; the stand-in keeps none between runs.
    /// </summary>
    public NimbleBridge_MTXTransaction[] GetRecoveredTransactions()
    {
        return new NimbleBridge_MTXTransaction[0];
    }

    /// <summary>
    /// Accepts the request (no error) and answers on the next frame: a paid transaction goes to the
    /// receipt callback and then the purchase callback, an unpaid one to the purchase callback only.
    /// </summary>
    public NimbleBridge_Error PurchaseItem(string sku, MTXTransactionCallback receiptCallback, MTXTransactionCallback purchaseCallback)
    {
        var transaction = new NimbleBridge_MTXTransaction((++_lastTransactionId).ToString(CultureInfo.InvariantCulture), sku);
        _transactions[transaction.GetTransactionId()] = transaction;
        Later(() =>
        {
            transaction.error = Pay(sku);
            if (transaction.error.IsNull())
            {
                transaction.state = NimbleBridge_MTXTransaction.State.PURCHASED;
                receiptCallback(transaction);
            }
            else
            {
                transaction.state = NimbleBridge_MTXTransaction.State.FAILED;
            }
            purchaseCallback(transaction);
        });
        return new NimbleBridge_Error();
    }

    /// <summary>
    /// The store's answer to a payment: purchases are unavailable here.
    /// </summary>
    protected virtual NimbleBridge_Error Pay(string sku)
    {
        return new NimbleBridge_Error(NimbleBridge_Error.Code.MTX_PURCHASE_UNAVAILABLE, "Purchases are not available on this device.");
    }

    public NimbleBridge_Error ResumeTransaction(string transactionId, MTXTransactionCallback receiptCallback, MTXTransactionCallback purchaseCallback, MTXTransactionCallback itemGrantedCallback, MTXTransactionCallback finalizeCallback)
    {
        NimbleBridge_MTXTransaction transaction;
        if (!_transactions.TryGetValue(transactionId, out transaction))
        {
            return NotFound(transactionId);
        }
        transaction.finalizeCallback = finalizeCallback;
        Later(() => purchaseCallback(transaction));
        return new NimbleBridge_Error();
    }

    public NimbleBridge_Error ItemGranted(string transactionId, NimbleBridge_MTXCatalogItem.Type itemType, MTXTransactionCallback callback)
    {
        NimbleBridge_MTXTransaction transaction;
        if (!_transactions.TryGetValue(transactionId, out transaction))
        {
            return NotFound(transactionId);
        }
        transaction.state = NimbleBridge_MTXTransaction.State.GRANTED;
        Later(() => callback(transaction));
        return new NimbleBridge_Error();
    }

    public NimbleBridge_Error FinalizeTransaction(string transactionId, MTXTransactionCallback callback)
    {
        NimbleBridge_MTXTransaction transaction;
        if (!_transactions.TryGetValue(transactionId, out transaction))
        {
            return NotFound(transactionId);
        }
        _transactions.Remove(transactionId);
        transaction.state = NimbleBridge_MTXTransaction.State.FINALIZED;
        Later(() =>
        {
            callback(transaction);
            if (transaction.finalizeCallback != null)
            {
                transaction.finalizeCallback(transaction);
            }
        });
        return new NimbleBridge_Error();
    }

    private static NimbleBridge_Error NotFound(string transactionId)
    {
        return new NimbleBridge_Error(NimbleBridge_Error.Code.MTX_TRANSACTION_NOT_FOUND, "No transaction " + transactionId + ".");
    }

    private static void Later(Action action)
    {
        NimbleBridge_CallbackHelper.Get().RunOnMainThread(IntPtr.Zero, action);
    }

    /// <summary>
    /// Reads {"items": [{"sku", "title", "description", "price", "priceWithCurrencyAndFormat"}...]} from
    /// the nearest data folder above the working or program directory.
    /// </summary>
    private static NimbleBridge_MTXCatalogItem[] LoadCatalog()
    {
        var items = new List<NimbleBridge_MTXCatalogItem>();
        using (JsonDocument catalog = JsonDocument.Parse(File.ReadAllText(FindCatalogFile())))
        {
            foreach (JsonElement item in catalog.RootElement.GetProperty("items").EnumerateArray())
            {
                items.Add(new NimbleBridge_MTXCatalogItem(
                    item.GetProperty("sku").GetString(),
                    item.GetProperty("title").GetString(),
                    item.GetProperty("description").GetString(),
                    item.GetProperty("price").GetDecimal(),
                    item.GetProperty("priceWithCurrencyAndFormat").GetString()));
            }
        }
        return items.ToArray();
    }

    private static string FindCatalogFile()
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, "data", CatalogFileName);
                if (File.Exists(path))
                {
                    return path;
                }
            }
        }
        throw new FileNotFoundException("data/" + CatalogFileName + " not found");
    }
}
