/*
 * Game tests for the main menu, driven through the menu controller's button methods and simulated
 * keys, with frames stepped so that animations and timers run. The abstract MenuTest base holds
 * helpers shared with the mods tests: booting with or without the tutorial flag, pressing a key,
 * reaching screens, turning the mode scroll and adding currency. The MenuTests cases follow one
 * path through the screens: the help pages, the Escape chain back to the main menu, mode pages and
 * the feedback prompt, and paying for mods. They check the counter, the store, the lobby and the
 * loaded level that follow.
 */
using System;
using UnityEngine;
using UnityEngine.UI.Extensions;
using Xunit;

// The menu's helpers for the menu, mods and store tests: the game started with the tutorial seen
// (or not), a key pressed for a frame, the screens reached through their buttons' methods.
public abstract class MenuTest : GameTest {
	/// <summary>
	/// The flag is set before Boot, so the help panel starts closed; a plain Boot, as in Job2,
	/// opens it on page1.
	/// </summary>
	protected static void BootSeen() { PlayerPrefs.SetInt("tutorial_1", 1); Boot(); }
	/// <summary>
	/// The key is held for exactly one engine step, so a handler that reads it sees it on one frame
	/// only. The following second of frames lets the screen change finish before the assertions.
	/// </summary>
	protected static void Press(KeyCode key) { Input.SetKey(key, true); Engine.Step(); Input.SetKey(key, false); Frames(1f); }
	protected static void ToModeSelector() { Menu.createGame(); Frames(1f); }
	protected static void ToMods() { Menu.openMods(); Frames(1f); }
	protected static ModIndicator Bar { get { return Find("ActiveMods").GetComponent<ModIndicator>(); } }
	protected static ModSelectorScript Selector(string name) { return Menu.mods_page.transform.Find(name).GetComponent<ModSelectorScript>(); }
	/// <summary>
	/// The "price" label sits under the selector's Pricetag child; any other label, such as "name",
	/// is looked up directly under the selector.
	/// </summary>
	protected static string SelectorText(string name, string label) { Transform t = Menu.mods_page.transform.Find(name); return TextOf((label == "price" ? t.Find("Pricetag") : t).Find(label).gameObject); }
	protected static string Counter { get { return TextOf(Menu.currency_counter.transform.Find("Text").gameObject); } }
	protected static bool Shown(GameObject parent, string child) { return parent.transform.Find(child).gameObject.activeSelf; }
	protected static void Page(int page) {
		HorizontalScrollSnap snap = Menu.mode_selector.transform.Find("mode_scroll").GetComponent<HorizontalScrollSnap>();
		// Puts the content one page width further left for each page; with page width w, page 2
		// sits at -2w. The single step lets the snap and the mode selector pick up the new page.
		snap.content.anchoredPosition = new Vector2(-page * snap.pageWidth, 0);
		Engine.Step();
	}
	protected static void Earn(int amount) { GlobalManager.Gimme(amount); Frames(0.2f); }
}

public class MenuTests : MenuTest {
	[Fact]
	public void Job2_HelpPages_TurnAndTheLastMarksTheTutorialSeen() {
		Boot();
		GameObject help = Menu.menu.transform.Find("HelpPanel").gameObject;
		Assert.True(help.activeSelf && Shown(help, "page1"));
		Assert.False(Shown(help.transform.Find("page1").gameObject, "CloseButton"));
		// Starting from page1, five calls land on page6.
		for (int i = 0; i < 5; i++) Menu.nextHelpPage();
		Assert.True(Shown(help, "page6") && !Shown(help, "page5"));
		Menu.prevHelpPage();
		Assert.True(Shown(help, "page5") && !Shown(help, "page6"));
		Menu.nextHelpPage();
		// The first call returns to page6; the second goes past the last page, which closes the
		// panel and stores tutorial_1 as 1.
		Menu.nextHelpPage();
		Assert.False(help.activeSelf);
		Assert.Equal(1, PlayerPrefs.GetInt("tutorial_1"));
		Net.reloadMenu();
		Frames(1f);
		help = Menu.menu.transform.Find("HelpPanel").gameObject;
		Assert.False(help.activeSelf);
		// With the tutorial already seen, page1 now has a close button, and going back from page1
		// closes the panel.
		Menu.showHelp();
		Assert.True(Shown(help.transform.Find("page1").gameObject, "CloseButton"));
		Menu.prevHelpPage();
		Assert.False(help.activeSelf);
	}

	[Fact]
	public void Job3_BackButton_StepsBackThroughTheScreensAndLeavesTheLobby() {
		BootSeen();
		ToModeSelector();
		ToMods();
		Press(KeyCode.Escape);
		Assert.True(Menu.mode_selector.activeSelf && !Menu.mods_selector.activeSelf);
		// Going back from the first mode page opens the feedback prompt instead of changing the
		// page.
		Menu.prevMode();
		Assert.True(Menu.feedback.activeSelf);
		Press(KeyCode.Escape);
		Assert.False(Menu.feedback.activeSelf);
		Menu.showStore();
		Press(KeyCode.Escape);
		Assert.False(Menu.store_panel.activeSelf);
		Assert.True(Menu.mode_selector.activeSelf);
		Press(KeyCode.Escape);
		Assert.True(Menu.menu.activeSelf && !Menu.mode_selector.activeSelf);

		ToModeSelector();
		// Selecting the default mode, page 0, hosts a lobby, so this side becomes the server.
		Menu.selectMode();
		Frames(1f);
		Assert.True(Network.isServer);
		MainMenuController lobby = Menu;
		Press(KeyCode.Escape);
		// Leaving the lobby reloads the menu scene, so a new controller instance replaces the old
		// one and the server stops.
		Assert.NotSame(lobby, Menu);
		Assert.Equal("menu", Application.loadedLevelName);
		Assert.True(Menu.menu.activeSelf);
		Assert.False(Network.isServer);
	}

