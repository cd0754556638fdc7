// A replacement (stand-in) for the Soomla store library, written from its callers: the types that the
// catalog src/Soomla/Store/SuperMix/SuperMixPurchasableAssets.cs builds with, and what GlobalManager
// calls (SoomlaStore.Initialize and RestoreTransactions; StoreInventory balances, give, take, buy;
// StoreEvents.OnBalanceChanged). Balances are real bookkeeping, kept in PlayerPrefs as a store keeps
// them on the device ("soomla_balance_<item id>"). Buying with a virtual currency spends it and gives
// the item. Buying for money asks Market, a stand-in that answers unpaid and gives nothing unless a
// test sets Market.Pays; then a pack gives its amount and a good is given (a lifetime good at most
// once). RestoreTransactions gives back the lifetime goods that a paying market sold, and nothing
// from an unpaid market.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store
{
	public interface IStoreAssets
	{
		int GetVersion();
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
		VirtualCategory[] GetCategories();
	}

	public abstract class VirtualItem
	{
		public string Name;
		public string Description;
		public string ItemId;

		protected VirtualItem(string name, string description, string itemId) {
			Name = name;
			Description = description;
			ItemId = itemId;
		}
	}

	public class VirtualCurrency : VirtualItem
	{
		public VirtualCurrency(string name, string description, string itemId)
			: base(name, description, itemId) {
		}
	}

	public abstract class PurchaseType
	{
	}

	/// <summary>Sold for money through the market, at Price.</summary>
	public class PurchaseWithMarket : PurchaseType
	{
		public string ProductId;
		public double Price;

		public PurchaseWithMarket(string productId, double price) {
			ProductId = productId;
			Price = price;
		}
	}

	/// <summary>Sold for Amount of the virtual item TargetItemId (a currency).</summary>
	public class PurchaseWithVirtualItem : PurchaseType
	{
		public string TargetItemId;
		public int Amount;

		public PurchaseWithVirtualItem(string targetItemId, int amount) {
			TargetItemId = targetItemId;
			Amount = amount;
		}
	}

	public abstract class PurchasableVirtualItem : VirtualItem
	{
		public PurchaseType PurchaseType;

		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId) {
			PurchaseType = purchaseType;
		}
	}

	public class VirtualCurrencyPack : PurchasableVirtualItem
	{
		public int CurrencyAmount;
		public string CurrencyItemId;

		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType) {
			CurrencyAmount = currencyAmount;
			CurrencyItemId = currencyItemId;
		}
	}

	public abstract class VirtualGood : PurchasableVirtualItem
	{
		protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType) {
		}
	}

	/// <summary>A good that is used up; any balance.</summary>
	public class SingleUseVG : VirtualGood
	{
		public SingleUseVG(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType) {
		}
	}

	/// <summary>A good owned once and kept; its balance is 0 or 1.</summary>
	public class LifetimeVG : VirtualGood
	{
		public LifetimeVG(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType) {
		}
	}

	public class VirtualCategory
	{
		public string Name;
		public List<string> GoodItemIds;

		public VirtualCategory(string name, List<string> goodItemIds) {
			Name = name;
			GoodItemIds = goodItemIds;
		}
	}

	/// <summary>
	/// The market stand-in: no shop can be reached, so a purchase answers unpaid unless a test sets
	/// Pays. It remembers the products it sold while paying, for a restore; setting Pays to false
	/// makes a fresh unpaid market that has sold nothing.
	/// </summary>
	public static class Market
	{
		static bool pays = false;
		static readonly List<string> sold = new List<string>();

		public static bool Pays {
			get { return pays; }
			set {
				pays = value;
				if (!value) sold.Clear();
			}
		}

		internal static bool Purchase(string productId) {
			if (!pays) return false;
			sold.Add(productId);
			return true;
		}

		internal static List<string> Sold() {
			return new List<string>(sold);
		}
	}

	public static class StoreEvents
	{
		/// <summary>Raised on every change of a balance: item id, new balance, amount added (negative when taken).</summary>
		public static event Action<string, int, int> OnBalanceChanged;

		internal static void BalanceChanged(string itemId, int balance, int amountAdded) {
			Action<string, int, int> handler = OnBalanceChanged;
			if (handler != null) handler(itemId, balance, amountAdded);
		}
	}

	public static class SoomlaStore
	{
		static readonly Dictionary<string, VirtualItem> items = new Dictionary<string, VirtualItem>();

		public static void Initialize(IStoreAssets assets) {
			items.Clear();
			foreach (VirtualCurrency currency in assets.GetCurrencies()) items[currency.ItemId] = currency;
			foreach (VirtualCurrencyPack pack in assets.GetCurrencyPacks()) items[pack.ItemId] = pack;
			foreach (VirtualGood good in assets.GetGoods()) items[good.ItemId] = good;
		}

		/// <summary>The catalog's item with that id, or null.</summary>
		internal static VirtualItem GetItem(string itemId) {
			VirtualItem item;
			if (itemId != null && items.TryGetValue(itemId, out item)) return item;
			return null;
		}

		/// <summary>Gives back each lifetime good that the market sold and that is not owned now.</summary>
		public static void RestoreTransactions() {
			foreach (string productId in Market.Sold()) {
				foreach (VirtualItem item in items.Values) {
					LifetimeVG good = item as LifetimeVG;
					if (good == null) continue;
					PurchaseWithMarket market = good.PurchaseType as PurchaseWithMarket;
					if (market != null && market.ProductId == productId && StoreInventory.GetItemBalance(good.ItemId) == 0) {
						StoreInventory.GiveItem(good.ItemId, 1);
					}
				}
			}
		}
	}

	public static class StoreInventory
	{
		static string Key(string itemId) {
			return "soomla_balance_" + itemId;
		}

		public static int GetItemBalance(string itemId) {
			return PlayerPrefs.GetInt(Key(itemId), 0);
		}

		static void SetBalance(string itemId, int balance) {
			int old = GetItemBalance(itemId);
			if (balance == old) return;
			PlayerPrefs.SetInt(Key(itemId), balance);
			StoreEvents.BalanceChanged(itemId, balance, balance - old);
		}

		public static void GiveItem(string itemId, int amount) {
			if (amount <= 0) return;
			VirtualItem item = SoomlaStore.GetItem(itemId);
			VirtualCurrencyPack pack = item as VirtualCurrencyPack;
			if (pack != null) {
				GiveItem(pack.CurrencyItemId, pack.CurrencyAmount * amount);
				return;
			}
			int balance = GetItemBalance(itemId) + amount;
			if (item is LifetimeVG) balance = 1;
			SetBalance(itemId, balance);
		}

		public static void TakeItem(string itemId, int amount) {
			if (amount <= 0) return;
			SetBalance(itemId, Math.Max(0, GetItemBalance(itemId) - amount));
		}

		/// <summary>
		/// Buys one of the item: for a virtual currency when the balance covers the price, else
		/// through the market. True when the item was given.
		/// </summary>
		public static bool BuyItem(string itemId) {
			PurchasableVirtualItem item = SoomlaStore.GetItem(itemId) as PurchasableVirtualItem;
			if (item == null) {
				Debug.Log("Soomla stand-in: no purchasable item " + itemId);
				return false;
			}
			if (item is LifetimeVG && GetItemBalance(itemId) > 0) return false;
			PurchaseWithVirtualItem with_item = item.PurchaseType as PurchaseWithVirtualItem;
			if (with_item != null) {
				if (GetItemBalance(with_item.TargetItemId) < with_item.Amount) return false;
				TakeItem(with_item.TargetItemId, with_item.Amount);
				GiveItem(itemId, 1);
				return true;
			}
			PurchaseWithMarket with_market = item.PurchaseType as PurchaseWithMarket;
			if (with_market != null && Market.Purchase(with_market.ProductId)) {
				GiveItem(itemId, 1);
				return true;
			}
			return false;
		}
	}
}
