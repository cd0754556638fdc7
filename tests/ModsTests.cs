/*
 * Tests of the mods screen and the active-mods bar. MenuTest helpers reach the mods page and read
 * the selectors' labels. The cases check locked, free and priced selectors, and how selections
 * fill the bar in order and set the global variant, extras and duration. They also check the bar's
 * five-item limit, its cost and affordability tint, and the title-shake stat that unlocks extra 3.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ModsTests : MenuTest {
	/// <summary>
	/// Returns the image of the bar's i-th mod slot, numbered from 0.
	/// </summary>
	static Image Icon(int i) { return Bar.content.transform.Find("mod_" + i).GetComponent<Image>(); }
	static Color BaseColor { get { return Bar.content.transform.Find("base").GetComponent<Image>().color; } }

	[Fact]
	public void Job4_Mods_ShowTheUnlockedAndFillTheActiveModsBar() {
		BootSeen();
		ToModeSelector();
		ToMods();
		Assert.Equal("Disco", SelectorText("style_1", "name"));
		Assert.Equal("200", SelectorText("style_1", "price"));
		Assert.Equal(GlobalManager.free_txt, SelectorText("style_0", "price"));
		Assert.Equal("Fragile screens", SelectorText("extra_0", "name"));
		// A locked extra shows "?" in place of its name.
		Assert.Equal("?", SelectorText("extra_1", "name"));
		Assert.False(Shown(Selector("extra_3").gameObject, "Pricetag"));
		Assert.True(Shown(Selector("style_0").gameObject, "selector") && Shown(Selector("duration_3").gameObject, "selector"));

		Selector("style_3").Select();
		Selector("extra_0").Select();
		Selector("extra_2").Select();
		Selector("duration_2").Select();
		Frames(0.5f);
		Assert.True(Bar.content.activeSelf);
		// Icons follow the order of selection. A duration is not a mod, so it takes no slot and
		// the fourth slot stays hidden.
		Assert.Equal("style_3", Icon(0).sprite.name);
		Assert.Equal("extra_0", Icon(1).sprite.name);
		Assert.Equal("extra_2", Icon(2).sprite.name);
		Assert.False(Icon(3).gameObject.activeSelf);
		// The sum of the three selected mods; the duration adds nothing.
		Assert.Equal(900, ModIndicator.GetCost());
		Assert.Equal("The undead walk among us", TextOf(Menu.mods_selector.transform.Find("option_text").gameObject));
		Assert.Equal(2, GlobalManager.current_duration);
		Assert.True(GlobalManager.extras[0] && GlobalManager.extras[2]);
	}

	[Fact]
	public void Job14_TitleShakes_CountInTensAndUnlockExtra3Once() {
		BootSeen();
		// The two acceleration vectors tilt by the same angle to either side of straight down, so
		// each loop makes one left-right shake pair.
		Vector3 left = new Vector3(Mathf.Sin(0.26f), -Mathf.Cos(0.26f), 0), right = new Vector3(-left.x, left.y, 0);
		for (int i = 0; i < 100; i++) {
			Input.acceleration = left; Engine.Step();
			Input.acceleration = right; Engine.Step();
			// After 15 pairs the stat reads 10, so shakes are counted in tens.
			if (i == 14) Assert.Equal(10, GlobalManager.GetStatInt("stats_totaltitleshakes"));
		}
		Assert.Equal(100, GlobalManager.GetStatInt("stats_totaltitleshakes"));
		Assert.True(GlobalManager.extras_unlocks[3]);
		ToModeSelector();
		Assert.NotEqual(Color.white, Menu.mode_selector.transform.Find("ModsButton").GetComponent<Image>().color);
		ToMods();
		Assert.Equal("Googly eyes", SelectorText("extra_3", "name"));
		// Opening the mods page clears the unlock marker; the mods button is back to white after
		// leaving the page.
		Assert.False(GlobalManager.unlock_marker);
		Press(KeyCode.Escape);
		Assert.Equal(Color.white, Menu.mode_selector.transform.Find("ModsButton").GetComponent<Image>().color);
	}

	[Fact]
	public void Rule_ModIndicator_HoldsFiveModsAndPulsesWhenTooDear() {
		BootSeen();
		ModIndicator bar = Bar;
		Assert.False(bar.content.activeSelf);
		bar.AddItem("style", 2, 300);
		for (int i = 0; i < 4; i++) bar.AddItem("extra", i, 100);
		Assert.True(bar.content.activeSelf);
		// 300 for the style plus 4 × 100 for the extras.
		Assert.Equal(700, ModIndicator.GetCost());
		Frames(0.2f);
		// The balance is 0, so the base turns away from white after a short time.
		Assert.NotEqual(Color.white, BaseColor);
		Assert.False(bar.ModsAffordable());
		GlobalManager.infinite_power = true;
		Assert.True(bar.ModsAffordable());

		// A sixth add leaves the count at 5.
		bar.AddItem("extra", 0, 100);
		Engine.Step();
		Assert.Equal(5, ModIndicator.current_mods.Count);
		Assert.True(BaseColor.g < 0.5f && BaseColor.b > 0.5f);

		// Removing from the last index down keeps every index valid. The bar stays visible for up
		// to 0.5 s before it hides.
		for (int i = 4; i >= 0; i--) bar.RemoveItem(i);
		Assert.True(bar.content.activeSelf);
		Frames(0.5f);
		Assert.False(bar.content.activeSelf);
	}

	[Fact]
	public void Rule_ModSelectors_LockedIdleExclusiveSwapToggleAndDuration() {
		GlobalManager.Unlock("extra", 1);
		BootSeen();
		ToModeSelector();
		ToMods();
		Assert.Equal("Deal with it", SelectorText("extra_1", "name"));
		// extra_3 is still locked, so selecting it adds nothing.
		Selector("extra_3").Select();
		Assert.Empty(ModIndicator.current_mods);

		Selector("extra_0").Select();
		Selector("style_1").Select();
		// Styles exclude one another: style_2 replaces style_1 and sits at index 0.
		Selector("style_2").Select();
		Assert.Equal(2, ModIndicator.current_mods.Count);
		Assert.Equal(2, ((Mod)ModIndicator.current_mods[0])._id);
		Selector("extra_2").Select();
		// Two more extras fill the bar to five.
		Bar.AddItem("extra", 3, 500);
		Bar.AddItem("extra", 3, 500);
		Assert.Equal(5, ModIndicator.current_mods.Count);
		// With a full bar, selecting extra_1 takes the place of extra_0.
		Selector("extra_1").Select();
		Assert.True(GlobalManager.extras[1] && !GlobalManager.extras[0]);
		Assert.Single(Bar.FindItem(1));
		Assert.Empty(Bar.FindItem(0));

		// Selecting an active extra turns it off; selecting it again turns it back on.
		Selector("extra_2").Select();
		Assert.False(GlobalManager.extras[2]);
		Assert.Empty(Bar.FindItem(2));
		Selector("extra_2").Select();
		Assert.True(GlobalManager.extras[2]);

		int mods = ModIndicator.current_mods.Count;
		// Durations exclude only one another and are not counted as mods.
		Selector("duration_1").Select();
		Assert.Equal(1, GlobalManager.current_duration);
		Assert.Equal(mods, ModIndicator.current_mods.Count);
		Assert.False(Shown(Selector("duration_3").gameObject, "selector"));

		// Lock shows "?" as the name; Unlock shows the price again.
		Selector("extra_1").Lock();
		Assert.Equal("?", SelectorText("extra_1", "name"));
		Selector("extra_1").Unlock();
		Assert.Equal("200", SelectorText("extra_1", "price"));
	}
}
