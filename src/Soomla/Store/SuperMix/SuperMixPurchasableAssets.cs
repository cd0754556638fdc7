using System.Collections.Generic;

namespace Soomla.Store.SuperMix {
    /// <summary>
    /// In the game's context, we define a "virtual good" as *anything* that a user can purchase. This includes
    /// actual goods, such as a new character or an optional map, but it also includes less material goods such
    /// as an in-game currency or an experience boost.
    /// 
    /// This file has a list of purchasable items in the game. Looking carefully, you can see
    /// three types of purchasable items:
    /// 1. Virtual currency: Mixtonite
    /// 2. Virtual currency packs: 10000 Mixtonite, 100000 Mixtonite, a million Mixtonite
    /// 3. Virtual goods: single-use mods and Infinite Mixtonite (lifetime)
    /// </summary>
    public class SuperMixPurchasableAssets : IStoreAssets {
        
        /** Static Final Members **/
        public const string MIXTONITE_CURRENCY_ITEM_ID = "currency_mixtonite";
        /// <summary>
        /// Product ids are shared with the market, so changing one disconnects the pack from the
        /// store listing that already exists.
        /// </summary>
        public const string MIXTONITE_TENK_PACK_PRODUCT_ID = "tenk_mixtonite";
        public const string MIXTONITE_HUNK_PACK_PRODUCT_ID = "hunk_mixtonite";
        public const string MIXTONITE_MILL_PACK_PRODUCT_ID = "mill_mixtonite";

        /// <summary>
        /// Also used as the market product id of the lifetime good below.
        /// </summary>
        public const string INFINITE_MIXTONITE_LIFETIME_PRODUCT_ID = "unlimited_mixtonite";
        
        /** Virtual Currencies **/
        
        public static VirtualCurrency MIXTONITE_CURRENCY = new VirtualCurrency(
            "Mixtonite",                                // Name
            "Currency of champions",             // Description
            MIXTONITE_CURRENCY_ITEM_ID                  // Item ID
            );
        
        /** Virtual Currency Packs **/

        public static VirtualCurrencyPack MIXTONITE_TENK_PACK = new VirtualCurrencyPack(
            "10000 Mixtonite",                                    // Name
            "Gimme some Mixtonite",                   // Description
            MIXTONITE_TENK_PACK_PRODUCT_ID,                    // Item ID
            10000,                                        // Number of currencies in the pack
            MIXTONITE_CURRENCY_ITEM_ID,                 // The currency associated with this pack
            new PurchaseWithMarket(MIXTONITE_TENK_PACK_PRODUCT_ID, 0.99));       // Purchase type

        /// <summary>
        /// A bigger pack for more money; the price given is the one used by PurchaseWithMarket.
        /// </summary>
        public static VirtualCurrencyPack MIXTONITE_HUNK_PACK = new VirtualCurrencyPack(
            "100000 Mixtonite",                                // Name
            "Moar Mixtonite",                 // Description
            MIXTONITE_HUNK_PACK_PRODUCT_ID,                    // Item ID
            100000,                                          // Number of currencies in the pack
            MIXTONITE_CURRENCY_ITEM_ID,                 // The currency associated with this pack
            new PurchaseWithMarket(MIXTONITE_HUNK_PACK_PRODUCT_ID, 4.99)      // Purchase type
            );

        /// <summary>
        /// The amount is written out in full as 1000000; the name spells it out in words.
        /// </summary>
        public static VirtualCurrencyPack MIXTONITE_MILL_PACK = new VirtualCurrencyPack(
            "A million Mixtonite",                                    // Name
            "Good god...",                     // Description
            MIXTONITE_MILL_PACK_PRODUCT_ID,                    // Item ID
            1000000,                                          // Number of currencies in the pack
            MIXTONITE_CURRENCY_ITEM_ID,                    // The currency associated with this pack
            new PurchaseWithMarket(MIXTONITE_MILL_PACK_PRODUCT_ID, 9.99)      // Purchase type
            );

        /** Virtual Goods **/

        public static VirtualGood MOD_100 = new SingleUseVG(
            "Common mod",            // name
            "Modify your game just a little bit",                 // description
            "mod_100",           // item id
            new PurchaseWithVirtualItem(MIXTONITE_CURRENCY_ITEM_ID, 100)  // the way this virtual good is purchased
            );

        /// <summary>
        /// The mods cost Mixtonite rather than real money, and each id carries its price, for
        /// example mod_200 for 200.
        /// </summary>
        public static VirtualGood MOD_200 = new SingleUseVG(
            "Slightly less common mod",            // name
            "Modify your game just a tad",                 // description
            "mod_200",           // item id
            new PurchaseWithVirtualItem(MIXTONITE_CURRENCY_ITEM_ID, 200)  // the way this virtual good is purchased
            );

