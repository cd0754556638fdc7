/*
 * Checks the Sound object: effects go to GameManager's AudioSource as one-shots, and music plays
 * on MusicSource with a clip chosen by current_variant and a pitch that only the music takes.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SoundTests : GameTest {
	static AudioSource Effects { get { return Find("GameManager").GetComponent<AudioSource>(); } }
	static AudioSource Music { get { return Find("MusicSource").GetComponent<AudioSource>(); } }

	[Fact]
	public void Job16_Sound_PlaysEffectsMusicOfTheStyleAndItsPitchUntilTheMenu() {
		Boot();
		// Cleared first so that index 0 holds the pop played by JustPop.
		Effects.one_shots.Clear();
		Menu.JustPop();
		Assert.Matches("^pop[1-4]$", Effects.one_shots[0].name);

		// The game's controller starts the music of the chosen style; the solo levels speed it up.
		GlobalManager.current_variant = 3;
		Sound.startMusic();
		Sound.setMusicPitch(1.3f);
		Assert.Equal("music_3", Music.clip.name);
		Assert.True(Music.isPlaying);
		Assert.Equal(1.3f, Music.pitch);
		Assert.Equal(1f, Effects.pitch);

		// Loading the menu must stop the music and put its pitch back to 1.
		Application.LoadLevel("menu");
		Frames(0.1f);
		Assert.False(Music.isPlaying);
		Assert.Equal(1f, Music.pitch);
	}

	[Fact]
	public void Sound_EveryStyleHasItsMusicAndEveryEffectItsClip() {
		Boot();
		for (int v = 0; v < GlobalManager.variants.Length; v++) {
			GlobalManager.current_variant = v;
			Sound.startMusic();
			Assert.Equal("music_" + v, Music.clip.name);
		}
		Effects.one_shots.Clear();
		// Forty pops are expected to pick each of the four pop clips at least once and no other
		// clip.
		for (int i = 0; i < 40; i++) Sound.pop();
		foreach (string s in new[] { "ding_5", "ding_1", "mop1", "mip3", "boom", "fsss", "flushmoney" }) Sound.play("sounds/" + s, 0.08f);
		Assert.DoesNotContain(null, Effects.one_shots);
		Assert.Equal(new[] { "pop1", "pop2", "pop3", "pop4" }, Effects.one_shots.GetRange(0, 40).ConvertAll(c => c.name).Distinct().OrderBy(n => n));
		// flushmoney is the last clip played, so it must be the last one logged.
		Assert.Equal("flushmoney", Effects.one_shots.Last().name);
	}
}
