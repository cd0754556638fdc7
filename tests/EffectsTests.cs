using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

static class Angles {
	// The z angle of a rotation, between -180 and 180.
	public static float Z(Transform t) { float z = t.rotation.eulerAngles.z; return z > 180f ? z - 360f : z; }
}

// Timed hiding: what goes away by itself.
public class TimedHidingTests : GameTest {
	[Fact]
	public void Job18_AutoHide_HidesAfterItsDelayCountedFromEachShow() {
		GameObject note = Scenes.Ui("Notice");
		Engine.Build(() => Scenes.Add<AutoHide>(note, a => a.delay = 2f));
		Frames(1.9f);
		Assert.True(note.activeSelf);
		Frames(0.2f);
		Assert.False(note.activeSelf);

		note.SetActive(true);
		Frames(1f);
		note.SetActive(false);
		note.SetActive(true);
		Frames(1.5f);
		Assert.True(note.activeSelf);
		Frames(0.6f);
		Assert.False(note.activeSelf);
	}

	[Fact]
	public void Job18_MixtoShowTimeOut_HidesFiveSecondsAfterEachShow() {
		GameObject show = Scenes.Obj("MixtoShow");
		Scenes.Add<MixtoShowTimeOut>(show);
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
		Assert.InRange(flash.color.a, 0.4f, 0.6f);
		Frames(0.6f);
		Assert.False(flash.gameObject.activeSelf);
	}

	[Fact]
	public void Job18_EffectEnds_ParticleDestroysItselfAndAnAnimationEventHides() {
		GameObject boom = Scenes.Obj("Boom");
		Scenes.Add<ParticleAutoDestroy>(boom, p => p.particle = Scenes.Add<ParticleSystem>(boom, s => s.duration = 1.5f));
		GameObject popup = Scenes.Ui("RoundPopup");
		Scenes.Add<GenericAnimEvents>(popup).disappear();
		Frames(1.4f);
		Assert.True(boom);
		Assert.False(popup.activeSelf);
		Frames(0.2f);
		Assert.False(boom);
		Assert.Null(Find("Boom"));
	}
}

// UI motion: swinging, pulsing, scrolling and spinning elements.
public class UiMotionTests : GameTest {
	[Fact]
	public void Job18_UiFxSimple_SwingsAndPulsesWithinItsRange() {
		GameObject button = Scenes.Ui("PlayButton");
		((RectTransform)button.transform).sizeDelta = new Vector2(100, 50);
		GameObject inner = Scenes.Ui("Image", button);
		((RectTransform)inner.transform).sizeDelta = new Vector2(40, 40);
		Scenes.Add<UiFxSimple>(button, f => {
			f.maximum_rotation_out = 15; f.rotation_speed_out = 3; f.maximum_scale_x_out = 0.2f; f.maximum_scale_y_out = 0.2f; f.scale_speed_out = 2;
			f.maximum_rotation_in = 30; f.rotation_speed_in = 5; f.maximum_scale_x_in = 0.5f; f.scale_speed_in = 4;
		});
		float[] angles = new float[150], widths = new float[150], inner_angles = new float[150], inner_widths = new float[150];
		for (int i = 0; i < 150; i++) {
			Engine.Step();
			angles[i] = Angles.Z(button.transform);
			widths[i] = ((RectTransform)button.transform).sizeDelta.x;
			inner_angles[i] = Angles.Z(inner.transform);
			inner_widths[i] = ((RectTransform)inner.transform).sizeDelta.x;
		}
		Assert.InRange(angles.Min(), -15.01f, -14f);
		Assert.InRange(angles.Max(), 14f, 15.01f);
		Assert.InRange(widths.Min(), 79.99f, 81f);
		Assert.InRange(widths.Max(), 119f, 120.01f);
		Assert.InRange(inner_angles.Min(), -30.01f, -28f);
		Assert.InRange(inner_angles.Max(), 28f, 30.01f);
		Assert.InRange(inner_widths.Min(), 19.99f, 21f);
		Assert.InRange(inner_widths.Max(), 59f, 60.01f);
		Assert.Equal(40f, ((RectTransform)inner.transform).sizeDelta.y);
	}

	[Fact]
	public void Job18_DisplaceInfinite_ScrollsDiagonallyAndStartsOverAtTheLimit() {
		RectTransform stripes = (RectTransform)Scenes.Ui("Stripes").transform;
		stripes.anchoredPosition = new Vector2(272, 272);
		Scenes.Add<UiFxDisplaceInfinite>(stripes.gameObject);
		float last = 272;
		int restarts = 0;
		for (int i = 0; i < 60; i++) {
			Engine.Step();
			Vector2 p = stripes.anchoredPosition;
			Assert.Equal(p.x, p.y);
			Assert.InRange(p.x, -288f, 272f);
			if (p.x > last) { restarts++; Assert.Equal(272f, p.x); }
			last = p.x;
		}
		Assert.Equal(1, restarts);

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
		badge.SetActive(true);
		Assert.Equal("pulse", anim.state);
	}