        public static VirtualGood MOD_300 = new SingleUseVG(
            "Less common mod",            // name
            "This seems to modify the game",                 // description
            "mod_300",           // item id
            new PurchaseWithVirtualItem(MIXTONITE_CURRENCY_ITEM_ID, 300)  // the way this virtual good is purchased
            );

        public static VirtualGood MOD_400 = new SingleUseVG(
            "Atypical mod",            // name
            "Atypically modificating mod",                 // description
            "mod_400",           // item id
            new PurchaseWithVirtualItem(MIXTONITE_CURRENCY_ITEM_ID, 400)  // the way this virtual good is purchased
            );

        public static VirtualGood MOD_500 = new SingleUseVG(
            "Quite atypical mod",            // name
            "Yeah, modify it!",                 // description
            "mod_500",           // item id
            new PurchaseWithVirtualItem(MIXTONITE_CURRENCY_ITEM_ID, 500)  // the way this virtual good is purchased
            );

        public static VirtualGood MOD_1000 = new SingleUseVG(
            "Cool mod",            // name
            "This is cool",                 // description
            "mod_1000",           // item id
            new PurchaseWithVirtualItem(MIXTONITE_CURRENCY_ITEM_ID, 1000)  // the way this virtual good is purchased
            );

        public static VirtualGood MOD_2000 = new SingleUseVG(
            "Really cool mod",            // name
            "This is really cool",                 // description
            "mod_2000",           // item id
            new PurchaseWithVirtualItem(MIXTONITE_CURRENCY_ITEM_ID, 2000)  // the way this virtual good is purchased
            );

        public static VirtualGood MOD_5000 = new SingleUseVG(
            "Awesome mod",            // name
            "Wow",                 // description
            "mod_5000",           // item id
            new PurchaseWithVirtualItem(MIXTONITE_CURRENCY_ITEM_ID, 5000)  // the way this virtual good is purchased
            );

        public static VirtualGood MOD_10000 = new SingleUseVG(
            "Super awesome mod",            // name
            "Super wow",                 // description
            "mod_10000",           // item id
            new PurchaseWithVirtualItem(MIXTONITE_CURRENCY_ITEM_ID, 10000)  // the way this virtual good is purchased
            );

        /// <summary>
        /// The category lists only the three currency packs; the mods and the lifetime good belong
        /// to no category.
        /// </summary>
        public static VirtualCategory GENERAL_CATEGORY = new VirtualCategory(
                "General", new List<string>(new string[]{MIXTONITE_TENK_PACK_PRODUCT_ID,MIXTONITE_HUNK_PACK_PRODUCT_ID,MIXTONITE_MILL_PACK_PRODUCT_ID}));

        /// <summary>
        /// LifetimeVG is bought once and stays owned, unlike the single-use mods that are used up.
        /// </summary>
        public static VirtualGood INFINITE_MIXTONITE_LTVG = new LifetimeVG(
            "Infinite Mixtonite",                                    // Name
            "Unlimited power!",                 // Description
            INFINITE_MIXTONITE_LIFETIME_PRODUCT_ID,    // Item ID
            new PurchaseWithMarket(INFINITE_MIXTONITE_LIFETIME_PRODUCT_ID, 19.99)  // Purchase Type ($19.99)
            );

        /// <summary>
        /// Soomla compares this version with its stored one to decide whether to reload the
        /// catalogue, so raise it whenever the items change.
        /// </summary>
        public int GetVersion() { return 0; }

        public VirtualCurrency[] GetCurrencies() {
            return new VirtualCurrency[]{MIXTONITE_CURRENCY};
        }

        public VirtualGood[] GetGoods() {
            // Every good has to be listed here, or the store will not know it even though it is
            // declared above.
            return new VirtualGood[]{MOD_100, MOD_200, MOD_300, MOD_400, MOD_500, MOD_1000, MOD_2000, MOD_5000, MOD_10000,INFINITE_MIXTONITE_LTVG};
        }

        public VirtualCurrencyPack[] GetCurrencyPacks() {
            return new VirtualCurrencyPack[]{MIXTONITE_TENK_PACK, MIXTONITE_HUNK_PACK, MIXTONITE_MILL_PACK};
        }
    
        public VirtualCategory[] GetCategories(){
            return new VirtualCategory[]{GENERAL_CATEGORY};
        }
    
    }
}
