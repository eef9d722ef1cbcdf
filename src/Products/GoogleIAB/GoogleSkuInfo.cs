/*
 * Plain data holder for Google Play product details, with every field, the price in micros
 * included, stored as a string.
 */
namespace Prime31
{
	public class GoogleSkuInfo
	{
		public string productId;
		public string price;
		public string title;
		public string description;
		public string priceAmountMicros;
		public string priceCurrencyCode;
	}
}
