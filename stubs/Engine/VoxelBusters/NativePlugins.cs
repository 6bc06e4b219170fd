// Stand-in for VoxelBusters Cross-Platform Native Plugins: Google Play sign-in succeeds as a local account from the
// operating system's user name; billing answers unpaid (no store prices, every purchase ends FAILED); PickImage returns
// the image file named by GAME_PICK_IMAGE or reports the pick cancelled; store links are only logged.
using System;
using System.IO;
using UnityEngine;
using VoxelBusters.NativePlugins;

public class NPBinding : UnityEngine.MonoBehaviour
{
	public static Billing Billing { get; set; } = new Billing();
	public static VoxelBusters.NativePlugins.UI UI { get; } = new VoxelBusters.NativePlugins.UI();
	public static MediaLibrary MediaLibrary { get; } = new MediaLibrary();
	public static Utility Utility { get; } = new Utility();
	public static GameServices GameServices { get; } = new GameServices();
}

namespace VoxelBusters.NativePlugins
{
	public enum eBillingTransactionState { PURCHASED = 0, FAILED = 1, RESTORED = 2, REFUNDED = 3 }
	public enum eImageSource { ALBUM = 0, CAMERA = 1, BOTH = 2 }
	public enum ePickImageFinishReason { SELECTED = 0, CANCELLED = 1, FAILED = 2 }
	public delegate void PickImageCompletion(ePickImageFinishReason _reason, Texture2D _image);

	public class PlatformID
	{
		public string Platform { get; private set; }
		public string Value { get; private set; }
		public static PlatformID IOS(string _identifier) => new PlatformID { Platform = "IOS", Value = _identifier };
		public static PlatformID Android(string _identifier) => new PlatformID { Platform = "Android", Value = _identifier };
		public static PlatformID Editor(string _identifier) => new PlatformID { Platform = "Editor", Value = _identifier };
	}

	public class BillingProduct
	{
		public string ProductIdentifier { get; private set; }
		public bool IsConsumable { get; private set; }
		public string LocalizedPrice { get; set; }
		public static BillingProduct Create(string _name, bool _isConsumable, params PlatformID[] _platformIDs) =>
			new BillingProduct { ProductIdentifier = _name, IsConsumable = _isConsumable };
	}

	public class BillingTransaction
	{
		public string ProductIdentifier { get; }
		public eBillingTransactionState TransactionState { get; }
		public string RawPurchaseData { get; }
		public string Error { get; }
		public BillingTransaction(string productIdentifier, eBillingTransactionState state, string rawPurchaseData, string error)
		{
			ProductIdentifier = productIdentifier; TransactionState = state; RawPurchaseData = rawPurchaseData; Error = error;
		}
	}

	public class Billing : UnityEngine.MonoBehaviour
	{
		public delegate void RequestForBillingProductsCompletion(BillingProduct[] _regProductsList, string _error);
		public delegate void BuyProductCompletion(BillingTransaction _transaction);
		public static event RequestForBillingProductsCompletion DidFinishRequestForBillingProductsEvent;
		public static event BuyProductCompletion DidFinishProductPurchaseEvent;

		protected static void FinishRequest(BillingProduct[] products, string error) => DidFinishRequestForBillingProductsEvent?.Invoke(products, error);
		protected static void FinishPurchase(BillingTransaction transaction) => DidFinishProductPurchaseEvent?.Invoke(transaction);

		/// <summary>No store is reached: the request ends, a frame later, with an error, so the game shows its own prices.</summary>
		public virtual void RequestForBillingProducts(BillingProduct[] _billingProducts) => EngineLoop.AtEndOfFrame(() => FinishRequest(null, "store_unavailable"));
		public virtual bool IsAvailable() => true;
		/// <summary>Unpaid: every purchase ends FAILED, a frame later.</summary>
		public virtual void BuyProduct(BillingProduct _product) => EngineLoop.AtEndOfFrame(() =>
			FinishPurchase(new BillingTransaction(_product.ProductIdentifier, eBillingTransactionState.FAILED, null, "billing_unavailable")));
	}

	public class UI : UnityEngine.MonoBehaviour
	{
		public void SetPopoverPointAtLastTouchPosition() { }
	}

	public class MediaLibrary : UnityEngine.MonoBehaviour
	{
		public virtual void PickImage(eImageSource _source, float _scaleFactor, PickImageCompletion _onCompletion)
		{
			string file = Environment.GetEnvironmentVariable("GAME_PICK_IMAGE");
			var tex = new Texture2D(1, 1);
			if (!string.IsNullOrEmpty(file) && File.Exists(file) && tex.LoadImage(File.ReadAllBytes(file)))
				_onCompletion(ePickImageFinishReason.SELECTED, tex);
			else
				_onCompletion(ePickImageFinishReason.CANCELLED, null);
		}
	}

	public class ApplicationSettings
	{
		public string StoreIdentifier { get; set; } = UnityEngine.Application.bundleIdentifier;
	}

	public class NPSettings
	{
		public static ApplicationSettings Application { get; } = new ApplicationSettings();
	}

	public class Utility : UnityEngine.MonoBehaviour
	{
		public void OpenStoreLink(string _applicationID) => Debug.Log("OpenStoreLink " + _applicationID);
	}

	public abstract class User
	{
		public abstract string Identifier { get; }
		public abstract string Alias { get; }
	}

	public class LocalUser : User
	{
		public delegate void AuthenticationCompletion(bool _success, string _error);
		public delegate void SignOutCompletion(bool _success, string _error);
		bool authenticated;
		public virtual bool IsAuthenticated => authenticated;
		public override string Identifier => authenticated ? "gp_" + Environment.UserName : null;
		public override string Alias => authenticated ? Environment.UserName : null;
		public virtual void Authenticate(AuthenticationCompletion _onCompletion) { authenticated = true; _onCompletion?.Invoke(true, null); }
		public virtual void SignOut(SignOutCompletion _onCompletion) { authenticated = false; _onCompletion?.Invoke(true, null); }
	}

	public class GameServices : UnityEngine.MonoBehaviour
	{
		public LocalUser LocalUser { get; } = new LocalUser();
	}
}
