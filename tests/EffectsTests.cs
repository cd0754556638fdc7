using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Challenge = SoloChallenge.Challenge;

static class Motion {
	// The z angle of a local rotation, between -180 and 180.
	public static float Z(Transform t) { float z = t.localRotation.eulerAngles.z; return z > 180f ? z - 360f : z; }
	// A value read after each of so many frames.
	public static float[] Sample(int frames, System.Func<float> read) { return Enumerable.Range(0, frames).Select(i => { Engine.Step(); return read(); }).ToArray(); }
	// The values reach to within slack of min and of max, never past them.
	public static void Span(float[] v, float min, float max, float slack) {
		// With Span(v, -8, 8, 0.5) the smallest sample must lie in -8.01..-7.5 and the largest in
		// 7.5..8.01, and the extra 0.01 allows for float rounding just past an end.
		Assert.InRange(v.Min(), min - 0.01f, min + slack);
		Assert.InRange(v.Max(), max - slack, max + 0.01f);
	}
}

// Timed hiding: what goes away by itself.
public class TimedHidingTests : GameTest {
	[Fact]
	public void Job18_AutoHide_MessagesHideTwoSecondsAfterEachShow() {
		foreach (int mode in new[] { 0, 2 }) {
			Transform ui = ScreenTests.LoadGame(mode);
			foreach (string name in new[] { "SelectMsg", "FoundFx" }) {
				GameObject note = ui.Find(name).gameObject;
				note.SetActive(true);
				Frames(1f);
				// Hiding and showing again after 1 s must restart the two-second count: the note
				// still shows 1.9 s after the second show, which is 2.9 s after the first, and is
				// gone 0.2 s later.
				note.SetActive(false);
				note.SetActive(true);
				Frames(1.9f);
				Assert.True(note.activeSelf);
				Frames(0.2f);
				Assert.False(note.activeSelf);
			}
		}
	}

	[Fact]
	public void Job18_MixtoShowTimeOut_TheFugitiveHidesFiveSecondsAfterEachShow() {
		ScreenTests.LoadGame();
		GameObject show = Find("Canvas").transform.Find("MixtoShow").gameObject;
		// A second round checks that a later show gets its full five seconds again.
		for (int round = 0; round < 2; round++) {
			show.SetActive(true);
			Frames(4.9f);
			Assert.True(show.activeSelf);
			Frames(0.2f);
			Assert.False(show.activeSelf);
		}
	}

	[Fact]
	public void Job18_Fade_FadesOutInASecondThenHides() {
		Image flash = Scenes.Add<Image>(Scenes.Ui("Flash"));
		Scenes.Add<UiFxSimplefade>(flash.gameObject);
		Frames(0.5f);
		// Half a second into the fade, the alpha is expected near half, between 0.4 and 0.6, and
		// by 1.1 s the object is hidden.
		Assert.InRange(flash.color.a, 0.4f, 0.6f);
		Frames(0.6f);
		Assert.False(flash.gameObject.activeSelf);
	}

	[Fact]
	public void Job18_EffectEnds_ParticleDestroysItselfAndAnAnimationEventHides() {
		GameObject boom = Scenes.Obj("Boom");
		// The particle system lasts 1.5 s, so the object must still exist at 1.4 s and be
		// destroyed by 1.6 s.
		Scenes.Add<ParticleAutoDestroy>(boom, p => p.particle = Scenes.Add<ParticleSystem>(boom, s => s.duration = 1.5f));
		GameObject popup = Scenes.Ui("RoundPopup");
		// Calling disappear directly plays the part of the animation event, and the popup is
		// already hidden at the first check.
		Scenes.Add<GenericAnimEvents>(popup).disappear();
		Frames(1.4f);
		Assert.True(boom);
		Assert.False(popup.activeSelf);
		Frames(0.2f);
		Assert.False(boom);
		// Find giving null shows that the object has left the scene, not merely been deactivated.
		Assert.Null(Find("Boom"));
	}
}

