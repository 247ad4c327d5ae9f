// Stands in for the native SDK's store catalog item: sku, store title and description, and price, read from the game's catalog data file.
public class NimbleBridge_MTXCatalogItem
{
    public enum Type
    {
        CONSUMABLE,
    }

    private readonly string _sku;
    private readonly string _title;
    private readonly string _description;
    private readonly decimal _price;
    private readonly string _priceWithCurrencyAndFormat;

    internal NimbleBridge_MTXCatalogItem(string sku, string title, string description, decimal price, string priceWithCurrencyAndFormat)
    {
        _sku = sku;
        _title = title;
        _description = description;
        _price = price;
        _priceWithCurrencyAndFormat = priceWithCurrencyAndFormat;
    }

    public string GetSku()
    {
        return _sku;
    }

    public string GetTitle()
    {
        return _title;
    }

    public string GetDescription()
    {
        return _description;
    }

    public decimal GetPriceDecimal()
    {
        return _price;
    }

    public string GetPriceWithCurrencyAndFormat()
    {
        return _priceWithCurrencyAndFormat;
    }
}
