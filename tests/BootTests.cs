using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BootTests : GameTest {
	[Fact]
	public void Job1_Boot_LoadsTheMenuWithLocalisedTextsAndOpensTheTutorialOnFirstRun() {
		Boot();
		Assert.Equal("menu", Application.loadedLevelName);
		Assert.True(Menu.menu.activeSelf);
		Assert.Equal("V. " + Application.version, TextOf(Menu.menu.transform.Find("version_txt").gameObject));
		Assert.Equal("Create game", TextOf(Menu.create_button.transform.Find("Text").gameObject));
		Assert.True(Menu.menu.transform.Find("HelpPanel").gameObject.activeSelf);
		Assert.NotEmpty(Find("GameManager").GetComponent<AudioSource>().one_shots);
	}
}
