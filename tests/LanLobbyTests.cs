using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The host runs here; the network stand-in has no remote peer, so the other phones' part is played
// through the RPCs and engine messages that would reach the host from them.
public static class Phones {
	public static MainMenuController Menu { get { return GameObject.Find("MainMenuController").GetComponent<MainMenuController>(); } }
	public static NetworkView Gm { get { return GameObject.Find("GameManager").GetComponent<NetworkView>(); } }
	public static NetworkView Mode { get { return GameObject.Find("GameMode").GetComponent<NetworkView>(); } }
	static object last_fugitive;

	// The host opens the lobby, players 1.. join, and each avatar i is dragged onto slot slots[i]
	// (slot i when none are given).
	public static void Lobby(int players, params int[] slots) {
		GameObject.Find("GameManager").GetComponent<NetworkManager>().StartServer();
		Engine.Run(0.2f);
		for (int i = 1; i < players; i++) Engine.SendToAll("OnPlayerConnected", new NetworkPlayer(i, "127.0.0." + (i + 1)));
		for (int i = 0; i < players; i++) Drag(Menu.avatars[i], GameObject.Find("PlayerSlot_" + (slots.Length > 0 ? slots[i] : i)));
		Engine.Run(0.2f);
	}

	// A hosted match of the mode: the lobby, start, every phone loads and the mode starts; it
	// returns at the countdown.
	public static void Match(int mode, int players, int duration = 3) {
		GlobalManager.current_mode = mode;
		GlobalManager.current_duration = duration;
		last_fugitive = null;
		Lobby(players);
		Menu.startGame();
		Play(1f, players);
	}

	// Steps frames while the other phones answer as theirs would: loaded, fugitive received, ready.
	public static void Play(float seconds, int players) { Until(() => false, seconds, players); }

	public static void Until(Func<bool> done, float max_seconds, int players) {
		for (float t = 0; t < max_seconds - 1e-4f && !done(); t += 1f / 30f) {
			Engine.Step();
			GameObject mode = GameObject.Find("GameMode");
			if (!mode) continue;
			FugitiveController run = mode.GetComponent<FugitiveController>();
			BoomController stop = mode.GetComponent<BoomController>();
			object fugitive = run ? run.fugitive_combination : (object)stop.fugitive_combination;
			for (int id = 1; id < players; id++) {
				Gm.RPC("changeLevelComplete", RPCMode.All, id);
				if ((run ? run.mixto_list : stop.mixto_list) == null) continue;  // not started yet
				if (fugitive != null && fugitive != last_fugitive) {
					if (run) Mode.RPC("fugitiveReceived", RPCMode.All, id); else Mode.RPC("fugitiveReceived", RPCMode.All);
				}
				Mode.RPC("readyPlayer", RPCMode.All, id);
			}
			last_fugitive = fugitive;
		}
	}

	// Where a world point shows on an orthographic camera's screen.
	public static Vector3 ScreenPoint(Camera cam, Vector3 world) {
		Vector3 local = Quaternion.Inverse(cam.transform.rotation) * (world - cam.transform.position);
		float aspect = (float)Screen.width / Screen.height;
		return new Vector3((local.x / (cam.orthographicSize * aspect) + 1f) / 2f * Screen.width, (local.y / cam.orthographicSize + 1f) / 2f * Screen.height, 0f);
	}

	// Presses the mouse on the object and drags it to the target, as a finger would.
	public static void Drag(GameObject what, GameObject to) {
		Input.mousePosition = ScreenPoint(Camera.main, what.transform.position);
		Input.SetMouseButton(0, true);
		Engine.Step();
		Input.mousePosition = ScreenPoint(Camera.main, to.transform.position);
		Engine.Run(0.1f);
		Input.SetMouseButton(0, false);
		Engine.Step();
	}

