/*
 * Tests of OLDNetworkManager put in place of the newer network manager on the booted menu. The
 * manager's events are driven by hand through SendToAll, and the cases check the find button's
 * text, the game list, hosting a lobby with its avatars and boards, guests joining and leaving,
 * and joining a given host.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OldNetworkManagerTests : GameTest {
	// The older manager in place of the newer one, on its own object with its sound and view; it
	// reloads the menu. The lobby's slots report to the newer manager only, so they stay out.
	static OLDNetworkManager OldManager() {
		Boot();
		// The newer manager is removed, so only the old one reacts to network events.
		Object.Destroy(Net);
		GameObject go = Scenes.Obj("OldNetworkManager");
		Scenes.Add<NetworkView>(go);
		Scenes.Add<AudioSource>(go);
		Scenes.Add<SoundManager>(go);
		OLDNetworkManager old = Scenes.Add<OLDNetworkManager>(go);
		Engine.Step();
		// Board b holds slots 0 to b; board 2, for example, has slots 0, 1 and 2. All of them are
		// hidden.
		for (int b = 0; b < 4; b++) for (int i = 0; i <= b; i++) Menu.boards[b].transform.Find("PlayerSlot_" + i).gameObject.SetActive(false);
		Frames(0.2f);
		return old;
	}

	static string FindText { get { return TextOf(Menu.find_button.transform.Find("Text").gameObject); } }

	[Fact]
	public void Job20_OldNetworkManager_FindsNoHostsAndHostsALobbyWithoutTheMasterServer() {
		OLDNetworkManager old = OldManager();
		Assert.Equal("menu", Application.loadedLevelName);
		Assert.True(Menu.menu.activeSelf);

		old.RefreshHostList();
		Assert.Equal("Finding games...", FindText);
		Frames(1f);
		// Delivers a host list that holds no hosts.
		Engine.SendToAll("OnMasterServerEvent", MasterServerEvent.HostListReceived);
		Assert.Equal(0, Menu.game_list_content.transform.childCount);
		Assert.Equal("Find games", FindText);
		Assert.False(old.refreshing);

		old.StartServer();
		Frames(0.1f);
		Assert.Equal(3, Network.maxConnections);  // three phones beside the host fill the four places
		Assert.False(Menu.menu.activeSelf);
		Assert.True(Menu.avatars[0].activeSelf);
		Assert.Matches("^SuperMixRoom[0-9]+$", TextOf(Menu.boards[0].transform.Find("Canvas").Find("GameName").gameObject));

		NetworkPlayer guest = new NetworkPlayer(1, "127.0.0.2");
		Engine.SendToAll("OnPlayerConnected", guest);
		Assert.Equal(2, NetworkManager.player_count);
		// With a second player, board 1 replaces board 0.
		Assert.True(Menu.avatars[1].activeSelf && Menu.boards[1].activeSelf && !Menu.boards[0].activeSelf);
		Engine.SendToAll("OnPlayerDisconnected", guest);
		Frames(0.1f);
		Assert.Equal(1, NetworkManager.player_count);
		Assert.False(Menu.avatars[1].activeSelf);
		Assert.True(Menu.boards[0].activeSelf);
		// The host never connects outward, so no connect address is set.
		Assert.Null(Network.lastConnectAddress);
	}

	[Fact]
	public void OldNetworkManager_JoinConnectsToTheGivenHostOnly() {
		OLDNetworkManager old = OldManager();
		Assert.Equal("203.0.113.10", MasterServer.ipAddress);
		GameObject button = Scenes.Ui("JoinButton");
		Scenes.Label("Text", button);
		// The join connects to the host's first IP and port and labels the button while it waits.
		old.JoinServer(new HostData { gameName = "SuperMixRoom7", ip = new[] { "127.0.0.1" }, port = 12345 }, button);
		Assert.Equal("Joining...", TextOf(button.transform.Find("Text").gameObject));
		Frames(0.1f);
		Assert.Equal("127.0.0.1:12345", Network.lastConnectAddress);
		Assert.False(Menu.menu.activeSelf);
	}
}
