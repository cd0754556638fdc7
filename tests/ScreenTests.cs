/*
 * Tests of the in-game MainUI across modes. LoadGame sets the player count, the local id, the
 * mode, the duration and the variant, then loads the mode's scene and returns its MainUI. The
 * cases check the score and end screens' columns and points, the local indicator, the bomb
 * cooldown masks after a thrown bomb, and the timer's warning colour.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenTests : GameTest {
	// The mode's scene as a phone of a two-player game loads it (the game boots the first time); its MainUI.
	public static Transform LoadGame(int mode = 0, int my_id = 0, int duration = 3, int variant = 0) {
		// Boots only once. The static settings are set before LoadScene so that the scene reads
		// them when it starts.
		if (!Find("GameManager")) Boot();
		NetworkManager.player_count = 2;
		NetworkManager.my_player_id = my_id;
		GlobalManager.current_mode = mode;
		GlobalManager.current_duration = duration;
		GlobalManager.current_variant = variant;
		Engine.LoadScene("game_" + mode);
		Frames(0.1f);
		return Find("MainUI").transform;
	}

	[Fact]
	public void Job17_ScoreScreens_ShowAColumnAPlayerAndAPointASetCentred() {
		// Duration 1 gives one point slot per player.
		Transform ui = LoadGame(0, 0, 1);
		foreach (string name in new[] { "ScoresScreen", "EndScreen" }) {
			ui.Find(name).gameObject.SetActive(true);
			Frames(0.1f);
			Transform scores = ui.Find(name + "/scores");
			// Two players show the first two columns only.
			Assert.Equal(new[] { true, true, false, false }, new[] { 0, 1, 2, 3 }.Select(i => scores.Find("score_" + i).gameObject.activeSelf));
			Assert.All(new[] { 0, 1 }, i => Assert.Equal(new[] { true, false, false }, new[] { 1, 2, 3 }.Select(j => scores.Find("score_" + i + "/point_" + j).gameObject.activeSelf)));
			// The columns centred where four were (0..450), the point where three were (60..180).
			Assert.Equal(225f, (scores.Find("score_0").position.x + scores.Find("score_1").position.x) / 2 - ui.position.x, 3);
			Assert.Equal(120f, scores.Find("score_1/point_1").position.y - ui.position.y, 3);
		}
	}

	[Fact]
	public void Job17_Indicator_ShowsOnlyOverTheLocalPlayer() {
		Transform ui = LoadGame(0, 1);
		// Panels are numbered from 1, so local id 1 shows the indicator over P2 only.
		Assert.Equal(new[] { false, true, false, false }, new[] { 1, 2, 3, 4 }.Select(i => ui.Find("P" + i + "/indicator").gameObject.activeSelf));
	}

	[Fact]
	public void Job17_ItemCooldown_ABombFreezesTheOthersAndShrinksTheirMasksUntilItEnds() {
		Boot();
		Phones.Match(GameMode.Run, 2);
		Phones.Play(7f, 2);
		Transform ui = Find("MainUI").transform;
		Find("GameMode").GetComponent<FugitiveController>().throwBomb();
		// 3 s into the 6 s cooldown.
		Phones.Play(3f, 2);
		Assert.True(GlobalManager.items_blocked && !ui.Find("bombs_3").gameObject.activeSelf);
		foreach (string bomb in new[] { "bombs_1", "bombs_2" }) {
			RectTransform frozen = (RectTransform)ui.Find(bomb + "/freezemask/frozen");
			Assert.True(ui.Find(bomb + "/blocked").gameObject.activeSelf && frozen.parent.gameObject.activeSelf);
			// Half the six-second cooldown, half the mask.
			Assert.Equal(75f, frozen.sizeDelta.y, 0);
			// The width stays 120; only the height shrinks.
			Assert.Equal(120f, frozen.sizeDelta.x);
		}
		// The cooldown has ended 6.1 s after the throw.
		Phones.Play(3.1f, 2);
		Assert.False(GlobalManager.items_blocked);
		Assert.All(new[] { "bombs_1", "bombs_2" }, b => Assert.False(ui.Find(b + "/blocked").gameObject.activeSelf || ui.Find(b + "/freezemask").gameObject.activeSelf));
	}

	[Fact]
	public void Job17_TimerColour_TurnsToTheWarningColourFromFiveSeconds() {
		foreach (int mode in new[] { 0, 2 }) {
			Text timer = LoadGame(mode).Find("Timer").GetComponent<Text>();
			string[] texts = { "", "6", "5", "0" };
			// Each text gets one step, so the colour update runs. "" and "6" stay white; "5" and
			// "0" turn red.
			Assert.Equal(new[] { Color.white, Color.white, Color.red, Color.red }, texts.Select(t => { timer.text = t; Engine.Step(); return timer.color; }));
		}
	}
}
