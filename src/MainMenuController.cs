/*
 * Drives the main menu scene, moving between the main menu, the game-mode carousel, the mods page,
 * the store, the feedback prompt, the help pages and the lobby. Buttons and the Escape key call
 * public methods, and the screen changes run as coroutines that fade canvas_main out, swap the
 * active panels and fade it back in. While a change runs, the transitioning flag is set so that
 * backButton ignores input. Mode, variant and extra choices live in static GlobalManager fields,
 * with the chosen mods read from ModIndicator.current_mods. Starting a game passes through a
 * coin-flush animation before Initiate either loads a level directly or opens a server lobby.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using SmartLocalization;
using System.Diagnostics;
using UnityEngine.Advertisements;

/// <summary>
/// The MenuState value records which screen is logically in front, because several states share the
/// same visible panels; backButton decides what to do from it.
/// </summary>
public class MainMenuController : MonoBehaviour {
	private enum MenuState {
		mainmenu,
		help,
		modeselector,
		modsselector,
		lobby,
		wait,
		feedback,
		store
	}
	
	public GameObject playerPrefab;
	public GameObject menu;
	public GameObject mode_selector;
	public GameObject mods_selector;
	public GameObject mods_page;
	public GameObject feedback;
	public GameObject game_list_content;
	public GameObject join_button;
	public GameObject start_button;
	public GameObject create_button;
	public GameObject find_button;
	public GameObject[] boards;
	public GameObject[] wait_screens;
	public GameObject[] avatars;
	public Vector3[] avatar_positions;
	public GameObject conn_error;
	public GameObject no_games_found;
	public GameObject debug;
	public GameObject[] mode_images;
	public GameObject currency_counter;
	public GameObject store_panel;
	public ScrollTexture bg;
	public CanvasGroup canvas_main;

	/// <summary>
	/// Set while a screen-change or money-flush coroutine is running and cleared at its end;
	/// backButton does nothing while it is true.
	/// </summary>
	private bool transitioning = false;
	private NetworkManager nm;
	private SoundManager sound;
	private LanguageManager lm;
	private MenuState menu_state;
	/// <summary>
	/// Holds the state that was active before the store opened, so that hideStore can return to it.
	/// </summary>
	private MenuState prev_state;
	/// <summary>
	/// One-based index of the visible help page, kept within 1 to 6 by nextHelpPage and
	/// prevHelpPage.
	/// </summary>
	private int help_page = 1;
	
	void Start () {
		// Stores the starting positions of the four avatars; Start therefore requires that the
		// avatars array holds at least four objects.
		avatar_positions = new Vector3[4];
		avatar_positions[0] = avatars[0].transform.position;
		avatar_positions[1] = avatars[1].transform.position;
		avatar_positions[2] = avatars[2].transform.position;
		avatar_positions[3] = avatars[3].transform.position;
		nm = GameObject.Find("GameManager").GetComponent<NetworkManager>();
		sound = GameObject.Find("GameManager").GetComponent<SoundManager>();
		lm=LanguageManager.Instance;
		// A Spanish system language selects the "es" texts, and any other language falls back to
		// "en".
		if(lm.GetSystemLanguageEnglishName()=="Spanish")
		{
			lm.ChangeLanguage("es");
		}else{
			lm.ChangeLanguage("en");
		}
		create_button.transform.Find("Text").GetComponent<Text>().text = lm.GetTextValue("create_game");
		mode_selector.transform.Find("SelectButton").Find("Text").GetComponent<Text>().text = lm.GetTextValue("create_game");
		find_button.transform.Find("Text").GetComponent<Text>().text = lm.GetTextValue("find_games");
		menu.transform.Find("version_txt").GetComponent<Text>().text = "V. " + Application.version;
		// Random.Range with integer bounds excludes the upper bound, so this plays either init1 or
		// init2.
		sound.play("sounds/init"+Random.Range(1, 3), 1f);
		// On a first run the tutorial flag is still 0, so the help opens by itself.
		if(PlayerPrefs.GetInt("tutorial_1", 0) == 0) {
			showHelp();
		}
		mode_selector.transform.Find("SelectButton").gameObject.SetActive(true);
		mode_selector.transform.Find("ModsButton").gameObject.SetActive(true);

		sound.stopMusic();
		sound.setMusicPitch(1f);
		GlobalManager.ResetModifiers();
		GlobalManager.show_me_the_money = true;
	}
	
	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			backButton();
		}
		// While the mode carousel is showing, the current mode follows the snap scroll's screen on
		// each frame, and the arrows are hidden at either end; with three modes, mode 0 hides
		// Prev, mode 1 shows both and mode 2 hides Next.
		if(menu_state == MenuState.modeselector) {
			GlobalManager.current_mode = mode_selector.transform.Find("mode_scroll").gameObject.GetComponent<UnityEngine.UI.Extensions.HorizontalScrollSnap>().CurrentScreen();
			if(GlobalManager.current_mode == 0) {
				mode_selector.transform.Find("PrevMode").gameObject.SetActive(false);
				mode_selector.transform.Find("NextMode").gameObject.SetActive(true);
			} else if(GlobalManager.current_mode > 0 && GlobalManager.current_mode < GlobalManager.modes.Length - 1) {
				mode_selector.transform.Find("NextMode").gameObject.SetActive(true);
				mode_selector.transform.Find("PrevMode").gameObject.SetActive(true);
			} else {
				mode_selector.transform.Find("PrevMode").gameObject.SetActive(true);
				mode_selector.transform.Find("NextMode").gameObject.SetActive(false);
			}
		}
	}

	public void JustPop() {
		sound.pop();
	}

	public void backButton() {
		// Back only acts in the "menu" scene and outside a transition, which keeps a second press
		// from starting a second coroutine.
		if(!transitioning && Application.loadedLevelName == "menu") {
			if (menu.activeSelf) {
				if(menu_state == MenuState.store) {
					hideStore();
				} else if(!Application.isEditor) {
					Process.GetCurrentProcess().Kill();
				}
			} else {
				switch (menu_state) {
					case MenuState.modeselector:
						transitioning = true;
						StartCoroutine(switchToMainMenu());
						break;
					case MenuState.modsselector:
						transitioning = true;
						StartCoroutine(modsToModeSelector());
						break;
					case MenuState.feedback:
						hideFeedback();
						break;
					case MenuState.store:
						hideStore();
						break;
					// Any other state, such as lobby, wait or help, falls back to reloading the
					// menu, and a server calls the version that acts for every player.
					default:
						if (Network.isServer) {
							nm.reloadMenuAll();
						} else {
							nm.reloadMenu();
						}
						break;
				}
			}
		}
	}
	
	public void goTwitter(){
		Application.OpenURL ("https://twitter.com/JalteLor");
	}
	
	public void goFacebook(){
		Application.OpenURL ("https://www.facebook.com/JalteLor");
	}
	
	public void createGame() {
		transitioning = true;
		StartCoroutine(switchToModeSelector());
	}

	public void openMods() {
		transitioning = true;
		GlobalManager.unlock_marker = false;
		StartCoroutine(modeToModsSelector());
	}
	
	private IEnumerator switchToModeSelector() {
		bg.setZoomLevel(2f);
		sound.pop();
		canvas_main.interactable = false;
		yield return StartCoroutine(canvasFadeOut(canvas_main));
		
		// Applies the chosen mods before the carousel shows: a "style" mod sets the variant, and
		// any other mod switches on its entry in GlobalManager.extras.
		foreach(Mod mod in ModIndicator.current_mods) {
			if(mod._type == "style") {
				GlobalManager.current_variant = mod._id;
			} else {
				GlobalManager.extras[mod._id] = true;
			}
		}
		
		UnityEngine.Debug.Log("VARIANT: " + GlobalManager.current_variant);
		mode_selector.SetActive(true);
		menu.SetActive(false);
		// setMode(0) resets the snap scroll, so the carousel always opens on the first mode.
		setMode(0);
		yield return StartCoroutine(canvasFadeIn(canvas_main));
		// The state changes only after the fade-in, so Update starts reading the scroll only once
		// the carousel is visible.
		menu_state = MenuState.modeselector;

		canvas_main.interactable = true;
		transitioning = false;
	}
	
	private IEnumerator modsToModeSelector() {		
		sound.pop();
		canvas_main.interactable = false;
		yield return StartCoroutine(canvasFadeOut(canvas_main));
		mode_selector.SetActive(true);
		mods_selector.SetActive(false);
		yield return StartCoroutine(canvasFadeIn(canvas_main));
		menu_state = MenuState.modeselector;

		canvas_main.interactable = true;

		transitioning = false;
	}
	
	private IEnumerator modeToModsSelector() {		
		sound.pop();

		canvas_main.interactable = false;
		yield return StartCoroutine(canvasFadeOut(canvas_main));

		// Brings the mod toggles in line with the mods already chosen; for a style, the linked
		// styles are switched off before this one is switched on.
		foreach(Mod mod in ModIndicator.current_mods) {
			if(mod._type == "style") {
				GlobalManager.current_variant = mod._id;
				GameObject style = mods_selector.transform.Find("mods_scroll").Find("Content").Find("mod_page").Find("style_" + mod._id).gameObject;
				style.GetComponent<ModSelectorScript>().DeactivateLinked();
				style.GetComponent<ModSelectorScript>().Activate();
			} else {
				GlobalManager.extras[mod._id] = true;
				GameObject extra = mods_selector.transform.Find("mods_scroll").Find("Content").Find("mod_page").Find("extra_" + mod._id).gameObject;
				extra.GetComponent<ModSelectorScript>().Activate();
			}
		}

		// Locks or unlocks each style_i and extra_i toggle from the unlock arrays, so a child with
		// each of those names must exist under mod_page for every index.
		for(int i = 0; i < GlobalManager.variants_unlocks.Length; ++i) {
			if(GlobalManager.variants_unlocks[i]) {
				mods_selector.transform.Find("mods_scroll").Find("Content").Find("mod_page").Find("style_" + i).gameObject.GetComponent<ModSelectorScript>().Unlock();
			} else {
				mods_selector.transform.Find("mods_scroll").Find("Content").Find("mod_page").Find("style_" + i).gameObject.GetComponent<ModSelectorScript>().Lock();
			}
		}

		for(int i = 0; i < GlobalManager.extras_unlocks.Length; ++i) {
			if(GlobalManager.extras_unlocks[i]) {
				mods_selector.transform.Find("mods_scroll").Find("Content").Find("mod_page").Find("extra_" + i).gameObject.GetComponent<ModSelectorScript>().Unlock();
			} else {
				mods_selector.transform.Find("mods_scroll").Find("Content").Find("mod_page").Find("extra_" + i).gameObject.GetComponent<ModSelectorScript>().Lock();
			}
		}

		mods_selector.SetActive(true);
		mode_selector.SetActive(false);
		yield return StartCoroutine(canvasFadeIn(canvas_main));
		menu_state = MenuState.modsselector;

		canvas_main.interactable = true;

		transitioning = false;
	}

	private IEnumerator switchToMainMenu() {
		sound.pop();
		bg.setZoomLevel(1f);
		canvas_main.interactable = false;
		yield return StartCoroutine(canvasFadeOut(canvas_main));
		mode_selector.SetActive(false);
		menu.SetActive(true);
		nm.cleanGameList();
		yield return StartCoroutine(canvasFadeIn(canvas_main));
		menu_state = MenuState.mainmenu;

		canvas_main.interactable = true;
		transitioning = false;
	}

	private IEnumerator switchToLobbyServer() {
		sound.pop();
		bg.setZoomLevel(3f);
		canvas_main.interactable = false;
		yield return StartCoroutine(canvasFadeOut(canvas_main));
		mode_selector.SetActive(false);

		// The canvas comes back to full alpha at once rather than fading, and the lobby appears
		// once the server has started.
		canvas_main.interactable = true;
		canvas_main.alpha = 1f;
		nm.StartServer();
		menu_state = MenuState.lobby;
		transitioning = false;
	}

	public IEnumerator switchToLobbyClient() {
		sound.pop();
		bg.setZoomLevel(3f);
		canvas_main.interactable = false;
		// The client path leaves the canvas faded and not interactable, and stays in the wait
		// state.
		yield return StartCoroutine(canvasFadeOut(canvas_main));
		menu.SetActive(false);
		menu_state = MenuState.wait;
		transitioning = false;
	}

	public void selectMode() {
		ModIndicator indicator = GameObject.Find("ActiveMods").GetComponent<ModIndicator>();

		// Infinite power skips any payment; affordable mods play the flush before starting;
		// otherwise the store opens after half a second.
		if(GlobalManager.infinite_power) {
			Initiate();
		} else if(indicator.ModsAffordable()) {
			indicator.Activate();
			if(ModIndicator.current_mods.Count > 0) {
				sound.play("sounds/flushmoney", 1f);
			}
			StartCoroutine(FlushMoney(ModIndicator.GetCost()));
		} else {
			StartCoroutine(ShowStoreDelayed());
		}
	}

	private IEnumerator ShowStoreDelayed() {
		yield return new WaitForSeconds(0.5f);
		showStore();
	}

	private IEnumerator FlushMoney(int amount) {
		transitioning = true;
		GlobalManager.show_me_the_money = false;
		mode_selector.transform.Find("SelectButton").gameObject.SetActive(false);
		mode_selector.transform.Find("ModsButton").gameObject.SetActive(false);

		// Only the on-screen counter is run down here, toward mixtonite minus the cost; the actual
		// charge happens later through ShutUpAndTakeMyMoney in Initiate or startGame.
		int remaining_balance = GlobalManager.mixtonite - amount;
		float flushing_time = 0.75f;
		float flushing_step = 0.00f;
		CurrencyVigilator cv = currency_counter.GetComponent<CurrencyVigilator>();
		while(cv.balance != remaining_balance) {
			flushing_step += Time.deltaTime;
			if(flushing_step < flushing_time) {
				// Subtracts an even share each frame over 0.75 seconds: a cost of 300 at 60 frames
				// per second removes Mathf.RoundToInt(300 / 0.75 * 0.0167), which is 7 per frame.
				int amount_to_subtract = Mathf.RoundToInt(amount / flushing_time * Time.deltaTime);
				cv.SetBalance(cv.balance - amount_to_subtract);
			} else {
				// Once the time is up, the counter is set to the exact target, which ends the loop
				// even when the rounded steps missed it.
				cv.SetBalance(remaining_balance);
			}
			yield return null;
		}
		transitioning = false;
		Initiate();
	}

	private void Initiate() {
		// Mode 2 charges the mods and loads the level named "game_2" directly; every other mode
		// opens a server lobby.
		if(GlobalManager.current_mode == 2) { // Es modo un jugador
			nm.EngageSinglePlayer();
			GlobalManager.ShutUpAndTakeMyMoney(ModIndicator.GetCost());
			UnityEngine.Debug.Log("iniVARIANT: " + GlobalManager.current_variant);
			Application.LoadLevel("game_" + GlobalManager.current_mode);
		} else {
			transitioning = true;
			StartCoroutine(switchToLobbyServer());
		}
	}

	public void findGames() {
		nm.RefreshHostList();
	}
	
	/// <summary>
	/// The host pays for the mods and then tells the other players to change level.
	/// </summary>
	public void startGame() {
		sound.pop();
		GlobalManager.ShutUpAndTakeMyMoney(ModIndicator.GetCost());
		nm.changeLevelBroadcast();
	}
	
	public void showHelp() {
		sound.pop();
		help_page = 1;
		menu.transform.Find("HelpPanel").Find("page1").gameObject.SetActive(true);
		menu.transform.Find("HelpPanel").Find("page2").gameObject.SetActive(false);
		menu.transform.Find("HelpPanel").Find("page3").gameObject.SetActive(false);
		menu.transform.Find("HelpPanel").Find("page4").gameObject.SetActive(false);
		menu.transform.Find("HelpPanel").Find("page5").gameObject.SetActive(false);
		menu.transform.Find("HelpPanel").Find("page6").gameObject.SetActive(false);
		menu.transform.Find("HelpPanel").gameObject.SetActive(true);

		// While the tutorial is unfinished, the close button on each page is hidden, so the only
		// way out is to page through to the end.
		if(PlayerPrefs.GetInt("tutorial_1", 0) == 0) {
			menu.transform.Find("HelpPanel").Find("page1").Find("CloseButton").gameObject.SetActive(false);
		}
	}
	
	public void hideHelp() {
		sound.pop();
		menu.transform.Find("HelpPanel").gameObject.SetActive(false);
	}

	public void hideStore() {
		sound.pop();
		menu_state = prev_state;
		store_panel.SetActive(false);
	}

	public void showStore() {
		sound.pop();
		// prev_state is saved so that hideStore and backButton return to the screen that opened
		// the store.
		prev_state = menu_state;
		menu_state = MenuState.store;
		if(GlobalManager.infinite_power) {
			store_panel.transform.Find("page1").gameObject.SetActive(false);
			store_panel.transform.Find("infinite").gameObject.SetActive(true);
		} else {
			store_panel.transform.Find("infinite").gameObject.SetActive(false);
			store_panel.transform.Find("page1").gameObject.SetActive(true);
		}
		store_panel.SetActive(true);
	}

	public void Buy(string id) {
		GlobalManager.BuyThing(id);
	}

	public void Restore() {
		GlobalManager.RestorePurchases();
	}

	public void WatchAd() {
		GlobalManager.ShowRewardedAd();
	}

	/// <summary>
	/// Closing the feedback panel always returns to the mode carousel, because showFeedback is only
	/// called from the mode arrows.
	/// </summary>
	public void hideFeedback() {
		sound.pop();
		feedback.SetActive(false);
		menu_state = MenuState.modeselector;
	}

	public void showFeedback() {
		// With no saved time, the default of one day ago lets the first call show the prompt.
		// Parse and ToString both use the invariant culture, so a change of region keeps it readable.
		string lastFeedbackTime = PlayerPrefs.GetString("feedbacktime", System.DateTime.Now.AddDays(-1).ToString(System.Globalization.CultureInfo.InvariantCulture));
		// Shows the prompt only when at least one full day has passed; a time saved 20 hours ago
		// gives 0.83 days, so nothing opens.
		bool shouldShowFeedback = (System.DateTime.Now - System.DateTime.Parse(lastFeedbackTime, System.Globalization.CultureInfo.InvariantCulture)).TotalDays >= 1;
		if(shouldShowFeedback) {
			feedback.SetActive(true);
			menu_state = MenuState.feedback;
			PlayerPrefs.SetString("feedbacktime", System.DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
	}
	
	/// <summary>
	/// Going past page 6 marks the tutorial as done and closes the help, which brings back the
	/// close buttons on later visits.
	/// </summary>
	public void nextHelpPage() {
		sound.pop();
		if(help_page < 6) {
			help_page++;
			menu.transform.Find("HelpPanel").Find("page" + help_page).gameObject.SetActive(true);
			// The new page is switched on before the previous one is hidden; help_page minus 1 is
			// always a valid page here, because help_page is at least 2.
			menu.transform.Find("HelpPanel").Find("page" + (help_page - 1)).gameObject.SetActive(false);
			if(PlayerPrefs.GetInt("tutorial_1", 0) == 0) {
				menu.transform.Find("HelpPanel").Find("page" + help_page).Find("CloseButton").gameObject.SetActive(false);
			}
		} else {
			PlayerPrefs.SetInt("tutorial_1", 1);
			hideHelp();
		}
	}
	
	public void prevHelpPage() {
		sound.pop();
		if(help_page > 1) {
			help_page--;
			menu.transform.Find("HelpPanel").Find("page" + help_page).gameObject.SetActive(true);
			menu.transform.Find("HelpPanel").Find("page" + (help_page + 1)).gameObject.SetActive(false);
			if(PlayerPrefs.GetInt("tutorial_1", 0) == 0) {
				menu.transform.Find("HelpPanel").Find("page" + help_page).Find("CloseButton").gameObject.SetActive(false);
			}
		} else {
			hideHelp();
		}
	}
	
	/// <summary>
	/// Wraps to mode 0 after the last mode, and each wrap may open the feedback prompt.
	/// </summary>
	public void nextMode() {
		if(GlobalManager.current_mode+1 < GlobalManager.modes.Length) {
			GlobalManager.current_mode++;
		} else {			
			GlobalManager.current_mode = 0;
			showFeedback();
		}
		setMode(GlobalManager.current_mode);
		sound.pop();
	}
	
	public void prevMode() {
		if(GlobalManager.current_mode-1 >= 0) {
			GlobalManager.current_mode--;
		} else {
			// Wraps from mode 0 back to the last mode in GlobalManager.modes.
			GlobalManager.current_mode = GlobalManager.modes.Length -1;
			showFeedback();
		}
		setMode(GlobalManager.current_mode);
		sound.pop();
	}
	
	public void nextVariant() {
		// The variant wraps the same way within GlobalManager.variants.
		if(GlobalManager.current_variant+1 < GlobalManager.variants.Length) {
			GlobalManager.current_variant++;
		} else {
			GlobalManager.current_variant = 0;
		}
		setVariant(GlobalManager.current_variant);
		sound.pop();
	}
	
	public void prevVariant() {
		if(GlobalManager.current_variant-1 >= 0) {
			GlobalManager.current_variant--;
		} else {
			GlobalManager.current_variant = GlobalManager.variants.Length -1;
		}
		setVariant(GlobalManager.current_variant);
		sound.pop();
	}
	
	public void calculateCosts() {
	}
	
	/// <summary>
	/// Sets the mode, then resets the snap scroll; Update then reads the mode back from the scroll
	/// on each frame.
	/// </summary>
	public void setMode(int m) {
		GlobalManager.current_mode = m;
		mode_selector.transform.Find("mode_scroll").gameObject.GetComponent<UnityEngine.UI.Extensions.HorizontalScrollSnap>().Reset();
	}
	public void setVariant(int v) {
		GlobalManager.current_variant = v;
	}

	public IEnumerator canvasFadeOut(CanvasGroup cg) {
		float time = 0f;
		while(cg.alpha > 0f) {
			time += Time.deltaTime;
			float t = time / 0.25f;
			// Smootherstep eases the fade over 0.25 seconds: at 0.125 seconds t is 0.5, this
			// returns 0.5 and alpha is 0.5; Lerp clamps t, so alpha reaches exactly 0 and the loop
			// ends.
			t = t * t * t * (t * (6f * t - 15f) + 10f);
			cg.alpha = Mathf.Lerp(1f, 0f, t);
			yield return null;
		}
	}

	public IEnumerator canvasFadeIn(CanvasGroup cg) {
		float time = 0f;
		// The fade-in stops only once alpha reaches 1, which happens at 0.25 seconds because Lerp
		// clamps t at 1.
		while(cg.alpha < 1f) {
			time += Time.deltaTime;
			float t = time / 0.25f;
			t = t * t * t * (t * (6f * t - 15f) + 10f);
			cg.alpha = Mathf.Lerp(0f, 1f, t);
			yield return null;
		}
	}
}
