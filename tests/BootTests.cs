/*
 * Checks the start-up path: Boot brings up the menu scene with its version and button texts, opens
 * the help panel and plays a sound, and the phone's language picks the texts, with Spanish shown
 * in Spanish and any other language, French here, falling back to English, also in the store
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BootTests : MenuTest {
	[Fact]
	public void Job1_Boot_LoadsTheMenuWithLocalisedTextsAndOpensTheTutorialOnFirstRun() {
		Boot();
		Assert.Equal("menu", Application.loadedLevelName);
		Assert.True(Menu.menu.activeSelf);
		Assert.Equal("V. " + Application.version, TextOf(Menu.menu.transform.Find("version_txt").gameObject));
		Assert.Equal("Create game", TextOf(Menu.create_button.transform.Find("Text").gameObject));
		Assert.Equal("Find games", TextOf(Menu.find_button.transform.Find("Text").gameObject));
		Assert.True(Menu.menu.transform.Find("HelpPanel").gameObject.activeSelf);
		Assert.NotEmpty(Find("GameManager").GetComponent<AudioSource>().one_shots);
		Assert.Equal("0", Counter);
		// The GameTest constructor sets both of these to false, and booting must not unlock
		// either.
		Assert.False(GlobalManager.extras_unlocks[1] || GlobalManager.extras_unlocks[3]);
	}

	[Fact]
	public void Job15_Localisation_ASpanishPhoneShowsSpanishTexts() {
		Application.systemLanguage = SystemLanguage.Spanish;
		BootSeen();
		Assert.Equal("Crear partida", TextOf(Menu.create_button.transform.Find("Text").gameObject));
		Assert.Equal("Buscar partidas", TextOf(Menu.find_button.transform.Find("Text").gameObject));
		Menu.showStore();
		// A tenth of a second lets the store panel open and fill its texts before they are read.
		Frames(0.1f);
		Assert.Equal("Restaurar compras", TextOf(Menu.store_panel.transform.Find("restore_purchases").gameObject));
	}

	[Fact]
	public void Rule_Localisation_AnyOtherLanguageShowsEnglish() {
		Application.systemLanguage = SystemLanguage.French;
		BootSeen();
		Assert.Equal("Create game", TextOf(Menu.mode_selector.transform.Find("SelectButton/Text").gameObject));
		Menu.showStore();
		Frames(0.1f);
		Assert.Equal("Watch a video", TextOf(Menu.store_panel.transform.Find("watch_ad").gameObject));
	}
}