	// A screen point where the mixto shows on the player's camera, clear of the mixtos in front.
	public static Vector3 PointOn(GameObject mixto) {
		Camera cam = Camera.main;
		Vector3 best = Vector3.zero;
		float best_d = float.MaxValue;
		for (float dx = -0.6f; dx < 0.61f; dx += 0.2f) {
			for (float dy = -0.8f; dy < 0.81f; dy += 0.2f) {
				Vector3 s = ScreenPoint(cam, mixto.transform.position + new Vector3(dx, dy, 0f));
				RaycastHit hit;
				if (Physics.Raycast(cam.ScreenPointToRay(s), out hit, Mathf.Infinity) && hit.collider.gameObject == mixto && dx * dx + dy * dy < best_d) {
					best = s;
					best_d = dx * dx + dy * dy;
				}
			}
		}
		Assert.True(best_d < float.MaxValue, mixto.name + " is hidden");
		return best;
	}

	public static void Tap(GameObject mixto, int players) {
		Input.mousePosition = PointOn(mixto);
		Input.SetMouseButton(0, true);
		Play(1f / 30f, players);
		Input.SetMouseButton(0, false);
		Play(1f / 30f, players);
	}

	// The first draw after the returned seed is set decides a chance of the given percent.
	public static void SeedChance(bool happens, int percent) {
		for (int s = 1; ; s++) {
			UnityEngine.Random.InitState(s);
			if ((UnityEngine.Random.Range(0, 100) < percent) == happens) { UnityEngine.Random.InitState(s); return; }
		}
	}
}

public class LanLobbyTests : GameTest {
	static string[] GameList() {
		return Menu.game_list_content.transform.Cast<Transform>().Select(b => TextOf(b.Find("Text").gameObject)).ToArray();
	}

