/*
 * Sells in-app products and shows shop panels. OnStart hooks the billing events, then builds the
 * store product list, ad-reward panels and the ad service. When the store answers the product
 * request, a panel is made for each product, sorted into the gold or silver grid. A purchase goes
 * through BuyProduct and the billing plugin. The finished transaction's receipt is posted to the
 * server, and the loading screen stays up until that reply or a failure.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Advertisements;
using VoxelBusters.NativePlugins;
using PlatformID = VoxelBusters.NativePlugins.PlatformID;

public class Purchaser : MonoBehaviour, IAwakeable
{
	public ProductPanel productPrefab;
	public Transform productsGrid;
	public Transform silverGrid;

	/// <summary>
	/// Static so BuyProduct can look products up; it is filled by InitializePurchasing.
	/// </summary>
	static List<BillingProduct> products;

	public void OnAwake()
	{
	}
	
	public void OnStart()
	{
		Billing.DidFinishRequestForBillingProductsEvent += OnDidFinishProductsRequest;
		Billing.DidFinishProductPurchaseEvent += OnDidFinishTransaction;

		InitializePurchasing();

		if (!Advertisement.isInitialized)
		{
			Advertisement.Initialize(GameSettings.AdsAndroidId);
		}
	}

	void OnEnable()
	{
	}

	void OnDestroy()	
	{
		Billing.DidFinishRequestForBillingProductsEvent -= OnDidFinishProductsRequest;
		Billing.DidFinishProductPurchaseEvent -= OnDidFinishTransaction;
	}

	void InitializePurchasing()
	{
		// Only the gold grid is cleared here before its panels are rebuilt.
		productsGrid.RemoveChildren();

		products = new List<BillingProduct>();

		ProductPanel p;

		if (GameSettings.GoldForAds > 0)
		{
			p = productPrefab.Instantiate(productsGrid);
			p.InitForAds(true);
		}

		if (GameSettings.SilverForAds > 0)
		{
			p = productPrefab.Instantiate(silverGrid);
			p.InitForAds(false);
		}

		foreach(string id in GameSettings.Products.Keys)
		{
			// The store id is the bundle identifier plus the settings key, and it is the same on
			// every platform.
			string productId = Application.bundleIdentifier + "." + id;
			products.Add(BillingProduct.Create(productId, true, new PlatformID[]{PlatformID.Editor(productId), PlatformID.Android(productId), PlatformID.IOS(productId)}));
		}
		
		NPBinding.Billing.RequestForBillingProducts(products.ToArray());
	}
	
	static bool IsInitialized()
	{
		return NPBinding.Billing.IsAvailable();
	}
	
	public static void BuyProduct(string productId)
	{
		try
		{
			if (IsInitialized())
			{
				// The loading screen stays on after a found product is bought, until
				// OnDidFinishTransaction hides it.
				Gui.Loading(true);
				for(int i = 0; i < products.Count; i++)
				{
					if (products[i].ProductIdentifier == productId)
					{
						NPBinding.Billing.BuyProduct(products[i]);
						return;
					}
				}

				ConfirmPanel.Show(Localization.Get("no_product"));
				Gui.Loading(false);
			}
			else
			{
				ConfirmPanel.Show(Localization.Get("iap_not_initialized"));
			}
		}
		catch (Exception e)
		{
			Debug.LogError("BuyProductID: FAIL. Exception during purchase. " + e);
		}
	}

    void OnDidFinishProductsRequest(BillingProduct[] _regProductsList, string _error) 
    {
		if (_error != null)
		{
			// If the product request fails, panels are still built from settings, without a store
			// price, and then the error is thrown.
			foreach(string id in GameSettings.Products.Keys)
			{
				string productId = Application.bundleIdentifier + "." + id;
				ProductPanel p = productPrefab.Instantiate(id.StartsWith("gold") ? productsGrid : silverGrid);
				p.Init(productId, GameSettings.Products[id]);
			}
			throw new System.Exception ("OnDidFinishProductsRequest Error " + _error);
		}
		
		foreach(BillingProduct product in _regProductsList)
		{
			// Stripping the prefix gives back the settings key. Keys starting with "gold" go to
			// the gold grid and others to the silver grid. An id missing from
			// GameSettings.Products makes the lookup throw.
			string id = product.ProductIdentifier.Replace(Application.bundleIdentifier + ".", string.Empty);
			ProductPanel p = productPrefab.Instantiate(id.StartsWith("gold") ? productsGrid : silverGrid);
			p.Init(product.ProductIdentifier, product.LocalizedPrice, GameSettings.Products[id]);
		}
    }

	void OnDidFinishTransaction(BillingTransaction transaction)
	{
		Gui.Loading(false);
		
		if (transaction == null)
		{
			ConfirmPanel.Show(Localization.Get("error_purchase"));
			throw new System.Exception ("Purchasing transaction is null");
		}
		
		// Only a purchased state sends the receipt to the server; every other state shows an error
		// and throws.
		if (transaction.TransactionState == eBillingTransactionState.PURCHASED)
		{
			CheckReceipt(transaction.RawPurchaseData);
		}
		else
		{
			ConfirmPanel.Show(Localization.Get("error_purchase"));
			throw new System.Exception("TransactionState: " + transaction.TransactionState + "  Error: " + transaction.Error);
		}
	}

	static void CheckReceipt(string receipt)
	{
		Gui.Loading(true, "shop...");
		JsonData response = new JsonData();
		response["receipt"] = receipt;
		response["store"] = "GooglePlay";

		PHP.Request(PHPAction.CheckReceipt, response, CheckReceiptCallback);
	}

	static void CheckReceiptCallback(JsonData response)
	{
		// IsSuccess shows its own error dialogs, so only success is handled here.
		if (PHP.IsSuccess(response))
		{
			ConfirmPanel.Show(Localization.Get("purchase_success"));
		}
		Gui.Loading(false);
	}
}