// UI motion: swinging, pulsing, scrolling and spinning elements.
public class UiMotionTests : SoloTest {
	[Fact]
	public void Job18_UiFxSimple_TheModsButtonSwingsAndFlashesWhileAnUnlockIsNew() {
		Boot();
		Menu.createGame();
		Frames(1f);
		Image img = Find("ModsButton").GetComponent<Image>();
		// With no new unlock, the button stays white on each of 100 frames while its angle swings
		// between -8 and 8 degrees.
		Motion.Span(Motion.Sample(100, () => { Assert.Equal(Color.white, img.color); return Motion.Z(img.transform); }), -8f, 8f, 0.5f);
		GlobalManager.unlock_marker = true;
		// Setting unlock_marker starts the flash, and the green channel then cycles between 0.25
		// and 0.94.
		Motion.Span(Motion.Sample(50, () => img.color.g), 0.25f, 0.94f, 0.05f);
	}

	[Fact]
	public void UiFxSimple_PulsesAndSwingsAnInnerImageWithinRange() {
		RectTransform rt = (RectTransform)Scenes.Ui("PlayButton").transform, inner = (RectTransform)Scenes.Ui("Image", rt.gameObject).transform;
		rt.sizeDelta = new Vector2(100, 50);
		inner.sizeDelta = new Vector2(40, 40);
		Scenes.Add<UiFxSimple>(rt.gameObject, f => { f.maximum_scale_x_out = f.maximum_scale_y_out = 0.2f; f.scale_speed_out = 2; f.maximum_rotation_in = 30; f.rotation_speed_in = 5; f.maximum_scale_x_in = 0.5f; f.scale_speed_in = 4; });
		// An outer scale limit of 0.2 on a width of 100 gives 100 × 0.8 = 80 up to 100 × 1.2 =
		// 120.
		Motion.Span(Motion.Sample(150, () => rt.sizeDelta.x), 80f, 120f, 1f);
		Motion.Span(Motion.Sample(150, () => Motion.Z(inner)), -30f, 30f, 2f);
		// An inner x scale of 0.5 on a width of 40 gives 20 to 60. The rotation limit of 30 gives
		// -30 to 30 degrees, and with no y scale set the height stays 40.
		Motion.Span(Motion.Sample(150, () => inner.sizeDelta.x), 20f, 60f, 1f);
		Assert.Equal(40f, inner.sizeDelta.y);
	}

	[Fact]
	public void Job18_DisplaceInfinite_ScrollsDiagonallyAndStartsOverAtTheLimit() {
		RectTransform stripes = (RectTransform)Scenes.Ui("Stripes").transform;
		stripes.anchoredPosition = new Vector2(272, 272);
		Scenes.Add<UiFxDisplaceInfinite>(stripes.gameObject);
		float[] x = Motion.Sample(60, () => { Vector2 p = stripes.anchoredPosition; Assert.Equal(p.x, p.y); return p.x; });
		Assert.All(x, v => Assert.InRange(v, -288f, 272f));
		// Among frames 1 to 59, exactly one rises above the frame before it, and it lands on 272.
		// The position only falls until it jumps back to its start, while x equals y on every
		// frame.
		Assert.Equal(new[] { 272f }, Enumerable.Range(1, 59).Where(i => x[i] > x[i - 1]).Select(i => x[i]));

		// Set the other way, it moves right only, its height fixed.
		RectTransform band = (RectTransform)Scenes.Ui("Band").transform;
		band.anchoredPosition = new Vector2(-100, 50);
		Scenes.Add<UiFxDisplaceInfinite>(band.gameObject, d => { d.start_x = -100; d.start_y = 50; d.limit_x = 100; });
		Frames(0.5f);
		Assert.InRange(band.anchoredPosition.x, 90f, 100f);
		Assert.Equal(50f, band.anchoredPosition.y);
	}

	[Fact]
	public void Job18_SetAnim_PlaysItsStateOnEveryShow() {
		GameObject badge = Scenes.Ui("NewBadge");
		Animator anim = Scenes.Add<Animator>(badge);
		Scenes.Add<UiFxSetAnim>(badge, s => s.anim_var = "pulse");
		Frames(0.1f);
		badge.SetActive(false);
		anim.Play("Idle");
		// Idle was played while the badge was hidden, yet showing it again puts the animator back
		// on pulse at once, with no frame stepped.
		badge.SetActive(true);
		Assert.Equal("pulse", anim.state);
	}

