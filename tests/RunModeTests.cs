/*
 * Run-mode tests of the FugitiveController in two- and four-player matches played through the
 * Phones helper. They cover the fugitive display and spawn, taps and the round reset, lives lost
 * at time up, sets, the end screen, the rematch and rewards, throws between neighbours, pause and
 * quit, and the smoke bomb with its cooldown. The helpers read the controller's UI, animator
 * states and mixto list.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RunModeTests : GameTest {
	static FugitiveController Run { get { return Find("GameMode").GetComponent<FugitiveController>(); } }
	static GameObject Ui(string path) { return Run.main_ui.transform.Find(path).gameObject; }
	/// <summary>
	/// Returns the name of the animator state on the UI element at the path.
	/// </summary>
	static string Anim(string path) { return Ui(path).GetComponent<Animator>().state; }
	static GameObject[] Mixtos() { return Run.mixto_list.Cast<GameObject>().ToArray(); }
	static bool TimeUp() { return Ui("SelectMsg").activeSelf && TextOf(Ui("SelectMsg")) == "Time up!"; }

	// Plays until the next time up, then half a second on.
	static void PlayToTimeUp(int players) {
		// The first wait lets any earlier "Time up!" clear, so the same time up is not counted
		// twice; the second wait allows 60 s for the next one.
		Phones.Until(() => !TimeUp(), 10f, players);
		Phones.Until(TimeUp, 60f, players);
		Phones.Play(0.5f, players);
	}

	[Fact]
	public void Job10_Run_TheFugitiveIsShownSpawnedOnceAndFoundByTheRightTap() {
		Boot();
		Phones.Match(GameMode.Run, 2);
		// Countdown: the display shows the fugitive; 15 mixtos a player wait hidden in their areas.
		Assert.True(Run.mixto_show.activeSelf);
		UiMixto shown = Run.mixto_show.transform.Find("ui_mixto").GetComponent<UiMixto>();
		Assert.Equal("30", TextOf(Ui("Timer")));
		GameObject[] mixtos = Mixtos();
		// 2 players × 15 mixtos each.
		Assert.Equal(30, mixtos.Length);
		for (int i = 0; i < mixtos.Length; i++) {
			Mixto m = mixtos[i].GetComponent<Mixto>();
			Assert.Equal("mixto_" + i, mixtos[i].name);
			Assert.False(mixtos[i].activeSelf);
			// Mixtos are grouped by index: mixto_17 is in group 17 / 15 = 1.
			Assert.Equal(i / 15, m.group);
			Bounds area = Find("Spawner_" + m.group).GetComponent<BoxCollider>().bounds;
			Vector3 feet = new Vector3(m.transform.position.x, 0f, m.transform.position.z);
			// ClosestPoint returns the point itself when it lies inside the bounds, so a distance
			// under 0.01 means the feet are in the area.
			Assert.True(Vector3.Distance(area.ClosestPoint(feet), feet) < 0.01f);
		}
		// Single throws on zero or on several matches, so exactly one mixto carries the shown
		// combination.
		GameObject fugitive = mixtos.Single(x => {
			Mixto m = x.GetComponent<Mixto>();
			return m.shape == shown.shape && m.color_in == shown.color_in && m.color_out == shown.color_out;
		});
		Assert.Equal("mixto_" + Run.fugitive_id, fugitive.name);

		// Waits out the countdown.
		Phones.Play(5.5f, 2);
		Assert.True(Run.game_on);
		Assert.True(fugitive.activeSelf);

		// A wrong tap says no.
		GameObject wrong = mixtos.First(x => x != fugitive && x.GetComponent<Mixto>().group == 0);
		Phones.Tap(wrong, 2);
		Assert.Equal("No!", TextOf(Ui("SelectMsg")));

		// The right one: as a smoke bomb would, put the host's camera on the fugitive's area if needed.
		if (fugitive.GetComponent<Mixto>().group != 0) Phones.Mode.RPC("setPlayerCams", RPCMode.All, 1, 0, 2, 3);
		// Earlier one-shots are cleared, so only the sounds of this tap are checked.
		AudioSource fx = Sound.GetComponent<AudioSource>();
		fx.one_shots.Clear();
		// Kept to show that the reset picks a new combination.
		Remixto found = Run.fugitive_combination;
		Phones.Tap(fugitive, 2);
		Assert.True(Ui("FoundFx").activeSelf);
		Assert.Contains(fx.one_shots, c => c.name.StartsWith("mop"));
		Assert.False(Run.mixto_show.activeSelf);
		// The round resets for everyone: mixtos hidden, a new fugitive, a new countdown.
		Phones.Play(1.5f, 2);
		Assert.False(Run.game_on);
		Assert.All(Mixtos(), m => Assert.False(m.activeSelf));
		Phones.Until(() => Run.mixto_show.activeSelf, 3f, 2);
		Assert.NotSame(found, Run.fugitive_combination);
		Assert.Equal("30", TextOf(Ui("Timer")));
	}

	[Fact]
	public void Job10_Lives_TimeUpCostsALifeThreeKillAndTheLastAliveScoresTheSet() {
		Boot();
		Phones.Match(GameMode.Run, 2);
		PlayToTimeUp(2);
		// The first time up breaks the last heart, life_3.
		Assert.Equal("heartbreak", Anim("life_3"));
		Assert.False(Ui("DeadScreen").activeSelf);
		PlayToTimeUp(2);
		PlayToTimeUp(2);
		Assert.True(Ui("DeadScreen").activeSelf);
		// A status of 0 marks the player as dead.
		Assert.Equal(0, Run.players_status[0]);

		// Only player 1 is alive: the set is theirs, the scores screen shows their star.
		Phones.Until(() => Ui("ScoresScreen").activeSelf, 5f, 2);
		Assert.Equal("star_get", Anim("ScoresScreen/scores/score_1/point_1"));
		Assert.Equal("star_idle", Anim("ScoresScreen/scores/score_0/point_1"));
		Assert.False(Ui("DeadScreen").activeSelf);
		Assert.Equal(1, Run.players_status[0]);
	}

	[Fact]
	public void Job10_Match_EndScreenRematchAndThe500AStarReward() {
		Boot();
		Phones.Match(GameMode.Run, 2, 1);
		Phones.Play(7f, 2);
		// A bomb uses bombs_3 first.
		Run.throwBomb();
		Assert.False(Ui("bombs_3").activeSelf);
		// Player 1 is dead: at the round's end the host has won the one-set match.
		Phones.Mode.RPC("killPlayer", RPCMode.All, 1);
		PlayToTimeUp(2);
		Phones.Until(() => Ui("EndScreen").activeSelf, 5f, 2);
		Assert.Equal("You won the match!", TextOf(Ui("EndScreen/title")));
		Assert.Equal("star_get", Anim("EndScreen/scores/score_0/point_1"));

		// Rematch: lives, bombs and scores restored, a new round.
		Run.rematch();
		Assert.False(Ui("EndScreen").activeSelf);
		Assert.True(Ui("bombs_3").activeSelf);
		// All four entries are restored, even with two players.
		Assert.Equal(new[] { 1, 1, 1, 1 }, Run.players_status);
		Phones.Until(() => Run.mixto_show.activeSelf, 5f, 2);
		Assert.Equal(new[] { "default", "default", "default" }, new[] { Anim("life_1"), Anim("life_2"), Anim("life_3") });
		Phones.Mode.RPC("killPlayer", RPCMode.All, 1);
		PlayToTimeUp(2);
		Phones.Until(() => Ui("EndScreen").activeSelf, 5f, 2);
		Assert.Equal("star_get", Anim("EndScreen/scores/score_0/point_1"));
		Assert.Equal("star_idle", Anim("EndScreen/scores/score_0/point_2"));

		int balance = GlobalManager.mixtonite;
		Run.getRewards();
		Assert.True(Ui("EndScreen/Crystal").activeSelf);
		// The reward counts up for 3.5 s; the menu loads 1.5 s after that.
		Phones.Play(3.5f, 2);
		Assert.Equal("+500", TextOf(Ui("EndScreen/Crystal/reward")));
		Assert.Equal("" + (balance + 500), TextOf(Ui("EndScreen/Crystal/balance")));
		Assert.Equal(balance + 500, GlobalManager.mixtonite);
		Phones.Play(1.5f, 2);
		Assert.Equal("menu", Application.loadedLevelName);
	}

	[Fact]
	public void Job10_ThrowsPauseAndQuit_AFlickSendsAMixtoToTheNeighbourAndQuitLeavesForAll() {
		Boot();
		Phones.Match(GameMode.Run, 2);
		Phones.Play(5.5f, 2);
		// A mixto dragged to the screen's right edge flies off to the right neighbour's area.
		GameObject thrown = Mixtos().First(x => x.GetComponent<Mixto>().group == 0);
		Input.mousePosition = Phones.PointOn(thrown);
		Input.SetMouseButton(0, true);
		Phones.Play(0.1f, 2);
		// The drag ends 5 px from the right edge of the screen, which throws the mixto.
		Input.mousePosition = new Vector3(Screen.width - 5f, Screen.height / 2f, 0f);
		Phones.Play(0.1f, 2);
		Input.SetMouseButton(0, false);
		Phones.Play(2f, 2);
		Assert.Equal(1, thrown.GetComponent<Mixto>().group);
		Assert.True(thrown.activeSelf);
		// Lands within 8 units of x 50, in the neighbour's area.
		Assert.Equal(50f, thrown.transform.position.x, 8f);
		// One thrown by player 1 lands in this player's area.
		GameObject caught = Mixtos().First(x => x.GetComponent<Mixto>().group == 1 && x != thrown);
		Vector3 landing = Find("Spawner_0").transform.position + new Vector3(2f, 1.5f, 1f);
		// Substring(6) strips the "mixto_" prefix; "mixto_17" gives 17.
		Phones.Mode.RPC("prepareMixtoLanding", RPCMode.All, int.Parse(caught.name.Substring(6)), 0, "Left", landing, 0);
		Phones.Play(2f, 2);
		Assert.False(caught.GetComponent<Mixto>().flying);
		Assert.Equal(0, caught.GetComponent<Mixto>().group);
		Assert.Equal(0f, caught.transform.position.x, 8f);

		// Escape pauses everyone: this phone shows its exit screen, the others their pause screen.
		Input.SetKey(KeyCode.Escape, true);
		// Escape is held for one frame of 1/30 s.
		Phones.Play(1f / 30f, 2);
		Input.SetKey(KeyCode.Escape, false);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(Ui("ExitScreen").activeSelf);
		Run.resumeGame();
		Assert.Equal(1f, Time.timeScale);
		Assert.False(Ui("ExitScreen").activeSelf);
		// A pause from player 1 shows the pause screen rather than the exit screen.
		Phones.Mode.RPC("pause", RPCMode.All, 1);
		Assert.True(Ui("PauseScreen").activeSelf);
		Run.quitGame();
		Phones.Play(0.1f, 2);
		Assert.Equal("menu", Application.loadedLevelName);
		// Quitting restores normal time.
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void Job10_SmokeBomb_IsRefusedDuringItsCooldownAndScramblesTheCameras() {
		Boot();
		Phones.Match(GameMode.Run, 4);
		Phones.Play(7f, 4);
		int vibrations = Handheld.vibrations;
		Run.throwBomb();
		Assert.False(Ui("bombs_3").activeSelf);
		Assert.True(Run.smoke_on);
		Assert.True(Find("SmokeBomb").GetComponent<ParticleSystem>().isPlaying);
		Assert.Equal(vibrations + 1, Handheld.vibrations);
		Phones.Play(1.5f, 4);
		// The shuffled positions are a permutation of 0 to 3.
		Assert.Equal(new[] { 0, 1, 2, 3 }, Run.players_positions.OrderBy(p => p));
		// Only the camera of the local player's new position is on.
		Assert.Equal(new[] { "camera_" + Run.players_positions[0] }, Run.cameras.Where(c => c.activeSelf).Select(c => c.name));
		// The smoke clears after 3 s; the bombs stay blocked for their 6 s cooldown.
		Phones.Play(2f, 4);
		Assert.False(Run.smoke_on);
		Assert.True(Ui("bombs_2/blocked").activeSelf);
		// The cooldown is still running, so the throw is refused and bombs_2 stays.
		Run.throwBomb();
		Assert.True(Ui("bombs_2").activeSelf);
		Phones.Play(3f, 4);
		// 6.5 s after the first bomb the cooldown is over, so the throw is accepted.
		Run.throwBomb();
		Assert.False(Ui("bombs_2").activeSelf);
	}
}
