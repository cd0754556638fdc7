/*
 * Runs a lobby for up to four players over Unity's legacy Network and MasterServer APIs, and
 * persists across scene loads. A host calls StartServer, registers with the master server and
 * counts itself as player 0. Clients call RefreshHostList; the reply arrives in
 * OnMasterServerEvent, which builds the join buttons. The host hands out ids with buffered RPCs
 * and keeps the player count in step, reading and writing the static fields of NetworkManager.
 * When someone leaves, reAssignPlayers shifts higher ids down to close gaps. Once every slot is
 * set the host may broadcast changeLevel, and each peer then reports changeLevelComplete every
 * frame until the host sees that all have loaded and switches everyone to game mode.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using SmartLocalization;

public class OLDNetworkManager : MonoBehaviour {
		/// <summary>
		/// Game type key used both to register the host and to request the host list, so only hosts
		/// registered under the same key are listed.
		/// </summary>
		private const string typeName = "AldavexSuperMix";
		public static int my_player_id = 0;

		public static int player_count;
		public static int[] local_player_positions;
		public static bool all_players_ready;
		private string gameName;
		private HostData[] hostList;
		/// <summary>
		/// One hashtable per seat, four in all, holding a "ready" flag and, once known, the
		/// player's IP; created by initialize.
		/// </summary>
		public Hashtable[] players_info;
		public bool refreshing;
		public bool joining;
		private bool ready;
		/// <summary>
		/// Per-id loaded flags, set on the host by changeLevelComplete and reset by each
		/// changeLevel.
		/// </summary>
		private bool[] players_loaded;
		/// <summary>
		/// State string: "lobby" after initialize, "changeLevelComplete" after a networked
		/// non-lobby load, and "game" once the host sees every player loaded.
		/// </summary>
		public string mode = "lobby";

		private bool connected;
		/// <summary>
		/// Seats that answered reAssignCheck during reAssignPlayers, indexed by player id.
		/// </summary>
		private bool[] player_reassigner;

		private MainMenuController menu_controller;
		private SoundManager sound;
		private LanguageManager lm;

		void Awake () {
				// Kept alive across scenes so the connection and lobby state survive the load into
				// the game level.
				DontDestroyOnLoad (this.transform.gameObject);
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
				sound = gameObject.GetComponent<SoundManager> ();

				// Start SmartLocalization for text
				lm = LanguageManager.Instance;
				// A Spanish system language selects "es"; any other language falls back to "en".
				if (lm.GetSystemLanguageEnglishName () == "Spanish") {
						lm.ChangeLanguage ("es");
				} else {
						lm.ChangeLanguage ("en");
				}

				// Overwrite NAT and Master Server
				Network.natFacilitatorIP = "203.0.113.10";
				Network.natFacilitatorPort = 50005;

				MasterServer.ipAddress = "203.0.113.10";
				MasterServer.port = 23466;

		}

		void Start () {
				// OnLevelWasLoaded calls initialize when the loaded level index is 1.
				Application.LoadLevelAsync ("menu");
		}

		void Update () {
				// Every frame the client is in changeLevelComplete mode, tries to synchronize with server
				if (mode == "changeLevelComplete") {
						// Buffered to all peers every frame, so the host keeps getting this id
						// until setMode switches mode to "game".
						GetComponent<NetworkView> ().RPC ("changeLevelComplete", RPCMode.AllBuffered, NetworkManager.my_player_id);
				}
		}

		/// <summary>
		/// Resets lobby state: it finds the menu controller, clears the count and seats, and builds
		/// a room name from a roll of 0–999 (a roll of 42 gives SuperMixRoom42).
		/// </summary>
		public void initialize () {
				menu_controller = GameObject.Find ("MainMenuController").GetComponent<MainMenuController> ();
				connected = false;
				ready = false;
				mode = "lobby";

				// Init game vars
				NetworkManager.player_count = 0;
				players_info = new Hashtable[4];
				players_info [0] = new Hashtable ();
				players_info [1] = new Hashtable ();
				players_info [2] = new Hashtable ();
				players_info [3] = new Hashtable ();
				players_info [0] ["ready"] = false;
				players_info [1] ["ready"] = false;
				players_info [2] ["ready"] = false;
				players_info [3] ["ready"] = false;
				players_loaded = new bool[4];

				// Default positions for adding a new player
				NetworkManager.local_player_positions = new int[]{ 9, 9, 9, 9 };

				// Random game name
				gameName = "SuperMixRoom" + Random.Range (0, 1000);

				// Menu refs
				menu_controller.menu.SetActive (true);
		}

		/// <summary>
		/// Called every frame from SlotScript.Update. Only the host acts: it pushes positions to
		/// all peers when every slot is set and shows or hides the start button to match.
		/// </summary>
		public void slotChanged () {
				ready = checkReady ();

				if (Network.isServer) {
						if (ready) sendPlayerPlacement ();
						menu_controller.start_button.SetActive (ready);
				}
		}

		/// <summary>
		/// Counts the PlayerSlot_i objects, for i below player_count, whose set flag is true; the
		/// result is ready only if all of them are set. With zero players the loop is empty and the
		/// result is true.
		/// </summary>
		bool checkReady () {
				int c = 0;
				for (int i = 0; i < NetworkManager.player_count; i++) {
						if (GameObject.Find ("PlayerSlot_" + i).GetComponent<SlotScript> ().set == true)
								c++;
				}
				if (c == NetworkManager.player_count) return true;
				return false;
		}

		public void StartServer () {
				// Three incoming connections plus the host make four seats, and NAT punchthrough
				// is requested when there is no public address. The host registers only on
				// success, but the error panel is hidden either way.
				if (Network.InitializeServer (3, 12345, !Network.HavePublicAddress ()) == NetworkConnectionError.NoError)
						MasterServer.RegisterHost (typeName, gameName);
				menu_controller.conn_error.SetActive (false);
				sound.pop ();
		}

		public void RefreshHostList () {
				// The refreshing flag blocks repeat requests until OnMasterServerEvent or
				// OnFailedToConnect clears it.
				if (!refreshing) {
						MasterServer.RequestHostList (typeName);
						refreshing = true;
						menu_controller.conn_error.SetActive (false);
						menu_controller.find_button.transform.Find ("Text").GetComponent<Text> ().text = lm.GetTextValue ("finding_games");
						sound.pop ();
				}
		}

		public void JoinServer (HostData hostData, GameObject butt) {
				// The joining flag blocks repeat clicks until OnConnectedToServer or
				// OnFailedToConnect clears it.
				if (!joining) {
						Debug.Log ("joining " + hostData.ip + " " + hostData.port);
						Network.Connect (hostData);
						joining = true;
						menu_controller.conn_error.SetActive (false);
						butt.transform.Find ("Text").GetComponent<Text> ().text = lm.GetTextValue ("joining");
						sound.pop ();
				}
		}

		/// <summary>
		/// Host path: the host takes the current count as its id (0 after initialize), then raises
		/// the count to 1, shows its avatar and the one-player board.
		/// </summary>
		void OnServerInitialized () {
				// Notice: players are 0 index based, but NetworkManager.player_count is 1 index based!
				NetworkManager.my_player_id = NetworkManager.player_count;
				NetworkManager.player_count++;

				menu_controller.avatars [NetworkManager.my_player_id].SetActive (true);
				players_info [NetworkManager.my_player_id] ["ip"] = Network.player.ipAddress;

				hideMenu ();
				showLobby ();

				connected = true;
		}

		void OnMasterServerEvent (MasterServerEvent msEvent) {
				if (msEvent == MasterServerEvent.HostListReceived) {
						// Rebuilds the join list: old buttons are destroyed, then one button per
						// host is stacked 132 units apart and the content height grows to match.
						// For example, three hosts sit at y 0, -132 and -264 with a height of 396.
						hostList = MasterServer.PollHostList ();

						foreach (Transform child in menu_controller.game_list_content.transform) {
								Destroy (child.gameObject);
						}

						for (int i = 0; i < hostList.Length; i++) {
								float vspace = i * 132;
								GameObject new_butt = (GameObject)Instantiate (menu_controller.join_button, new Vector3 (0, -vspace, 0), Quaternion.identity);
								new_butt.transform.SetParent (menu_controller.game_list_content.transform, false);
								new_butt.transform.Find ("Text").GetComponent<Text> ().text = hostList [i].gameName;
								new_butt.GetComponent<JoinButtonScript> ().game_index = i;
								// The lambda reads the index stored on the button instead of
								// capturing i, and looks the host up in hostList when clicked.
								new_butt.GetComponent<Button> ().onClick.AddListener (() => {
										JoinServer (hostList [new_butt.GetComponent<JoinButtonScript> ().game_index], new_butt);
								});
								menu_controller.game_list_content.GetComponent<RectTransform> ().sizeDelta = new Vector2 (1, (i + 1) * 132);
						}
				}
				// Cleared on any master server event, not only on host list replies.
				refreshing = false;

				// Some Unity editor version bugfix
				if (GameObject.Find ("MainMenuController"))
						menu_controller.find_button.transform.Find ("Text").GetComponent<Text> ().text = lm.GetTextValue ("find_games");
		}

		void OnConnectedToServer () {
				hideMenu ();
				connected = true;
				joining = false;
		}

		void OnPlayerConnected (NetworkPlayer player) {
				if (Network.isServer) {
						// Host path for a new client: a buffered RPC addressed by NetworkPlayer
						// gives it the current count as its id. Its IP and avatar are recorded and
						// the new count goes to the others. For example, a lone host has count 1,
						// so the first client gets id 1 and the count becomes 2.
						GetComponent<NetworkView> ().RPC ("setID", RPCMode.OthersBuffered, NetworkManager.player_count, player);
						players_info [NetworkManager.player_count] ["ip"] = player.ipAddress;
						menu_controller.avatars [NetworkManager.player_count].SetActive (true);
						NetworkManager.player_count++;
						GetComponent<NetworkView> ().RPC ("updatePlayerCount", RPCMode.OthersBuffered, NetworkManager.player_count);
						showLobby ();
				}
				Debug.Log ("Player " + NetworkManager.player_count + " connected from " + player.ipAddress + ":" + player.ToString ());
		}

		void OnPlayerDisconnected (NetworkPlayer player) {
				if (Network.isServer) {
						// Drops the leaver's buffered RPCs and objects and lowers the count, then
						// starts closing gaps in the ids.
						Network.RemoveRPCs (player);
						Network.DestroyPlayerObjects (player);
						NetworkManager.player_count--;
						showLobby ();

						StartCoroutine (reAssignPlayers ());
				}
		}

		/// <summary>
		/// Asks every peer, host included, to report its id, then polls once per frame. Once the
		/// number of reporting seats equals player_count, each seat i ≥ 2 whose lower neighbour is
		/// empty moves down one, and its client is told through reAssignMe. The loop repeats until
		/// a pass makes no move. For example, with seats 0 and 2 answering and a count of 2, seat 2
		/// becomes 1 and the next pass finishes.
		/// </summary>
		IEnumerator reAssignPlayers () {
				player_reassigner = new bool[4];

				GetComponent<NetworkView> ().RPC ("reAssignCheck", RPCMode.AllBuffered);

				int last_active = 0;

				bool done;
				do {
						done = true;
						int active_players = 0;
						for (int i = 0; i < 4; i++) {
								if (player_reassigner [i]) {
										active_players++;
										last_active = i;
								}
						}

						if (active_players == NetworkManager.player_count) {
								for (int i = 2; i <= last_active; i++) {
										if (player_reassigner [i] && !player_reassigner [i - 1]) {
												done = false;
												GetComponent<NetworkView> ().RPC ("reAssignMe", RPCMode.OthersBuffered, i);
												player_reassigner [i] = false;
												player_reassigner [i - 1] = true;
										}
								}

						} else {
								done = false;
						}
						Debug.Log ("done: " + done + " ap: " + active_players + " pra: " + player_reassigner [0] + "_" + player_reassigner [1] + "_" + player_reassigner [2] + "_" + player_reassigner [3]);
						yield return null;
				} while (!done);

				//disabling players that are not connected
				menu_controller.avatars [0].SetActive (player_reassigner [0]);
				menu_controller.avatars [1].SetActive (player_reassigner [1]);
				menu_controller.avatars [2].SetActive (player_reassigner [2]);
				menu_controller.avatars [3].SetActive (player_reassigner [3]);
		}


		void OnLevelWasLoaded (int level) {
				// Level index 1 means back to the lobby, so a live connection is closed and
				// unregistered before the reset. Any other level resumes the queue and sending
				// that changeLevel paused, then enters changeLevelComplete mode so Update starts
				// reporting.
				if (level == 1) {
						if (connected) {
								Debug.Log ("disconnecting");
								Network.Disconnect ();
								MasterServer.UnregisterHost ();
						}
						initialize ();
				} else {
						if (connected) {
								Network.isMessageQueueRunning = true;
								Network.SetSendingEnabled (0, true);
								mode = "changeLevelComplete";
						}
				}
		}

		void hideMenu () {
				menu_controller.menu.SetActive (false);
		}

		void showLobby () {
				sound.pop ();

				// Every lobby refresh resets positions to the default 9s, so slots must be filled
				// again.
				NetworkManager.local_player_positions = new int[]{ 9, 9, 9, 9 };

				// Hide all panels
				for (int i = 0; i < 4; i++) {
						menu_controller.boards [i].SetActive (false);
				}

				// Show current panel
				menu_controller.boards [NetworkManager.player_count - 1].SetActive (true);

				// Set game name
				menu_controller.boards [NetworkManager.player_count - 1].transform.Find ("Canvas").Find ("GameName").GetComponent<Text> ().text = gameName;

				// Hide start button
				menu_controller.start_button.SetActive (false);

				// Set start positions for Avatars
				menu_controller.avatars [0].transform.position = menu_controller.avatar_positions [0];
				menu_controller.avatars [1].transform.position = menu_controller.avatar_positions [1];
				menu_controller.avatars [2].transform.position = menu_controller.avatar_positions [2];
				menu_controller.avatars [3].transform.position = menu_controller.avatar_positions [3];
		}

		void sendPlayerPlacement () {
				// Buffered to all peers including the host, so late joiners also receive the
				// latest placement.
				GetComponent<NetworkView> ().RPC ("placePlayers", RPCMode.AllBuffered, NetworkManager.local_player_positions [0], NetworkManager.local_player_positions [1], NetworkManager.local_player_positions [2], NetworkManager.local_player_positions [3]);
		}

		public void changeLevelBroadcast () {
				GetComponent<NetworkView> ().RPC ("changeLevel", RPCMode.AllBuffered);
		}


		/*
		 * Comunication methods
		 */

		[RPC]
		void placePlayers (int pos_0, int pos_1, int pos_2, int pos_3) {
				// Overwrites the local positions with the values the host sent.
				NetworkManager.local_player_positions [0] = pos_0;
				NetworkManager.local_player_positions [1] = pos_1;
				NetworkManager.local_player_positions [2] = pos_2;
				NetworkManager.local_player_positions [3] = pos_3;
		}

		/// <summary>
		/// Every peer answers with its own id; only the host records answers, and it bounds-checks
		/// them against the seat array.
		/// </summary>
		[RPC]
		void reAssignCheck () {
				GetComponent<NetworkView> ().RPC ("reAssignResponse", RPCMode.AllBuffered, NetworkManager.my_player_id);
		}

		[RPC]
		void reAssignResponse (int id) {
				if (Network.isServer && player_reassigner != null && id >= 0 && id < player_reassigner.Length)
						player_reassigner [id] = true;
		}

		/// <summary>
		/// Only the client whose id matches, and only for ids of 2 or more, moves down: its wait
		/// screen goes from id-1 to id-2, and its id and count each drop by one.
		/// </summary>
		[RPC]
		void reAssignMe (int id) {
				if (id == NetworkManager.my_player_id && id >= 2 && id < players_info.Length) {
						menu_controller.wait_screens [id - 1].SetActive (false);
						menu_controller.wait_screens [id - 2].SetActive (true);
						NetworkManager.my_player_id--;
						NetworkManager.player_count--;
				}
		}

		[RPC]
		void showServerAvatar (string id, string ip) {
				// Compares the string form of the given id with this peer's NetworkPlayer string,
				// and shows avatar 0 on a match.
				if (id.ToString () == Network.player.ToString ()) {
						menu_controller.avatars [0].SetActive (true);
				}
		}

		[RPC]
		void changeLevel () {

				// Pauses sending and message handling during the synchronous load;
				// OnLevelWasLoaded turns both back on for a non-lobby level.
				Network.SetSendingEnabled (0, false);
				Network.isMessageQueueRunning = false;

				NetworkManager.all_players_ready = false;
				players_loaded = new bool[4];

				Application.LoadLevel ("game_1");
		}

		[RPC]
		void setID (int id, NetworkPlayer player) {
				// Applies only on the addressed peer and only for ids 1–3; the wait screen index
				// is id minus one, so id 1 shows screen 0.
				if (player.ToString () == Network.player.ToString () && id >= 1 && id < players_info.Length) {
						NetworkManager.my_player_id = id;
						menu_controller.wait_screens [id - 1].SetActive (true);
				}
		}

		[RPC]
		void updatePlayerCount (int count) {
				NetworkManager.player_count = count;
		}

		[RPC]
		void setMode (string m) {
				mode = m;
		}

		[RPC]
		void changeLevelComplete (int id) {
				// If this is a server
				// And we know that all the players has loaded the level
				// Go online and let al of them know
				if (Application.loadedLevelName.Substring(0,4) == "game" && Network.isServer && mode != "game" && id >= 0 && id < players_loaded.Length) {
						// Repeated per-frame reports just set the same flag again.
						players_loaded [id] = true;
						int c = 0;
						for (int i=0; i<NetworkManager.player_count; i++) {
								if (players_loaded [i])
										c++;
						}
						// Once ids 0 to count-1 are all loaded, mode "game" is set here and sent
						// to the others, which stops their reports, and the round is started.
						if (c == NetworkManager.player_count) {
								mode = "game";
								GetComponent<NetworkView> ().RPC ("setMode", RPCMode.OthersBuffered, "game");
								GameObject.Find ("GameMode").GetComponent<FugitiveController> ().startGame ();
						}
				}

		}


		/// <summary>
		/// Clears both request guards, shows the error panel and empties the join list, so the
		/// player must refresh again.
		/// </summary>
		void OnFailedToConnect (NetworkConnectionError error) {
				Debug.Log ("FailedToConnect");
				Network.Disconnect ();
				refreshing = false;
				joining = false;
				menu_controller.conn_error.SetActive (true);
				foreach (Transform child in menu_controller.game_list_content.transform) {
						Destroy (child.gameObject);
				}
		}

		/// <summary>
		/// The remaining failure callbacks only log.
		/// </summary>
		void OnFailedToConnectToMasterServer () {
				Debug.Log ("FailedToConnectToMasterServer");
		}

		void OnQueryMasterServerFailed () {
				Debug.Log ("QueryMasterServerFailed");
		}

		void OnUpdateHostFailed () {
				Debug.Log ("UpdateHostFailed");
		}

		void OnRegisterHostFailed () {
				Debug.Log ("RegisterHostFailed");
		}

		void OnUpdatePlayersFailed () {
				Debug.Log ("UpdatePlayersFailed");
		}

		void OnUnregisterHostFailed () {
				Debug.Log ("UnregisterHostFailed");
		}
}
