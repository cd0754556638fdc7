using UnityEngine;
using UnityEngine.Advertisements;
using System.Globalization;
using Soomla.Store;
using Soomla.Store.SuperMix;

/// <summary>
/// Lives on the GameManager object, which it keeps across scene loads. Holds the match settings
/// (mode, style, duration, extras), the unlocks and the money, which goes through the store.
/// </summary>
public class GlobalManager : MonoBehaviour {

	/// <summary>
	/// A style: the name shown on its selector and the description shown when it is chosen.
	/// </summary>
	public struct Variant {

		private string name;
		private string desc;

		public Variant(string name, string desc){
			this.name = name;
			this.desc = desc;
		}

		public string _name{
			get {return name;}
			private set{name = value;}
		}

		public string _desc{
			get {return desc;}
			private set{desc = value;}
		}
	}

	// 0 Run (FugitiveController), 1 Stop (BoomController), 2 the solo challenge (SoloChallenge).
	public static int current_mode = 0;
	public static int current_variant = 0;
	// Sets per match, as the controllers' sets_per_match.
	public static int current_duration = 3;

	public static string[] modes = {"Run", "Stop", "Solo challenge"};

	public static Variant[] variants = {
		new Variant("Classic", "Mixtos as they come"),
		new Variant("Disco", "Party lights on every screen"),
		new Variant("Simple", "Fewer shapes, one colour inside"),
		new Variant("Zombie", "The undead walk among us"),
		new Variant("Winter", "Snow, and a hat for everyone")
	};
	// Style 0 is the default and free.
	public static int[] variants_prices = {0, 200, 300, 500, 1000};
	public static bool[] variants_unlocks = {true, true, true, true, true};

	public static bool[] extras = {false, false, false, false};
	public static string[] extras_names = {"Fragile screens", "Deal with it", "Butterfingers", "Googly eyes"};
	public static int[] extras_prices = {100, 200, 300, 500};
	public static bool[] extras_unlocks = {true, false, true, false};
	// What nothing in the code unlocks starts unlocked; extra 1 (every bomb fizzled) and extra 3
	// (100 title shakes) are earned.
	static readonly bool[] extras_unlocked_at_start = {true, false, true, false};

	public static string free_txt = "FREE";

	public static int mixtonite = 0;
	public static bool infinite_power = false;
	public static bool show_me_the_money = true;
	public static bool items_blocked = false;
	// Set by the first unlock of anything; the mods button flashes until the mods page is opened.
	public static bool unlock_marker = false;

	/// <summary>
	/// Mixtonite given for a rewarded ad watched to the end.
	/// </summary>
	public const int AD_REWARD = 1000;
	public const string AD_PLACEMENT = "rewardedVideo";

	// Set like the inspector by whoever builds GameManager.
	public Color[] zombie_colors;
	public Color[] shitty_colors;

	// The store's balances reach mixtonite from the frame after they change, so a reward screen
	// can call Gimme and still count up from the old balance.
	bool store_changed = false;
	int store_changed_frame;

	void Awake(){
		StoreEvents.OnBalanceChanged += OnBalanceChanged;
		SoomlaStore.Initialize(new SuperMixPurchasableAssets());
		ReadStore();
		LoadUnlocks();
	}

	void OnDestroy(){
		StoreEvents.OnBalanceChanged -= OnBalanceChanged;
	}

	void Update(){
		if(store_changed && Time.frameCount != store_changed_frame){
			store_changed = false;
			ReadStore();
		}
	}

	void OnBalanceChanged(string item_id, int balance, int amount_added){
		store_changed = true;
		store_changed_frame = Time.frameCount;
	}

	static void ReadStore(){
		mixtonite = StoreInventory.GetItemBalance(SuperMixPurchasableAssets.MIXTONITE_CURRENCY_ITEM_ID);
		infinite_power = StoreInventory.GetItemBalance(SuperMixPurchasableAssets.INFINITE_MIXTONITE_LIFETIME_PRODUCT_ID) > 0;
	}

