using UnityEngine.Purchasing;

namespace Playground.Extension
{
	public interface IBankListener
	{
		void OnBankInitialized();
		void OnBankInitializeFailed(InitializationFailureReason reason);
		void OnBankPurchase(Product product);
		void OnBankPurchaseFailed(Product product, PurchaseFailureReason reason);
		void OnBankPurchaseDeferred(Product product);
		void OnBankTransactionsRestored(bool success);
	}

	/// <summary>
	/// A currency pack of the bank tuning: the amount it credits and its description.
	/// </summary>
	public class ProductInfo
	{
		public int amount;
		public string description;

		public ProductInfo(int amount, string description)
		{
			this.amount = amount;
			this.description = description;
		}
	}
}
