/*
 * Checks the store panel, purchases and rewarded ads against the Market and Advertisement results
 * set by the tests, including the switch to the unlimited-currency display.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using Soomla.Store;
using Xunit;

public class StoreTests : MenuTest {
	static string Price(string product) { return TextOf(Menu.store_panel.transform.Find("page1/" + product + "/price").gameObject); }

	[Fact]
	public void Job7_Store_ShowsPricesAndAnUnpaidMarketOrSkippedAdGiveNothing() {
		BootSeen();
		Earn(300);
		Menu.showStore();
		Frames(0.1f);
		Assert.True(Shown(Menu.store_panel, "page1") && !Shown(Menu.store_panel, "infinite"));
		Assert.Equal("0.99", Price("tenk_mixtonite"));
		Assert.Equal("9.99", Price("mill_mixtonite"));
		Assert.Equal("19.99", Price("unlimited_mixtonite"));
		Menu.Buy("tenk_mixtonite");
		Menu.Buy("unlimited_mixtonite");
		Menu.Restore();
		Menu.WatchAd();
		Frames(0.2f);
		// Neither the unpaid purchases nor the ad changed the 300 earned before.
		Assert.Equal("300", Counter);
		Assert.False(GlobalManager.infinite_power);
		Menu.hideStore();
		Assert.False(Menu.store_panel.activeSelf);
	}

	[Fact]
	public void Rule_Store_PayingMarketAndWatchedAdGiveFromTheFrameAfter() {
		// Set before boot, so every purchase in this test is paid.
		Market.Pays = true;
		BootSeen();
		Menu.Buy("hunk_mixtonite");
		// The purchase is not credited in the same frame; the next engine step adds the 100000.
		Assert.Equal(0, GlobalManager.mixtonite);
		Engine.Step();
		Assert.Equal(100000, GlobalManager.mixtonite);
		Frames(0.1f);
		Assert.Equal("100000", Counter);
		Advertisement.Result = ShowResult.Finished;
		Menu.WatchAd();
		Frames(0.1f);
		Assert.Equal(100000 + GlobalManager.AD_REWARD, GlobalManager.mixtonite);
		// mod_100 has no market price, so the lookup returns an empty string.
		Assert.Equal(string.Empty, GlobalManager.GetMarketPrice("mod_100"));

		Menu.Buy("unlimited_mixtonite");
		Frames(0.1f);
		Assert.True(GlobalManager.infinite_power);
		Assert.True(Shown(Menu.currency_counter, "infinite") && !Shown(Menu.currency_counter, "Text"));
		Menu.showStore();
		Assert.True(Shown(Menu.store_panel, "infinite") && !Shown(Menu.store_panel, "page1"));
		// Once the currency is unlimited, a further credit of 500 leaves the balance unchanged.
		GlobalManager.ShutUpAndTakeMyMoney(500);
		Frames(0.1f);
		Assert.Equal(100000 + GlobalManager.AD_REWARD, GlobalManager.mixtonite);
	}
}
