using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Purchasing;

using MsgPack;

using Playground.App;


namespace Playground.Extension
{
	/*******************
	 * Bank and Purchasing implementation
	 ******************/
	public class Bank : IStoreListener
	{
		/// <summary>
		/// Created on first read of Instance, which Initialize does before it passes mInstance to
		/// UnityPurchasing, so that argument is never null.
		/// </summary>
		private static Bank mInstance = null;
		public IStoreController mStoreController = null;
		IExtensionProvider mStoreExtensionProvider = null;
		public Dictionary<string,ProductInfo> pgProductInfos = new Dictionary<string,ProductInfo>();
		private IBankListener mListener;
		/// <summary>
		/// Maps a store transaction ID to the delay its next retry will use. An entry is removed
		/// only when the server accepts that transaction.
		/// </summary>
		private Dictionary <string,float> failedPurchases = new Dictionary<string, float>();
		/// <summary>
		/// Delays per retry run 3, 3, 6, 12, 24, 45, 45… because each retry uses the stored value
		/// and then stores min(45, value * 2). No retry count is kept.
		/// </summary>
		private float delayBase = 3f;
		private float delayMax = 45f;
		private float delayScalar = 2f;

		// Singletons
		public static Bank Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new Bank();
				}
				return mInstance;
			}
		}

		public ProductCollection products
		{
			// Null until OnInitialized has stored both the controller and the extension provider.
			get { return IsInitialized() ? mInstance.mStoreController.products : null; }
		}

		public static bool IsInitialized()
		{
			return mInstance != null && mInstance.mStoreController != null && mInstance.mStoreExtensionProvider != null;
		}
		
		/**
		 * Initialize the store
		 * @param builder: ConfigurationBuilder instance
		 * @param publicKey: google play store public key
		 * @param listener: receives the bank callbacks
		 */
		public static void Initialize(ConfigurationBuilder builder, string publicKey, IBankListener listener)
		{
			// The listener must be set before UnityPurchasing.Initialize, because every store
			// callback calls mListener without a null check.
			Instance.mListener = listener;
			builder.Configure<IGooglePlayConfiguration>().SetPublicKey(publicKey);
			UnityPurchasing.Initialize (mInstance, builder);
		}

		public static void Initialize(MessagePackObjectDictionary bankTuning, string publicKey, IBankListener listener)
		{
			ConfigurationBuilder builder = CreateBuilder(bankTuning);
			Initialize(builder, publicKey, listener);
		}
		

		/*
		 * Create a builder based on the tuning
		 * Add Products
		 */
		private static ConfigurationBuilder CreateBuilder(MessagePackObjectDictionary bankTuning)
		{
			// Cleared so that building again from new tuning does not hit duplicate keys in the
			// Add below. Pack names within one tuning must still be unique.
			Instance.pgProductInfos.Clear();

			ConfigurationBuilder builder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance());
			// These keys are read without checks, so every pack must have name, platform, amount
			// and description, and the tuning must have currency.
			IList<MessagePackObject> list_packs = bankTuning ["currency"].AsList();

			foreach(MessagePackObject i_pack in list_packs) {
				MessagePackObjectDictionary pack = i_pack.AsDictionary();


				// Create Product for this package

					string pack_name = (string)pack ["name"].AsString();

					IDs product_ids = new IDs();

					MessagePackObjectDictionary pack_platform = pack["platform"].AsDictionary();

				// iOS
					if( pack_platform.ContainsKey("apple") ) {

						MessagePackObjectDictionary pack_platform_apple = pack_platform["apple"].AsDictionary();

						string apple_id = pack_platform_apple ["id"].AsString();

						product_ids.Add(apple_id, AppleAppStore.Name);

					}

				// Android
					if( pack_platform.ContainsKey("google") ) {

						MessagePackObjectDictionary pack_platform_google = pack_platform["google"].AsDictionary();

						string google_id = (string)pack_platform_google ["id"].AsString();

						product_ids.Add(google_id, GooglePlay.Name);
						
					}

					// The pack name becomes the product ID used by Purchase and the getters.
					// Consumable means each purchase must be confirmed and the pack can be bought
					// again.
					builder.AddProduct(pack_name, ProductType.Consumable, product_ids);

				// Create a ProductInfo for metadata - not sure if this is going to be used
					ProductInfo info = new ProductInfo((int)pack ["amount"].AsInt32(), (string)pack["description"].AsString() );
					Instance.pgProductInfos.Add(pack_name, info);
		
			}

			return builder;
		}
		

		/**
		 * Attempts to purchase an item - this is done when controllers
		 * are about to initiate a purchase request
		 *
		 * @returns true if successful - false if we don't pursue a purchase
		 */
		public static bool Purchase( string productId )
		{
			// True only when InitiatePurchase was reached. The result arrives later through
			// ProcessPurchase or OnPurchaseFailed.
			bool didAttemptPurchase = false;
			try{
				if (IsInitialized ()) {
					Product product = Instance.mStoreController.products.WithID (productId);
					if (product != null && product.availableToPurchase) {
						Instance.mStoreController.InitiatePurchase (product);
						didAttemptPurchase = true;
					} else {
						if (product == null) {
							Debug.LogWarning ("[Plaground] Failed to purchase: Product doesn't exist in the store: " + productId);
						} else {
							Debug.LogWarning ("[Plaground] Failed to purchase: Product not available for purchase.");
						}
					}
				}
				else
				{
					Debug.LogWarning ("[Plaground] Failed to purchase: store not intialized.");
				}
			}catch{
				Debug.LogWarning ("[Playground] Failed to purchase: exception.");
			}
			return didAttemptPurchase;
		}
	

		/**
		 * Restore previous purchases (either iOS or macOS)
		 */
		public void RestoreTransactions()
		{
			if (IsInitialized ()) {
				// On other platforms nothing happens and the listener is never told.
				if( UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer 
					|| UnityEngine.Application.platform == RuntimePlatform.OSXPlayer) {
						
						// Get the store apple store extensions/prodivder so we can ask it to restoreTransactions
					var appleExtensions = mStoreExtensionProvider.GetExtension<IAppleExtensions>();
						
					// Call callback after restoring transactions concludes
					appleExtensions.RestoreTransactions((success) => {
						OnTransactionsRestored(success);
					});						
				}
			}
		}


		/**
		 * Get info on product id from Tuning
		 */
		public static string GetDescription(string productId)
		{
			// pgProductInfos is filled before the store is ready, but this still returns the
			// default until IsInitialized is true.
			return IsInitialized() && Instance.pgProductInfos.ContainsKey (productId) ? Instance.pgProductInfos [productId].description : "";
		}
		
		public static int GetAmount(string productId)
		{
			return IsInitialized() && Instance.pgProductInfos.ContainsKey (productId) ? Instance.pgProductInfos [productId].amount: 0;
		}
		

		/**
		 * Get all purchase Info from the store
		 */
		public static Product GetStoreProduct( string productId )
		{
			return Instance.GetProduct (productId);
		}
		
		public static string GetStoreDescription(string productId) // formatted description
		{
			Product product = Instance.GetProduct (productId);
			return product != null ? product.metadata.localizedDescription : "";
		}

		public static decimal GetPrice(string productId)
		{
			Product product = Instance.GetProduct (productId);
			return product != null ? product.metadata.localizedPrice : new decimal(0);
		}

		public static string GetPriceString(string productId)
		{
			Product product = Instance.GetProduct (productId);
			return product != null ? product.metadata.localizedPriceString : "";
		}
		
		public static string GetTitle(string productId)
		{
			Product product = Instance.GetProduct (productId);
			return product != null ? product.metadata.localizedTitle : "";
		}

		public static string GetIsoCurrencyCode(string productId)
		{
			Product product = Instance.GetProduct (productId);
			return product != null ? product.metadata.isoCurrencyCode : "";
		}


		/****** Start of IStoreListener Implementation ********/


		/**
		 * IStoreListener Implementation
		 */
		public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
			// Called when Unity IAP is ready to make purchases.
			mStoreController = controller;
			// Both fields are set before the listener is notified, so IsInitialized is already
			// true inside OnBankInitialized.
			mStoreExtensionProvider = extensions;

			// Defer purchases for parent perminssion
			if( UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer || UnityEngine.Application.platform == RuntimePlatform.OSXPlayer ) {
				
				var appleExtensions = extensions.GetExtension<IAppleExtensions>();

				appleExtensions.RegisterPurchaseDeferredListener( (product)=> {
					OnDeferred(product);
				});
			}

			mListener.OnBankInitialized();
		}
		

		/*
		 * IStoreListener Implementation
		 * */
		public void OnInitializeFailed (InitializationFailureReason error)
		{
			Debug.LogWarning ("OnInitializeFailed InitializationFailureReason:" + error);
			mListener.OnBankInitializeFailed(error);
		}
		
		/*
		 * IStoreListener Implementation
		 * Callback of an item has been purchased - purchases should be confirmed with confirmation
		 */
		public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs args)
		{
			ValidatePurchase(args.purchasedProduct);
			// Pending leaves the transaction open with the store until ConfirmPendingPurchase,
			// which runs only after the server accepts the receipt.
			return PurchaseProcessingResult.Pending;
		}

		/*
		 * IStoreListener Implementation
		 * Callback with products that failed - we don't need to show because we know
		 * that the purchase failed
		 */
		public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason)
		{
			// SignatureInvalid is also what ValidatePurchase reports for any server error, so
			// every rejected check goes into the retry loop and the listener is not told.
			switch (failureReason) {
				case PurchaseFailureReason.ExistingPurchasePending: // Existing Purchase pending completion
				case PurchaseFailureReason.SignatureInvalid: // The purchase could not be validated
					RetryPurchase(product);
					break;
				case PurchaseFailureReason.PurchasingUnavailable:
				case PurchaseFailureReason.UserCancelled:
				case PurchaseFailureReason.PaymentDeclined:
				case PurchaseFailureReason.DuplicateTransaction:
				case PurchaseFailureReason.Unknown:
				default:
					// The product must be non-null here, since its definition is read.
					Debug.LogWarning (string.Format ("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
					mListener.OnBankPurchaseFailed(product, failureReason); // let ui know to load
					break;
					
			}
			
		}
		

		/*
		 * Callback of a deferred transaction.
		 */
		private void OnDeferred (Product item)
		{
			mListener.OnBankPurchaseDeferred(item);
		}
		

		private void OnTransactionsRestored(bool success)
		{
			mListener.OnBankTransactionsRestored(success);
		}

		/*
		 * Get the product
		 */
		public Product GetProduct( string productId )
		{
			Product product = IsInitialized() ? Instance.mStoreController.products.WithID (productId) : null;
			return product;
		}

		/*
		 * Validate the purchase with our servers
		 */

		private void ValidatePurchase(Product product)
		{
			Debug.Log ("VALIDATE PURCHASE " + product.definition.id);
			Manager.LocalPlayer.Purchase(product.definition.id, product.receipt, (err) => {
				Debug.Log ("VALIDATE RESULT" + err);
				if (err == Error.OK)
				{
					// Drops the retry state so the next failure of this transaction starts again
					// at delayBase.
					if(failedPurchases.ContainsKey(product.transactionID))
					{
						failedPurchases.Remove(product.transactionID);
					}

					// Confirmation happens only after the server accepts the purchase, and before
					// the listener hears of it.
					mStoreController.ConfirmPendingPurchase(product);
					mListener.OnBankPurchase (product);
				}
				else
				{
					OnPurchaseFailed(product, PurchaseFailureReason.SignatureInvalid);
				}
				
			});
		}

		// Retries a purchase with a delay
		private void RetryPurchase(Product product)
		{
			// This starting value is always replaced by one of the branches below.
			float delay = 1f;
			if(failedPurchases.ContainsKey(product.transactionID))
			{
				// The retry uses the stored delay, and the doubled value is kept for the next
				// failure. For example, a stored 6 gives a wait of 6 and stores 12.
				delay = failedPurchases[product.transactionID];
				failedPurchases[product.transactionID] = Mathf.Min(delayMax, delay * delayScalar);
			}
			else
			{
				delay = delayBase;
					failedPurchases.Add(product.transactionID, delay);
			}

			// The retry validates the same Product again, so the transaction ID and receipt stay
			// the same.
			ThreadQueue.QueueOnMainThread(()=>{ ValidatePurchase(product); }, delay );
		}
		
	}
}
