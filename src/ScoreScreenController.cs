/*
 * Lays out the score screen for the current player and round counts. It hides unused player
 * columns and round points, then recentres the scores group. Step sizes are measured from the
 * existing children in the scene.
 */
using UnityEngine;

public class ScoreScreenController : MonoBehaviour {
		int num_players;
		int num_rounds;

		// Use this for initialization
		void Start () {
				// current_duration serves as the round count, with up to three point slots.
				num_players = NetworkManager.player_count;
				num_rounds = GlobalManager.current_duration;

				// Hide unneeded scores
				for (int i = num_players; i < 4; i++)
						transform.Find ("scores").Find ("score_" + i).gameObject.SetActive (false);

				// Adjust X
				float hspace = transform.Find ("scores").Find ("score_1").position.x - transform.Find ("scores").Find ("score_0").position.x;
				// Shifts right by half a column step per missing player, so two players move it
				// one full step and the visible columns stay centred.
				Vector3 pos = transform.Find ("scores").GetComponent<RectTransform> ().position;
				transform.Find ("scores").GetComponent<RectTransform> ().position = new Vector3 (pos.x + hspace / 2 * (4 - num_players), pos.y, pos.z);

				// Hide unneeded points
				for (int i = 0; i < num_players; i++) {
						// point_1 to point_3 above num_rounds are hidden; for example, two rounds
						// hide only point_3.
						for (int j = num_rounds + 1; j <= 3; j++) {
								transform.Find ("scores").Find ("score_" + i).Find ("point_" + j).gameObject.SetActive (false);
						}
				}

				// Adjust Y
				float vspace = transform.Find ("scores").Find ("score_0").Find ("point_2").position.y - transform.Find ("scores").Find ("score_0").Find ("point_1").position.y;
				Vector3 pos_2 = transform.Find ("scores").GetComponent<RectTransform> ().position;
				// Shifts by half the point spacing per missing round; one round moves it by a full
				// spacing.
				transform.Find ("scores").GetComponent<RectTransform> ().position = new Vector3 (pos_2.x, pos_2.y + (vspace / 2) * (3 - num_rounds), pos_2.z);
		}
}
