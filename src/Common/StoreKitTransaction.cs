/*
 * Carries the iOS-form product id of a completed store purchase.
 */
namespace Common
{
	public class StoreKitTransaction
	{
		public string productIdentifier {
			get;
			set;
		}
	}
}
