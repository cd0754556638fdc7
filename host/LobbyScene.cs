using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	// The menu's lobby: boards, wait screens, avatars and the slots that they are dragged onto; the
	// board for n players holds slots 0 to n-1.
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

			for (int j = 0; j <= i; j++) {
				int position = j;
				GameObject slot = Obj("PlayerSlot_" + j, mmc.boards[i]);
				slot.transform.position = new Vector3(-3f + 2f * j, 2f, 0);
				Add<BoxCollider2D>(slot);
				Add<SpriteRenderer>(slot);
				Add<SlotScript>(slot, s => { s.position = position; s.colors = player_colors; });
			}
		}
	}
}
