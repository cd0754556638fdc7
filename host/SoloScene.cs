using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	// game_2, the solo challenge. camera_0 comes first (Camera.main), looking straight down: screen
	// x is world x, screen y is world z; at orthographic size 5 the screen spans x ±8.9, z ±5.
	public static void Solo() {
		GameObject cam = Obj("camera_0");
		Add<Camera>(cam, c => c.orthographicSize = 5f);
		Add<CameraDepthSorting>(cam);
		cam.transform.position = new Vector3(0, 20, 0);
		cam.transform.rotation = Quaternion.Euler(90, 0, 0);
		Add<DiscoVariantController>(Add<SpriteRenderer>(Obj("DiscoVariant", cam, false)).gameObject, d => d.colors = player_colors);
		Obj("Snow", cam, false);
		Add<Camera>(Obj("bg_camera"));
		GameObject ground = Obj("ground");
		Obj("ground_style_0", ground);
		Obj("ground_style_3", ground, false);
		Obj("ground_style_4", ground, false);
		GameObject fragile = Obj("FragileScreens");
		for (int i = 0; i < 3; i++) Obj("sprite_" + i, fragile, false);
		Add<ExtraController>(fragile);

		// The play area: mixtos stand within x ±6, z ±4 (local ±0.5 scaled), at height 3; its box
		// spans y = 0 where dropMe clamps.
		GameObject spawner = Obj("Spawner_0");
		spawner.transform.localScale = new Vector3(12, 2, 8);
		Add<BoxCollider>(spawner);

		// Arrange zones: arrange_<submode>/level_<n>/zone_<i>, boxes along the area's near edge, low
		// enough (y 2.3 to 3.3) that a pointer ray meets a mixto standing in one first.
		GameObject zones = Obj("ArrangeZones");
		for (int s = 0; s < 2; s++) {
			GameObject arrange = Obj("arrange_" + s, zones, false);
			for (int l = 0; l < 5; l++) {
				GameObject level = Obj("level_" + l, arrange, false);
				for (int z = 0; z < (s == 0 ? 4 : 12); z++) {
					GameObject zone = Obj("zone_" + z, level);
					zone.transform.position = s == 0 ? new Vector3(-4.5f + z * 3f, 2.8f, -3.2f) : new Vector3(-5.5f + (z % 6) * 2.2f, 2.8f, z < 6 ? -3.2f : 3.2f);
					Add<BoxCollider>(zone, b => b.size = new Vector3(s == 0 ? 2.6f : 1.8f, 1f, 1.4f));
					Add<ZoneScript>(zone);
				}
			}
		}

		// The UI that SoloChallenge looks up under main_ui.
		GameObject ui = Ui("MainUI");
		Add<AutoHide>(Label("SelectMsg", ui, false).gameObject, h => h.delay = 2f);
		Ui("dwi", Add<AutoHide>(Ui("FoundFx", ui, false), h => h.delay = 2f).gameObject, false);
		Add<TimerColor>(Label("Timer", ui).gameObject, t => t.colors = new[] { Color.white, Color.red });
		GameObject pre = Ui("PreScreen", ui, false);
		foreach (string t in new[] { "level", "reward", "CountDown" }) Label(t, pre);
		Ui("whocares_txt", pre, false);
		GameObject complete = Ui("CompleteScreen", ui, false);
		foreach (string t in new[] { "level", "time", "reward" }) Label(t, complete);
		GameObject dead = Ui("DeadScreen", ui, false);
		foreach (string t in new[] { "level", "time" }) Label(t, dead);
		Ui("yourtime_txt", dead, false);
		Ui("lastlevel_txt", dead, false);
		Ui("ExitScreen", ui, false);
		Ui("PauseScreen", ui, false);
		Ui("ScoresScreen", ui, false);
		GameObject end = Ui("EndScreen", ui, false);
		foreach (string t in new[] { "time", "reward" }) Label(t, end);
		Ui("yourtime_txt", end, false);
		Ui("ExitButton", end);
		Ui("RematchButton", end);
		for (int i = 1; i <= 3; i++) Add<Animator>(Ui("life_" + i, ui, i == 1));
		GameObject bars = Ui("BarColor", Ui("PauseIcon", ui));
		Ui("bar_1", bars);
		Ui("bar_2", bars);

		// The target shown before each round: one per challenge (Arrange, Empty, Find, Bombs).
		GameObject[] shows = new GameObject[4];
		for (int i = 0; i < 4; i++) shows[i] = UiMixto(Ui("MixtoShow_" + i, ui, false));

		GameObject mode = Obj("GameMode");
		Add<NetworkView>(mode);
		Add<SoloChallenge>(mode, s => { s.main_ui = ui; s.ob_type = MixtoPrefab(); s.arrange_zones = zones; s.mixto_show_objects = shows; });
	}

	// A mixto drawn in the UI: UiMixto with its images, hats and extra.
	static GameObject UiMixto(GameObject parent) {
		GameObject m = Ui("ui_mixto", parent);
		Add<Animator>(m);
		GameObject bg = Ui("bg", m);
		Add<Image>(bg);
		GameObject hats = Ui("hats", bg);
		for (int i = 0; i < 8; i++) Add<Image>(Ui("wooly_hat_" + i, hats, false));
		Add<Image>(Ui("fg", m));
		Add<Image>(Ui("face", m));
		Ui("extra_3", m, false);
		Add<UiMixto>(m, u => u.colors = mixto_colors);
		return parent;
	}
}
