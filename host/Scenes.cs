/*
 * Registers one builder per scene name, plus one for the fx prefabs, and builds each scene from
 * plain and UI objects through Obj, Ui, Add and Label. These helpers set inspector-like fields in
 * callbacks right after each component is added. Boot makes GameManager with its palettes. Menu
 * wires MainMenuController's fields to the objects it creates, keeps prefab-like objects through
 * Engine.MakeAsset and hands on to Lobby for the boards, avatars and slots. Palette turns flat RGB
 * lists into the colour arrays that several scenes share.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

// Builds the scenes that the scripts load, with the objects, names and inspector values that they
// look up, as the editor's scene files would. Tests build their scenes with the same code.
public static partial class Scenes {
	/// <summary>
	/// Program loads element 0, so boot comes first; each name here has to match one RegisterScene
	/// call below.
	/// </summary>
	public static readonly string[] build_order = { "boot", "menu", "game_0", "game_1", "game_2" };

	public static void RegisterAll() {
		Engine.RegisterScene("boot", Boot);
		Engine.RegisterScene("menu", Menu);
		// Game compares its argument with GameMode.Run: 0 gets FugitiveController, and any other
		// value gets BoomController.
		Engine.RegisterScene("game_0", () => Game(0));
		Engine.RegisterScene("game_1", () => Game(1));
		Engine.RegisterScene("game_2", Solo);
		Engine.Build(FxPrefabs);
	}

	// Helpers: a plain object, a UI object (RectTransform), a component with its inspector values.
	public static GameObject Obj(string name, GameObject parent = null, bool active = true) {
		GameObject go = new GameObject(name);
		// worldPositionStays false keeps the new identity local transform, so a child starts at
		// its parent's origin.
		if (parent != null) go.transform.SetParent(parent.transform, false);
		go.SetActive(active);
		return go;
	}

	public static GameObject Ui(string name, GameObject parent = null, bool active = true) {
		// Creating the object with a RectTransform lets the scene code cast transform to
		// RectTransform for sizeDelta and anchoredPosition.
		GameObject go = new GameObject(name, typeof(RectTransform));
		if (parent != null) go.transform.SetParent(parent.transform, false);
		go.SetActive(active);
		return go;
	}

	public static T Add<T>(GameObject go, Action<T> init = null) where T : Component {
		T c = go.AddComponent<T>();
		// On an active object Unity runs Awake inside AddComponent, before init, so values set
		// here are first seen from Start on.
		if (init != null) init(c);
		return c;
	}

	public static Text Label(string name, GameObject parent, bool active = true) {
		return Add<Text>(Ui(name, parent, active));
	}

	static Color[] Palette(params float[] rgb) {
		// Three floats make one opaque colour, and a leftover one or two are dropped: 12 floats
		// give 4 colours, 21 give 7.
		Color[] colors = new Color[rgb.Length / 3];
		for (int i = 0; i < colors.Length; i++) colors[i] = new Color(rgb[i * 3], rgb[i * 3 + 1], rgb[i * 3 + 2]);
		return colors;
	}

	// The colours of the players and of the mixtos' insides, as the inspector sets them.
	public static readonly Color[] player_colors = Palette(0.9f, 0.3f, 0.3f, 0.3f, 0.6f, 0.9f, 0.4f, 0.8f, 0.3f, 0.95f, 0.8f, 0.2f);
	/// <summary>
	/// 24 floats give eight colours, twice as many as player_colors.
	/// </summary>
	public static readonly Color[] mixto_colors = Palette(0.95f, 0.35f, 0.35f, 0.35f, 0.65f, 0.95f, 0.45f, 0.85f, 0.35f, 0.95f, 0.8f, 0.25f, 0.7f, 0.4f, 0.9f, 0.95f, 0.6f, 0.2f, 0.2f, 0.2f, 0.2f, 1f, 1f, 1f);

	// First scene: GameManager, kept across loads with its child MusicSource.
	public static void Boot() {
		GameObject gm = Obj("GameManager");
		// MusicSource is a child of GameManager, so it goes along wherever GameManager is kept.
		Add<AudioSource>(Obj("MusicSource", gm));
		Add<NetworkView>(gm);
		Add<AudioSource>(gm);
		// Set in the init callback, which runs after GlobalManager's Awake has already read the
		// store and the unlocks.
		Add<GlobalManager>(gm, g => {
			// Seven colours each, from 21 floats.
			g.zombie_colors = Palette(0.55f, 0.7f, 0.45f, 0.45f, 0.6f, 0.4f, 0.6f, 0.65f, 0.5f, 0.5f, 0.55f, 0.35f, 0.4f, 0.5f, 0.45f, 0.65f, 0.6f, 0.4f, 0.2f, 0.2f, 0.2f);
			g.shitty_colors = Palette(0.6f, 0.45f, 0.25f, 0.5f, 0.35f, 0.2f, 0.7f, 0.55f, 0.3f, 0.55f, 0.5f, 0.2f, 0.45f, 0.4f, 0.3f, 0.65f, 0.4f, 0.25f, 0.2f, 0.2f, 0.2f);
		});
		Add<SoundManager>(gm);
		Add<NetworkManager>(gm);
	}

	public static void Menu() {
		Camera cam = Add<Camera>(Obj("MenuCamera"), c => c.orthographicSize = 5f);
		cam.transform.position = new Vector3(0, 0, -10);
		ScrollTexture bg = Add<ScrollTexture>(Obj("Background"), s => { s.speed_x = 1f; s.speed_y = 1f; s.large_interval = 4f; s.short_interval = 1f; s.speed_change_range = 1f; });
		Add<Renderer>(bg.gameObject);

		GameObject canvas = Ui("Canvas");
		CanvasGroup group = Add<CanvasGroup>(canvas);
		MainMenuController mmc = Add<MainMenuController>(Obj("MainMenuController"));
		mmc.canvas_main = group;
		mmc.bg = bg;

		// Main menu
		GameObject menu = mmc.menu = Ui("Menu", canvas, false);
		// Program reads this Text by name under Menu, like the Text of both buttons below.
		Label("version_txt", menu);
		mmc.create_button = Ui("CreateButton", menu);
		Label("Text", mmc.create_button);
		mmc.find_button = Ui("FindButton", menu);
		Label("Text", mmc.find_button);
		mmc.conn_error = Ui("ConnError", menu, false);
		mmc.no_games_found = Ui("NoGamesFound", menu, false);
		mmc.game_list_content = Ui("GameListContent", Ui("GameList", menu));
		GameObject help = Ui("HelpPanel", menu, false);
		// Six pages, each starting inactive with its own CloseButton, under a HelpPanel that also
		// starts closed.
		for (int i = 1; i <= 6; i++) Ui("CloseButton", Ui("page" + i, help, false));
		Add<UiFxSimple>(Ui("Title", menu), f => f.accelerometer_leveled = true);

		// The join button that the game list copies, a prefab asset.
		GameObject join = Ui("JoinButton");
		Add<Button>(join);
		Add<JoinButtonScript>(join);
		Label("Text", join);
		mmc.join_button = Engine.MakeAsset(join);

		// Mode selector: one page a mode in its scroll snap.
		GameObject modes = mmc.mode_selector = Ui("ModeSelector", canvas, false);
		Label("Text", Ui("SelectButton", modes));
		GameObject mods_button = Ui("ModsButton", modes);
		Add<Image>(mods_button);
		Add<UiFxSimple>(mods_button, f => { f.maximum_rotation_out = 8f; f.rotation_speed_out = 2f; });
		Ui("PrevMode", modes);
		Ui("NextMode", modes);
		GameObject pages = Ui("Content", Ui("mode_scroll", modes));
		// One page per entry of GlobalManager.modes, so mode_0 to mode_2 for its three modes.
		for (int i = 0; i < GlobalManager.modes.Length; i++) Ui("mode_" + i, pages);
		// Added once the pages exist; the scroll object is found by name because only its Content
		// was kept.
		Add<HorizontalScrollSnap>(modes.transform.Find("mode_scroll").gameObject, s => { s.content = (RectTransform)pages.transform; s.pageWidth = 600f; });

		// Mods selector: a selector per style, extra and duration.
		GameObject mods = mmc.mods_selector = Ui("ModsSelector", canvas, false);
		GameObject mod_page = mmc.mods_page = Ui("mod_page", Ui("Content", Ui("mods_scroll", mods)));
		Text option_text = Label("option_text", mods);
		for (int i = 0; i < GlobalManager.variants.Length; i++) {
			int id = i;
			// Styles share exclusive group 0, with value equal to id; only style 0 starts
			// selected.
			Selector("style_" + i, mod_page, s => { s.type = ModType.style; s.id = id; s.value = id; s.group = 0; s.exclusive = true; s.selected = id == 0; s.option_text = option_text.gameObject; });
		}
		for (int i = 0; i < GlobalManager.extras.Length; i++) {
			int id = i;
			// Extras 0 and 1 share exclusive group 1; the others each get a group of their own,
			// e.g. id 2 gets 2 + 2 = 4 and id 3 gets 5, clear of groups 0, 1 and 9.
			Selector("extra_" + i, mod_page, s => { s.type = ModType.extra; s.id = id; s.group = id < 2 ? 1 : 2 + id; s.exclusive = id < 2; });
		}
		int[] durations = { 1, 2, 3 };
		for (int i = 0; i < durations.Length; i++) {
			int value = durations[i];
			// Durations 1 to 3 form exclusive group 9, with 3 selected, the same as the default
			// current_duration.
			Selector("duration_" + value, mod_page, s => { s.type = ModType.duration; s.id = value; s.value = value; s.group = 9; s.exclusive = true; s.selected = value == 3; });
		}

		// The active-mods bar, its balance counter and the store.
		GameObject bar = Ui("ActiveMods", canvas);
		GameObject content = Ui("content", bar);
		Add<Image>(Ui("base", content));
		Add<Image>(Ui("base_ext", content));
		// One hidden image per allowed mod, from mod_0 upward.
		for (int i = 0; i < ModIndicator.max_mods_allowed; i++) Add<Image>(Ui("mod_" + i, content, false));
		GameObject counter = mmc.currency_counter = Ui("CurrencyCounter", canvas);
		Label("Text", counter);
		Ui("infinite", counter, false);
		Add<CurrencyVigilator>(counter);
		// Added last, once the content and the counter it is given exist.
		Add<ModIndicator>(bar, m => { m.content = content; m.currency_counter = counter; });

		GameObject store = mmc.store_panel = Ui("StorePanel", canvas, false);
		GameObject store_page = Ui("page1", store);
		Ui("infinite", store, false);
		Add<AutoLocalize>(Label("restore_purchases", store).gameObject);
		Add<AutoLocalize>(Label("watch_ad", store).gameObject);
		string[] products = { "tenk_mixtonite", "hunk_mixtonite", "mill_mixtonite", "unlimited_mixtonite" };
		foreach (string product in products) {
			Label("price", Ui(product, store_page)).text = "-";
			// Finds the price Label just made and gives its AutoMarketPrice the product id of this
			// entry.
			Add<AutoMarketPrice>(store_page.transform.Find(product).Find("price").gameObject, a => a.item_id = product);
		}
		mmc.feedback = Ui("Feedback", canvas, false);
		mmc.start_button = Ui("StartButton", canvas, false);

		Lobby(mmc, canvas);
	}

	static void Selector(string name, GameObject page, Action<ModSelectorScript> init) {
		GameObject go = Ui(name, page);
		GameObject highlight = Ui("selector", go, false);
		Add<Image>(Ui("base", go));
		Label("price", Ui("Pricetag", go));
		Label("name", go);
		// Runs init through Add, then shows the highlight only for a selector whose init set
		// selected.
		highlight.SetActive(Add(go, init).selected);
	}
}
