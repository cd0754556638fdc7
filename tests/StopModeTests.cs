using System.Linq;
using UnityEngine;
using Xunit;

public class StopModeTests : GameTest {
	static BoomController Stop { get { return Find("GameMode").GetComponent<BoomController>(); } }
	static GameObject Ui(string path) { return Stop.main_ui.transform.Find(path).gameObject; }
	static Mixto[] Mixtos() { return Stop.mixto_list.Cast<GameObject>().Select(m => m.GetComponent<Mixto>()).ToArray(); }
	static string[] Sounds() { return Sound.GetComponent<AudioSource>().one_shots.Select(c => c.name).ToArray(); }

	// Plays to the time up and through the blast; from the time up on the world draws nothing at
	// random before the blast, so the seed set there decides whether the host's bomb goes off.
	static void TimeUpAndBlast(bool goes_off) {
		Phones.Until(() => Ui("SelectMsg").activeSelf, 30f, 2);
		Assert.Equal("Time up!", TextOf(Ui("SelectMsg")));
		Phones.SeedChance(goes_off, 95);
		Phones.Play(2.5f, 2);
	}

	[Fact]
	public void Job11_Stop_ExplosiveMixtosAreMarkedAtTheCountdownAndGoOffAtTimeUp() {
		Boot();
		Phones.Match(GameMode.Stop, 2);
		// The countdown marks the first mixto of each area, and the display shows a bomb.
		Mixto[] mixtos = Mixtos();
		Assert.Equal(new[] { 0, 15 }, Enumerable.Range(0, 30).Where(i => mixtos[i].explosive));
		Assert.True(Stop.mixto_show.transform.Find("ui_mixto").GetComponent<Animator>().GetBool("explosive"));
		Phones.Play(5.5f, 2);
		Assert.True(mixtos[0].GetComponent<Animator>().GetBool("explosive"));
		Find("GameManager").GetComponent<AudioSource>().one_shots.Clear();

		TimeUpAndBlast(true);
		// The bomb in this player's area goes off: a life; the other area's is not this phone's.
		Assert.True(mixtos[0].exploded);
		Assert.False(mixtos[0].GetComponent<Animator>().GetBool("explosive"));
		Assert.Equal("heartbreak", Ui("life_3").GetComponent<Animator>().state);
		Assert.Contains("boom", Sounds());
		Assert.Null(Find("Boom(Clone)"));  // the blast's particles ended it
		Assert.False(mixtos[15].exploded);
		Assert.False(GlobalManager.extras_unlocks[1]);
	}

	[Fact]
	public void Job11_AllBombsFizzling_UnlocksExtra1() {
		Boot();
		Assert.False(GlobalManager.extras_unlocks[1]);
		Phones.Match(GameMode.Stop, 2);
		TimeUpAndBlast(false);
		Assert.Contains("fsss", Sounds());
		Assert.DoesNotContain("boom", Sounds());
		Assert.False(Mixtos()[0].exploded);
		Assert.Equal("default", Ui("life_3").GetComponent<Animator>().state);
		Assert.True(GlobalManager.extras_unlocks[1]);
	}

	[Fact]
	public void Job11_Match_TheLastAliveWinsAfterTheBlastAndTheRewardPays() {
		Boot();
		Phones.Match(GameMode.Stop, 2, 1);
		Phones.Mode.RPC("killPlayer", RPCMode.All, 1);
		TimeUpAndBlast(false);
		Phones.Until(() => Ui("EndScreen").activeSelf, 10f, 2);
		Assert.Equal("You won the match!", TextOf(Ui("EndScreen/title")));
		int balance = GlobalManager.mixtonite;
		Stop.getRewards();
		Phones.Play(5f, 2);
		Assert.Equal(balance + 500, GlobalManager.mixtonite);
		Assert.Equal("menu", Application.loadedLevelName);
	}
}
