/*
 * Spawns a batch of enemies on request. Each call to spawn sends at most pack enemies, continuing
 * from where the previous call stopped, until max_enemies have been sent in total. Each enemy gets
 * a name and a combination of shape, face, colors and hat. The combination goes to the game mode's
 * controller: FugitiveController in Run mode, BoomController in Stop mode.
 */
using UnityEngine;

public class SpawnerScript : MonoBehaviour {

    public float rate;
    public GameObject enemy_type;
    public int max_enemies;
    public int max_simultaneous;
    public int pack;
    public string enemy_name;
    public string working_world_mode;
    public int starting_id;
    public int group;

    /// <summary>
    /// Counts enemies spawned over all calls. Nothing here resets it, so the total is capped at
    /// max_enemies.
    /// </summary>
    private int spawn_count;

	void Start () {
	}
	
	void Update () {
    }

    public void spawnBroadcast() {
        spawn();
    }

    void spawn() {
        int count = 0;
 
        if(spawn_count < max_enemies && count < max_simultaneous) {
            int internal_count = 0;
            // Resumes at spawn_count and stops after pack enemies. For example, with max_enemies
            // 10, pack 3 and spawn_count 9, only one more enemy is spawned.
            for (int i = spawn_count; i < max_enemies; i++ ) {
                if(internal_count < pack) {
                    // Picks a random point within ±1 on x and z and 3 up, then halves it and
                    // converts it from local to world space.
                    Vector3 offset = new Vector3(UnityEngine.Random.Range(-1.0f,1.0f),3,UnityEngine.Random.Range(-1.0f,1.0f));

                    offset = transform.TransformPoint(offset * 0.5f);

                    Remixto mixto = new Remixto();

                    if(GlobalManager.current_mode == GameMode.Run) {
                        Remixto fugCombo = GameObject.Find("GameMode").GetComponent<FugitiveController>().fugitive_combination;
                        // The enemy whose global index starting_id+i matches fugitive_id copies
                        // the fugitive's full combination; every other enemy gets a combination
                        // derived from it through unRandomize.
                        if(starting_id+i == GameObject.Find("GameMode").GetComponent<FugitiveController>().fugitive_id) {
                            mixto.shape = fugCombo.shape;
                            mixto.face = fugCombo.face;
                            mixto.color_in = fugCombo.color_in;
                            mixto.color_out = fugCombo.color_out;
                            mixto.hat = fugCombo.hat;
                        } else {
                            mixto.unRandomize(fugCombo.shape,fugCombo.face,fugCombo.color_in,fugCombo.color_out);
                        }

                        GameObject.Find("GameMode").GetComponent<FugitiveController>().sendMixto(enemy_name+"_"+(starting_id+i), offset, mixto.shape,mixto.face,mixto.color_in,mixto.color_out,group, mixto.hat);
                    }
                    else if(GlobalManager.current_mode == GameMode.Stop) {
                        mixto.randomize();

                        GameObject.Find("GameMode").GetComponent<BoomController>().sendMixto(enemy_name+"_"+(starting_id+i), offset, mixto.shape,mixto.face,mixto.color_in,mixto.color_out,group, mixto.hat);
                    }
                    spawn_count++;
                    internal_count++;
                } else {
                    break;
                }
            }
        }

    }
}
