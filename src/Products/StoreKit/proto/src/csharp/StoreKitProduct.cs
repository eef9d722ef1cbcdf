/*
 * Plain data holder for App Store product details, with prices stored as strings, one raw and one
 * formatted for display.
 */
namespace Prime31
{
    public class StoreKitProduct
    {
        public string productIdentifier;
        public string formattedPrice;
        public string price;
        public string title;
        public string description;
        public string countryCode;
        public string currencyCode;
    }

}
