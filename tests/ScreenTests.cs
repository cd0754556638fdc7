using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenTests : GameTest {
	// The end screen's score board: a column a player, a point a set, laid out for four players
	// and three sets.
	static GameObject ScoreBoard() {
		GameObject screen = Scenes.Ui("ScoreScreen", null, false);
		GameObject scores = Scenes.Ui("scores", screen);
		for (int i = 0; i < 4; i++) {
			GameObject score = Scenes.Ui("score_" + i, scores);
			score.transform.localPosition = new Vector3(200 * i, 0, 0);
			for (int j = 1; j <= 3; j++) Scenes.Ui("point_" + j, score).transform.localPosition = new Vector3(0, -100 * j, 0);
		}
		Scenes.Add<ScoreScreenController>(screen);
		return screen;
	}

	[Fact]
	public void Job17_ScoreScreen_ShowsAColumnAPlayerAndAPointASetCentred() {
		NetworkManager.player_count = 2;
		GlobalManager.current_duration = 1;
		GameObject screen = ScoreBoard();
		screen.SetActive(true);
		Frames(0.1f);
		Transform scores = screen.transform.Find("scores");
		Assert.Equal(new[] { true, true, false, false }, new[] { 0, 1, 2, 3 }.Select(i => scores.Find("score_" + i).gameObject.activeSelf));
		Assert.Equal(new[] { true, false, false }, new[] { 1, 2, 3 }.Select(j => scores.Find("score_0").Find("point_" + j).gameObject.activeSelf));
		// The two columns sit where the middle of four did, the one point where the middle of three.
		Assert.Equal(300f, (scores.Find("score_0").position.x + scores.Find("score_1").position.x) / 2, 3);
		Assert.Equal(-200f, scores.Find("score_1").Find("point_1").position.y, 3);
	}

	[Fact]
	public void Job17_Indicator_ShowsOnlyOverTheLocalPlayer() {
		NetworkManager.my_player_id = 1;
		GameObject[] marks = new GameObject[4];
		for (int i = 0; i < 4; i++) Scenes.Add<IndicatorController>(marks[i] = Scenes.Obj("Indicator", Scenes.Obj("P" + (i + 1))));
		Frames(0.1f);
		Assert.Equal(new[] { false, true, false, false }, marks.Select(m => m.activeSelf));
	}

	[Fact]
	public void Job17_ItemCooldown_FreezesTheItemAndShrinksItsMaskUntilItEnds() {
		GameObject bomb = Scenes.Ui("bomb_1");
		RectTransform frozen = (RectTransform)Scenes.Ui("frozen", Scenes.Ui("freezemask", bomb)).transform;
		frozen.sizeDelta = new Vector2(120, 150);
		GameObject blocked = Scenes.Ui("blocked", bomb);
		ItemController item = Scenes.Add<ItemController>(bomb);
		Frames(0.1f);
		Assert.False(blocked.activeSelf);

		// The controller blocks its items when a bomb is used, as blockBombs does.
		item.startCooldown(3f);
		GlobalManager.items_blocked = true;
		Frames(1.5f);
		Assert.True(blocked.activeSelf && frozen.parent.gameObject.activeSelf && GlobalManager.items_blocked);
		Assert.Equal(75f, frozen.sizeDelta.y, 0);
		Assert.Equal(120f, frozen.sizeDelta.x);
		Frames(1.6f);
		Assert.False(blocked.activeSelf || frozen.parent.gameObject.activeSelf || GlobalManager.items_blocked);
	}

	[Fact]
	public void Job17_TimerColour_TurnsToTheWarningColourFromFiveSeconds() {
		Text timer = Scenes.Label("Timer", Scenes.Ui("MainUI"));
		Scenes.Add<TimerColor>(timer.gameObject, t => t.colors = new[] { Color.white, Color.red });
		foreach (var c in new[] { new { text = "", color = Color.white }, new { text = "6", color = Color.white }, new { text = "5", color = Color.red }, new { text = "0", color = Color.red } }) {
			timer.text = c.text;
			Frames(0.1f);
			Assert.Equal(c.color, timer.color);
		}
	}
}