	// A stand-in room on another loopback address that answers each ping with its own text.
	static UdpClient Room(string ip, string answer) {
		UdpClient u = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), 25000));
		new Thread(() => {
			try {
				while (true) {
					IPEndPoint from = null;
					u.Receive(ref from);
					byte[] b = Encoding.UTF8.GetBytes(answer);
					u.Send(b, b.Length, from);
				}
			} catch (Exception) { }
		}) { IsBackground = true }.Start();
		return u;
	}

	[Fact]
	public void Job8_FindAndJoin_AHostedRoomIsListedAndItsButtonJoinsIt() {
		Boot();
		Net.StartServer();
		Frames(0.1f);
		string room = TextOf(Menu.boards[0].transform.Find("Canvas/GameName").gameObject);
		Menu.findGames();
		Assert.Equal("Finding games...", TextOf(Menu.find_button.transform.Find("Text").gameObject));
		Frames(1f);
		Assert.Equal("Find games", TextOf(Menu.find_button.transform.Find("Text").gameObject));
		Assert.Equal(new[] { room }, GameList());

		GameObject join = Menu.game_list_content.transform.GetChild(0).gameObject;
		join.GetComponent<Button>().onClick.Invoke();
		Assert.Equal("Joining...", TextOf(join.transform.Find("Text").gameObject));
		Assert.Equal("127.0.0.1:12345", Network.lastConnectAddress);
		Frames(0.5f);
		Assert.False(Menu.menu.activeSelf);

		// The host gives this phone id 2: its wait screen shows; player 1 leaves and it becomes 1.
		Phones.Gm.RPC("setID", RPCMode.All, 2, Network.player);
		Assert.True(Menu.wait_screens[1].activeSelf);
		Phones.Gm.RPC("reAssignMe", RPCMode.All, 2);
		Assert.Equal(1, NetworkManager.my_player_id);
		Assert.True(Menu.wait_screens[0].activeSelf);
		Assert.False(Menu.wait_screens[1].activeSelf);
	}

	[Fact]
	public void Job8_LanRules_MalformedAnswersAreSkippedAndAFailedJoinShowsTheError() {
		Boot();
		using (UdpClient good = Room("127.0.0.2", "GoodRoom|2"), no_count = Room("127.0.0.3", "NoCount"), bad_count = Room("127.0.0.4", "BadCount|many")) {
			Menu.findGames();
			Frames(1f);
		}
		string[] games = GameList();
		Assert.Contains("GoodRoom", games);
		Assert.DoesNotContain("NoCount", games);
		Assert.DoesNotContain("BadCount", games);

		Engine.SendToAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
		Frames(0.1f);
		Assert.True(Menu.conn_error.activeSelf);
		Assert.Empty(GameList());
	}

	[Fact]
	public void Job9_Lobby_PlayersJoinTakeSlotsAndTheModeStartsOnceAllHaveLoaded() {
		Boot();
		GlobalManager.current_duration = 2;
		Net.StartServer();
		Frames(0.2f);
		Assert.Equal(3, Network.maxConnections);  // three phones beside the host fill the four places
		Assert.True(Menu.avatars[0].activeSelf);
		Engine.SendToAll("OnPlayerConnected", new NetworkPlayer(1, "127.0.0.2"));
		Assert.Equal(2, NetworkManager.player_count);
		Assert.True(Menu.avatars[1].activeSelf);
		Assert.True(Menu.boards[1].activeSelf);
		Assert.False(Menu.boards[0].activeSelf);
		Assert.Null(Find("PlayerSlot_2"));  // only the shown board's slots can be taken

		// The start button shows only once every player stands on a slot.
		Phones.Drag(Menu.avatars[0], Find("PlayerSlot_1"));
		Frames(0.1f);
		Assert.False(Menu.start_button.activeSelf);
		Phones.Drag(Menu.avatars[1], Find("PlayerSlot_0"));
		Frames(0.1f);
		Assert.True(Menu.start_button.activeSelf);
		Assert.Equal(1, PlayerAvatarScript.dragged_player);
		Phones.Drag(Menu.avatars[1], Menu.avatars[2]);  // back off the slot, to an empty place
		Frames(0.1f);
		Assert.False(Menu.start_button.activeSelf);
		Phones.Drag(Menu.avatars[1], Find("PlayerSlot_0"));
		Frames(0.1f);
		Assert.Equal(new[] { 1, 0 }, NetworkManager.local_player_positions.Take(2));

		Menu.startGame();
		Frames(0.5f);
		Assert.Equal("game_0", Application.loadedLevelName);
		Assert.Equal(2, Find("GameMode").GetComponent<FugitiveController>().sets_per_match);
		Image display = Find("Canvas").transform.Find("MixtoShow/ui_mixto/bg").GetComponent<Image>();
		Assert.Null(display.sprite);  // only the host has loaded
		Phones.Gm.RPC("changeLevelComplete", RPCMode.All, 1);
		Assert.NotNull(display.sprite);  // the fugitive is chosen and sent to the display
	}

	[Fact]
	public void Job9_ChangeLevel_CarriesTheMatchSettingsAndLoadsTheModesScene() {
		Boot();
		Phones.Gm.RPC("changeLevel", RPCMode.All, 1, 3, 2, "0101");
		Frames(0.1f);
		Assert.Equal("game_1", Application.loadedLevelName);
		Assert.Equal(1, GlobalManager.current_mode);
		Assert.Equal(3, GlobalManager.current_variant);
		Assert.Equal(2, GlobalManager.current_duration);
		Assert.Equal(new[] { false, true, false, true }, GlobalManager.extras);
	}

	[Fact]
	public void Job9_PlayerLeavingTheLobby_ReassignsTheIds() {
		Boot();
		Phones.Lobby(3);
		Engine.SendToAll("OnPlayerDisconnected", new NetworkPlayer(1, "127.0.0.2"));
		Phones.Gm.RPC("reAssignResponse", RPCMode.All, 2);  // player 2 is still there
		Frames(0.2f);
		Assert.Equal(2, NetworkManager.player_count);
		Assert.True(Menu.boards[1].activeSelf);
		Assert.True(Menu.avatars[0].activeSelf);
		Assert.True(Menu.avatars[1].activeSelf);
		Assert.False(Menu.avatars[2].activeSelf);
	}

	[Fact]
	public void Job9_PhysicalPlacement_NeighboursFollowTheSlotsForTwoThreeAndFourPlayers() {
		Boot();
		int[][] slots = { new[] { 0, 1 }, new[] { 0, 2, 1 }, new[] { 1, 3, 0, 2 } };
		int[][] left_front_right = { new[] { 1, 1, 1 }, new[] { 2, 9, 1 }, new[] { 3, 1, 2 } };
		for (int n = 0; n < 3; n++) {
			Phones.Lobby(n + 2, slots[n]);
			Menu.startGame();
			Frames(0.2f);
			FugitiveController run = Find("GameMode").GetComponent<FugitiveController>();
			Assert.Equal(left_front_right[n], new[] { run.player_left, run.player_front, run.player_right });
			Net.reloadMenu();
			Frames(0.5f);
		}
	}
}