	[Fact]
	public void Job18_GooglyEyes_WobbleAndSpinWhenTheDeviceTiltsRight() {
		GameObject eye = Scenes.Obj("eye_left");
		Scenes.Add<GooglyEyesScript>(eye);
		float[] wobble = new float[40];
		for (int i = 0; i < 40; i++) { Engine.Step(); wobble[i] = Angles.Z(eye.transform); }
		Assert.InRange(wobble.Min(), -20.01f, -15f);
		Assert.InRange(wobble.Max(), 15f, 20.01f);

		// Each physics step of a tilt restarts the spin at its fastest, about 49 degrees a step.
		Input.acceleration = new Vector3(1, 0, 0);
		float before = eye.transform.rotation.eulerAngles.z;
		Engine.Step(0.021f);
		Assert.InRange((eye.transform.rotation.eulerAngles.z - before + 360f) % 360f, 45f, 50f);
	}
}

// Camera and background: the cameras, the backdrop and what lies on the ground.
public class CameraAndBackgroundTests : GameTest {
	[Fact]
	public void Job18_ScrollTexture_TheMenuBackgroundZoomsOnCreateGame() {
		Boot();
		Transform bg = Find("Background").transform;
		Menu.createGame();
		Frames(2.1f);
		Assert.Equal(2f, bg.localScale.x, 2);
		Assert.Equal(2f, bg.localScale.y, 2);
	}

	[Fact]
	public void ScrollTexture_ScrollsAndTurnsBackAfterTheLongInterval() {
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
		Camera cam = Scenes.Add<Camera>(Scenes.Obj("Camera_1"));
		Scenes.Add<CameraDepthSorting>(cam.gameObject);
		Assert.Equal(TransparencySortMode.Orthographic, cam.transparencySortMode);
	}

	[Fact]
	public void Job18_Disco_SpinsBackAndForthAndChangesColourWithTheBeat() {
		Color[] colors = { Color.red, Color.green, new Color(0, 0, 1) };
		GameObject ball = Scenes.Obj("disco");
		SpriteRenderer sprite = Scenes.Add<SpriteRenderer>(ball);
		Scenes.Add<DiscoVariantController>(ball, d => d.colors = colors);
		float[] z = new float[300];
		for (int i = 0; i < 300; i++) { Engine.Step(); z[i] = Angles.Z(ball.transform); }
		int turns = Enumerable.Range(2, 298).Count(i => (z[i] - z[i - 1]) * (z[i - 1] - z[i - 2]) < 0);
		Assert.InRange(turns, 3, 10);
		Assert.Contains(sprite.color, colors);
	}

	[Fact]
	public void Job18_ShadowFix_FollowsAHeldOrFlyingMixtoOnTheGround() {
		GameObject mixto = Scenes.Obj("mixto_0");
		Mixto m = Scenes.Add<Mixto>(mixto);
		m.enabled = false;
		GameObject shadow = Scenes.Obj("shadow", mixto);
		Scenes.Add<ShadowFix>(shadow);
		mixto.transform.position = new Vector3(2, 3, 4);
		Frames(0.1f);
		Assert.Equal(new Vector3(2, 3, 4), shadow.transform.position);
		m.flying = true;
		Frames(0.1f);
		Assert.Equal(new Vector3(2, 0.3f, 3.85f), shadow.transform.position);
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
		Assert.All(z, a => Assert.Equal(System.Math.Round(a), a, 2));
		Assert.True(z.Distinct().Count() > 1);
	}

	[Fact]
	public void Job18_FragileScreens_ShowOneCrackOnActivateAndNoneOnDeactivate() {
		GameObject screens = Scenes.Obj("FragileScreens");
		GameObject[] cracks = Enumerable.Range(0, 3).Select(i => Scenes.Obj("sprite_" + i, screens, false)).ToArray();
		ExtraController extra = Scenes.Add<ExtraController>(screens);
		extra.Activate(0);
		Assert.Single(cracks, c => c.activeSelf);
		extra.Activate(1);
		Assert.Single(cracks, c => c.activeSelf);
		extra.Deactivate(0);
		Assert.DoesNotContain(cracks, c => c.activeSelf);
	}
}