	[Fact]
	public void Job5_ModeSelection_AppliesTheModsAndFollowsTheScrollPage() {
		// Mods queued before boot are applied when the mode selector opens: style 2 becomes the
		// variant and extra 0 is switched on.
		ModIndicator.current_mods.Add(new Mod("style", 2, 300));
		ModIndicator.current_mods.Add(new Mod("extra", 0, 100));
		BootSeen();
		ToModeSelector();
		Assert.Equal(2, GlobalManager.current_variant);
		Assert.True(GlobalManager.extras[0]);
		GameObject modes = Menu.mode_selector;
		Assert.Equal(0, GlobalManager.current_mode);
		Assert.True(!Shown(modes, "PrevMode") && Shown(modes, "NextMode"));
		Page(1);
		Assert.Equal(1, GlobalManager.current_mode);
		Assert.True(Shown(modes, "PrevMode") && Shown(modes, "NextMode"));
		Page(2);
		Assert.Equal(2, GlobalManager.current_mode);
		Assert.True(Shown(modes, "PrevMode") && !Shown(modes, "NextMode"));
		// Going forward from the last page also opens the feedback prompt.
		Menu.nextMode();
		Assert.True(Menu.feedback.activeSelf);
		Menu.hideFeedback();
		Menu.prevMode();
		Assert.False(Menu.feedback.activeSelf);
	}

	[Fact]
	public void Rule_FeedbackPrompt_ShowsAtMostOnceADay() {
		BootSeen();
		ToModeSelector();
		// A prompt 23 hours ago keeps it closed and one 25 hours ago lets it open, so the cut-off
		// lies between the two.
		PlayerPrefs.SetString("feedbacktime", DateTime.Now.AddHours(-23).ToString());
		Menu.prevMode();
		Assert.False(Menu.feedback.activeSelf);
		Engine.Step();
		PlayerPrefs.SetString("feedbacktime", DateTime.Now.AddHours(-25).ToString());
		Menu.prevMode();
		Assert.True(Menu.feedback.activeSelf);
	}

	[Fact]
	public void Job6_PayAndStart_ChargesTheModsAndStartsTheSoloChallenge() {
		BootSeen();
		Earn(1000);
		ToModeSelector();
		ToMods();
		Selector("style_1").Select();
		Press(KeyCode.Escape);
		Page(2);
		Menu.selectMode();
		Frames(0.3f);
		// The counter counts down from 1000 to 800, so 0.3 s in it shows a value strictly between
		// the two.
		int shown = int.Parse(Counter);
		Assert.InRange(shown, 801, 999);
		Frames(1f);
		Assert.Equal("game_2", Application.loadedLevelName);
		// 1000 earned minus the 200 that style_1 costs.
		Assert.Equal(800, GlobalManager.mixtonite);
		Assert.Equal(1, GlobalManager.current_variant);
	}

	[Fact]
	public void Rule_SelectMode_ChargesOnlyWhatIsAffordableAndRunOrStopOpenTheLobby() {
		BootSeen();
		ToModeSelector();
		ToMods();
		Selector("style_4").Select();
		Press(KeyCode.Escape);
		Menu.selectMode();
		// With a zero balance style_4 is unaffordable, so the store opens instead of a lobby, 0.3
		// to 0.6 s after selecting.
		Frames(0.3f);
		Assert.False(Menu.store_panel.activeSelf);
		Frames(0.3f);
		Assert.True(Menu.store_panel.activeSelf);
		Assert.Equal("0", Counter);
		Press(KeyCode.Escape);

		Earn(1500);
		Page(1);
		Menu.selectMode();
		Frames(1.5f);
		// The counter already shows 1500 minus style_4's 1000, but the balance stays 1500 until
		// startGame; after that the store's item balance is 500.
		Assert.Equal("500", Counter);
		Assert.True(Network.isServer);
		Assert.True(Menu.boards[0].activeSelf);
		Assert.StartsWith("SuperMixRoom", TextOf(Menu.boards[0].transform.Find("Canvas/GameName").gameObject));
		Assert.Equal(1500, GlobalManager.mixtonite);
		Menu.startGame();
		Engine.Step();
		Assert.Equal("game_1", Application.loadedLevelName);
		Assert.Equal(500, Soomla.Store.StoreInventory.GetItemBalance("currency_mixtonite"));
	}

	[Fact]
	public void Rule_InfinitePower_SkipsPayment() {
		// Lets the store purchase below succeed, which turns on infinite power.
		Soomla.Store.Market.Pays = true;
		BootSeen();
		Earn(1500);
		Menu.Buy("unlimited_mixtonite");
		Frames(0.2f);
		ToModeSelector();
		ToMods();
		Selector("style_4").Select();
		Press(KeyCode.Escape);
		Page(2);
		Menu.selectMode();
		Frames(0.5f);
		Assert.Equal("game_2", Application.loadedLevelName);
		Assert.True(GlobalManager.infinite_power);
		// With infinite power the mods cost nothing and the balance is untouched.
		Assert.Equal(1500, GlobalManager.mixtonite);
	}
}
