// One coin pack of the store: its sku suffix and what it gives (GameConstants.CoinpackInfos, updated from Swrve COINPACK<n>).
public class IapResource
{
    /// <summary>
    /// Appended to Iap.kProductPrefix to form the store product id; the constructor stores all
    /// values unchecked.
    /// </summary>
    public string skuSuffix;
    public int coinAmount;
    public string saleBanner;
    public int discount;

    public IapResource(string skuSuffix, int coinAmount, string saleBanner, int discount)
    {
        this.skuSuffix = skuSuffix;
        this.coinAmount = coinAmount;
        this.saleBanner = saleBanner;
        this.discount = discount;
    }
}
