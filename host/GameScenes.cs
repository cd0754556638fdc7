using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	// Mixtos per player: each spawner makes this many, the controllers' mixto_amount.
	const int mixtos_per_area = 15;

	// game_0 (Run) and game_1 (Stop): four play areas (a spawner each, with the camera that looks
	// down on it and a background camera), the GameMode object with the mode's controller and its
	// UI, and the fugitive display.
	public static void Game(int mode) {
		GameObject[] cameras = new GameObject[4], bg_cameras = new GameObject[4];
		for (int i = 0; i < 4; i++) {
			int id = i;
			Vector3 area = new Vector3(50f * i, 1.3f, 0f);
			GameObject cam = cameras[i] = Obj("camera_" + i);
			Add<Camera>(cam, c => c.orthographicSize = 8f);
			Add<CameraDepthSorting>(cam);
			cam.transform.position = area + new Vector3(0f, 28.7f, -20f);
			cam.transform.LookAt(area);
			Add<DiscoVariantController>(Add<SpriteRenderer>(Obj("DiscoVariant", cam, false)).gameObject, d => d.colors = player_colors);
			Obj("Snow", cam, false);

			// A mixto stands 1.5 above its spawner (y 2.8) within its 16 x 10 area; the box spans
			// the ground (y 0), where a dropped mixto is kept inside the area.
			GameObject spawner = Obj("Spawner_" + i);
			spawner.transform.position = area;
			spawner.transform.localScale = new Vector3(16f, 1f, 10f);
			Add<BoxCollider>(spawner, b => b.center = new Vector3(0f, -1.3f, 0f));
			Add<SpawnerScript>(spawner, s => { s.enemy_name = "mixto"; s.max_enemies = s.max_simultaneous = s.pack = mixtos_per_area; s.starting_id = id * mixtos_per_area; s.group = id; });
		}
		for (int i = 0; i < 4; i++) Add<Camera>(bg_cameras[i] = Obj("bg_camera_" + i));

		GameObject ground = Obj("ground");
		Obj("ground_style_0", ground);
		Obj("ground_style_3", ground, false);
		Obj("ground_style_4", ground, false);
		Add<ParticleSystem>(Obj("SmokeBomb"));
		GameObject fragile = Obj("FragileScreens");
		for (int i = 0; i < 3; i++) Obj("sprite_" + i, fragile, false);
		Add<ExtraController>(fragile);

		GameObject canvas = Ui("Canvas");
		GameObject ui = GameUi(canvas);
		GameObject show = FugitiveDisplay(canvas);
		GameObject prefab = MixtoPrefab();
		GameObject gm = Obj("GameMode");
		Add<NetworkView>(gm);
		if (mode == GameMode.Run) {
			Add<FugitiveController>(gm, f => { f.ob_type = prefab; f.main_ui = ui; f.mixto_show = show; f.cameras = cameras; f.bg_cameras = bg_cameras; f.mixto_amount = mixtos_per_area; });
		} else {
			Add<BoomController>(gm, b => { b.ob_type = prefab; b.main_ui = ui; b.mixto_show = show; b.cameras = cameras; b.bg_cameras = bg_cameras; b.mixto_amount = mixtos_per_area; });
		}
	}

	// The controllers' main_ui: messages, timer, screens, lives, smoke bombs, pause icon.
	static GameObject GameUi(GameObject canvas) {
		GameObject ui = Ui("MainUI", canvas);
		Add<AutoHide>(Label("SelectMsg", ui, false).gameObject, h => h.delay = 2f);
		GameObject found = Ui("FoundFx", ui, false);
		Add<AutoHide>(found, h => h.delay = 2f);
		Ui("dwi", found, false);
		Add<TimerColor>(Label("Timer", ui).gameObject, t => t.colors = new[] { Color.white, Color.red });
		Ui("DeadScreen", ui, false);
		Ui("ExitScreen", ui, false);
		Ui("PauseScreen", ui, false);
		Label("CountDown", ScoreBoard("ScoresScreen", ui));
		GameObject end = ScoreBoard("EndScreen", ui);
		Label("title", end);
		Ui("ExitButton", end, false);
		Ui("RematchButton", end, false);
		GameObject crystal = Ui("Crystal", end, false);
		Label("balance", crystal);
		Label("reward", crystal);
		for (int i = 1; i <= 3; i++) {
			Add<Animator>(Ui("life_" + i, ui));
			GameObject bomb = Ui("bombs_" + i, ui);
			((RectTransform)Ui("frozen", Ui("freezemask", bomb, false)).transform).sizeDelta = new Vector2(120f, 150f);
			Ui("blocked", bomb, false);
			Add<ItemController>(bomb);
		}
		GameObject bars = Ui("BarColor", Ui("PauseIcon", ui));
		Ui("bar_1", bars);
		Ui("bar_2", bars);
		for (int i = 1; i <= 4; i++) Add<IndicatorController>(Ui("indicator", Ui("P" + i, ui)));
		return ui;
	}

	// A score screen: a column of three stars (point_1..3) for each player.
	static GameObject ScoreBoard(string name, GameObject parent) {
		GameObject screen = Ui(name, parent, false);
		GameObject scores = Ui("scores", screen);
		for (int i = 0; i < 4; i++) {
			GameObject column = Ui("score_" + i, scores);
			((RectTransform)column.transform).anchoredPosition = new Vector2(150f * i, 0f);
			for (int j = 1; j <= 3; j++) {
				GameObject star = Ui("point_" + j, column);
				((RectTransform)star.transform).anchoredPosition = new Vector2(0f, 60f * j);
				Add<Animator>(star);
			}
		}
		Add<ScoreScreenController>(screen);
		return screen;
	}

	// The fugitive display (mixto_show): a UI mixto drawn with the fugitive's look.
	static GameObject FugitiveDisplay(GameObject canvas) {
		GameObject show = Ui("MixtoShow", canvas, false);
		Add<MixtoShowTimeOut>(show);
		return UiMixto(show);
	}
}