	[Fact]
	public void Job18_GooglyEyes_TheMixtosEyesWobbleAndSpinWhenTheDeviceTiltsRight() {
		LoadSolo();
		GlobalManager.extras[3] = true;
		NextRound(Challenge.Find);
		Transform eye = M(1).transform.Find("extra_3/eye_1");
		// With extra 3 on, mixto 1 carries extra_3/eye_1, and at rest the eye only wobbles within
		// ±20 degrees.
		Motion.Span(Motion.Sample(40, () => Motion.Z(eye)), -20f, 20f, 5f);

		// Each physics step of a tilt restarts the spin at its fastest, about 49 degrees a step.
		Input.acceleration = new Vector3(1, 0, 0);
		float before = eye.localRotation.eulerAngles.z;
		Engine.Step(0.021f);
		// A 0.021 s step is just over the 0.02 s fixedDeltaTime. The change is taken modulo 360 so
		// that crossing zero counts right: from 350 to 37 gives (37 − 350 + 360) % 360 = 47.
		Assert.InRange((eye.localRotation.eulerAngles.z - before + 360f) % 360f, 45f, 50f);
		// The spin lasts its 1.6 s: past 1.1 s it still turns one way, slowing, where a wobble would swing back.
		Input.acceleration = Vector3.zero;
		Frames(1.1f);
		float[] z = Motion.Sample(13, () => eye.localRotation.eulerAngles.z);
		// Each of the 12 frame-to-frame changes must go forward, by more than 0.01 and less than
		// 10 degrees.
		Assert.All(Enumerable.Range(1, 12), i => Assert.InRange((z[i] - z[i - 1] + 360f) % 360f, 0.01f, 10f));
	}
}

// Camera and background: the cameras, the backdrop and what lies on the ground.
public class CameraAndBackgroundTests : SoloTest {
	[Fact]
	public void Job18_ScrollTexture_TheMenuBackgroundZoomsOnCreateGame() {
		Boot();
		Transform bg = Find("Background").transform;
		Menu.createGame();
		Frames(2.1f);
		Assert.Equal(2f, bg.localScale.x, 2);
		Assert.Equal(2f, bg.localScale.y, 2);
		Assert.NotEqual(0f, bg.GetComponent<Renderer>().material.mainTextureOffset.x);
	}

	[Fact]
	public void ScrollTexture_ScrollsAndTurnsBackAfterTheLongInterval() {
		// Only speed_y is set, so the x offset must stay 0. After the 1 s large interval the
		// offset turns back and rises above its lowest value.
		ScrollTexture bg = Scenes.Add<ScrollTexture>(Scenes.Obj("Background"), s => { s.speed_y = 10; s.large_interval = 1; s.short_interval = 0.5f; s.speed_change_range = 1; });
		Material mat = Scenes.Add<Renderer>(bg.gameObject).material;
		Frames(1f);
		float far = mat.mainTextureOffset.y;
		Assert.InRange(far, -0.31f, -0.25f);
		Frames(0.5f);
		Assert.True(mat.mainTextureOffset.y > far);
		Assert.Equal(0f, mat.mainTextureOffset.x);
	}

	[Fact]
	public void Job18_Cameras_SortSpritesOrthographically() {
		ScreenTests.LoadGame(2);
		Assert.Equal(TransparencySortMode.Orthographic, Camera.main.transparencySortMode);
		ScreenTests.LoadGame();
		Assert.All(Find("GameMode").GetComponent<FugitiveController>().cameras, c => Assert.Equal(TransparencySortMode.Orthographic, c.GetComponent<Camera>().transparencySortMode));
	}

