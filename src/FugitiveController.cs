/*
 * Runs a networked round game in which the server picks one creature from a shared crowd as the
 * fugitive, sends its attributes to every peer, and players try to find it before a timer runs
 * out. Control moves through buffered RPCs: startGame picks the fugitive, every peer acknowledges
 * it, the server then spawns or refreshes the crowd, and a ready barrier (readyCheckRPC with
 * IAmReady/readyPlayer) fires startCountDown, which reveals the crowd five seconds later. A
 * timeout or a correct pick leads to another barrier into reset, which hides and relocates the
 * crowd and, on the server, calls startGame again. Lives, bombs and camera view are per peer,
 * while scores, player status and creature movement are kept in step by RPCs. Only the server
 * moves wandering creatures in Update.
 */
using System;
using UnityEngine;
using System.Collections;
using Random = UnityEngine.Random;

public class FugitiveController : MonoBehaviour {

    /// <summary>
    /// Sets won per player id, checked against sets_per_match; clients get the server's copy
    /// through getScores.
    /// </summary>
    private int[] scores;
    /// <summary>
    /// Time.time of the last bomb throw; throwBomb needs more than bomb_wait seconds since then.
    /// </summary>
    private float bomb_timer;

    /// <summary>
    /// Attributes of the creature to find; every peer overwrites it with the server's pick in
    /// sendFugitive.
    /// </summary>
    public Remixto fugitive_combination;
    /// <summary>
    /// Index of the fugitive in mixto_list, drawn from 0 to player_count * mixto_amount - 1.
    /// </summary>
    public int fugitive_id;
    /// <summary>
    /// Server-side count of peers that acknowledged the current fugitive; startGame sets it back to
    /// zero.
    /// </summary>
    private int fugitives_received;
    /// <summary>
    /// Server-side readiness flag per player id (1 = reported), recreated empty at the start of
    /// each readyCheckRPC.
    /// </summary>
    private int[] players_ready;
    /// <summary>
    /// Set once the server confirms this peer's ready report; ends the resend loop in IAmReady.
    /// </summary>
    private bool am_I_ready;
    /// <summary>
    /// readyPlayer records reports only while this is true.
    /// </summary>
    private bool waiting_for_sync;
    /// <summary>
    /// The first round spawns the crowd through the spawners; later rounds refresh the existing
    /// creatures instead.
    /// </summary>
    private bool mixtos_spawned;
    /// <summary>
    /// True from reset until showMixtos; the server's wandering loop in Update does nothing
    /// meanwhile.
    /// </summary>
    private bool refreshing;
    /// <summary>
    /// Refreshed creatures counted since reset; when it equals mixto_list.Count the countdown
    /// barrier starts.
    /// </summary>
    private int refreshed_mixtos;

    /// <summary>
    /// True from showMixtos until reset; bombs can only be thrown while it is set.
    /// </summary>
    public bool game_on;
    /// <summary>
    /// True for three seconds after any smokeUp; no new bomb can be thrown meanwhile.
    /// </summary>
    public bool smoke_on;
    /// <summary>
    /// 1 for alive, 0 for dead, per player id; always four entries, whatever the player count.
    /// </summary>
    public int [] players_status;
    /// <summary>
    /// This peer's hearts; at zero takeLife reports the player dead to everyone.
    /// </summary>
    private int lives = 3;
    private int bombs = 3;
    public int mixto_amount = 15;
    public float time_limit = 30.0f;
    public float remind_time = 10.0f;
    public int sets_per_match = 3;

    private bool gotcha;
    /// <summary>
    /// For each player id, the camera index that player views; startGame compares it with creature
    /// groups. setPlayerCams replaces it.
    /// </summary>
    public int [] players_positions;
    /// <summary>
    /// Index into cameras and bg_cameras of this peer's current view.
    /// </summary>
    private int current_position;

    /// <summary>
    /// Seconds between bombs, also used as the cooldown shown on the bomb icons.
    /// </summary>
    private float bomb_wait = 6.0f;

    /// <summary>
    /// Player ids seated to the left, right and front of this peer; 9 means nobody (front with
    /// three players).
    /// </summary>
    public int player_left;
    public int player_right;
    public int player_front;

    public GameObject ob_type;

    private GameObject select_msg;
    private GameObject found_fx;
    private GameObject timer;
    /// <summary>
    /// Whole seconds elapsed in the round, counted by refreshTimer.
    /// </summary>
    private int seconds_passed;
    private GameObject dead_screen;
    private GameObject exit_screen;
    private GameObject pause_screen;
    /// <summary>
    /// Shared by the two pause icon coroutines: each loop stops once the other changes it.
    /// </summary>
    private bool pause_flip;
    private GameObject scores_screen;
    private GameObject end_screen;
    private GameObject smoke_bomb;

    /// <summary>
    /// Heart icons in order; index lives - 1 is the last heart still standing.
    /// </summary>
    private GameObject[] go_lives;
    private GameObject[] go_bombs;
    public GameObject main_ui;
    public GameObject mixto_show;
    /// <summary>
    /// Every creature GameObject in arrival order; the list index is the id carried by each
    /// per-creature RPC, so all peers must hold the same order.
    /// </summary>
    public ArrayList mixto_list;
    public GameObject[] cameras;
    public GameObject[] bg_cameras;

    private SoundManager sound;
    private SmartLocalization.LanguageManager lm;

    /// <summary>
    /// Caches UI children by name under main_ui; a renamed child makes Find return null and the
    /// .gameObject access throw.
    /// </summary>
    void Start () {
        sound = GameObject.Find("GameManager").GetComponent<SoundManager>();
        lm = SmartLocalization.LanguageManager.Instance;

        // Spanish systems get "es"; every other language falls back to English.
        if (lm.GetSystemLanguageEnglishName() == "Spanish" ) {
            lm.ChangeLanguage("es"); 
        } else {
            lm.ChangeLanguage("en"); 
        }

        // Arrays have four slots for any player count, because getScores and updatePlayersStatus
        // always carry four values.
        players_ready = new int[4];
        players_status = new int[] {1,1,1,1};
        players_positions = new int[] {0,1,2,3};
        // Starts on its own player id, matching the identity players_positions.
        current_position = NetworkManager.my_player_id;

        scores = new int[4];

        mixto_list = new ArrayList();

        bomb_timer = Time.time;

        // The chosen match length replaces the inspector value.
        sets_per_match = GlobalManager.current_duration;
        assignPhysicalPlacement();

		select_msg = main_ui.transform.Find("SelectMsg").gameObject;
        found_fx = main_ui.transform.Find("FoundFx").gameObject;
        timer = main_ui.transform.Find("Timer").gameObject;
        dead_screen = main_ui.transform.Find("DeadScreen").gameObject;
        exit_screen = main_ui.transform.Find("ExitScreen").gameObject;
        pause_screen = main_ui.transform.Find("PauseScreen").gameObject;
        scores_screen = main_ui.transform.Find("ScoresScreen").gameObject;
        end_screen = main_ui.transform.Find("EndScreen").gameObject;

        go_lives = new GameObject[3];
        go_lives[0] = main_ui.transform.Find("life_1").gameObject;
        go_lives[1] = main_ui.transform.Find("life_2").gameObject;
        go_lives[2] = main_ui.transform.Find("life_3").gameObject;

        go_bombs = new GameObject[3];
        go_bombs[0] = main_ui.transform.Find("bombs_1").gameObject;
        go_bombs[1] = main_ui.transform.Find("bombs_2").gameObject;
        go_bombs[2] = main_ui.transform.Find("bombs_3").gameObject;

        smoke_bomb = GameObject.Find("SmokeBomb");

        // Variant 1 turns on a DiscoVariant child on each camera; 3 and 4 swap the ground style,
        // and 4 also adds snow to each camera. Any other value keeps the default ground.
        if (GlobalManager.current_variant == 1) {
            for(int i = 0; i < cameras.Length; i++) {
                cameras[i].transform.Find("DiscoVariant").gameObject.SetActive(true);
            }
        } else if (GlobalManager.current_variant == 3) {
            GameObject.Find("ground").transform.Find("ground_style_3").gameObject.SetActive(true);
            GameObject.Find("ground").transform.Find("ground_style_0").gameObject.SetActive(false);
        } else if (GlobalManager.current_variant == 4) {
            GameObject.Find("ground").transform.Find("ground_style_4").gameObject.SetActive(true);
            GameObject.Find("ground").transform.Find("ground_style_0").gameObject.SetActive(false);

            for (int i = 0; i < cameras.Length; i++) {
                cameras[i].transform.Find("Snow").gameObject.SetActive(true);
            }
        }

        // Only the server starts the music.
        if (Network.isServer) {
            sound.startMusic();
        }
        setLocalCam();
	}