	static string UnlockKey(string type, int id){
		return "unlock_" + type + "_" + id;
	}

	static void LoadUnlocks(){
		for(int i = 0; i < variants_unlocks.Length; i++){
			variants_unlocks[i] = true;
		}
		for(int i = 0; i < extras_unlocks.Length; i++){
			extras_unlocks[i] = extras_unlocked_at_start[i] || PlayerPrefs.GetInt(UnlockKey("extra", i), 0) == 1;
		}
	}

	/// <summary>
	/// Unlocks style or extra id for good. Only the first unlock sets unlock_marker, so calling it
	/// again for something unlocked does nothing.
	/// </summary>
	public static void Unlock(string type, int id){
		bool[] unlocks;
		if(type == "style"){
			unlocks = variants_unlocks;
		}
		else if(type == "extra"){
			unlocks = extras_unlocks;
		}
		else{
			return;
		}
		if(id < 0 || id >= unlocks.Length || unlocks[id]){
			return;
		}
		unlocks[id] = true;
		PlayerPrefs.SetInt(UnlockKey(type, id), 1);
		unlock_marker = true;
	}

	public static int GetStatInt(string key){
		return PlayerPrefs.GetInt(key, 0);
	}

	public static void SetStatInt(string key, int value){
		PlayerPrefs.SetInt(key, value);
	}

	public static void ResetModifiers(){
		for(int i = 0; i < extras.Length; i++){
			extras[i] = false;
		}
		current_variant = 0;
	}

	/// <summary>
	/// One character per extra, "1" on and "0" off; e.g. extras 0 and 2 on give "1010".
	/// </summary>
	public static string GetStringExtras(){
		string s = "";
		for(int i = 0; i < extras.Length; i++){
			s += extras[i] ? "1" : "0";
		}
		return s;
	}

	public static void SetExtrasFromString(string s){
		for(int i = 0; i < extras.Length; i++){
			extras[i] = s != null && i < s.Length && s[i] == '1';
		}
	}

	public static void Gimme(int amount){
		StoreInventory.GiveItem(SuperMixPurchasableAssets.MIXTONITE_CURRENCY_ITEM_ID, amount);
	}

	public static void ShutUpAndTakeMyMoney(int cost){
		if(infinite_power) return;
		StoreInventory.TakeItem(SuperMixPurchasableAssets.MIXTONITE_CURRENCY_ITEM_ID, cost);
	}

	public static void BuyThing(string id){
		StoreInventory.BuyItem(id);
	}

	public static void RestorePurchases(){
		SoomlaStore.RestoreTransactions();
	}

	public static void ShowRewardedAd(){
		ShowOptions options = new ShowOptions();
		options.resultCallback = HandleAdResult;
		Advertisement.Show(AD_PLACEMENT, options);
	}

	static void HandleAdResult(ShowResult result){
		if(result == ShowResult.Finished){
			Gimme(AD_REWARD);
		}
	}

	/// <summary>
	/// The catalog's price of an item sold for money, e.g. "0.99"; string.Empty for any other id.
	/// </summary>
	public static string GetMarketPrice(string item_id){
		SuperMixPurchasableAssets catalog = new SuperMixPurchasableAssets();
		foreach(VirtualCurrencyPack pack in catalog.GetCurrencyPacks()){
			if(pack.ItemId == item_id) return MarketPrice(pack);
		}
		foreach(VirtualGood good in catalog.GetGoods()){
			if(good.ItemId == item_id) return MarketPrice(good);
		}
		return string.Empty;
	}

	static string MarketPrice(PurchasableVirtualItem item){
		PurchaseWithMarket market = item.PurchaseType as PurchaseWithMarket;
		if(market == null) return string.Empty;
		return market.Price.ToString("0.00", CultureInfo.InvariantCulture);
	}
}