	[Fact]
	public void Job18_Disco_TheDiscoStyleSpinsBackAndForthAndChangesColourWithTheBeat() {
		foreach (int mode in new[] { 2, 0 }) {
			ScreenTests.LoadGame(mode, 0, 3, 1);
			GameObject ball = Camera.main.transform.Find("DiscoVariant").gameObject;
			float[] z = Motion.Sample(300, () => Motion.Z(ball.transform));
			// A reversal is a frame whose change has the opposite sign to the change before,
			// giving a negative product, and 300 frames must hold between 3 and 10 of them.
			Assert.InRange(Enumerable.Range(2, 298).Count(i => (z[i] - z[i - 1]) * (z[i - 1] - z[i - 2]) < 0), 3, 10);
			Assert.Contains(ball.GetComponent<SpriteRenderer>().color, Scenes.player_colors);
		}
	}

	[Fact]
	public void Job18_ShadowFix_AHeldOrFlyingMixtosShadowStaysOnTheGround() {
		LoadSolo();
		NextRound(Challenge.Find);
		Mixto m = M(1);
		Transform shadow = m.transform.Find("shadow");
		Frames(0.5f);
		Assert.Equal(-2.5f, shadow.localPosition.y, 3);
		Press(PointOn(m));
		Frames(0.1f);
		Input.mousePosition += new Vector3(100, 0, 0);
		Frames(0.1f);
		// Pressed and dragged 100 pixels sideways, the mixto is held at height 4, and its shadow
		// lies at y 0.3 and 0.15 nearer in z.
		Assert.True(m.handling && m.transform.position.y == 4f);
		Assert.Equal(new Vector3(m.transform.position.x, 0.3f, m.transform.position.z - 0.15f), shadow.position);
		Release();
		Flick(m);
		Frames(0.5f);
		Assert.True(m.flying && m.transform.position.y > 6f);
		// Under it on the ground, but for the mixto's move in the frame since.
		Assert.InRange(Vector3.Distance(new Vector3(m.transform.position.x, 0.3f, m.transform.position.z - 0.15f), shadow.position), 0f, 0.5f);
	}

	[Fact]
	public void Job18_SpriteSwitcher_GivesStyle3ItsStrip() {
		Sprite editor = new Sprite();
		Image[] strips = new Image[2];
		for (int v = 0; v < 2; v++) {
			GlobalManager.current_variant = v == 0 ? 0 : 3;
			strips[v] = Scenes.Add<Image>(Scenes.Ui("franja"), i => i.sprite = editor);
			Scenes.Add<SpriteSwitcher>(strips[v].gameObject);
			Frames(0.1f);
		}
		Assert.Same(editor, strips[0].sprite);
		// Under variant 0 the editor's sprite is kept, while under variant 3 it is swapped for a
		// sprite named franja_style_3.
		Assert.Equal("franja_style_3", strips[1].sprite.name);
	}

	[Fact]
	public void Job18_BlastDecal_LiesTurnedByWholeDegrees() {
		float[] z = Enumerable.Range(0, 5).Select(i => {
			GameObject decal = Scenes.Obj("blast_decal");
			Scenes.Obj("sprite", decal);
			Scenes.Add<BlastDecalAutoRotation>(decal);
			Engine.Step();
			return decal.transform.Find("sprite").localRotation.eulerAngles.z;
		}).ToArray();
		// Each angle must equal its own rounding to two decimals, so it is a whole degree. More
		// than one distinct value among five decals shows that the angle varies.
		Assert.All(z, a => Assert.Equal(System.Math.Round(a), a, 2));
		Assert.True(z.Distinct().Count() > 1);
	}

	[Fact]
	public void Job18_FragileScreens_ShowOneCrackOnActivateAndNoneOnDeactivate() {
		ScreenTests.LoadGame();
		ExtraController extra = Find("FragileScreens").GetComponent<ExtraController>();
		GameObject[] cracks = Enumerable.Range(0, 3).Select(i => extra.transform.Find("sprite_" + i).gameObject).ToArray();
		extra.Activate(0);
		// Each Activate, including the second, leaves exactly one of the three cracks showing, and
		// Deactivate hides them all.
		Assert.Single(cracks, c => c.activeSelf);
		extra.Activate(1);
		Assert.Single(cracks, c => c.activeSelf);
		extra.Deactivate(0);
		Assert.DoesNotContain(cracks, c => c.activeSelf);
	}
}
