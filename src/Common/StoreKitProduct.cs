/*
 * A plain product record; AppStoreKit fills only productIdentifier and formattedPrice.
 */
namespace Common
{
	public class StoreKitProduct
	{
		public string productIdentifier {
			get;
			set;
		}
		
		public string title {
			get;
			set;
		}
		
		public string formattedPrice {
			get;
			set;
		}
		
		public int price {
			get;
			set;
		}
	}
}