    void Update() {
        // Escape routes through togglePause, which broadcasts the pause state to every peer.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            togglePause();
        }

        // Server-side wander loop per creature: flying ones are skipped; one neither walking nor
        // waiting gets a new destination; a walking one that reached its destination switches to
        // waiting. Waiting ones are left alone here.
        if (Network.isServer && !refreshing) {

            for(int i = 0; i < mixto_list.Count; i++) {
                var go_m = mixto_list[i] as GameObject;
                var mixto = go_m.GetComponent<Mixto>();

                if (!mixto.flying) {
                    if (!mixto.walking) { //waiting
                        if (!mixto.waiting) {
                            Vector3 new_dest = mixto.getNewDestination();
                            // The list index i is the id that every peer uses to find the same
                            // creature.
                            GetComponent<NetworkView>().RPC("setNewDestination", RPCMode.AllBuffered, i, new_dest);
                        }
                    } else { //walking
                        // Vector3 == in Unity is an approximate comparison, so arrival is detected
                        // once the creature is within a tiny distance.
                        if (go_m.transform.position == mixto.destination) {

                            if (SuperHelpers.getChance(15)) {
                                // The sound plays only on the peer whose player id equals the
                                // creature's group.
                                GetComponent<NetworkView>().RPC("mip", RPCMode.AllBuffered, mixto.group);
                            }

                            mixto.walking = false;
                            mixto.waiting = true; //enable wait
                            mixto.waiting_timer = Time.time;
                            // The pause lasts between 3 and 8 seconds; the start time and length
                            // are broadcast so every peer keeps the same wait.
                            mixto.waiting_time = Random.Range(3.0f, 8.0f);

                            go_m.GetComponent<Animator>().SetBool("walking", false);

                            GetComponent<NetworkView>().RPC("setNewWait", RPCMode.AllBuffered, i, mixto.waiting_timer, mixto.waiting_time);
                        }
                    }
                }
            }
        }
    }

    #region Sync
    /// <summary>
    /// Server barrier: clears all flags, then polls once per frame until slots 0 to player_count -
    /// 1 are all 1, then broadcasts next_function. With three players, {1,1,1,0} ends the wait
    /// because slot 3 is never checked. An empty name means no follow-up RPC.
    /// </summary>
    private IEnumerator readyCheckRPC(string next_function="") {
        players_ready = new int[4];
        bool all_ready;
        do { 
            all_ready = true;
            
			for(int i = 0; i < NetworkManager.player_count; i++){
                if (players_ready[i] != 1) {
                    all_ready = false;
                }
            }

            yield return null;
        } while (!all_ready);

        waiting_for_sync = false;

        // Callers set waiting_for_sync before starting this coroutine; clearing it above makes
        // readyPlayer ignore late reports.
        if (next_function != string.Empty) {
            GetComponent<NetworkView>().RPC(next_function, RPCMode.AllBuffered);
        }
    }

    /// <summary>
    /// Server-only: a barrier that ends by calling startCountDown on every peer.
    /// </summary>
    private void waitForCountdown() {
        waiting_for_sync = true;
        StartCoroutine( readyCheckRPC("startCountDown") );
        Debug.Log("ready from update");
    }
    #endregion

    public void showPauseIcon() {
        StartCoroutine(animatePauseIconUp());
    }
    public void hidePauseIcon() {
        StartCoroutine(animatePauseIconDown());
    }
    /// <summary>
    /// Hold animation: the icon rises with y' = 201 - 200/(y+1), so from 0 it goes 1, 101, about
    /// 199, then about 200 and stops. The bars then grow 2.5 per frame to 60 (24 frames), and only
    /// then is the pause toggled. Calling hidePauseIcon meanwhile clears pause_flip and ends the
    /// loop.
    /// </summary>
    private IEnumerator animatePauseIconUp() {
        pause_flip = true;
        GameObject icon = main_ui.transform.Find("PauseIcon").gameObject;
        GameObject bar_1 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_1").gameObject;
        GameObject bar_2 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_2").gameObject;

        while(pause_flip) {
            if (icon.GetComponent<RectTransform>().anchoredPosition.y < 200) {
                icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(icon.GetComponent<RectTransform>().anchoredPosition.x, 201 - (1/(icon.GetComponent<RectTransform>().anchoredPosition.y+1)*200 ));
            } else if (bar_1.GetComponent<RectTransform>().sizeDelta.y < 60){
                bar_1.GetComponent<RectTransform>().sizeDelta = new Vector2(18,bar_1.GetComponent<RectTransform>().sizeDelta.y + 2.5f );
                bar_2.GetComponent<RectTransform>().sizeDelta = new Vector2(18,bar_2.GetComponent<RectTransform>().sizeDelta.y + 2.5f );
            } else { 
                pause_flip=false;
                togglePause();
            }
            yield return null;
        }
    }
    /// <summary>
    /// Shrinks the bars at once, then halves the icon's height each frame; the loop runs until an
    /// up animation sets pause_flip or the height turns negative.
    /// </summary>
    private IEnumerator animatePauseIconDown() {
        pause_flip = false;
        GameObject icon = main_ui.transform.Find("PauseIcon").gameObject;
        GameObject bar_1 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_1").gameObject;
        GameObject bar_2 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_2").gameObject;

        bar_1.GetComponent<RectTransform>().sizeDelta = new Vector2(18,0 );
        bar_2.GetComponent<RectTransform>().sizeDelta = new Vector2(18,0 );

        while(!pause_flip) {
            if (icon.GetComponent<RectTransform>().anchoredPosition.y >= 0) {
                icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(icon.GetComponent<RectTransform>().anchoredPosition.x, icon.GetComponent<RectTransform>().anchoredPosition.y/2);
            }else { 
                break;
            }
            yield return null;
        }
    }
    /// <summary>
    /// With no pause screen showing, an open exit screen means this peer paused, so it unpauses
    /// everyone; otherwise it pauses everyone. If another peer paused the game, nothing is sent and
    /// only the icon is reset.
    /// </summary>
    private void togglePause() {
        if (!pause_screen.activeSelf) {
            if(exit_screen.activeSelf) {
                GetComponent<NetworkView>().RPC("unPause", RPCMode.AllBuffered, NetworkManager.my_player_id);
            } else {
                GetComponent<NetworkView>().RPC("pause", RPCMode.AllBuffered, NetworkManager.my_player_id);
            }
        }

        GameObject icon = main_ui.transform.Find("PauseIcon").gameObject;
        GameObject bar_1 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_1").gameObject;
        GameObject bar_2 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_2").gameObject;

        icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
        bar_1.GetComponent<RectTransform>().sizeDelta = new Vector2(18,0);
        bar_2.GetComponent<RectTransform>().sizeDelta = new Vector2(18,0);
    }
    /// <summary>
    /// Each of these buttons broadcasts, so every peer runs the action.
    /// </summary>
    public void quitGame() {
        GetComponent<NetworkView>().RPC("goToMenu", RPCMode.AllBuffered);
    }
    public void getRewards() {
        GetComponent<NetworkView>().RPC("startRewardProcess", RPCMode.AllBuffered);
    }
    public void resumeGame() {
        GetComponent<NetworkView>().RPC("unPause", RPCMode.AllBuffered, NetworkManager.my_player_id);
    }
    public void rematch() {
        GetComponent<NetworkView>().RPC("newGame", RPCMode.AllBuffered);
    }

    //GAMEPLAY RUNNERS

    public void startGame() {

        // Server side: counts live players among the first player_count, keeping the highest live
        // id. 9 means no player is alive.
        int players_alive = 0;
        int alive_id = 9;
        for (int i = 0; i < NetworkManager.player_count; i++) {
            if (players_status[i] == 1) {
                players_alive++;
                alive_id = i;
            } 
        }

        // Two or more live players start a new round; otherwise the set is decided.
        if (players_alive > 1) {
            fugitives_received = 0; 

            fugitive_combination = new Remixto();
            fugitive_combination.randomize();

            bool retry;
            do {
                retry = false;
                // Once creatures exist, a pick is redrawn while its group maps to a dead player.
                // Example: players_positions {2,0,1,3} and group 0 give position 1; if
                // players_status[1] is 0, another id is drawn. Before the first spawn any index is
                // accepted.
                fugitive_id = Random.Range(0, NetworkManager.player_count * mixto_amount);

                if (mixtos_spawned) {
                    GameObject fugitive = mixto_list[fugitive_id] as GameObject;
                    int fugitive_position = 0;
                    for(int i = 0; i < NetworkManager.player_count; i++) {
                        // If no entry matches the group, fugitive_position stays 0.
                        if (players_positions[i] == fugitive.GetComponent<Mixto>().group) {
                            fugitive_position = i;
                            break;
                        }
                    }
                    if (players_status[fugitive_position] == 0) {
                        retry = true;
                    }
                }
                //It is possible that the fugitive could spawn on the tower of
                //a player that has died. We would take it away from the game, so
                //we need this loop to find a valid option.

            } while (retry);
            Debug.Log("MIX: "+fugitive_id+", "+fugitive_combination.shape+", "+fugitive_combination.face+", "+fugitive_combination.color_in+", "+fugitive_combination.color_out);

            int fugitive_hat = 0;
            // Only variant 4 gives hats, choosing any enum value except the first; other variants
            // send hat 0.
            if (GlobalManager.current_variant == 4) {
                Array values = Enum.GetValues(typeof(HatType));
                fugitive_hat = Random.Range(1, values.Length);
            }

            GetComponent<NetworkView>().RPC("sendFugitive", RPCMode.AllBuffered, fugitive_id, fugitive_combination.shape, fugitive_combination.face, fugitive_combination.color_in, fugitive_combination.color_out, fugitive_hat);
        } else {
            if (GlobalManager.extras[0]) {
                GameObject.Find("FragileScreens").GetComponent<ExtraController>().Deactivate(0);
            }
            // The lone survivor scores a set. Example: sets_per_match 3 and scores {2,1,0,0} with
            // survivor 0 make 3, so youWonMatch(0) is sent. When nobody is alive, a new set starts
            // with no points.
            if (alive_id != 9) {
                scores[alive_id]++;
                bool match_is_over = false;
                int winner = 9;
                for (int i = 0; i < NetworkManager.player_count; i++) {
                    if (scores[i] >= sets_per_match ) { 
                        match_is_over = true;
                        winner = i;
                        break;
                    }
                }
                if (match_is_over) {
                    GetComponent<NetworkView>().RPC("youWonMatch", RPCMode.AllBuffered, winner);
                    // The server already holds the scores, so only the other peers get them.
                    GetComponent<NetworkView>().RPC("getScores", RPCMode.Others, scores[0], scores[1], scores[2], scores[3]);
                } else {
					GetComponent<NetworkView>().RPC("youWonSet", RPCMode.AllBuffered, alive_id);
                    GetComponent<NetworkView>().RPC("getScores", RPCMode.Others, scores[0], scores[1], scores[2], scores[3]);
                    GetComponent<NetworkView>().RPC("newSet", RPCMode.AllBuffered);
                }
            } else {
                GetComponent<NetworkView>().RPC("newSet", RPCMode.AllBuffered);
            }
        }
    }
    /// <summary>
    /// Asks spawners named Spawner_0 up to Spawner_(player_count-1) to broadcast their creatures.
    /// </summary>
    public void startSpawners() {
		for(int i = 0; i < NetworkManager.player_count; i++){
            GameObject.Find("Spawner_"+i).GetComponent<SpawnerScript>().spawnBroadcast();
        }
    }
    public void sendMixto(string id, Vector3 pos, int shape, int face, int color_in, int color_out, int g, int h) {
        GetComponent<NetworkView>().RPC("receiveMixto", RPCMode.AllBuffered, id, pos, shape, face, color_in, color_out, g, h);
    }

    public void sendRefreshedMixto(int id, int shape, int face, int color_in, int color_out, int hat) {
        GetComponent<NetworkView>().RPC("receiveRefreshedMixto", RPCMode.AllBuffered, id, shape, face, color_in, color_out, hat);
    }

    /// <summary>
    /// Starts play: reveals the crowd, lets the server's wander loop run again and schedules the
    /// timeout, the reminder and the per-second timer. With 30 and 10 the reminder fires after 20
    /// seconds. reset cancels all three.
    /// </summary>
    public void showMixtos() {
        game_on = true;

        for (int i = 0; i < mixto_list.Count; i++) {
            var mixto = mixto_list[i] as GameObject;
            mixto.SetActive(true);
        }
        refreshing = false;
        Invoke("timeOut", time_limit);
        Invoke("fugitiveReminder", (time_limit - remind_time));

        seconds_passed = 0;
        InvokeRepeating("refreshTimer", 1.0f, 1.0f);
        Debug.Log("----starting timer----");
    }
    public void hideMixtos() {
        for (int i = 0; i < mixto_list.Count; i++) {
            var mixto = mixto_list[i] as GameObject;
            mixto.SetActive(false);
        }
    }

    /// <summary>
    /// Breaks the last standing heart before decrementing, so with 3 lives go_lives[2] plays; at 0
    /// lives the call does nothing.
    /// </summary>
    public void takeLife() {
        if (lives > 0) {

            go_lives[lives-1].GetComponent<Animator>().Play("heartbreak"); 
            lives--;

            if(lives == 0) {
                dead_screen.SetActive(true);
                // Every peer marks this player dead, which startGame uses when counting survivors.
                GetComponent<NetworkView>().RPC("killPlayer", RPCMode.AllBuffered, NetworkManager.my_player_id);
            }
        }
    }

    public void throwBomb() {
        // Needs a bomb left, a running round, no smoke, items not blocked and the cooldown passed.
        if (bombs > 0 && game_on && !smoke_on && !GlobalManager.items_blocked && (Time.time - bomb_timer > bomb_wait)) {
            bomb_timer = Time.time;
            bombs--;
            // The count is already decremented, so going from 3 to 2 hides go_bombs[2], the
            // rightmost remaining icon.
            go_bombs[bombs].SetActive(false);
            blockBombs();

            GetComponent<NetworkView>().RPC("smokeUp", RPCMode.AllBuffered, NetworkManager.my_player_id);
        }
    }

    /// <summary>
    /// Shows the cooldown on each remaining bomb icon (indices 0 to bombs - 1) and sets the global
    /// block flag.
    /// </summary>
    private void blockBombs() {
        for (int i = bombs; i >= 1; i--) { 
            go_bombs[i-1].GetComponent<ItemController>().startCooldown(bomb_wait);
        }
        GlobalManager.items_blocked = true;
    }

    /// <summary>
    /// Shows the icon at the current count and then increments, so 2 bombs turn on go_bombs[2];
    /// capped at 3.
    /// </summary>
    public void addBomb() {
        if (bombs < 3) {
            go_bombs[bombs].SetActive(true);
            bombs++;
        }
    }

    public void clearSmoke() {
        smoke_on = false;
    }

    /// <summary>
    /// Turns off every camera pair, then turns on the one at current_position; bg_cameras must be
    /// at least as long as cameras.
    /// </summary>
    private void setLocalCam() {
        for (int i = 0; i < cameras.Length; i++) {
            cameras[i].SetActive(false);
            bg_cameras[i].SetActive(false);
        }
        cameras[current_position].SetActive(true);
        bg_cameras[current_position].SetActive(true);
    }

    /// <summary>
    /// Server side, one second after a bomb: with 75% chance it reshuffles until the thrower's
    /// camera differs from before; otherwise until it equals it, so only the others may move. Only
    /// the first player_count entries are passed to the shuffle.
    /// </summary>
    public IEnumerator scrambleCams(int id) {
        yield return new WaitForSeconds(1);
        int [] cams = new int [] {0,1,2,3};
		
		if (SuperHelpers.getChance(75)) {
	        do { 
	            cams = SuperHelpers.shuffleIArray(cams, NetworkManager.player_count);
	        } while (cams[id] == players_positions[id]);
		} else {
	        do { 
	            cams = SuperHelpers.shuffleIArray(cams, NetworkManager.player_count);
	        } while (cams[id] != players_positions[id]);
		}

        GetComponent<NetworkView>().RPC("setPlayerCams", RPCMode.AllBuffered, cams[0], cams[1], cams[2], cams[3]);
    }

    /// <summary>
    /// Each call adds one second. With time_limit 30, the 25th call shows 5, which blocks bombs on
    /// every peer, and the server plays one ding per second down to 1.
    /// </summary>
    private void refreshTimer() {
        int t = (int)time_limit;
        seconds_passed++;
        if(t - seconds_passed >= 0) {
            timer.GetComponent<UnityEngine.UI.Text>().text = ""+(t - seconds_passed);
            if (t - seconds_passed == 5) blockBombs();
            if (Network.isServer) {
                if (t - seconds_passed == 5) { sound.play("sounds/ding_5",0.08f); }
                if (t - seconds_passed == 4) { sound.play("sounds/ding_4",0.08f); }
                if (t - seconds_passed == 3) { sound.play("sounds/ding_3",0.08f); }
                if (t - seconds_passed == 2) { sound.play("sounds/ding_2",0.08f); }
                if (t - seconds_passed == 1) { sound.play("sounds/ding_1",0.08f); }
            }
       }
    }

    /// <summary>
    /// Runs on every peer when the round timer expires: costs a life, then the server opens a
    /// barrier into reset and each peer reports ready.
    /// </summary>
    public void timeOut() {
        select_msg.GetComponent<UnityEngine.UI.Text>().text = lm.GetTextValue("time_up");
        select_msg.SetActive(true);
        takeLife();

        if (Network.isServer) {
            waiting_for_sync = true;
            Debug.Log("timeout_server check ready reset");
            StartCoroutine( readyCheckRPC("reset") );
        }
        Debug.Log("ready from timeout");
        StartCoroutine(IAmReady());
    }
    public void fugitiveReminder() {
        mixto_show.SetActive(true);
    }
    /// <summary>
    /// gotcha lets this run once per round; reset clears it.
    /// </summary>
    public void correct() {
        if (!gotcha) { 
            gotcha = true;

            sound.play("sounds/mop"+Random.Range(1, 4),1f);
            found_fx.SetActive(true);

            if (GlobalManager.extras[1]) {
                StartCoroutine(DealWithIt());
            }
            takeLife(); 
            Debug.Log("reset sent from correct");
            // Every peer, this one included, enters the barrier into reset.
            GetComponent<NetworkView>().RPC("waitForReset", RPCMode.AllBuffered);

            if (GlobalManager.extras[0]) {
                GameObject.Find("FragileScreens").GetComponent<ExtraController>().Activate(0);
            }
        }
    }
    /// <summary>
    /// Feedback only; the round goes on.
    /// </summary>
    public void incorrect() {
            sound.play("sounds/mip"+Random.Range(1, 4),1f);
            select_msg.GetComponent<UnityEngine.UI.Text>().text = lm.GetTextValue("no");
            select_msg.SetActive(true);
    }
    
    /// <summary>
    /// Zooms this peer's camera onto the fugitive for one second, then puts the camera back. The
    /// fugitive is found by the name mixto_ followed by its index.
    /// </summary>
    private IEnumerator DealWithIt() {
        
        float elapsed_time = 0.0f; //in seconds
        Camera current_cam = cameras[current_position].GetComponent<Camera>();
        Vector3 current_cam_pos = current_cam.transform.position;
        float current_cam_size = current_cam.orthographicSize;

        GameObject focused_mixto = GameObject.Find("mixto_"+fugitive_id);
        while (elapsed_time < 1) {
            elapsed_time += Time.deltaTime;

            // The ease reaches 1 at 0.4 seconds and the Lerps clamp after that. Example: at 0.2
            // seconds t = 0.5, and 6t^5 - 15t^4 + 10t^3 gives 0.5, so the camera is halfway.
            float t = (elapsed_time / 0.4f);
            t = t*t*t * (t * (6f*t - 15f) + 10f);

            // The target sits 30 units up and 20 units behind the fugitive on z; the orthographic
            // size goes to 9.
            current_cam.transform.position = Vector3.Lerp(current_cam_pos, new Vector3(focused_mixto.transform.position.x, 30, -30 + focused_mixto.transform.position.z + 10), t);
            current_cam.orthographicSize = Mathf.Lerp(current_cam_size, 9, t);

            // After 0.2 seconds the overlay appears and its child slides down 0.25 per frame until
            // its local y is no longer above 0.
            if (elapsed_time > 0.2f) {
                found_fx.transform.Find("dwi").gameObject.SetActive(true);
                focused_mixto.transform.Find("extra_1").gameObject.SetActive(true);
                Transform dwi_t = focused_mixto.transform.Find("extra_1").Find("dwi");
                if (dwi_t.localPosition.y > 0) { 
                    dwi_t.localPosition = new Vector3(dwi_t.localPosition.x, dwi_t.localPosition.y-0.25f, dwi_t.localPosition.z );
                }
            }

            yield return null;
        }

        current_cam.transform.position = current_cam_pos;
        current_cam.orthographicSize = current_cam_size;
        found_fx.transform.Find("dwi").gameObject.SetActive(false);
    }

    /// <summary>
    /// Server side: the fugitive keeps its exact combination; every other creature gets values from
    /// unRandomize based on it. All share the fugitive's hat. Each send leads to
    /// receiveRefreshedMixto on every peer.
    /// </summary>
    public void refreshMixtos() {
        for(int i = 0; i < mixto_list.Count; i++) {
            Remixto original = fugitive_combination;
            if (i == fugitive_id) {
                sendRefreshedMixto(i, original.shape, original.face, original.color_in, original.color_out, original.hat);
            } else {
                Remixto r = new Remixto( );
                r.unRandomize(original.shape, original.face, original.color_in, original.color_out);
                sendRefreshedMixto(i, r.shape, r.face, r.color_in, r.color_out, original.hat);
            }
        }
    }

    public void hideDeadScreen() {
        dead_screen.SetActive(false);
    }

    /// <summary>
    /// Resets every star to idle, then lights stars 1 to score per player and plays the gain
    /// animation on the last one, so a score of 2 lights point_1 and point_2.
    /// </summary>
    public void displayScores() {
        sound.pop();
        scores_screen.SetActive(true);

        for(int i = 0; i < NetworkManager.player_count; i++) {
            for(int j = 1; j <= 3; j++) {
                scores_screen.transform.Find("scores").Find("score_"+i).Find("point_"+j).gameObject.GetComponent<Animator>().Play("star_idle");
            }
        }        
        for(int i = 0; i < NetworkManager.player_count; i++) {
            for(int j = 1; j <= scores[i]; j++) {
                scores_screen.transform.Find("scores").Find("score_"+i).Find("point_"+j).gameObject.GetComponent<Animator>().Play("star_active");

                if (j == scores[i]) {
                    scores_screen.transform.Find("scores").Find("score_"+i).Find("point_"+j).gameObject.GetComponent<Animator>().Play("star_get");
                }
            }
        }

        StartCoroutine(scoresScreenCountDown());
    }

    /// <summary>
    /// Counts 5 down to 1, one second per step, then clears the stars and enters the barrier into
    /// reset.
    /// </summary>
    private IEnumerator scoresScreenCountDown() {
        int t = 5;
        
        while (t > 0) {
            scores_screen.transform.Find("CountDown").gameObject.GetComponent<UnityEngine.UI.Text>().text = ""+t;
            t--;
            yield return new WaitForSeconds(1);
        }
        
        scores_screen.SetActive(false);
        for(int i = 0; i < NetworkManager.player_count; i++) {
            for(int j = 1; j <= 3; j++) {
                scores_screen.transform.Find("scores").Find("score_"+i).Find("point_"+j).gameObject.GetComponent<Animator>().Play("star_idle");
            }
        }
        
        if (Network.isServer) {
            waiting_for_sync = true;
            Debug.Log("timeout_server check ready reset");
            StartCoroutine( readyCheckRPC("reset") );
        }
        Debug.Log("ready from score_countdown");
        StartCoroutine(IAmReady());
    }

    /// <summary>
    /// Works out which player ids sit around this peer from the seating table. With two players
    /// each side sees the other: the server (id 0) gets 1 and the client gets 0.
    /// </summary>
    private void assignPhysicalPlacement() {
        if (NetworkManager.player_count == 2) {
            if (Network.isServer) {
                player_left   = 1;
                player_right  = 1;
                player_front  = 1;

            } else {
                player_left   = 0;
                player_right  = 0;
                player_front  = 0;
            }
        } else if (NetworkManager.player_count == 3) {
            // Three seats: left is the next seat and right the previous one. Example: seat 1 gets
            // seat 2 on the left and seat 0 on the right; there is no front.
            player_front  = 9;

            int myPosition = NetworkManager.local_player_positions[NetworkManager.my_player_id];

            if (myPosition == 0) {
                for (int i = 0; i < NetworkManager.player_count; i++) {
                    if (NetworkManager.local_player_positions[i] == 1) {
                        player_left   = i;
                    } else if (NetworkManager.local_player_positions[i] == 2) {
                        player_right  = i;
                    }
                }
            } else if (myPosition == 1) {
                for (int i = 0; i < NetworkManager.player_count; i++) {
                    if (NetworkManager.local_player_positions[i] == 2) {
                        player_left   = i;
                    } else if (NetworkManager.local_player_positions[i] == 0) {
                        player_right  = i;
                    }
                }
            } else if (myPosition == 2) {
                for (int i = 0; i < NetworkManager.player_count; i++) {
                    if (NetworkManager.local_player_positions[i] == 0) {
                        player_left   = i;
                    } else if (NetworkManager.local_player_positions[i] == 1) {
                        player_right  = i;
                    }
                }
            }
        } else if (NetworkManager.player_count == 4) {
            // Four seats: left is seat + 1, front seat + 2 and right seat + 3, modulo 4. Example:
            // seat 2 has seat 3 left, 0 front and 1 right.
            int myPosition = NetworkManager.local_player_positions[NetworkManager.my_player_id];

            if (myPosition == 0) {
                for (int i = 0; i < NetworkManager.player_count; i++) {
                    if (NetworkManager.local_player_positions[i] == 1) {
                        player_left = i;
                    } else if (NetworkManager.local_player_positions[i] == 2) {
                        player_front = i;
                    } else if (NetworkManager.local_player_positions[i] == 3) {
                        player_right = i;
                    }
                }
            } else if (myPosition == 1) {
                for (int i = 0; i < NetworkManager.player_count; i++) {
                    if (NetworkManager.local_player_positions[i] == 2) {
                        player_left = i;
                    } else if (NetworkManager.local_player_positions[i] == 3) {
                        player_front = i;
                    } else if (NetworkManager.local_player_positions[i] == 0) {
                        player_right = i;
                    }
                }
            } else if (myPosition == 2) {
                for (int i = 0; i < NetworkManager.player_count; i++) {
                    if (NetworkManager.local_player_positions[i] == 3) {
                        player_left = i;
                    } else if (NetworkManager.local_player_positions[i] == 0) {
                        player_front = i;
                    } else if (NetworkManager.local_player_positions[i] == 1) {
                        player_right = i;
                    }
                }
            } else if (myPosition == 3) {
                for (int i = 0; i < NetworkManager.player_count; i++) {
                    if (NetworkManager.local_player_positions[i] == 0) {
                        player_left = i;
                    } else if (NetworkManager.local_player_positions[i] == 1) {
                        player_front = i;
                    } else if (NetworkManager.local_player_positions[i] == 2) {
                        player_right = i;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Server side: gives creatures groups in blocks of mixto_amount. With 15, indices 0 to 14 go
    /// to group 0 and 15 to 29 to group 1. Each gets a random spot within 0.5 on x and z, 1.5 up,
    /// in its spawner's local space.
    /// </summary>
    private void relocateMixtos() {
        int counter = 0; int group = 0;
        for (int i = 0; i < mixto_list.Count; i++) {
            Vector3 new_pos = new Vector3(Random.Range(-1.0f, 1.0f), 3.0f, Random.Range(-1.0f, 1.0f));
            new_pos = GameObject.Find("Spawner_"+group).transform.TransformPoint(new_pos * 0.5f);
            
            GetComponent<NetworkView>().RPC("applyMixtoRelocation", RPCMode.AllBuffered, i, new_pos, group);
            counter++;
            if (counter == mixto_amount) { 
                group++; counter = 0;
            }
        }
    }

    //END OF MATCH SCREEN
    public IEnumerator displayEndScreen(int id) {
        // After one second, shows final stars the same way as displayScores. The title names the
        // player who reached sets_per_match (shown as id + 1), and the winning peer sees its own
        // message instead.
        yield return new WaitForSeconds(1);
        sound.pop();
        end_screen.SetActive(true);

        for(int i = 0; i < NetworkManager.player_count; i++) {
            for(int j = 1; j <= 3; j++) {
                end_screen.transform.Find("scores").Find("score_"+i).Find("point_"+j).gameObject.GetComponent<Animator>().Play("star_idle");
            }
        }        
        for(int i = 0; i < NetworkManager.player_count; i++) {
            for(int j = 1; j <= scores[i]; j++) {
                end_screen.transform.Find("scores").Find("score_"+i).Find("point_"+j).gameObject.GetComponent<Animator>().Play("star_active");

                if (j == scores[i]) {
                    end_screen.transform.Find("scores").Find("score_"+i).Find("point_"+j).gameObject.GetComponent<Animator>().Play("star_get");
                }
            }
            if (scores[i] == sets_per_match) {
                end_screen.transform.Find("title").GetComponent<UnityEngine.UI.Text>().text = lm.GetTextValue("player")+" "+(i+1)+" "+lm.GetTextValue("won_match");
            }
        }        
        if (id == NetworkManager.my_player_id) { end_screen.transform.Find("title").GetComponent<UnityEngine.UI.Text>().text = lm.GetTextValue("you_won_match"); }

        Invoke("showEndButtons",1);
    }

    public void showEndButtons() {
        sound.pop();
        end_screen.transform.Find("ExitButton").gameObject.SetActive(true);
        end_screen.transform.Find("RematchButton").gameObject.SetActive(true);
    }
    //RPC IN
    #region RPC
    [RPC]
    public void applyMixtoRelocation(int id, Vector3 pos, int group) {
        // Out-of-range ids are ignored.
        if (!isMixtoIndex(id)) return;
        var mixto = mixto_list[id] as GameObject;
        mixto.GetComponent<Mixto>().group = group;
        mixto.GetComponent<Mixto>().destination = pos;
        mixto.GetComponent<Mixto>().walking = false;
        mixto.GetComponent<Mixto>().waiting = true;
        mixto.GetComponent<Mixto>().flying = false;
        mixto.transform.position = pos;
        // Keeps which way the creature faces (the sign of x) but resets the scale to unit size.
        if (mixto.transform.localScale.x < 0) {
            mixto.transform.localScale = new Vector3(-1,1,1);
        } else {
            mixto.transform.localScale = new Vector3(1,1,1);
        }
    }

    /// <summary>
    /// The dead screen is hidden one second later on every peer.
    /// </summary>
    [RPC]
    public void youWonMatch(int id) {
        StartCoroutine(displayEndScreen(id));
        Invoke("hideDeadScreen",1);
    }
    /// <summary>
    /// Only the set winner sees the message.
    /// </summary>
    [RPC]
    public void youWonSet(int id) {
        if (id == NetworkManager.my_player_id) {
            select_msg.SetActive(true);
            select_msg.GetComponent<UnityEngine.UI.Text>().text = lm.GetTextValue("you_win");
        }
    }

    /// <summary>
    /// Stops the round at once on every peer, then finishes one second later; only the server
    /// relocates the crowd and starts the next round.
    /// </summary>
    [RPC]
    public void reset() {
        refreshed_mixtos = 0;
        refreshing = true;
        game_on = false;
        gotcha = false;
        CancelInvoke("timeOut");
        CancelInvoke("fugitiveReminder");
        CancelInvoke("refreshTimer");

        Invoke("ContinueReset", 1);
    }

    private void ContinueReset() {
        hideMixtos();

        if (Network.isServer) {
            relocateMixtos();
            startGame();
        }
    }

    /// <summary>
    /// Hides the fugitive preview, then every peer reports ready, and the server's barrier
    /// broadcasts reset once all have.
    /// </summary>
    [RPC]
    public void waitForReset() {
        mixto_show.SetActive(false);

        if (Network.isServer) {
            waiting_for_sync = true;
            StartCoroutine( readyCheckRPC("reset") );
        }
        StartCoroutine(IAmReady());
    }

    /// <summary>
    /// Resets and then waits for the barrier into startCountDown instead of a new startGame pick.
    /// </summary>
    [RPC]
    public void resetAndPlay() {
        reset();
        if (Network.isServer) {
            waitForCountdown();
        }
        StartCoroutine(IAmReady());
    }
    /// <summary>
    /// A player who lost every heart gets one bomb back, up to three. The score screen's countdown
    /// later leads to reset.
    /// </summary>
    [RPC]
    public void newSet() {
        if (lives == 0) { 
            addBomb();
        }
        lives = 3; 
        players_status = new int[] {1,1,1,1};
        Invoke("displayScores",1);
        Invoke("hideDeadScreen",1);
    }
    /// <summary>
    /// Every peer stores the server's pick and updates the preview, then acknowledges it so the
    /// server can count replies.
    /// </summary>
    [RPC]
    private void sendFugitive(int id, int shape, int face, int color_in, int color_out, int r_hat) {
        fugitive_id = id;
        fugitive_combination = new Remixto();
        fugitive_combination.shape = shape;
        fugitive_combination.face = face;
        fugitive_combination.color_in = color_in;
        fugitive_combination.color_out = color_out;
        fugitive_combination.hat = r_hat;

        mixto_show.transform.Find("ui_mixto").GetComponent<UiMixto>().applyValues( shape, face, color_in, color_out, r_hat );
        GetComponent<NetworkView>().RPC("fugitiveReceived", RPCMode.AllBuffered, NetworkManager.my_player_id); //only server, collect fugitive receive
    }
    /// <summary>
    /// When every peer has acknowledged, the first round spawns the crowd and later rounds refresh
    /// it.
    /// </summary>
    [RPC]
    private void fugitiveReceived(int pid) {
        if (Network.isServer) {
            fugitives_received++;
            Debug.Log("Mix Received in: "+pid+", "+fugitive_id+", "+fugitive_combination.shape+", "+fugitive_combination.face+", "+fugitive_combination.color_in+", "+fugitive_combination.color_out);

            if (fugitives_received == NetworkManager.player_count) {
                if (!mixtos_spawned) { 
                    startSpawners();
                    mixtos_spawned = true;
                } else {
                    refreshMixtos();
                }
            }
        }    
    }
    /// <summary>
    /// Creatures arrive hidden until showMixtos. When the list holds player_count * mixto_amount,
    /// for example 2 * 15 = 30, the countdown barrier starts.
    /// </summary>
    [RPC]
    private void receiveMixto(string id, Vector3 pos, int shape, int face, int color_in, int color_out, int g, int h) {

        var mixto = Instantiate(ob_type, pos, Quaternion.identity) as GameObject;
        mixto.SetActive(false);
        mixto.name = id;
        mixto.GetComponent<Mixto>().applyValues(shape, face, color_in, color_out, h);
        mixto.GetComponent<Mixto>().group = g;
        mixto_list.Add(mixto);

        Debug.Log("ATTENTION PLEASE nmpc:  "+NetworkManager.player_count);
        if (mixto_list.Count == NetworkManager.player_count*mixto_amount) {
            Debug.Log("ready from receive mixto");
            if (Network.isServer) {
                waitForCountdown();
            }
            StartCoroutine(IAmReady());
        }
    }

    /// <summary>
    /// Counts refreshed creatures; once all are done the countdown barrier starts, as after the
    /// first spawn.
    /// </summary>
    [RPC]
    private void receiveRefreshedMixto(int id, int shape, int face, int color_in, int color_out, int hat) {
        if (!isMixtoIndex(id)) return;
        var mixto = mixto_list[id] as GameObject;
        mixto.GetComponent<Mixto>().setValues( shape, face, color_in, color_out, hat );
        mixto.GetComponent<Mixto>().refresh();
        refreshed_mixtos++;

        if(refreshed_mixtos == mixto_list.Count) {
            Debug.Log("ready from receive refreshed mixto");
            if (Network.isServer) {
                waitForCountdown();
            }
            StartCoroutine(IAmReady());
        }
    }
    /// <summary>
    /// Shows the preview and restores one heart icon per remaining life; the crowd appears five
    /// seconds later.
    /// </summary>
    [RPC]
    public void startCountDown() {
        sound.pop();
        mixto_show.SetActive(true);
        for (int i = 0; i < lives; i++) {
            go_lives[i].SetActive(true);
            go_lives[i].GetComponent<Animator>().Play("default"); 
        }
        timer.GetComponent<UnityEngine.UI.Text>().text = ""+(int)time_limit;
        Invoke("showMixtos", 5);
    }

    /// <summary>
    /// The server accepts only the first report per player while a barrier is open and confirms it
    /// to that player; repeats are ignored.
    /// </summary>
    [RPC]
    public void readyPlayer(int id) {
        if (id < 0 || id >= players_ready.Length) return;
        if (Network.isServer && waiting_for_sync && (players_ready[id] == 0)) {
            Debug.Log("id: "+id+" pr: "+players_ready[id]);
            players_ready[id] = 1;
            GetComponent<NetworkView>().RPC("yesYouAre", RPCMode.AllBuffered, id);
        }
    }

    [RPC]
    public void yesYouAre(int id) {
        if(NetworkManager.my_player_id == id) {
            am_I_ready = true;
        }
    }

    /// <summary>
    /// Resends the ready report every frame until the server confirms, so reports sent before the
    /// server opens the barrier are not lost.
    /// </summary>
    private IEnumerator IAmReady() {
        am_I_ready = false;
        while(!am_I_ready) {
            GetComponent<NetworkView>().RPC("readyPlayer", RPCMode.AllBuffered, NetworkManager.my_player_id);
            yield return null;
        }
    }

    [RPC]
    public void killPlayer(int id) {
        Debug.Log("killing "+id);
        if (id < 0 || id >= players_status.Length) return;
        players_status[id] = 0;
    }

    private bool isMixtoIndex(int id) {
        return id >= 0 && id < mixto_list.Count;
    }
    /// <summary>
    /// Overwrites all four status slots at once.
    /// </summary>
    [RPC]
    private void updatePlayersStatus(int ps_0,int ps_1,int ps_2,int ps_3) {
        Debug.Log("updating ps "+ ps_0 +","+ ps_1 +","+ps_2+","+ps_3);
        players_status[0] = ps_0;
        players_status[1] = ps_1;
        players_status[2] = ps_2;
        players_status[3] = ps_3;
    }
    /// <summary>
    /// Finds the creature by name rather than by list index and always sets hat 0.
    /// </summary>
    [RPC]
    private void applyValuesRemote(string id, int shape, int face, int color_in, int color_out) {
        GameObject.Find(id).GetComponent<Mixto>().applyValues(shape, face, color_in, color_out, 0);
    }
    [RPC]
    private void setNewDestination(int id, Vector3 destination) {
        if (!isMixtoIndex(id)) return;
        var mixto = mixto_list[id] as GameObject;
        mixto.GetComponent<Mixto>().destination = destination;
        mixto.GetComponent<Mixto>().walking = true;
    }
    /// <summary>
    /// Snaps the creature onto its destination, so every peer starts the wait at the same spot.
    /// </summary>
    [RPC]
    private void setNewWait(int id, float waiting_timer, float waiting_time) {
        if (!isMixtoIndex(id)) return;
        var mixto = mixto_list[id] as GameObject;
        mixto.GetComponent<Mixto>().walking = false;
        mixto.GetComponent<Mixto>().waiting = true;
        mixto.GetComponent<Mixto>().waiting_timer = waiting_timer;
        mixto.GetComponent<Mixto>().waiting_time = waiting_time;
        mixto.transform.position = mixto.GetComponent<Mixto>().destination;
    }
    /// <summary>
    /// Sets a new destination without walking there; the creature is left waiting.
    /// </summary>
    [RPC]
    public void setDropDestination(int id, Vector3 destination) {
        if (!isMixtoIndex(id)) return;
        var mixto = mixto_list[id] as GameObject;
        mixto.GetComponent<Mixto>().destination = destination;
        mixto.GetComponent<Mixto>().walking = false;
        mixto.GetComponent<Mixto>().waiting = true;
    }
    /// <summary>
    /// Moves a creature into another group. The receiving peer plays the landing from the given
    /// direction, while the others place it directly and show it. It stays flying, and out of the
    /// wander loop, until mixtoLanded.
    /// </summary>
    [RPC]
    public void prepareMixtoLanding(int mixto_id, int destination_player, string dir, Vector3 destination, int destination_group) {
        if (!isMixtoIndex(mixto_id)) return;
        var mixto = mixto_list[mixto_id] as GameObject;
        mixto.GetComponent<Mixto>().destination = destination;
        mixto.GetComponent<Mixto>().walking = false;
        mixto.GetComponent<Mixto>().waiting = false;
        mixto.GetComponent<Mixto>().flying = true;
        mixto.GetComponent<Mixto>().group = destination_group;

        if (destination_player == NetworkManager.my_player_id) {
            mixto.GetComponent<Mixto>().beginLanding(destination, dir);
        } else {
            mixto.transform.position = destination;
            if (mixto.transform.localScale.x < 0) {
                mixto.transform.localScale = new Vector3(-1,1,1);
            } else {
                mixto.transform.localScale = new Vector3(1,1,1);
            }
            mixto.SetActive(true);
        }
    }
    [RPC]
    public void mixtoLanded(int id) {
        if (!isMixtoIndex(id)) return;
        var mixto = mixto_list[id] as GameObject;
         mixto.GetComponent<Mixto>().flying = false;
    }

    /// <summary>
    /// Every peer gets three seconds of smoke, the particles and a vibration; only the server
    /// reshuffles the cameras.
    /// </summary>
    [RPC]
    public void smokeUp(int id) {
        smoke_on = true;
        Invoke("clearSmoke", 3);
        smoke_bomb.GetComponent<ParticleSystem>().Play();
        Handheld.Vibrate();
        if (Network.isServer) { 
            StartCoroutine( scrambleCams(id) );
        }
    }

    /// <summary>
    /// Each peer takes its own entry; an index outside the camera arrays drops the whole update.
    /// </summary>
    [RPC]
    public void setPlayerCams(int id_0, int id_1, int id_2, int id_3) { 
        int[] new_positions = new int[] { id_0, id_1, id_2, id_3 };
        int new_position = new_positions[NetworkManager.my_player_id];
        if (new_position < 0 || new_position >= cameras.Length || new_position >= bg_cameras.Length) return;
        players_positions = new_positions;
        current_position =  new_position;
        setLocalCam();
    }

    /// <summary>
    /// timeScale 0 also stops Invoke timers and WaitForSeconds waits. The pausing peer sees the
    /// exit screen and the others see the pause screen.
    /// </summary>
    [RPC]
    public void pause(int id) {
        Time.timeScale = 0;
        if(NetworkManager.my_player_id == id) {
            exit_screen.SetActive(true);
        } else {
            pause_screen.SetActive(true);
        }
    }

    [RPC]
    public void unPause(int id) {
        Time.timeScale = 1;

        if(NetworkManager.my_player_id == id) {
            exit_screen.SetActive(false);
        } else {
            pause_screen.SetActive(false);
        }
    }

    /// <summary>
    /// Restores lives, bombs, status and scores on every peer, then goes into the reset barrier,
    /// which starts a new round.
    /// </summary>
    [RPC]
    public void newGame() {
        lives = 3;
        bombs = 3;
        go_lives[0].SetActive(true);
        go_lives[1].SetActive(true);
        go_lives[2].SetActive(true);
        go_bombs[0].SetActive(true);
        go_bombs[1].SetActive(true);
        go_bombs[2].SetActive(true);
        players_status = new int [] {1,1,1,1};
        scores = new int[4];
        waitForReset();
        end_screen.SetActive(false);
        for(int i = 0; i < NetworkManager.player_count; i++) {
            for(int j = 1; j <= 3; j++) {
                end_screen.transform.Find("scores").Find("score_"+i).Find("point_"+j).gameObject.GetComponent<Animator>().Play("star_idle");
            }
        }        
        
        dead_screen.SetActive(false);
    }

    /// <summary>
    /// timeScale is global and survives scene loads, so it is restored before loading.
    /// </summary>
    [RPC]
    public void goToMenu() {
        Time.timeScale = 1;        
        #pragma warning disable 618
        Application.LoadLevel( "menu" );
        #pragma warning restore 618
    }

    /// <summary>
    /// With infinite_power set there is no reward screen and the game goes straight to the menu.
    /// </summary>
    [RPC]
    public void startRewardProcess() {
        if (GlobalManager.infinite_power) {
            goToMenu();
        } else {
            StartCoroutine(RewardProcess());
        }
    }

    private IEnumerator RewardProcess() {
        sound.pop();
        end_screen.transform.Find("ExitButton").gameObject.SetActive(false);
        end_screen.transform.Find("RematchButton").gameObject.SetActive(false);
        end_screen.transform.Find("Crystal").gameObject.SetActive(true);

        // 500 per set won; two sets give 1000.
        int amount = scores[NetworkManager.my_player_id]*500; 
        GlobalManager.Gimme( amount );

        // The balance is read after Gimme, and current_mx below is read the same way. With a
        // reward of 0 the two are equal and the count-up loop is skipped.
        int remaining_balance = GlobalManager.mixtonite + amount;

        float flushing_time = 0.75f;
        float flushing_step = 0;

        int current_mx = GlobalManager.mixtonite;

        UnityEngine.UI.Text mx_txt = end_screen.transform.Find("Crystal").Find("balance").gameObject.GetComponent<UnityEngine.UI.Text>();
        mx_txt.text = ""+current_mx;

        UnityEngine.UI.Text reward_txt = end_screen.transform.Find("Crystal").Find("reward").gameObject.GetComponent<UnityEngine.UI.Text>();
        reward_txt.text = "+0";
        int count_stars = 0;
        yield return new WaitForSeconds(1);


        // Adds 500 to the shown reward every half second, once per set won.
        while (count_stars != scores[NetworkManager.my_player_id]) {
            count_stars++;
            reward_txt.text = "+"+(500*count_stars);
            sound.pop();

            yield return new WaitForSeconds(0.5f);
        }

        yield return new WaitForSeconds(1);
        if (amount > 0) { 
            sound.play("sounds/flushmoney", 1f);
        }
        while (current_mx != remaining_balance) {
            flushing_step += Time.deltaTime;

            if (flushing_step < flushing_time) {
                // Adds amount / 0.75 per second. Example: 1000 at 0.016 seconds per frame adds
                // about 21 per frame. After 0.75 seconds it jumps to the final balance, so
                // rounding cannot keep the loop running.
                int amount_to_add = Mathf.RoundToInt( amount / flushing_time * Time.deltaTime );
                current_mx += amount_to_add;
                mx_txt.text = ""+current_mx;
            } else {
                current_mx = remaining_balance;
                mx_txt.text = ""+current_mx;
            }

            yield return null;
        }

        yield return new WaitForSeconds(1);
        goToMenu();
    }

    /// <summary>
    /// Overwrites the local scores with the server's values.
    /// </summary>
    [RPC]
    public void getScores(int s1,int s2, int s3, int s4) {
        scores[0] = s1;
        scores[1] = s2;
        scores[2] = s3;
        scores[3] = s4;
    }

    /// <summary>
    /// Only the peer whose id matches the given group hears the sound.
    /// </summary>
    [RPC]
    public void mip(int id) {
        if (id == NetworkManager.my_player_id){
            sound.play("sounds/mip"+Random.Range(1, 4),1f);
        }
    }
    #endregion
}
