/*
 * Runs one networked match on every peer, with the server making the decisions and every change
 * sent out as buffered RPCs. Each round goes through the same steps: the server picks a fugitive
 * combination and index, and each peer stores it and acknowledges. The server then spawns or
 * refreshes the mixtos. Once every player has reported ready, the countdown marks one explosive
 * per group, shows the mixtos and starts the timer. On timeout each peer explodes the explosives
 * in the group its camera views, then a new ready round leads to reset and the server's next
 * startGame. While the mixtos are shown, the server's Update drives their wandering through
 * destination and wait RPCs. Lives, bombs, smoke, camera scrambling, pause and the score and
 * reward screens hang off this loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using SmartLocalization;
using System;

public class BoomController : MonoBehaviour
{
	/// <summary>
	/// Remaining hearts this set; it indexes go_lives as lives-1, and newSet and newGame set it
	/// back to 3.
	/// </summary>
	private int lives = 3;
	/// <summary>
	/// Held bombs, from 0 to 3; the first bombs entries of go_bombs are the visible icons.
	/// </summary>
	private int bombs;
	/// <summary>
	/// Sets won, indexed by player id; the server increments these and broadcasts them with
	/// getScores.
	/// </summary>
	private int[] scores;

	/// <summary>
	/// Mixtos per player group; the full list holds player_count * mixto_amount, and relocation
	/// gives consecutive blocks of this size to groups 0, 1, 2 and so on.
	/// </summary>
	public int mixto_amount = 15;
	/// <summary>
	/// Round length in seconds: it schedules timeOut and sets the countdown shown by refreshTimer.
	/// </summary>
	public float time_limit = 20f;
	public float remind_time = 10f;
	/// <summary>
	/// Start overwrites this with GlobalManager.current_duration; a player who reaches it wins the
	/// match.
	/// </summary>
	public int sets_per_match = 3;

	/// <summary>
	/// Time.time of the last throw; throwBomb works only when more than bomb_wait seconds have
	/// passed since it.
	/// </summary>
	private float bomb_timer;
	private float bomb_wait = 5;

	/// <summary>
	/// Combination the server picked for this round; sendFugitive copies it to every peer.
	/// </summary>
	public Remixto fugitive_combination;
	public int fugitive_id;
	/// <summary>
	/// Server-side count of sendFugitive acknowledgements; spawning or refreshing starts when it
	/// reaches player_count.
	/// </summary>
	private int fugitives_received;

	/// <summary>
	/// Server-side, indexed by player id: 1 once that player's readiness was accepted in the
	/// current sync.
	/// </summary>
	private int[] players_ready;
	/// <summary>
	/// Set only when the server confirms this peer through yesYouAre; it ends the IAmReady resend
	/// loop.
	/// </summary>
	private bool am_I_ready;
	/// <summary>
	/// While true, the server accepts readyPlayer calls; readyCheckRPC clears it once everyone is
	/// in.
	/// </summary>
	private bool waiting_for_sync;

	/// <summary>
	/// False until the first spawn; after that, fugitiveReceived refreshes the existing mixtos and
	/// startGame's alive-player check is active.
	/// </summary>
	private bool mixtos_spawned;
	/// <summary>
	/// While true, the server's Update stops steering mixtos; reset sets it and showMixtos clears
	/// it.
	/// </summary>
	private bool refreshing;
	/// <summary>
	/// Counts receiveRefreshedMixto calls since the last reset, to detect that the whole list was
	/// refreshed.
	/// </summary>
	private int refreshed_mixtos;

	public bool game_on;
	public bool smoke_on;

	/// <summary>
	/// Per player id, 1 alive and 0 dead for the current set.
	/// </summary>
	public int[] players_status;

	/// <summary>
	/// Per player id, the camera and group index that player is viewing; setPlayerCams replaces it
	/// when a smoke bomb scrambles cameras.
	/// </summary>
	public int[] players_positions;
	private int current_position;
	/// <summary>
	/// Player ids of the neighbours for this seat, set by assignPhysicalPlacement; 9 marks no such
	/// neighbour.
	/// </summary>
	public int player_left = 9;
	public int player_right = 9;
	public int player_front = 9;
	
	public GameObject ob_type;
	private GameObject select_msg;
	private GameObject timer;
	private int seconds_passed;
	private GameObject dead_screen;
	private GameObject exit_screen;
	private GameObject pause_screen;
	/// <summary>
	/// While true, animatePauseIconUp keeps animating; animatePauseIconDown sets it false, so each
	/// stops the other.
	/// </summary>
	private bool pause_flip;
	private GameObject scores_screen;
	private GameObject end_screen;
	private GameObject smoke_bomb;

	private GameObject[] go_lives;
	private GameObject[] go_bombs;
	public GameObject main_ui;

	public GameObject mixto_show;
	/// <summary>
	/// GameObjects in the order receiveMixto added them; RPCs pass list indices as mixto ids, so
	/// every peer relies on the same ordering.
	/// </summary>
	public ArrayList mixto_list;

	private SoundManager sound;

	private LanguageManager lm;

	public GameObject[] cameras;
	public GameObject[] bg_cameras;

	#region GAME PROCCESS

	/// <summary>
	/// Initialisation order matters: current_position must be set before setLocalCam at the end,
	/// and main_ui children must exist under the names looked up here.
	/// </summary>
	void Start ()
	{
		// Get the Sound manager.
		sound = GameObject.Find("GameManager").GetComponent<SoundManager>();

		//Set the Localization.
		lm = LanguageManager.Instance;
		// Spanish system language selects the Spanish strings; any other language falls back to
		// English.
		if(lm.GetSystemLanguageEnglishName() == "Spanish") {
			lm.ChangeLanguage("es");
		}
		else {
			lm.ChangeLanguage("en");
		}
		
		// Start ready limiter.
		players_ready = new int[4];

		// Set player data and set up cameras.
		players_status = new int[] { 1, 1, 1, 1 };
		// At the start each player views the camera and group whose index equals its own id.
		players_positions = new int[] { 0, 1, 2, 3 };
		current_position = NetworkManager.my_player_id;

		// Score will help in the multiple sets.
		scores = new int[4];

		// Prepare the mixto list.
		mixto_list = new ArrayList();

		// Prepare the bomb timing.
		bomb_timer = Time.time;

		// Define the amount of set per match.
		sets_per_match = GlobalManager.current_duration;

		// Assign the retransmitting place for each player.
		assignPhysicalPlacement();

		// Set the gameobject references.
		select_msg = main_ui.transform.Find("SelectMsg").gameObject;
		timer = main_ui.transform.Find("Timer").gameObject;
		dead_screen = main_ui.transform.Find("DeadScreen").gameObject;
		exit_screen = main_ui.transform.Find("ExitScreen").gameObject;
		pause_screen = main_ui.transform.Find("PauseScreen").gameObject;
		scores_screen = main_ui.transform.Find("ScoresScreen").gameObject;
		end_screen = main_ui.transform.Find("EndScreen").gameObject;

		// Three heart icons, one per life, and three bomb icons, hidden because the player starts
		// with no bombs.
		go_lives = new GameObject[3];
		go_lives[0] = main_ui.transform.Find("life_1").gameObject;
		go_lives[1] = main_ui.transform.Find("life_2").gameObject;
		go_lives[2] = main_ui.transform.Find("life_3").gameObject;

		go_bombs = new GameObject[3];
		go_bombs[0] = main_ui.transform.Find("bombs_1").gameObject;
		go_bombs[1] = main_ui.transform.Find("bombs_2").gameObject;
		go_bombs[2] = main_ui.transform.Find("bombs_3").gameObject;

		go_bombs[0].SetActive(false);
		go_bombs[1].SetActive(false);
		go_bombs[2].SetActive(false);

		smoke_bomb = GameObject.Find("SmokeBomb");

		// Set the variants localy.
		if(GlobalManager.current_variant == 1) {
			// Variant 1 adds a disco effect under every camera, 3 and 4 swap the default ground,
			// and 4 also adds snow to every camera.
			for(int i = 0; i < cameras.Length; i++) {
				cameras[i].transform.Find("DiscoVariant").gameObject.SetActive(true);
			}
		}
		else if(GlobalManager.current_variant == 3) {
			GameObject.Find("ground").transform.Find("ground_style_3").gameObject.SetActive(true);
			GameObject.Find("ground").transform.Find("ground_style_0").gameObject.SetActive(false);
		}
		else if(GlobalManager.current_variant == 4) {
			GameObject.Find("ground").transform.Find("ground_style_4").gameObject.SetActive(true);
			GameObject.Find("ground").transform.Find("ground_style_0").gameObject.SetActive(false);
			for(int i = 0; i < cameras.Length; i++) {
				cameras[i].transform.Find("Snow").gameObject.SetActive(true);
			}
		}
		
		// If I am the server, start the music.
		if(Network.isServer) {
			// Only the server starts the music.
			sound.startMusic();
		}
		
		setLocalCam();
	}

	/// <summary>
	/// Escape toggles pause on every peer. Mixto movement is computed only on the server, and
	/// skipped while a refresh is under way.
	/// </summary>
	void Update ()
	{
		// Check if user touch esc for Android.
		if(Input.GetKeyDown(KeyCode.Escape)) {
			togglePause();
		}

		if(Network.isServer && !refreshing) {
			// As the server, each update controll the mixtos position pool.
			if(game_on) {
				// Each mixto moves through flying, walking, waiting and picking a new destination;
				// the server only starts changes and sends them to all.
				for(int i = 0; i < mixto_list.Count; i++) {
					GameObject go_m =  mixto_list[i] as GameObject;
					Mixto mixto = go_m.GetComponent<Mixto>();
					if(mixto.flying) {
						// Wait till flying finishes.
					}
					else {
						if(mixto.walking) {
							// Check if arrived, is so then wait a while.
							if(go_m.transform.position == mixto.destination) {
								// 15% chance of a sound; the mixto's group is sent as the id, so
								// mip plays on the peer whose player id equals that group.
								if(SuperHelpers.getChance(15)) {
									GetComponent<NetworkView>().RPC("mip", RPCMode.AllBuffered, mixto.group);
								}
								mixto.walking = false;
								mixto.waiting = true;
								mixto.waiting_timer = Time.time;
								// The pause lasts a random 3 to 8 seconds; timer and duration are
								// broadcast so every peer stores the same wait.
								mixto.waiting_time = UnityEngine.Random.Range(3f, 8f);

								go_m.GetComponent<Animator>().SetBool("walking", false);
								GetComponent<NetworkView>().RPC("setNewWait", RPCMode.AllBuffered, i, mixto.waiting_timer, mixto.waiting_time);
							}
						}
						else {
							// Waiting periods do not allow for new destination calculation.
							if(!mixto.waiting) {
								// New destination.
								Vector3 new_destination = mixto.getNewDestination();
								// A new destination goes out only when the mixto is neither
								// walking nor waiting.
								GetComponent<NetworkView>().RPC("setNewDestination", RPCMode.AllBuffered, i, new_destination);
							}
						}
					}
				}
			}
			else {
				// If the game is not on, mixtos do not move.
				for(int i = 0; i < mixto_list.Count; i++) {
					// Outside a round, each mixto's current position goes out as its destination
					// every frame, so it stays where it is.
					GameObject go_m =  mixto_list[i] as GameObject;
					Mixto mixto = go_m.GetComponent<Mixto>();

					mixto.walking = false;
					mixto.waiting = true;

					GetComponent<NetworkView>().RPC("setNewDestination", RPCMode.AllBuffered, i, go_m.transform.position);
				}
			}
		}
	}

	/// <summary>
	/// Server-side barrier: it clears all readiness, then checks once per frame until players 0 to
	/// player_count-1 are all marked 1. After that it stops accepting readiness and broadcasts
	/// next_function to all peers. With an empty name it only ends the wait. Callers set
	/// waiting_for_sync first so readyPlayer is accepted during the wait.
	/// </summary>
	IEnumerator readyCheckRPC(string next_function = "")
	{
		// Wait till all mixtos are looking for in-game commands.
		players_ready = new int[4];
		bool all_ready;
		do {
			all_ready = true;
			for(int i =0; i < NetworkManager.player_count; i++) {
				if(players_ready[i] != 1) { // Ready.
					all_ready = false;
				}
			}
			yield return null;
		} while (all_ready == false);
		waiting_for_sync = false;
		// Go ahead and proceed with the next command.
		if(next_function != string.Empty) {
			GetComponent<NetworkView>().RPC(next_function, RPCMode.AllBuffered);
		}
	}

	/// <summary>
	/// Server-side: waits until all players are ready, then has every peer run startCountDown.
	/// </summary>
	void waitForCountdown()
	{
		waiting_for_sync = true;
		StartCoroutine(readyCheckRPC("startCountDown"));
		Debug.Log("ready from update");
	}

	public void showPauseIcon()
	{
		StartCoroutine(animatePauseIconUp());
	}

	public void hidePauseIcon()
	{
		StartCoroutine(animatePauseIconDown());
	}

	/// <summary>
	/// Rises the icon, grows its two bars, then pauses. From y 0 the rise formula gives about 1,
	/// 101, 199.04 and then just over 200, so it takes four frames. The bars then grow 2.5 per
	/// frame from 0 to 60, taking 24 frames, before togglePause runs.
	/// </summary>
	IEnumerator animatePauseIconUp()
	{
		pause_flip = true;

		GameObject icon = main_ui.transform.Find("PauseIcon").gameObject;
		GameObject bar_1 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_1").gameObject;
		GameObject bar_2 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_2").gameObject;

		while(pause_flip) {
			if(icon.GetComponent<RectTransform>().anchoredPosition.y < 200) { // Rise first
				icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(
					icon.GetComponent<RectTransform>().anchoredPosition.x,
					201 - (1/(icon.GetComponent<RectTransform>().anchoredPosition.y + 1)) * 200
				);
			}
			else {
				if(bar_1.GetComponent<RectTransform>().sizeDelta.y < 60) { // Expand second.
					bar_1.GetComponent<RectTransform>().sizeDelta = 
						new Vector2(
							18,
							bar_1.GetComponent<RectTransform>().sizeDelta.y + 2.5f
						);
					bar_2.GetComponent<RectTransform>().sizeDelta =
						new Vector2(
							18,
							bar_2.GetComponent<RectTransform>().sizeDelta.y + 2.5f
						);
				}
				else {
					// Finish and aploly pause.
					pause_flip = false;
					togglePause();
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// Collapses both bars at once, then halves the icon's y each frame; it runs until pause_flip
	/// turns true again or y goes below zero.
	/// </summary>
	IEnumerator animatePauseIconDown()
	{
		pause_flip = false;

		GameObject icon = main_ui.transform.Find("PauseIcon").gameObject;
		GameObject bar_1 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_1").gameObject;
		GameObject bar_2 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_2").gameObject;

		bar_1.GetComponent<RectTransform>().sizeDelta = new Vector2(18, 0);
		bar_2.GetComponent<RectTransform>().sizeDelta = new Vector2(18, 0);

		while(!pause_flip) {
			if(icon.GetComponent<RectTransform>().anchoredPosition.y >= 0) { // Decend.
				icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(
					icon.GetComponent<RectTransform>().anchoredPosition.x,
					icon.GetComponent<RectTransform>().anchoredPosition.y / 2
				);
			}
			else {
				yield break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// If the pause screen from another player's pause is showing, nothing is sent. Otherwise an
	/// open exit screen, meaning this player paused, sends unPause, else pause. The icon animation
	/// state is reset either way.
	/// </summary>
	void togglePause()
	{
		if(pause_screen.activeSelf == false){
			if(exit_screen.activeSelf) {
				GetComponent<NetworkView>().RPC("unPause", RPCMode.AllBuffered, NetworkManager.my_player_id);
			}
			else {
				GetComponent<NetworkView>().RPC("pause", RPCMode.AllBuffered, NetworkManager.my_player_id);
			}
		}

		GameObject icon = main_ui.transform.Find("PauseIcon").gameObject;
		GameObject bar_1 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_1").gameObject;
		GameObject bar_2 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_2").gameObject;

		icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
		bar_1.GetComponent<RectTransform>().sizeDelta = new Vector2(18, 0);
		bar_2.GetComponent<RectTransform>().sizeDelta = new Vector2(18, 0);
	}

	/// <summary>
	/// The button handlers below all broadcast to every peer, so a single press acts on the whole
	/// match.
	/// </summary>
	public void quitGame()
	{
		GetComponent<NetworkView>().RPC("goToMenu", RPCMode.AllBuffered);
	}

	public void getRewards() {
		GetComponent<NetworkView>().RPC("startRewardProcess", RPCMode.AllBuffered);
	}

	public void resumeGame()
	{
		GetComponent<NetworkView>().RPC("unPause", RPCMode.AllBuffered, NetworkManager.my_player_id);
	}

	public void rematch()
	{
		GetComponent<NetworkView>().RPC("newGame", RPCMode.AllBuffered);
	}

	/// <summary>
	/// Server-side start of a set or round. It counts living players, and target_player ends as the
	/// highest alive index. With two or more alive it picks a new fugitive. With one alive that
	/// player wins the set or match. With none alive the set counts as a draw.
	/// </summary>
	public void startGame()
	{
		int players_alive = 0;
		int target_player = 9;
		for(int i = 0; i < NetworkManager.player_count; i++) {
			if(players_status[i] == 1) {
				players_alive++;
				target_player = i;
			}
		}

		if(players_alive > 1) {
			// Reset the received fugitives count for the new set.
			fugitives_received = 0;
			// Create a new combination and determine the fugitive Mixto.
			fugitive_combination = new Remixto();
			fugitive_combination.randomize();
			bool looking;
			do {	// Alive player safeguard.
				looking = false;
				// The integer Random.Range excludes its maximum, so with 3 players and 15 mixtos
				// each the index falls in 0 to 44.
				fugitive_id = UnityEngine.Random.Range(0, NetworkManager.player_count * mixto_amount);
				// Picks again while the chosen mixto's group belongs to a dead player. If no
				// player views that group, rp stays 0 and player 0's status decides.
				if(mixtos_spawned == true) {
					GameObject rm = mixto_list[fugitive_id] as GameObject;
					int rp = 0;
					for(int i = 0; i < NetworkManager.player_count; i++) {
						if(players_positions[i] == rm.GetComponent<Mixto>().group) {
							rp = i;
							break;
						}
					}
					if(players_status[rp] == 0) {
						looking = true;
					}
				}
			} while (looking);

			// Send the fugitive to the group.
			GetComponent<NetworkView>().RPC("sendFugitive", RPCMode.AllBuffered,
			                                fugitive_id, 
			                                fugitive_combination.shape, 
			                                fugitive_combination.face, 
			                                fugitive_combination.color_in, 
			                                fugitive_combination.color_out);

		}
		else {
			// With extra 0 enabled, the set ends by deactivating the FragileScreens effect.
			if(GlobalManager.extras[0]) {
				GameObject.Find("FragileScreens").GetComponent<ExtraController>().Deactivate(0);
			}

			if(target_player != 9) {
				scores[target_player]++;

				bool match_is_over = false;
				int set_winner = 9;
				// The first player, by index, whose score reached sets_per_match wins the match.
				for(int i = 0; i < NetworkManager.player_count; i++) {
					if(scores[i] >= sets_per_match) {
						match_is_over = true;
						set_winner = i;
						break;
					}
				}
				if(match_is_over) {
					// Get the winner.
					GetComponent<NetworkView>().RPC("youWonMatch", RPCMode.AllBuffered, set_winner);
					// Tell the others the scores.
					GetComponent<NetworkView>().RPC("getScores", RPCMode.OthersBuffered,
					                                scores[0], scores[1], scores[2], scores[3]);
				}
				else {
					// You won the set.
					GetComponent<NetworkView>().RPC("youWonSet", RPCMode.AllBuffered, target_player);
					// Scores go only to other peers, since the server's array already holds them.
					GetComponent<NetworkView>().RPC("getScores", RPCMode.OthersBuffered, 
					                                scores[0], scores[1], scores[2], scores[3]);
					// Keep playing.
					GetComponent<NetworkView>().RPC("newSet", RPCMode.AllBuffered);
				}
			}
			else {
				// Draw
				GetComponent<NetworkView>().RPC("newSet", RPCMode.AllBuffered);
			}
		}
	}

	/// <summary>
	/// Asks each player's spawner, named by index, to start broadcasting its mixtos.
	/// </summary>
	public void startSpawners()
	{
		for(int i = 0; i < NetworkManager.player_count; i++) {
			GameObject.Find("Spawner_" + i).GetComponent<SpawnerScript>().spawnBroadcast();
		}
	}

	/// <summary>
	/// Sends one mixto's creation data to every peer, where receiveMixto builds it.
	/// </summary>
	public void sendMixto(string id, Vector3 pos, int shape, int face, int color_in, int color_out, int g, int h)
	{
		GetComponent<NetworkView>().RPC("receiveMixto", RPCMode.AllBuffered, 
		                                id, pos, shape, face, color_in, color_out, g, h);
	}
	
	public void sendRefreshedMixto(int id, int shape, int face, int color_in, int color_out)
	{
		GetComponent<NetworkView>().RPC("receiveRefreshedMixto", RPCMode.AllBuffered, 
			                             id, shape, face, color_in, color_out);
	}

	/// <summary>
	/// Runs 5 seconds after startCountDown. It shows the mixtos and lets the server steer them
	/// again. timeOut runs after time_limit, and refreshTimer every second starting after one
	/// second.
	/// </summary>
	public void showMixtos()
	{
		game_on = true;

		for(int i = 0; i < mixto_list.Count; i++) {
			GameObject m = mixto_list[i] as GameObject;
			m.SetActive(true);
		}

		refreshing = false;

		Invoke("timeOut", time_limit);
		seconds_passed = 0;
		InvokeRepeating("refreshTimer", 1, 1);
	}

	public void hideMixtos()
	{
		for(int i = 0; i < mixto_list.Count; i++) {
			GameObject m = mixto_list[i] as GameObject;
			m.SetActive(false);
		}
	}

	/// <summary>
	/// With 3 lives it breaks go_lives[2] first. At zero it shows the dead screen and tells all
	/// peers this player is dead; later calls do nothing.
	/// </summary>
	public void takeLife()
	{
		if(lives > 0) {
			go_lives[lives-1].GetComponent<Animator>().Play("heartbreak");
			lives--;
			if(lives == 0) {
				dead_screen.SetActive(true);
				GetComponent<NetworkView>().RPC("killPlayer", RPCMode.AllBuffered, NetworkManager.my_player_id);
			}
		}
	}

	/// <summary>
	/// A throw needs a bomb, a running round, no active smoke, no global item block, and the
	/// cooldown past.
	/// </summary>
	public void throwBomb()
	{
		if(bombs > 0 && game_on == true && smoke_on == false && GlobalManager.items_blocked == false
		   && Time.time - bomb_timer > bomb_wait) {

			bomb_timer = Time.time;
			bombs--;
			// After the decrement, bombs indexes the topmost visible icon: going from 2 to 1 hides
			// go_bombs[1].
			go_bombs[bombs].SetActive(false);
			blockBombs();

			GetComponent<NetworkView>().RPC("smokeUp", RPCMode.AllBuffered, NetworkManager.my_player_id);
		}
	}

	/// <summary>
	/// Starts the cooldown display on every remaining icon, from go_bombs[bombs-1] down to
	/// go_bombs[0], and sets the global item block.
	/// </summary>
	private void blockBombs()
	{
		for(int i = bombs; i >= 1; i--) {
			go_bombs[i - 1].GetComponent<ItemController>().startCooldown(bomb_wait);
		}
		GlobalManager.items_blocked = true;
	}

	/// <summary>
	/// Bombs are capped at 3; the new icon is the one just above the current count.
	/// </summary>
	public void addBomb()
	{
		if(bombs < 3) {
			go_bombs[bombs].SetActive(true);
			bombs++;
		}
	}

	public void clearSmoke()
	{
		smoke_on = false;
	}

	/// <summary>
	/// Shows only the camera pair at current_position; cameras and bg_cameras are parallel arrays.
	/// </summary>
	private void setLocalCam()
	{
		for(int i = 0; i < cameras.Length; i++) {
			cameras[i].SetActive(false);
			bg_cameras[i].SetActive(false);
		}
		cameras[current_position].SetActive(true);
		bg_cameras[current_position].SetActive(true);
	}

	/// <summary>
	/// Server-side, one second after a smoke bomb. With 75% chance it shuffles until the thrower's
	/// camera differs from its current one, otherwise until it is the same. The result goes to
	/// every peer.
	/// </summary>
	public IEnumerator scrambleCams(int id)
	{
		yield return new WaitForSeconds(1f);
		int[] cams = { 0, 1, 2, 3 };
		if(SuperHelpers.getChance(75)) {
			do {
				cams = SuperHelpers.shuffleIArray(cams, NetworkManager.player_count);
			} while (cams[id] == players_positions[id]);
		}
		else {
			do {
				cams = SuperHelpers.shuffleIArray(cams, NetworkManager.player_count);
			} while (cams[id] != players_positions[id]);
		}
		GetComponent<NetworkView>().RPC("setPlayerCams", RPCMode.AllBuffered, 
		                                cams[0], cams[1], cams[2], cams[3]);
	}

	/// <summary>
	/// With time_limit 20 the first tick, after one second, shows 19, and 0 appears at the
	/// twentieth second, as timeOut fires. After zero the text stops changing until reset cancels
	/// the repeat.
	/// </summary>
	private void refreshTimer()
	{
		int countdown = (int)time_limit;
		seconds_passed++;

		if(countdown - seconds_passed >= 0) {
			timer.GetComponent<Text>().text = "" + (countdown - seconds_passed);

			// At 5 seconds left every peer blocks its bombs; only the server plays the countdown
			// dings.
			if(countdown - seconds_passed == 5) {
				blockBombs();
			}

			if(Network.isServer){
				if(countdown - seconds_passed == 5) {
					sound.play("sounds/ding_5", 0.08f);
				}
				if(countdown - seconds_passed == 4) {
					sound.play("sounds/ding_4", 0.08f);
				}
				if(countdown - seconds_passed == 3) {
					sound.play("sounds/ding_3", 0.08f);
				}
				if(countdown - seconds_passed == 2) {
					sound.play("sounds/ding_2", 0.08f);
				}
				if(countdown - seconds_passed == 1) {
					sound.play("sounds/ding_1", 0.08f);
				}
			}
		}
	}

	/// <summary>
	/// Ends the round locally and stops mixto movement on the server. The server waits for everyone
	/// before starting the explosions, and every peer reports ready.
	/// </summary>
	public void timeOut()
	{
		select_msg.GetComponent<Text>().text = lm.GetTextValue("time_up");
		select_msg.SetActive(true);

		game_on = false;

		// Server wait for players.
		if(Network.isServer){
			waiting_for_sync = true;
			Debug.Log("timeout_server check ready reset");
			StartCoroutine(readyCheckRPC("startBoomSequence"));
		}

		StartCoroutine(IAmReady());
	}

	public void fugitiveReminder()
	{
		mixto_show.SetActive(true);
	}

	/// <summary>
	/// Plays a random sound from mop1 to mop3, shows "yes", takes a life, and has every peer start
	/// the ready sync that leads to reset.
	/// </summary>
	public void correct()
	{	// Sound.
		sound.play("sounds/mop" + UnityEngine.Random.Range(1, 4), 1f);

		select_msg.GetComponent<Text>().text = lm.GetTextValue("yes");
		takeLife();

		Debug.Log("reset sent from correct");
		GetComponent<NetworkView>().RPC("waitForReset", RPCMode.AllBuffered);
		select_msg.SetActive(true);
	}

	public void incorrect()
	{	// Sound.
		sound.play("sounds/mip" + UnityEngine.Random.Range(1, 4), 1f);
		select_msg.GetComponent<Text>().text = lm.GetTextValue("no");
		select_msg.SetActive(true);
	}

	/// <summary>
	/// Zooms the local camera onto the named mixto. The eased factor is t = elapsed / 0.4 through
	/// 6t^5 - 15t^4 + 10t^3, so at 0.2 s t is 0.5 and the ease is also 0.5. Lerp clamps values
	/// above 1, so the zoom holds from 0.4 s until the 1 s loop ends and the camera is restored.
	/// </summary>
	IEnumerator DealWithIt(string name)
	{
		float elapsed_time = 0f;
		float transition_time = 0.4f;
		Camera current_cam = cameras[current_position].GetComponent<Camera>();
		Vector3 current_cam_pos = current_cam.transform.position;
		float current_cam_size = current_cam.orthographicSize;
		
		GameObject focused_mixto = GameObject.Find(name);
		while(elapsed_time < 1f) {
			elapsed_time += Time.deltaTime;
			float t = elapsed_time / transition_time;
			t = t * t * t * (t * (6f * t - 15f) + 10f);
			
			current_cam.transform.position = Vector3.Lerp(current_cam_pos, 
			                                              new Vector3(focused_mixto.transform.position.x,
			            30f,
			            -30f+focused_mixto.transform.position.z + 5f),
			                                              t);
			current_cam.orthographicSize = Mathf.Lerp (current_cam_size, 9, t);
			
			
			// After 0.2 s the marker is shown and mirrored to the other peers every frame; locally
			// it slides down 0.25 per frame until its height is no longer positive.
			if(elapsed_time > 0.2f) {
				focused_mixto.transform.Find("extra_1").gameObject.SetActive(true);
				GetComponent<NetworkView>().RPC("SendDwi", RPCMode.OthersBuffered, name);

				Transform dwi_t = focused_mixto.transform.Find("extra_1").Find("dwi");
				if(dwi_t.localPosition.y > 0) {
					dwi_t.localPosition = new Vector3(dwi_t.localPosition.x, dwi_t.localPosition.y - 0.25f, dwi_t.localPosition.z);
				}
			}

			yield return null;
		}
		
		current_cam.transform.position = current_cam_pos;
		current_cam.orthographicSize = current_cam_size;
	}

	[RPC]
	public void SendDwi(string name)
	{
		// Remote side of the marker: shows it and places it straight at height 0 instead of
		// animating.
		GameObject focused_mixto = GameObject.Find(name);
		focused_mixto.transform.Find("extra_1").gameObject.SetActive(true);
		
		Transform dwi_t = focused_mixto.transform.Find("extra_1").Find("dwi");
		if(dwi_t.localPosition.y > 0) {
			dwi_t.localPosition = new Vector3(dwi_t.localPosition.x, 0, dwi_t.localPosition.z);
		}
	}
	
	/// <summary>
	/// Server-side: the fugitive's index keeps the exact chosen combination, and every other index
	/// gets one derived from it by unRandomize. Each result goes out as its own RPC.
	/// </summary>
	public void refreshMixtos()
	{
		// Get the original combination.
		Remixto original = fugitive_combination;
		// Fugitive will have the original combination.
		// The rest of the mixtos will have a crossover.
		for(int i = 0; i < mixto_list.Count; i++) {
			if(i == fugitive_id) {
				sendRefreshedMixto(i, 
				                   original.shape, 
				                   original.face, 
				                   original.color_in, 
				                   original.color_out);
			}
			else {
				Remixto new_m = new Remixto();
				new_m.unRandomize(original.shape, 
				                  original.face, 
				                  original.color_in, 
				                  original.color_out);
				sendRefreshedMixto(i, 
				                   new_m.shape, 
				                   new_m.face, 
				                   new_m.color_in, 
				                   new_m.color_out);
			}
		}
	}
	
	public void hideDeadScreen()
	{
		dead_screen.SetActive(false);
	}
	
	/// <summary>
	/// Resets all three stars per player, then lights one per set won; the last one earned plays
	/// star_get. A score of 2 lights point_1 and point_2, and point_2 then plays star_get.
	/// </summary>
	public void displayScores()
	{
		sound.pop();
		scores_screen.SetActive(true);

		// Reset scores.
		for(int j = 0; j < NetworkManager.player_count; j++) {
			for(int i = 1; i <= 3; i++) {
				scores_screen.transform.Find("scores").Find("score_" + j).Find("point_" + i).gameObject.GetComponent<Animator>().Play("star_idle");
			}
		}

		// Mark current scores.
		for(int j = 0; j < NetworkManager.player_count; j++) {
			for(int i = 1; i <= scores[j]; i++) {
				scores_screen.transform.Find("scores").Find("score_" + j).Find("point_" + i).gameObject.GetComponent<Animator>().Play("star_active");

				if(i == scores[j]) {
					scores_screen.transform.Find("scores").Find("score_" + j).Find("point_" + i).gameObject.GetComponent<Animator>().Play("star_get");
				}
			}
		}

		StartCoroutine(scoresScreenCountDown());
	}

	/// <summary>
	/// Counts 5 down to 1, one per second, then hides the screen. The server waits for readiness
	/// before reset, and every peer reports ready.
	/// </summary>
	IEnumerator scoresScreenCountDown()
	{
		int c = 5;
		while(c > 0) {
			scores_screen.transform.Find("CountDown").gameObject.GetComponent<Text>().text = "" + (c);
			c--;
			yield return new WaitForSeconds(1);
		}

		scores_screen.SetActive(false);

		// Reset scores.
		for(int j = 0; j < NetworkManager.player_count; j++) {
			for(int i = 1; i <= 3; i++) {
				scores_screen.transform.Find("scores").Find("score_" + j).Find("point_" + i).gameObject.GetComponent<Animator>().Play("star_idle");
			}
		}
		if(Network.isServer){
			waiting_for_sync = true;
			Debug.Log("timeout_server check ready reset");
			StartCoroutine(readyCheckRPC("reset"));
		}

		Debug.Log("ready from score_countdown");
		StartCoroutine(IAmReady());
	}

	/// <summary>
	/// With 2 players the server's neighbour is player 1 and the client's is player 0. With 3 or 4
	/// it uses the seats in local_player_positions. Left is seat +1 and right the previous seat;
	/// with 4 players front is seat +2. Example with 4 players: seat 2 gives left = seat 3, front =
	/// seat 0, right = seat 1.
	/// </summary>
	private void assignPhysicalPlacement()
	{
		if(NetworkManager.player_count == 2) {
			if(Network.isServer) {
				player_left = 1;
				player_right = 1;
				player_front = 1;
			}
			else {
				player_left = 0;
				player_right = 0;
				player_front = 0;
			}
		}
		else if(NetworkManager.player_count == 3) {
			// Three seats have no opposite seat, so front stays at 9.
			player_front = 9;
			int this_pos = NetworkManager.local_player_positions[NetworkManager.my_player_id];
			if(this_pos == 0) {
				for(int i = 0; i < NetworkManager.player_count; i++) {
					if(NetworkManager.local_player_positions[i] == 1) {
						player_left = i;
					}
					else if(NetworkManager.local_player_positions[i] == 2) {
						player_right = i;
					}
				}
			}
			else if(this_pos == 1) {
				for(int i = 0; i < NetworkManager.player_count; i++) {
					if(NetworkManager.local_player_positions[i] == 2) {
						player_left = i;
					}
					else if(NetworkManager.local_player_positions[i] == 0) {
						player_right = i;
					}
				}
			}
			else if(this_pos == 2) {
				for(int i = 0; i < NetworkManager.player_count; i++) {
					if(NetworkManager.local_player_positions[i] == 0) {
						player_left = i;
					}
					else if(NetworkManager.local_player_positions[i] == 1) {
						player_right = i;
					}
				}
			}
		}
		else if(NetworkManager.player_count == 4) {
			int this_pos = NetworkManager.local_player_positions[NetworkManager.my_player_id];
			if(this_pos == 0) {
				for(int i = 0; i < NetworkManager.player_count; i++) {
					if(NetworkManager.local_player_positions[i] == 1) {
						player_left = i;
					}
					else if(NetworkManager.local_player_positions[i] == 2) {
						player_front = i;
					}
					else if(NetworkManager.local_player_positions[i] == 3) {
						player_right = i;
					}
				}
			}
			else if(this_pos == 1) {
				for(int i = 0; i < NetworkManager.player_count; i++) {
					if(NetworkManager.local_player_positions[i] == 2) {
						player_left = i;
					}
					else if(NetworkManager.local_player_positions[i] == 3) {
						player_front = i;
					}
					else if(NetworkManager.local_player_positions[i] == 0) {
						player_right = i;
					}
				}
			}
			else if(this_pos == 2) {
				for(int i = 0; i < NetworkManager.player_count; i++) {
					if(NetworkManager.local_player_positions[i] == 3) {
						player_left = i;
					}
					else if(NetworkManager.local_player_positions[i] == 0) {
						player_front = i;
					}
					else if(NetworkManager.local_player_positions[i] == 1) {
						player_right = i;
					}
				}
			}
			else if(this_pos == 3) {
				for(int i = 0; i < NetworkManager.player_count; i++) {
					if(NetworkManager.local_player_positions[i] == 0) {
						player_left = i;
					}
					else if(NetworkManager.local_player_positions[i] == 1) {
						player_front = i;
					}
					else if(NetworkManager.local_player_positions[i] == 2) {
						player_right = i;
					}
				}
			}
		}
	}

	/// <summary>
	/// Server-side: with mixto_amount 15, indices 0 to 14 go to group 0 and 15 to 29 to group 1,
	/// and so on. Each is placed at a random offset of up to ±0.5 on x and z, at local height 1.5
	/// in its group's spawner space.
	/// </summary>
	private void relocateMixtos()
	{
		int counter = 0;
		int group = 0;
		for(int i = 0; i < mixto_list.Count; i++) {
			Vector3 new_pos = new Vector3(UnityEngine.Random.Range(-1f, 1f), 3f, UnityEngine.Random.Range(-1f, 1f));
			new_pos = GameObject.Find("Spawner_" + group).transform.TransformPoint(new_pos * 0.5f);

			GetComponent<NetworkView>().RPC("applyMixtoRelocation", RPCMode.AllBuffered, i, new_pos, group);
			counter++;
			if(counter == mixto_amount) {
				group++;
				counter = 0;
			}
		}
	}

	/// <summary>
	/// Waits one second, shows stars as on the scores screen, and names the player whose score
	/// equals sets_per_match, counting players from 1. The winner's own peer gets the you_won_match
	/// title instead.
	/// </summary>
	public IEnumerator displayEndScreen(int id)
	{
		yield return new WaitForSeconds(1);
		sound.pop();
		end_screen.SetActive(true);

		// Reset scores.
		for(int j = 0; j < NetworkManager.player_count; j++) {
			for(int i = 1; i <= 3; i++) {
				end_screen.transform.Find("scores").Find("score_" + j).Find("point_" + i).gameObject.GetComponent<Animator>().Play("star_idle");
			}
		}

		// Mark current scores.
		for(int j = 0; j < NetworkManager.player_count; j++) {
			for(int i = 1; i <= scores[j]; i++) {
				end_screen.transform.Find("scores").Find("score_" + j).Find("point_" + i).gameObject.GetComponent<Animator>().Play("star_active");

				if(i == scores[j]) {
					end_screen.transform.Find("scores").Find("score_" + j).Find("point_" + i).gameObject.GetComponent<Animator>().Play("star_get");
				}
			}

			if(scores[j] == sets_per_match) {
				end_screen.transform.Find("title").GetComponent<Text>().text = lm.GetTextValue("player") + " " + (j+1) + " " + lm.GetTextValue("won_match");
			}
		}

		if(id == NetworkManager.my_player_id) {
			end_screen.transform.Find("title").GetComponent<Text>().text = lm.GetTextValue("you_won_match");
		}

		Invoke("showEndButtons", 1);
	}

	public void showEndButtons()
	{
		sound.pop();
		end_screen.transform.Find("ExitButton").gameObject.SetActive(true);
		end_screen.transform.Find("RematchButton").gameObject.SetActive(true);
	}

	#endregion
	
	#region REMOTE_PROCCESS

	/// <summary>
	/// These guards reject indices from incoming RPCs that fall outside the local arrays.
	/// </summary>
	private bool isMixtoIndex(int id)
	{
		return mixto_list != null && id >= 0 && id < mixto_list.Count;
	}

	private bool isPlayerIndex(int id, int[] list)
	{
		return list != null && id >= 0 && id < list.Length;
	}

	private bool isCameraIndex(int id)
	{
		return id >= 0 && id < cameras.Length && id < bg_cameras.Length;
	}

	[RPC]
	public void applyMixtoRelocation(int id, Vector3 pos, int group)
	{
		if(!isMixtoIndex(id)) {
			return;
		}
		GameObject m = mixto_list[id] as GameObject;
		m.GetComponent<Mixto>().group = group;
		m.GetComponent<Mixto>().destination = pos;
		m.GetComponent<Mixto>().walking = false;
		m.GetComponent<Mixto>().waiting = true;
		m.GetComponent<Mixto>().flying = false;
		m.transform.position = pos;
		if(m.transform.localScale.x < 0) {
			m.transform.localScale = new Vector3(-1, 1, 1);
		}
		else {
			m.transform.localScale = new Vector3(1, 1, 1);
		}
	}

	[RPC]
	public void youWonMatch(int id)
	{
		StartCoroutine(displayEndScreen(id));
		Invoke("hideDeadScreen", 1);
	}

	[RPC]
	public void youWonSet(int id)
	{
		if(id == NetworkManager.my_player_id) {
			select_msg.SetActive(true);
			select_msg.GetComponent<Text>().text = lm.GetTextValue("you_win");
		}
	}

	[RPC]
	public void startBoomSequence()
	{
		StartCoroutine(boom());
	}

	/// <summary>
	/// Runs on every peer with its own random rolls. It waits until no mixto is flying, then one
	/// second. Each explosive in the group this peer's camera views then explodes or fizzles, with
	/// a one-second pause after each.
	/// </summary>
	public IEnumerator boom()
	{
		int boom_count = 0;
		int fsss_count = 0;
		bool flying_mixtos = true;
		while(flying_mixtos){
			flying_mixtos = false;
			for(int i = 0; i < mixto_list.Count; i++) {
				GameObject m = mixto_list[i] as GameObject;
				if(m.GetComponent<Mixto>().flying) {
					flying_mixtos = true;
					break;
				}
			}
			yield return null;
		}

		yield return new WaitForSeconds(1);

		for(int i = 0; i < mixto_list.Count; i++) {
			GameObject m = mixto_list[i] as GameObject;

			if(m.GetComponent<Mixto>().explosive && m.GetComponent<Mixto>().group == current_position) {
				// 95% chance to explode, or 80% with extra 1 enabled.
				int chance = 95;
				if(GlobalManager.extras[1]) {
					chance = 80;
				}
				if(SuperHelpers.getChance(chance)) {
					takeLife();
					boom_count++;

					GameObject explo = Resources.Load<GameObject>("fx/Boom");
					Instantiate(explo, new Vector3(m.transform.position.x, 4f, m.transform.position.z), explo.transform.rotation);
					
					// Calculate the explosion type.
					string s_decal = "fx/blast_decal";
					if(GlobalManager.current_variant == 2) {
						s_decal = "fx/shit_decal";
					}
					
					GameObject decal = Resources.Load<GameObject>(s_decal);
					Instantiate(decal,new Vector3(m.transform.position.x, 0.1f, m.transform.position.z), decal.transform.rotation);

					// Sound.
					sound.play("sounds/boom", 1f);

					// Explode it.
					m.GetComponent<Mixto>().markAsExploded();

					// Yield to achivment.
					if(GlobalManager.extras[0]) {
						GameObject.Find("FragileScreens").GetComponent<ExtraController>().Activate(0);
					}
 				}
				else {
					fsss_count++;

					GameObject explo = Resources.Load<GameObject>("fx/Fsss");
					Instantiate(explo, new Vector3(m.transform.position.x, 4f, m.transform.position.z), explo.transform.rotation);

					sound.play("sounds/fsss", 1f);

					if(GlobalManager.extras[1]) {
						StartCoroutine(DealWithIt(m.GetComponent<Mixto>().name));
					}
				}
				yield return new WaitForSeconds(1);
			}
		}

		// Extra 1 unlocks when at least one explosive fizzled and none exploded.
		if(boom_count == 0 && fsss_count > 0) {
			GlobalManager.Unlock("extra", 1);
		}

		yield return new WaitForSeconds(3);
		if(Network.isServer){
			waiting_for_sync = true;
			Debug.Log("timeout_server check ready reset");
			StartCoroutine(readyCheckRPC("reset"));
		}

		StartCoroutine(IAmReady());
	}

	[RPC]
	public void reset()
	{
		refreshed_mixtos = 0;
		refreshing = true;
		game_on = false;
		hideMixtos();
		CancelInvoke("timeOut");
		CancelInvoke("fugitiveReminder");
		CancelInvoke("refreshTimer");

		if(Network.isServer) {
			relocateMixtos();
			startGame();
		}
	}

	[RPC]
	public void waitForReset()
	{
		mixto_show.SetActive(false);
		if(Network.isServer){
			waiting_for_sync = true;
			
			StartCoroutine(readyCheckRPC("reset"));
		}
		StartCoroutine(IAmReady());
	}

	[RPC]
	public void resetAndPlay()
	{
		reset();
		if(Network.isServer) {
			waitForCountdown();
		}

		StartCoroutine(IAmReady());
	}

	[RPC]
	public void newSet()
	{
		lives = 3;
		players_status = new int[] {1, 1, 1, 1};
		Invoke("displayScores", 1);
		Invoke("hideDeadScreen", 1);
	}
	
	[RPC]
	private void sendFugitive(int id, int shape, int face, int color_in, int color_out)
	{
		fugitive_id = id;
		fugitive_combination = new Remixto();
		fugitive_combination.shape = shape;
		fugitive_combination.face = face;
		fugitive_combination.color_in = color_in;
		fugitive_combination.color_out = color_out;
		
		GetComponent<NetworkView>().RPC("fugitiveReceived", RPCMode.AllBuffered);
	}
	
	[RPC]
	private void fugitiveReceived()
	{
		if(Network.isServer) {
			fugitives_received++;
			
			// The first time all acknowledgements are in, the spawners create the mixtos; later
			// rounds refresh the existing ones.
			if(fugitives_received == NetworkManager.player_count) {
				// Here to spawnBroadcast.
				if(mixtos_spawned == false) {
					startSpawners();
					mixtos_spawned = true;
				}
				else {
					refreshMixtos();
				}
			}
		}
	}
	
	[RPC]
	private void receiveMixto(string id, Vector3 pos, 
	                          int shape, int face, int color_in, int color_out, int g, int h)
	{
		// Created inactive until showMixtos. The network id becomes the object name so
		// GameObject.Find can locate it.
		GameObject m = Instantiate(ob_type, pos, Quaternion.identity) as GameObject;
		m.SetActive(false);
		m.name = id;
		m.GetComponent<Mixto>().applyValues(shape, face, color_in, color_out, h);
		m.GetComponent<Mixto>().group = g;
		mixto_list.Add(m);
		// Once the list holds all player_count * mixto_amount mixtos, the server waits for
		// readiness before the countdown, and every peer reports ready.
		if(mixto_list.Count == NetworkManager.player_count * mixto_amount) {
			// Return ready signal.
			Debug.Log("ready from receive mixto");
			if(Network.isServer){	// Wait for all mixtos to return readiness.
				waitForCountdown();
			}
			StartCoroutine(IAmReady());
		}
	}
	
	[RPC]
	private void receiveRefreshedMixto(int id, int shape, int face, int color_in, int color_out)
	{
		if(!isMixtoIndex(id)) {
			return;
		}
		GameObject m = mixto_list[id] as GameObject;
		m.GetComponent<Mixto>().setValues(shape, face, color_in, color_out, 0);
		m.GetComponent<Mixto>().refresh();
		refreshed_mixtos++;
		// refreshed_mixtos is zeroed in reset, so this fires once the whole list has been
		// refreshed in this round.
		if(refreshed_mixtos == mixto_list.Count) {
			// Return ready signal.
			Debug.Log("ready from receive refreshed mixto");
			if(Network.isServer){	// Wait for all mixtos to return readiness.
				waitForCountdown();
			}
			StartCoroutine(IAmReady());
		}
	}
	
	[RPC]
	public void startCountDown()
	{
		sound.pop();
		GameObject[] explosives = new GameObject[NetworkManager.player_count];
		for(int i = 0; i < explosives.Length; i++) {
			// The explosive of group i is list index i * mixto_amount; with 15 per group that is
			// 0, 15, 30 and 45.
			explosives[i] = mixto_list[i * mixto_amount] as GameObject;
			
			StartCoroutine(explosives[i].GetComponent<Mixto>().markAsExplosive());
		}
		mixto_show.SetActive(true);
		StartCoroutine(mixto_show.transform.Find("ui_mixto").GetComponent<UiMixto>().markAsExplosive());
		
		// Activate as much, in case you die on the second attempt.
		for(int i = 0; i < lives; i++) {
			go_lives[i].SetActive(true);
			go_lives[i].GetComponent<Animator>().Play("default");
		}
		
		timer.GetComponent<Text>().text = "" + (int)time_limit;
		// The mixtos appear 5 seconds after the countdown starts.
		Invoke("showMixtos", 5);
	}
	
	[RPC]
	public void readyPlayer(int id)
	{
		// Save id on the list of answers.
		if(Network.isServer) {
			// The server accepts an id only during a sync, only within the array, and only once
			// per sync, then confirms to all peers.
			if(waiting_for_sync && isPlayerIndex(id, players_ready) && players_ready[id] == 0) {
				Debug.Log("id: " + id + " pr: " + players_ready[id]);
				players_ready[id] = 1;
				GetComponent<NetworkView>().RPC("yesYouAre", RPCMode.AllBuffered, id);
			}
		}
	}
	
	[RPC]
	public void yesYouAre(int id)
	{
		if(NetworkManager.my_player_id == id) {
			am_I_ready = true;
		}
	}
	
	/// <summary>
	/// Sends readyPlayer every frame until the server's yesYouAre for this player id arrives.
	/// </summary>
	IEnumerator IAmReady()
	{
		am_I_ready = false;
		while(am_I_ready == false) {
			GetComponent<NetworkView>().RPC("readyPlayer", RPCMode.AllBuffered, NetworkManager.my_player_id);
			// The loop is for people who watch, listening for the first time, or with a lousy connection.
			yield return null;
		}
	}
	
	[RPC]
	public void killPlayer(int id)
	{
		Debug.Log("killing " + id);
		if(!isPlayerIndex(id, players_status)) {
			return;
		}
		players_status[id] = 0;
	}
	
	[RPC]
	private void updatePlayersStatus(int ps_0, int ps_1, int ps_2, int ps_3)
	{
		Debug.Log("updating ps " + ps_0 + "," + ps_1 + "," + ps_2 + "," + ps_3);
		players_status[0] = ps_0;
		players_status[1] = ps_1;
		players_status[2] = ps_2;
		players_status[3] = ps_3;
	}
	
	[RPC]
	private void applyValuesRemote(string id, int shape, int face, int color_in, int color_out)
	{
		// Finds the mixto by its object name, not by list index.
		GameObject.Find(id).GetComponent<Mixto>().applyValues(shape, face, color_in, color_out, 0);
	}

	[RPC]
	private void setNewDestination(int id, Vector3 destination)
	{
		if(!isMixtoIndex(id)) {
			return;
		}
		GameObject m = mixto_list[id] as GameObject;
		m.GetComponent<Mixto>().destination = destination;
		m.GetComponent<Mixto>().walking = true;
	}

	[RPC]
	private void setNewWait(int id, float waiting_timer, float waiting_time)
	{
		if(!isMixtoIndex(id)) {
			return;
		}
		GameObject m = mixto_list[id] as GameObject;
		m.GetComponent<Mixto>().walking = false;
		m.GetComponent<Mixto>().waiting = true;
		m.GetComponent<Mixto>().waiting_timer = waiting_timer;
		m.GetComponent<Mixto>().waiting_time = waiting_time;
		// The mixto is snapped to its destination so every peer stores the same resting position.
		m.transform.position = m.GetComponent<Mixto>().destination;
	}

	[RPC]
	public void setDropDestination(int id, Vector3 destination)
	{
		if(!isMixtoIndex(id)) {
			return;
		}
		GameObject m = mixto_list[id] as GameObject;
		m.GetComponent<Mixto>().destination = destination;
		m.GetComponent<Mixto>().walking = false;
		m.GetComponent<Mixto>().waiting = true;
	}

	[RPC]
	public void prepareMixtoLanding(int mixto_id, int destination_player, 
	                                string dir, Vector3 destination,int destination_group)
	{
		if(!isMixtoIndex(mixto_id)) {
			return;
		}
		GameObject m = mixto_list[mixto_id] as GameObject;
		m.GetComponent<Mixto>().destination = destination;
		m.GetComponent<Mixto>().walking = false;
		m.GetComponent<Mixto>().waiting = false;
		m.GetComponent<Mixto>().flying = true;
		m.GetComponent<Mixto>().group = destination_group;
		
		// Fly or just appear.
		if(destination_player == NetworkManager.my_player_id) {
			m.GetComponent<Mixto>().beginLanding(destination, dir);
		}
		else {
			m.transform.position = destination;
			if(m.transform.localScale.x < 0) {
				m.transform.localScale = new Vector3(-1, 1, 1);
			}
			else {
				m.transform.localScale = new Vector3(1, 1, 1);
			}
			m.SetActive(true);
		}
	}

	[RPC]
	public void mixtoLanded(int id)
	{
		if(!isMixtoIndex(id)) {
			return;
		}
		GameObject m = mixto_list[id] as GameObject;
		// Clearing flying matters: boom waits until no mixto is flying.
		m.GetComponent<Mixto>().flying = false;
	}

	[RPC]
	public void smokeUp(int id)
	{
		smoke_on = true;
		Invoke("clearSmoke", 3);
		smoke_bomb.GetComponent<ParticleSystem>().Play();
		Handheld.Vibrate();
		if(Network.isServer && id >= 0 && id < 4 && isPlayerIndex(id, players_positions)) {
			StartCoroutine(scrambleCams(id));
		}
	}

	[RPC]
	public void setPlayerCams(int id_0, int id_1, int id_2, int id_3)
	{
		if(!isCameraIndex(id_0) || !isCameraIndex(id_1) || !isCameraIndex(id_2) || !isCameraIndex(id_3)) {
			return;
		}
		players_positions = new int[] {id_0, id_1, id_2, id_3};
		current_position = players_positions[NetworkManager.my_player_id];
		setLocalCam();
	}

	[RPC]
	public void pause(int id)
	{
		// timeScale 0 also halts Time.time, WaitForSeconds and Invoke timers. The pauser sees the
		// exit screen and the others the pause screen.
		Time.timeScale = 0;
		if(NetworkManager.my_player_id == id) {
			exit_screen.SetActive(true);
		}
		else {
			pause_screen.SetActive(true);
		}
	}
	
	[RPC]
	public void unPause(int id)
	{
		Time.timeScale = 1;
		if(NetworkManager.my_player_id == id) {
			exit_screen.SetActive(false);
		}
		else {
			pause_screen.SetActive(false);
		}
	}

	[RPC]
	public void newGame()
	{
		// Restore lives.
		lives = 3;
		go_lives[0].SetActive(true);
		go_lives[1].SetActive(true);
		go_lives[2].SetActive(true);
		// A new game requires new scores.
		players_status = new int[] { 1, 1, 1, 1 };
		scores = new int[] { 0, 0, 0, 0 };
		
		// Start the game.
		waitForReset();
		
		// Hide score stars.
		end_screen.SetActive(false);
		for(int j = 0; j < NetworkManager.player_count; j++) {
			for(int i = 1; i <= 3; i++) {
				end_screen.transform.Find("scores").Find("score_" + j).Find("point_" + i).gameObject.GetComponent<Animator>().Play("star_idle");
			}
		}
		
		dead_screen.SetActive(false);
	}
	
	[RPC]
	public void goToMenu()
	{
		// timeScale is global and survives the scene load, so it is restored here.
		Time.timeScale = 1;
		// Exit.
		Application.LoadLevel("menu");
	}

	[RPC]
	public void startRewardProcess()
	{
		// With infinite_power set, the reward screen is skipped.
		if(GlobalManager.infinite_power) {
			goToMenu();
		}
		else {
			StartCoroutine(RewardProcess());
		}
	}

	/// <summary>
	/// Pays 500 per set won, so 2 sets pay 1000. It counts up stars in steps of 500, then counts
	/// the balance shown from mixtonite, as read after Gimme, up to that value plus amount. Each
	/// frame adds round(amount / 0.75 * deltaTime), for example 21 at 1000 and 0.016 s, and after
	/// 0.75 s the total snaps to the final value.
	/// </summary>
	IEnumerator RewardProcess()
	{
		sound.pop();
		// Close buttons.
		end_screen.transform.Find("ExitButton").gameObject.SetActive(false);
		end_screen.transform.Find("RematchButton").gameObject.SetActive(false);

		// Display screen.
		end_screen.transform.Find("Crystal").gameObject.SetActive(true);

		// Calculate reward.
		int amount = scores[NetworkManager.my_player_id] * 500;
		GlobalManager.Gimme(amount);
		int remaining_balance = GlobalManager.mixtonite + amount;

		// Display.
		float flushing_time = 0.75f;
		float flushing_step = 0;
		int current_mx = GlobalManager.mixtonite;
		Text mx_txt = end_screen.transform.Find("Crystal").Find("balance").gameObject.GetComponent<Text>();
		mx_txt.text = current_mx + "";

		Text reward_txt = end_screen.transform.Find("Crystal").Find("reward").gameObject.GetComponent<Text>();
		reward_txt.text = "+0";

		// Wait for countdown.
		int count_stars = 0;
		yield return new WaitForSeconds(1);
		while(count_stars != scores[NetworkManager.my_player_id]) {
			count_stars++;
			reward_txt.text = "+" + (500 * count_stars);
			sound.pop();
			yield return new WaitForSeconds(0.5f);
		}

		// Wait for countup.
		yield return new WaitForSeconds(1);
		if(amount > 0) {
			sound.play("sounds/flushmoney", 1);
		}
		while(current_mx != remaining_balance) {
			flushing_step += Time.deltaTime;
			if(flushing_step < flushing_time) {
				int amount_to_add = Mathf.RoundToInt((amount / flushing_time) * Time.deltaTime);
				current_mx += amount_to_add;
				mx_txt.text = "" + current_mx;
			}
			else {
				current_mx = remaining_balance;
				mx_txt.text = "" + current_mx;
			}
			yield return null;
		}

		yield return new WaitForSeconds(1);
		goToMenu();
	}

	[RPC]
	public void getScores(int s1, int s2, int s3, int s4)
	{
		// Negative incoming scores are clamped to 0.
		scores[0] = Mathf.Max(0, s1);
		scores[1] = Mathf.Max(0, s2);
		scores[2] = Mathf.Max(0, s3);
		scores[3] = Mathf.Max(0, s4);
	}

	[RPC]
	public void mip(int id)
	{
		// Only the peer whose player id matches plays one of mip1 to mip3.
		if(id == NetworkManager.my_player_id) {
			sound.play("sounds/mip" + UnityEngine.Random.Range(1, 4), 1f);
		}
	}
	#endregion
}
