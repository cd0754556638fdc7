using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	// The menu's lobby: boards, wait screens, avatars and the slots that they are dragged onto.
	static void Lobby(MainMenuController mmc, GameObject canvas) {
		mmc.boards = new GameObject[4];
		mmc.wait_screens = new GameObject[4];
		mmc.avatars = new GameObject[4];
		for (int i = 0; i < 4; i++) {
			mmc.boards[i] = Obj("Board_" + i, null, false);
			Label("GameName", Ui("Canvas", mmc.boards[i]));
			mmc.wait_screens[i] = Ui("WaitScreen_" + i, canvas, false);

			GameObject avatar = mmc.avatars[i] = Obj("Avatar_" + i, null, false);
			avatar.transform.position = new Vector3(-3f + 2f * i, -3f, 0);
			Add<BoxCollider>(avatar);
			Label("ip_text", Ui("Canvas", avatar));
			int id = i;
			Add<PlayerAvatarScript>(avatar, p => p.player_id = id);

			GameObject slot = Obj("PlayerSlot_" + i);
			slot.transform.position = new Vector3(-3f + 2f * i, 2f, 0);
			Add<BoxCollider2D>(slot);
			Add<SpriteRenderer>(slot);
			Add<SlotScript>(slot, s => { s.position = id; s.colors = player_colors; });
		}
	}
}
