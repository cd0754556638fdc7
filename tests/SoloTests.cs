/*
 * Drives the solo game scene through simulated pointer input and engine steps, and checks its
 * screens, rounds, lives, sounds and rewards. SoloTest's helpers load the scene with a chosen
 * mode, duration and variant. They force the next round's challenge by seeding Random, find an
 * uncovered screen point on a mixto, and tap, drag or flick it; WinRound combines these per
 * challenge. Every test starts with LoadSolo, which calls Boot first, because the game keeps its
 * settings in static GlobalManager fields and reads the static Input and Random. Tests chain
 * NextRound and WinRound, since NextRound waits for mixto_list to be replaced and then for the
 * target display to end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Challenge = SoloChallenge.Challenge;

// The solo game (game_2) played with the pointer. camera_0 looks straight down at orthographic size
// 5, so a world point (x, z) is at screen ((x / 8.89 + 1) * 640, (z / 5 + 1) * 360).
public abstract class SoloTest : GameTest {
	/// <summary>
	/// Looks up the GameMode object again on every access, so it keeps working after a rematch
	/// reloads the scene.
	/// </summary>
	protected static SoloChallenge Solo { get { return Find("GameMode").GetComponent<SoloChallenge>(); } }
	protected static GameObject UiOf(string path) { return Solo.main_ui.transform.Find(path).gameObject; }
	protected static string TextAt(string path) { return TextOf(UiOf(path)); }
	/// <summary>
	/// Casts the untyped ArrayList entry to GameObject. Indexes refer to the current round's list,
	/// so a value taken before NextRound belongs to the old round.
	/// </summary>
	protected static Mixto M(int i) { return ((GameObject)Solo.mixto_list[i]).GetComponent<Mixto>(); }
	protected static List<Mixto> All() { List<Mixto> all = new List<Mixto>(); for (int i = 0; i < Solo.mixto_list.Count; i++) all.Add(M(i)); return all; }

	/// <summary>
	/// The globals are set before the level loads, and two steps run before any test reads the new
	/// scene's UI.
	/// </summary>
	protected static void LoadSolo(int duration = 3, int variant = 0) {
		Boot();
		GlobalManager.current_mode = 2;
		GlobalManager.current_duration = duration;
		GlobalManager.current_variant = variant;
		Application.LoadLevel("game_2");
		Engine.Step();
		Engine.Step();
	}

	// Steps until the next round is rolled, seeding Random on each frame so that the roll is c; then
	// lets the target show for its five seconds, until the mixtos are out.
	protected static void NextRound(Challenge c) {
		// Tries seeds 1, 2, 3 and so on until the first Range(0, 4) after InitState equals the
		// challenge's number. For example, if seed 1 rolls 3 and seed 2 rolls 2, a challenge
		// numbered 2 keeps seed 2.
		int seed = 0;
		do { Random.InitState(++seed); } while (Random.Range(0, 4) != (int)c);
		ArrayList before = Solo.mixto_list;
		// Reseeds before every step, so whichever frame rolls the round draws that same first
		// value. A new list reference in mixto_list marks the new round; the loop fails after 400
		// frames.
		for (int f = 0; Solo.mixto_list == before; f++) { Assert.True(f < 400, "no next round"); Random.InitState(seed); Engine.Step(); }
		Assert.Equal(c, Solo.current_challenge);
		// The extra 0.1 s past the five-second display makes sure game_on has turned true.
		Frames(5.1f);
		Assert.True(Solo.game_on);
	}

	protected static Vector3 ScreenOf(Vector3 w) { return Phones.ScreenPoint(Camera.main, w); }

	// A screen point on the mixto that no other mixto covers.
	protected static Vector3 PointOn(Mixto m) {
		// Tries x and z offsets below 0.7 in 0.1 steps, in all four sign quadrants around the
		// collider centre. The first point whose ray hits this mixto's own collider first is
		// returned; otherwise the centre is used.
		Bounds b = m.GetComponent<BoxCollider>().bounds;
		for (float dx = 0; dx < 0.7f; dx += 0.1f) for (float dz = 0; dz < 0.7f; dz += 0.1f) foreach (int sx in new[] { 1, -1 }) foreach (int sz in new[] { 1, -1 }) {
			Vector3 p = ScreenOf(b.center + new Vector3(sx * dx, 0, sz * dz));
			RaycastHit hit;
			if (Physics.Raycast(Camera.main.ScreenPointToRay(p), out hit, Mathf.Infinity) && hit.collider.gameObject == m.gameObject) return p;
		}
		return ScreenOf(b.center);
	}

	/// <summary>
	/// The step lets the game see the pointer and button in a frame of their own.
	/// </summary>
	protected static void Press(Vector3 p) { Input.mousePosition = p; Input.SetMouseButton(0, true); Engine.Step(); }
	protected static void Release() { Input.SetMouseButton(0, false); Engine.Step(); }
	protected static void Tap(Mixto m) { Press(PointOn(m)); Release(); }

	// Presses on the mixto, holds until it is dragged, moves the pointer to the screen point in small
	// steps, and lets go (a drop), or flicks it when the point is at the screen's border.
	protected static void Drag(Mixto m, Vector3 to, int steps = 10) {
		Vector3 from = PointOn(m);
		Press(from);
		Engine.Step();
		Engine.Step();
		// With 10 steps, step i puts the pointer i/10 of the way along, so the last step lands
		// exactly on the target point.
		for (int i = 1; i <= steps; i++) { Input.mousePosition = Vector3.Lerp(from, to, (float)i / steps); Engine.Step(); }
		// One more frame at the final position before the button goes up.
		Engine.Step();
		Release();
	}
	// To the right border band (half a centimetre: 63 px at 320 dpi).
	protected static void Flick(Mixto m) { Drag(m, new Vector3(1275, PointOn(m).y, 0), 3); }

	// Wins the round, whatever it is, as the player does.
	protected static void WinRound() {
		// Find taps only mixto 0, the one shown as the target. Empty flicks every mixto, Bombs
		// only the explosive ones, and Arrange drags each unplaced one to its zone.
		Challenge c = Solo.current_challenge;
		for (int i = 0; i < Solo.mixto_list.Count; i++) {
			Mixto m = M(i);
			if (c == Challenge.Find && i == 0) Tap(m);
			if (c == Challenge.Empty || (c == Challenge.Bombs && m.explosive)) Flick(m);
			if (c == Challenge.Arrange && !m.placed) Drag(m, ScreenOf(ZoneOf(m).transform.position));
		}
		// Waits at most 60 frames for the round to end. The win effect must then be showing with
		// no message, so neither "No!" nor "Time up!".
		for (int f = 0; Solo.game_on && f < 60; f++) Engine.Step();
		Assert.True(UiOf("FoundFx").activeSelf && !UiOf("SelectMsg").activeSelf);
	}
	// The mixto's zone at the level shown.
	protected static GameObject ZoneOf(Mixto m) {
		// Uses the first active child level under arrange_0 and returns null if none is active.
		foreach (Transform level in Solo.arrange_zones.transform.Find("arrange_0")) if (level.gameObject.activeSelf) return level.Find("zone_" + m.zone).gameObject;
		return null;
	}
}

public class SoloTests : SoloTest {
	/// <summary>
	/// Counts the one-shots logged on the Sound object's AudioSource with that clip name, skipping
	/// null entries.
	/// </summary>
	static int Played(string clip) { return Sound.GetComponent<AudioSource>().one_shots.FindAll(c => c != null && c.name == clip).Count; }

	[Fact]
	public void Job12_PreScreen_ShowsLevelAndReward_AndItsCountdownStartsTheRound() {
		LoadSolo();
		Assert.True(UiOf("PreScreen").activeSelf);
		Assert.Equal("1", TextAt("PreScreen/level"));
		Assert.Equal("100", TextAt("PreScreen/reward"));
		Assert.Equal("5", TextAt("PreScreen/CountDown"));
		Assert.Equal("music_0", Find("MusicSource").GetComponent<AudioSource>().clip.name);
		NextRound(Challenge.Find);
		Assert.False(UiOf("PreScreen").activeSelf);
		// A level-one Find round at the default duration has 15 mixtos.
		Assert.Equal(15, Solo.mixto_list.Count);
		Assert.True(M(14).gameObject.activeSelf);
		Assert.Equal("5", TextAt("Timer"));
	}

	[Fact]
	public void Job12_Find_TapAnotherSaysNo_TapMixto0WinsAndTheNextRoundStarts() {
		LoadSolo();
		NextRound(Challenge.Find);
		GameObject target = UiOf("MixtoShow_2/ui_mixto");
		// The target display must use the very same sprite object as mixto 0, not just an equal
		// one.
		Assert.Same(M(0).transform.Find("bg").GetComponent<SpriteRenderer>().sprite, target.transform.Find("bg").GetComponent<Image>().sprite);
		Assert.Equal(M(0).transform.Find("fg").GetComponent<SpriteRenderer>().color, target.transform.Find("fg").GetComponent<Image>().color);
		ArrayList round1 = Solo.mixto_list;
		Tap(M(3));
		Assert.Equal("No!", TextAt("SelectMsg"));
		Assert.True(UiOf("SelectMsg").activeSelf);
		Tap(M(0));
		Assert.True(UiOf("FoundFx").activeSelf);
		Assert.Equal(1, Played("good"));
		Frames(1.1f);
		Assert.NotSame(round1, Solo.mixto_list);
		// Unity's bool conversion is false for a destroyed object, so this checks that the old
		// round's mixtos were destroyed.
		Assert.False(((GameObject)round1[0]));
	}

	[Fact]
	public void Job12_Arrange_DraggingEveryMixtoIntoTheZoneOfItsColourWinsTheRound() {
		LoadSolo();
		NextRound(Challenge.Arrange);
		Assert.True(Solo.arrange_zones.transform.Find("arrange_0/level_0").gameObject.activeInHierarchy);
		for (int i = 0; i < Solo.mixto_list.Count; i++) {
			if (M(i).placed) continue;
			Drag(M(i), ScreenOf(ZoneOf(M(i)).transform.position));
			// An extra step so the drop is registered before placed is checked.
			Engine.Step();
			Assert.True(M(i).placed);
			Assert.True(ZoneOf(M(i)).GetComponent<BoxCollider>().bounds.Contains(M(i).transform.position));
		}
		Engine.Step();
		Assert.True(UiOf("FoundFx").activeSelf);
		// No life was lost: life_1 is not playing its heartbreak state.
		Assert.NotEqual("heartbreak", UiOf("life_1").GetComponent<Animator>().state);
	}

	[Fact]
	public void Job12_Empty_ThrowingEveryMixtoAwayWins_TimeUpWithOneLeftCostsTheLife() {
		LoadSolo();
		NextRound(Challenge.Empty);
		Assert.Equal(10, Solo.mixto_list.Count);
		WinRound();
		Assert.True(All().TrueForAll(m => m.placed && !m.gameObject.activeSelf));
		NextRound(Challenge.Empty);
		// Every mixto except mixto 0 is thrown away, so one is left when the ten seconds run out.
		for (int i = 1; i < 10; i++) Flick(M(i));
		Frames(10f);
		Assert.Equal("Time up!", TextAt("SelectMsg"));
		Assert.Equal("heartbreak", UiOf("life_1").GetComponent<Animator>().state);
		Assert.True(UiOf("DeadScreen").activeSelf);
		Assert.False(UiOf("DeadScreen/lastlevel_txt").activeSelf);
	}

	[Fact]
	public void Job12_Bombs_ThrowingTheBombsAwayWins_TheOnesLeftGoOffOrFizzleAtTimeUp() {
		LoadSolo();
		NextRound(Challenge.Bombs);
		int bombs = All().FindAll(m => m.explosive).Count;
		Assert.InRange(bombs, 4, 6);
		Assert.True(M(0).GetComponent<Animator>().GetBool("explosive"));
		Assert.True(UiOf("MixtoShow_3/ui_mixto").GetComponent<Animator>().GetBool("explosive"));
		// Each mixto is either explosive or already placed, never both and never neither.
		Assert.True(All().TrueForAll(m => m.explosive != m.placed));
		WinRound();
		Assert.False(M(0).gameObject.activeSelf);
		// These checks expect the bombs to come first in the list, so index bombs is the first
		// safe mixto.
		Assert.True(M(bombs).gameObject.activeSelf);

		NextRound(Challenge.Bombs);
		Flick(M(0));
		Frames(8f);
		// Each bomb that was not thrown away must play exactly one sound, either a boom or a
		// fizzle.
		int left = All().FindAll(m => (m.explosive || m.exploded) && !m.placed).Count;
		Assert.Equal(left, Played("boom") + Played("fsss"));
		Assert.True(Played("boom") > 0);
		Mixto exploded = All().Find(m => m.exploded);
		Assert.Equal(Scenes.mixto_colors[6], exploded.transform.Find("fg").GetComponent<SpriteRenderer>().color);
		Assert.True(UiOf("DeadScreen").activeSelf);
	}

	// Short duration: five rounds a level, half the reward.
	static void PlayLevel() {
		// Covers every challenge once and Find twice. The 1.1 s afterwards gives the completion
		// screen time to appear.
		Challenge[] order = { Challenge.Find, Challenge.Empty, Challenge.Bombs, Challenge.Arrange, Challenge.Find };
		foreach (Challenge c in order) { NextRound(c); WinRound(); }
		Frames(1.1f);
	}

	[Fact]
	public void Job12_LevelComplete_CollectAddsTheLevelsRewardAndLoadsTheMenu() {
		LoadSolo(duration: 1);
		// Duration 1 halves the level-one reward from 100 to 50.
		Assert.Equal("50", TextAt("PreScreen/reward"));
		PlayLevel();
		Assert.True(UiOf("CompleteScreen").activeSelf);
		Assert.Equal("1", TextAt("CompleteScreen/level"));
		Assert.Equal("50", TextAt("CompleteScreen/reward"));
		Solo.Collect();
		Frames(0.2f);
		Assert.Equal("menu", Application.loadedLevelName);
		Assert.Equal(50, GlobalManager.mixtonite);
	}

	[Fact]
	public void Job12_NextLevel_ShowsTheNextPreScreenFaster_AndDeathThereShowsLevelAndTime() {
		LoadSolo(duration: 1);
		PlayLevel();
		// After level one the music runs at pitch 1.1, compared to three decimal places.
		Assert.Equal(1.1f, Find("MusicSource").GetComponent<AudioSource>().pitch, 3);
		Solo.NextLevel();
		Engine.Step();
		Assert.False(UiOf("CompleteScreen").activeSelf);
		Assert.Equal("2", TextAt("PreScreen/level"));
		Assert.Equal("200", TextAt("PreScreen/reward"));
		NextRound(Challenge.Find);
		// Level two's Find round has 20 mixtos. Nothing is tapped, so the round runs out within
		// the 5.1 s.
		Assert.Equal(20, Solo.mixto_list.Count);
		Frames(5.1f);
		Assert.True(UiOf("DeadScreen").activeSelf);
		Assert.Equal("1", TextAt("DeadScreen/level"));
		Assert.Matches("^00:[0-9][0-9]$", TextAt("DeadScreen/time"));
		Assert.True(UiOf("DeadScreen/lastlevel_txt").activeSelf);
	}

	[Fact]
	public void Job12_PauseWithEscape_ThenRematchReloadsTheChallenge() {
		LoadSolo();
		NextRound(Challenge.Find);
		Input.SetKey(KeyCode.Escape, true);
		Engine.Step();
		Input.SetKey(KeyCode.Escape, false);
		Assert.True(UiOf("ExitScreen").activeSelf);
		// With timeScale at 0, the ten seconds of frames must not run the round out to the dead
		// screen.
		Assert.Equal(0f, Time.timeScale);
		Frames(10f);
		Assert.False(UiOf("DeadScreen").activeSelf);
		Solo.resumeGame();
		Assert.Equal(1f, Time.timeScale);
		Solo.rematch();
		Frames(0.2f);
		Assert.Equal("game_2", Application.loadedLevelName);
		Assert.True(UiOf("PreScreen").activeSelf);
		Assert.Equal("1", TextAt("PreScreen/level"));
	}

	[Fact]
	public void Job12_EndOfTheLastLevel_ShowsTheEndScreenWithTimeAndReward() {
		LoadSolo(duration: 1);
		for (int level = 1; level <= 5; level++) {
			PlayLevel();
			// NextLevel is called only between levels, so after the fifth the end screen replaces
			// the completion screen.
			if (level < 5) Solo.NextLevel();
		}
		Assert.False(UiOf("CompleteScreen").activeSelf);
		Assert.True(UiOf("EndScreen").activeSelf);
		Assert.Equal("1250", TextAt("EndScreen/reward"));
		Assert.Matches("^0[0-9]:[0-9][0-9]$", TextAt("EndScreen/time"));
		Assert.True(UiOf("EndScreen/yourtime_txt").activeSelf);
		Assert.True(UiOf("EndScreen/ExitButton").activeSelf && UiOf("EndScreen/RematchButton").activeSelf);
	}
}
