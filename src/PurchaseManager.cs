/*
 * Registers the tech items' in-app products with Unity IAP and applies completed purchases to the
 * game. Start flattens the items of all technologies into Items, then InitializePurchasing adds
 * one product per valid level IAP and starts asynchronous setup. OnInitialized stores the
 * controller and hands every product to every item. PurchaseProductID starts a purchase, and
 * ProcessPurchase maps the product id back to an item, notifies its technology and reports
 * Complete.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class PurchaseManager : MonoBehaviour, IStoreListener {
	private IStoreController m_StoreController;
	private IExtensionProvider m_StoreExtensionProvider;

	public Technology[] Technologies;
	public TechItem[] Items;
	public Game Game;
	/// <summary>
	/// Checks the text against each item's current level codes; the first match wins, and null or
	/// empty text returns null.
	/// </summary>
	public TechItem GetCodeItem( string text ) {
		if ( !string.IsNullOrEmpty( text ) ) {
			for ( int i = 0; i < Items.Length; i++ ) {
				var item = Items[i];
				TechItem.LevelData data = item.GetLevelData();
				for ( int j = 0; j < data.Codes.Length; j++ )
					if ( data.Codes[j] == text )
						return item;
			}
		}
		return null;
	}

	/// <summary>
	/// The item is matched by reference, and the first technology containing it is notified; level
	/// is not passed on.
	/// </summary>
	public void NotifyPurchase( TechItem item, int level ) {
		for ( int i = 0; i < Technologies.Length; i++ ) {
			var tech = Technologies[i];
			for ( int j = 0; j < tech.Items.Length; j++ )
				if ( tech.Items[j] == item ) {
					tech.NotifyPurchased( item, null );
					return;
				}
		}
		Debug.LogError( "Unable to find item " + item );
	}

	/// <summary>
	/// Items is rebuilt here in technology order, replacing any assigned array; an item listed in
	/// two technologies appears twice.
	/// </summary>
	void Start() {
		List<TechItem> items = new List<TechItem>();
		for ( int i = 0; i < Technologies.Length; i++ ) {
			var tech = Technologies[i];
			for ( int j = 0; j < tech.Items.Length; j++ )
				items.Add( tech.Items[j] );
		}
		Items = items.ToArray();

		// Check if the builder is already initialized
		// If it is, then don't do anything
		if ( m_StoreController == null ) {
			InitializePurchasing();
		}
	}

	public class IAPInstance {
		public readonly string ProductId;
		public readonly string CostStr;
		public readonly ProductType ProductType;
	}
	List<IAPInstance> iapInstances = new List<IAPInstance>();

	/// <summary>
	/// Levels are scanned up to Max(MaxLevels, 1), so items with no levels still have level 0
	/// checked. A repeated generic product id is skipped with a warning, so the first registration
	/// wins. Store-specific ids are added only where set.
	/// </summary>
	void InitializePurchasing() {
		// If we have already connected to Purchasing ...
		if ( IsPurchasingInitialised() ) {
			// ... we are done here.
			return;
		}

		var builder = ConfigurationBuilder.Instance( StandardPurchasingModule.Instance() );
		for ( int i = 0; i < Items.Length; i++ ) {
			var item = Items[i];
			for ( int l = 0; l < Mathf.Max( item.MaxLevels, 1 ); l++ ) {
				var dat = item.GetLevelData( l );
				var iap = dat.IAP;
				if ( !iap.IsValid )
					continue;
				bool dupe = false;
				foreach ( ProductDefinition def in builder.products ) {
					if ( def.id == iap.ProductId ) {
						Debug.LogWarning( "Two IAPs with same ProductIDs! " + def.id );
						dupe = true;
						break;
					}
				}
				if ( dupe )
					continue;
				IDs ids = new IDs();

				if ( !string.IsNullOrEmpty( iap.ProductIdApple ) ) {
					ids.Add( iap.ProductIdApple, AppleAppStore.Name );
				}

				if ( !string.IsNullOrEmpty( iap.ProductIdGoogle ) ) {
					ids.Add( iap.ProductIdGoogle, GooglePlay.Name );
				}

				if ( !string.IsNullOrEmpty( iap.ProductIdMicrosoft ) ) {
					ids.Add( iap.ProductIdMicrosoft, WinRT.Name );
				}

				builder.AddProduct( iap.ProductId, iap.ProductType, ids );
			}
		}

		// Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
		// and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
		UnityPurchasing.Initialize( this, builder );
	}

	/// <summary>
	/// Both are assigned together in OnInitialized, so either being null means setup has not
	/// finished.
	/// </summary>
	public bool IsPurchasingInitialised() {
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	/// <summary>
	/// The purchase is asynchronous, so its outcome arrives in ProcessPurchase or OnPurchaseFailed.
	/// Failures here are only logged.
	/// </summary>
	public void PurchaseProductID( string productId ) {
		try {
			if ( IsPurchasingInitialised() ) {
				Product product = m_StoreController.products.WithID( productId );
				if ( product != null && product.availableToPurchase ) {
					Debug.Log( string.Format( "Purchasing product asychronously: '{0}'", product.definition.id ) );
					// async
					m_StoreController.InitiatePurchase( product );
				} else {
					Debug.Log( "BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase" );
				}
			} else {
				Debug.Log( "BuyProductID FAIL. Not initialized." );
			}
		} catch ( Exception e ) {
			Debug.Log( "BuyProductID: FAIL. Exception during purchase. " + e );
		}
	}

	/// <summary>
	/// True means a restore request was started on a supported platform, not that anything was
	/// restored; restored purchases arrive through ProcessPurchase.
	/// </summary>
	public bool RestorePurchases() {
		if ( !IsPurchasingInitialised() ) {
			Debug.Log( "RestorePurchases FAIL. Not initialized." );
			return false;
		}

		if ( PlatformSupportsRestore( Application.platform ) ) {
			Debug.Log( "RestorePurchases started ..." );

			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			apple.RestoreTransactions( ( result ) => {
				Debug.Log( "RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore." );
			} );
			return true;
		} else {
			Debug.Log( "RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform );
			return false;
		}
	}

	/// <summary>
	/// Each item receives every product and must pick the ones that concern it.
	/// </summary>
	public void OnInitialized( IStoreController controller, IExtensionProvider extensions ) {
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;

		// Update each techitem with its product data
		foreach ( Product prod in controller.products.all ) {
			for ( int i = 0; i < Items.Length; i++ ) {
				var tech = Items[i];
				tech.PushProductData( prod );
			}
		}
	}

	public void OnInitializeFailed( InitializationFailureReason error ) {
		Debug.Log( "OnInitializeFailed InitializationFailureReason:" + error );
	}


	public PurchaseProcessingResult ProcessPurchase( PurchaseEventArgs args ) {
		int level;
		var foundItem = GetItemById( args.purchasedProduct.definition.id, out level );

		if ( foundItem != null ) {
			NotifyPurchase( foundItem, level );
		} else {
			// The product is not part of our inventory of products, irrespective of the cause ...
			Debug.Log( string.Format( "ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id ) );
		}

		// We don't have a server keeping track of clients' inventory, so we return result immediately,
		// optimistically stating that the product has been delivered.
		return PurchaseProcessingResult.Complete;
	}

	/// <summary>
	/// An item's Default IAP is checked before its levels and reports level -1. Levels are scanned
	/// from 0 to MaxLevels - 1, and an unknown id returns null.
	/// </summary>
	TechItem GetItemById( string id, out int level ) {
		foreach ( var ti in Items ) {
			if ( ti.Default.IAP.ProductId == id ) {
				level = -1;
				return ti;
			}
			for ( int lidx = 0; lidx < ti.MaxLevels; lidx++ ) {
				var ld = ti.GetLevelData( lidx );
				if ( ld.IAP.ProductId == id ) {
					level = lidx;
					return ti;
				}
			}
		}
		level = -1;
		return null;
	}


	public void OnPurchaseFailed( Product product, PurchaseFailureReason failureReason ) {
		Debug.Log( string.Format( "OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason ) );
	}

	/// <summary>
	/// Restore is offered only on iPhone and macOS players.
	/// </summary>
	public static bool PlatformSupportsRestore( RuntimePlatform platform ) {
		return ( platform == RuntimePlatform.IPhonePlayer ||
				 platform == RuntimePlatform.OSXPlayer );
	}
}
