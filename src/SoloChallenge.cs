/*
 * Runs a single-player sequence of timed challenge rounds with wandering mixto characters. Start
 * prepares the UI and the per-level requisites, then starts a five-second pre-screen that calls
 * startGame. startGame picks a random Challenge and spawns inactive mixtos from the requisites row
 * for the current level. VerifyMixtos adjusts that layout, and startCountDown shows the mixtos
 * five seconds later and arms the timeOut and refreshTimer invokes. A round is won through
 * correct, which schedules EndRound; Update calls it once every mixto is placed, and timeOut or
 * Boom call it on success, while failures go through takeLife. EndRound advances round and level,
 * and level indexes every requisites array and arrange zone lookup, so it must stay within 0 to
 * max_levels-1.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using SmartLocalization;

public class SoloChallenge : MonoBehaviour {

    /// <summary>
    /// Difficulty table for one challenge type: each of the four arrays holds one value per level,
    /// read as array[level], so every array needs max_levels entries. The readonly fields only fix
    /// which arrays the struct refers to; the contents of those arrays stay writable through the
    /// getters.
    /// </summary>
    public struct ChallengeRequisites
    {
        private readonly int[] mixto_quantity;
        private readonly int[] shape_range;
        private readonly int[] color_range;
        private readonly int[] time_limit;

        /// <summary>
        /// Stores the four array references as given, without copying them or checking their
        /// lengths.
        /// </summary>
        public ChallengeRequisites(int[] mq, int[] sr, int[] cr, int[] tl)
        {
            this.mixto_quantity = mq;
            this.shape_range = sr;
            this.color_range = cr;
            this.time_limit = tl;
        }

        public int[] _mixto_quantity
        {
            get { return this.mixto_quantity; }
        }

        public int[] _shape_range
        {
            get { return this.shape_range; }
        }
        public int[] _color_range
        {
            get { return this.color_range; }
        }
        public int[] _time_limit
        {
            get { return this.time_limit; }
        }
    }

    /// <summary>
    /// Round types drawn at random in startGame; Arrange reads one of the arrange rows and zone
    /// groups, while each of the others maps to a single requisites row.
    /// </summary>
    public enum Challenge
    {
        Arrange,
        Empty,
        Find,
        Bombs
    };

    /// <summary>
    /// Row indices into challenge_requisites; they must match the order of the array literal built
    /// in Start, where row 0 is Find, row 2 is Bombs and rows 3 to 5 are the Arrange variants.
    /// </summary>
    private const int CHALLENGE_FIND_REQUISITES = 0;
    private const int CHALLENGE_EMPTY_REQUISITES = 1;
    private const int CHALLENGE_BOMBS_REQUISITES = 2;
    private const int CHALLENGE_ARRANGE_A_REQUISITES = 3;
    private const int CHALLENGE_ARRANGE_B_REQUISITES = 4;
    private const int CHALLENGE_ARRANGE_C_REQUISITES = 5;

    /// <summary>
    /// Replaced in Start by six rows, overwriting any value assigned in the inspector.
    /// </summary>
    public ChallengeRequisites[] challenge_requisites;
    public Challenge current_challenge;
    /// <summary>
    /// Arrange sub-variant chosen in startGame: 0 selects the arrange_0 zone group and row A, 1
    /// selects arrange_1 and row B. The zone helpers use it to pick both the zone group and the
    /// zone count.
    /// </summary>
    public int current_submode;
    public class SubMode { public const int Fill = 1; }

    /// <summary>
    /// Zero-based level, 0 to max_levels-1; it indexes every requisites array and the level_N zone
    /// children, and it drives the rewards and the music pitch.
    /// </summary>
    private int level = 0;
    private int round = 0;
    /// <summary>
    /// Must not exceed the five entries in each requisites array or the five level_N children that
    /// HideAllArrangeZones switches off.
    /// </summary>
    private int max_levels = 5;
    /// <summary>
    /// Rounds per level; Start lowers it to 5 when GlobalManager.current_duration is 1, which also
    /// halves the rewards computed from it.
    /// </summary>
    private int max_rounds = 10;

    private float total_time;
    /// <summary>
    /// Reward shown on the latest pre-screen; Collect pays it and EndGame displays it, so it refers
    /// to the level most recently started.
    /// </summary>
    private int active_reward;

    /// <summary>
    /// Maps an Arrange A zone index to the value passed as both color_in and color_out, so all
    /// mixtos bound to one zone share one color; e.g. zone 0 gives 4 and zone 3 gives 5.
    /// </summary>
    private int[] color_list = {4, 3, 2, 5, 0, 1};

    /// <summary>
    /// Starts at one, so a single lost life ends the run unless newGame raises it to 3; takeLife
    /// uses lives-1 as the heart icon index.
    /// </summary>
    private int lives = 1;
    /// <summary>
    /// Count of bomb items; addBomb uses it as the index of the next go_bombs icon to show, and
    /// throwBomb uses the decremented value as the icon to hide.
    /// </summary>
    private int bombs = 0;

    public int mixto_amount = 15;
    public float time_limit = 10f;
    public float remind_time = 20f;
    private int[] scores;

    public int sets_per_match = 3;

    /// <summary>
    /// Time of the last bomb use; throwBomb needs more than bomb_wait seconds since then.
    /// </summary>
    private float bomb_timer = 0f;
    private float bomb_wait = 6f;

    public GameObject arrange_zones;

    public Remixto fugitive_combination;
    public int fugitive_id = 0;

    private int fugitives_received = 0;

    private int[] players_ready;
    private bool am_I_ready = false;
    private bool waiting_for_sync = false;

    private bool mixtos_spawned;
    /// <summary>
    /// While true, Update skips the movement loop; correct and reset set it, and showMixtos clears
    /// it when the mixtos appear.
    /// </summary>
    private bool refreshing;
    private int refreshed_mixtos = 0;

    public bool game_on = false;
    public bool smoke_on = false;

    public int[] players_status; // If alive or dead

    private bool gotcha = false;
    public int[] players_positions;
    private int current_position;

    // KILLED PLAYER CONTROLS
    public int player_left;
    public int player_right;
    public int player_front;

    // UI ELEMENTS

    public GameObject ob_type;

    private GameObject select_msg;
    private GameObject found_fx;
    private GameObject timer;
    private int seconds_passed;
    private GameObject pre_screen;
    private GameObject complete_screen;
    private GameObject dead_screen;
    private GameObject exit_screen;
    private GameObject pause_screen;
    private bool pause_flip = false;
    private GameObject scores_screen;
    private GameObject end_screen;
    private GameObject smoke_bomb;

    private GameObject[] go_lives;
    private GameObject[] go_bombs;

    public GameObject main_ui;

    /// <summary>
    /// Hint panels per challenge, indexed as startGame assigns them: 0 Arrange, 1 Empty, 2 Find, 3
    /// Bombs.
    /// </summary>
    public GameObject[] mixto_show_objects;
    private GameObject mixto_show;

    /// <summary>
    /// Spawned mixto GameObjects in spawn order; the index equals the number in each mixto_N name
    /// and is the id the RPC handlers use, so the order must hold for the whole round.
    /// </summary>
    public ArrayList mixto_list;

    private SoundManager sound;

    private LanguageManager lm;

    /// <summary>
    /// Camera pose captured in Start and restored by ResetCam at the start of every round, undoing
    /// any zoom left by DealWithIt.
    /// </summary>
    private Vector3 original_cam_pos;
    private float original_cam_size;

    // Use this for initialization
    void Start () {

        // Sets the language to Spanish when the system language is Spanish and to English
        // otherwise, then looks up each UI child by name under main_ui. The ShowPreScreen
        // coroutine started below calls startGame only after its five-second countdown, so the
        // camera pose captured at the end of Start exists before ResetCam first uses it.
        sound = GameObject.Find("GameManager").GetComponent<SoundManager>();

        lm = LanguageManager.Instance;
        if (lm.GetSystemLanguageEnglishName() == "Spanish")
        {
            lm.ChangeLanguage("es");
        }
        else
        {
            lm.ChangeLanguage("en");
        }

        // Seeds the bomb cooldown, so throwBomb refuses for bomb_wait seconds after the scene
        // starts.
        bomb_timer = Time.time;

        select_msg = main_ui.transform.Find("SelectMsg").gameObject;
        found_fx = main_ui.transform.Find("FoundFx").gameObject;

        timer = main_ui.transform.Find("Timer").gameObject;
        pre_screen = main_ui.transform.Find("PreScreen").gameObject;
        complete_screen = main_ui.transform.Find("CompleteScreen").gameObject;
        dead_screen = main_ui.transform.Find("DeadScreen").gameObject;
        exit_screen = main_ui.transform.Find("ExitScreen").gameObject;
        pause_screen = main_ui.transform.Find("PauseScreen").gameObject;
        scores_screen = main_ui.transform.Find("ScoresScreen").gameObject;
        end_screen = main_ui.transform.Find("EndScreen").gameObject;
        
        // Three heart icons; takeLife and startCountDown index them by the life count, so lives
        // must stay within 0 to 3.
        go_lives = new GameObject[3];
        go_lives[0] = main_ui.transform.Find("life_1").gameObject;
        go_lives[1] = main_ui.transform.Find("life_2").gameObject;
        go_lives[2] = main_ui.transform.Find("life_3").gameObject;

        smoke_bomb = GameObject.Find("SmokeBomb");

        // Variants 3 and 4 swap the default ground_style_0 for their own ground, and variant 4
        // adds snow; variant 1 only adds the disco overlay, and any other value keeps the default
        // scene.
        if (GlobalManager.current_variant == 1)
        {
            GameObject.Find("camera_0").transform.Find("DiscoVariant").gameObject.SetActive(true);
        }
        else if(GlobalManager.current_variant == 3)
        {
            GameObject.Find("ground").transform.Find("ground_style_3").gameObject.SetActive(true);
            GameObject.Find("ground").transform.Find("ground_style_0").gameObject.SetActive(false);
        }
        else if (GlobalManager.current_variant == 4)
        {
            GameObject.Find("ground").transform.Find("ground_style_4").gameObject.SetActive(true);
            GameObject.Find("ground").transform.Find("ground_style_0").gameObject.SetActive(false);
            GameObject.Find("camera_0").transform.Find("Snow").gameObject.SetActive(true);
        }

        if(GlobalManager.current_duration == 1)
        {
            max_rounds = 5;
        }

        sound.startMusic();

        // One row per constant above, each array holding five per-level values: mixto count, shape
        // range, color range and seconds allowed. The shape and color ranges serve as exclusive
        // upper bounds in Random.Range. For example, level 2 of Find spawns 25 mixtos with shapes
        // 0 to 5 and allows 5 seconds.
        challenge_requisites = new ChallengeRequisites[]
        {
            new ChallengeRequisites(new int[]{15, 20, 25, 30, 35}, new int[]{4, 6, 6, 8, 8}, new int[]{6, 6, 6, 6, 6}, new int[]{5, 5, 5, 5, 5}), // Find
            new ChallengeRequisites(new int[]{10, 15, 20, 25, 30}, new int[]{8, 8, 8, 8, 8}, new int[]{6, 6, 6, 6, 6}, new int[]{10, 10, 12, 15, 15}), // Empty
            new ChallengeRequisites(new int[]{15, 20, 25, 30, 35}, new int[]{8, 8, 8, 8, 8}, new int[]{6, 6, 6, 6, 6}, new int[]{6, 6, 6, 8, 8}), // Bombs
            new ChallengeRequisites(new int[]{6, 8, 10, 12, 16}, new int[]{8, 8, 8, 8, 8}, new int[]{2, 2, 3, 4, 4}, new int[]{10, 10, 15, 15, 20}), // Arrange A (matching)
            new ChallengeRequisites(new int[]{4, 4, 8, 8, 12}, new int[]{2, 4, 4, 6, 8}, new int[]{6, 6, 6, 6, 6}, new int[]{10, 15, 20, 25, 30}), // Arrange B (same shape different color)
            new ChallengeRequisites(new int[]{4, 6, 6, 8, 12}, new int[]{8, 8, 8, 8, 8}, new int[]{2, 2, 3, 4, 4}, new int[]{10, 15, 20, 25, 30}) // Arrange C (different shape same color)
        };

        sound.setMusicPitch(1f);

        StartCoroutine(ShowPreScreen()); // Wait 5 seconds and start countdown

        total_time = 0f;


        Camera main_cam = GameObject.Find("camera_0").GetComponent<Camera>();
        original_cam_pos = main_cam.transform.position;
        original_cam_size = main_cam.orthographicSize;
    }

    // Update is called once per frame
    void Update () {

        // Escape toggles pause even while paused, because Update keeps running when timeScale is
        // 0.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            togglePause();
        }

        if(game_on)
        {
            // Counts only while a round is live, so the times shown on the complete, dead and end
            // screens leave out countdowns and result screens.
            total_time += Time.deltaTime;

            // A round is won as soon as every mixto is placed. In Bombs, VerifyMixtos marks the
            // non-explosive mixtos as placed up front, so only the explosive ones need placing.
            // correct clears game_on, so this check fires once per round.
            bool all_placed = true;
            for (int i = 0; i < mixto_list.Count; i++)
            {
                GameObject _mixto = (GameObject)mixto_list[i];
                Mixto mixto = _mixto.GetComponent<Mixto>();

                if (!mixto.placed)
                {
                    all_placed = false;
                }
            }
            if(all_placed)
            {
                correct();
            }

            // Let's move some mixtos
            if (!refreshing)
            {
                // Creates new destinations for all mixtos in order to simulate movement
                for (int i = 0; i < mixto_list.Count; i++)
                {
                    // Per-mixto state machine: placed mixtos are held in waiting, and flying ones
                    // are left alone. An idle one, neither walking nor waiting, gets a random
                    // destination and starts walking. A walking one that reaches its destination
                    // switches to waiting with a fresh 3 to 8 second timer. This loop only sets
                    // waiting; it never clears it.
                    GameObject _mixto = (GameObject)mixto_list[i];
                    Mixto mixto = _mixto.GetComponent<Mixto>();

                    if(mixto.placed)
                    {
                        mixto.walking = false;
                        mixto.waiting = true;
                    }
                    else
                    {
                        if (!mixto.flying)
                        {
                            if (!mixto.walking)
                            {
                                if (!mixto.waiting) // Create a random new place to go to
                                {
                                    Vector3 new_destination = mixto.getNewDestination();

                                    mixto.destination = new_destination;
                                    mixto.walking = true;
                                }
                            }
                            else // All mixtos try to go to a new destination as instructed by above
                            {
                                // Unity's Vector3 == compares with a small tolerance, so this
                                // relies on the movement landing on or very near the destination.
                                if (_mixto.transform.position == mixto.destination) // We're on spot, wait for a while
                                {
                                    // getChance(15) decides whether to squeak; the integer
                                    // Random.Range(1, 4) excludes 4, so it chooses mip1 to mip3.
                                    if (SuperHelpers.getChance(15))
                                    {
                                        sound.play("sounds/mip" + Random.Range(1, 4), 1f);
                                    }

                                    mixto.walking = false;
                                    mixto.waiting = true;
                                    mixto.waiting_timer = Time.time;
                                    mixto.waiting_time = Random.Range(3f, 8f);

                                    _mixto.GetComponent<Animator>().SetBool("walking", false);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Restores the camera to the pose captured in Start and hides the dwi overlay, clearing
    /// anything DealWithIt left on screen if a round begins while its zoom is still under way.
    /// </summary>
    private void ResetCam()
    {
        Camera main_cam = GameObject.Find("camera_0").GetComponent<Camera>();
        main_cam.transform.position = original_cam_pos;
        main_cam.orthographicSize = original_cam_size;
        found_fx.transform.Find("dwi").gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the 1-based level and its reward, counts down from 5 to 1 in one-second steps, then
    /// hides itself and calls startGame. The reward equals reward_base times (level+1): with 10
    /// rounds, level 0 gives 100, and level 1 gives 200 + 200 = 400.
    /// </summary>
    private IEnumerator ShowPreScreen()
    {
        pre_screen.transform.Find("level").gameObject.GetComponent<Text>().text = (level+1)+"";

        int reward_base = max_rounds * (level+1) * 10;
        pre_screen.transform.Find("reward").gameObject.GetComponent<Text>().text = (reward_base + (reward_base * level))+"";
        active_reward = reward_base + (reward_base * level);

        if (GlobalManager.infinite_power)
        {
            pre_screen.transform.Find("whocares_txt").gameObject.SetActive(true);
        }
        else
        {
            pre_screen.transform.Find("whocares_txt").gameObject.SetActive(false);
        }

        pre_screen.SetActive(true);

        // WaitForSeconds uses scaled time, so pausing also freezes this countdown.
        int count = 5;
        while (count > 0)
        {
            pre_screen.transform.Find("CountDown").gameObject.GetComponent<Text>().text = string.Empty + count;
            count--;
            yield return new WaitForSeconds(1f);
        }
        pre_screen.SetActive(false);

        startGame();
    }

    /// <summary>
    /// Called after EndRound has already incremented level, so level here is the 1-based number of
    /// the finished level. The formula uses level and level-1 to reproduce the reward ShowPreScreen
    /// showed for it: finishing level 0 with 10 rounds gives base 100 and reward 100.
    /// </summary>
    private void ShowCompleteScreen()
    {
        complete_screen.transform.Find("level").gameObject.GetComponent<Text>().text = (level) + "";

        // Formats total_time as mm:ss; e.g. 125.7 seconds gives 02:05.
        string minutes = Mathf.Floor(total_time / 60).ToString("00");
        string seconds = Mathf.Floor(total_time % 60).ToString("00");
        complete_screen.transform.Find("time").gameObject.GetComponent<Text>().text = minutes + ":" + seconds;
        
        int reward_base = max_rounds * (level) * 10;
        complete_screen.transform.Find("reward").gameObject.GetComponent<Text>().text = (reward_base + (reward_base * (level-1))) + "";
        
        complete_screen.SetActive(true);
    }

    private void waitForCountdown()
    {
        startCountDown();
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
    /// Slides the pause icon up, then grows both bars, then pauses. Each frame sets y to 201 -
    /// 200/(y+1): from 0 it goes to 1, then 101, then about 199, then just over 200, so the slide
    /// takes a handful of frames. The bars then grow 2.5 units per frame from 0 to 60, about 24
    /// frames, before togglePause runs. Clearing pause_flip, here or in animatePauseIconDown, ends
    /// the loop.
    /// </summary>
    private IEnumerator animatePauseIconUp()
    {
        pause_flip = true;
        GameObject icon = main_ui.transform.Find("PauseIcon").gameObject;
        GameObject bar_1 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_1").gameObject;
        GameObject bar_2 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_2").gameObject;

        while (pause_flip)
        {
            if(icon.GetComponent<RectTransform>().anchoredPosition.y < 200)
            {
                icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(icon.GetComponent<RectTransform>().anchoredPosition.x, 201-(1/(icon.GetComponent<RectTransform>().anchoredPosition.y + 1) * 200));
            }
            else
            {
                if(bar_1.GetComponent<RectTransform>().sizeDelta.y < 60)
                {
                    bar_1.GetComponent<RectTransform>().sizeDelta = new Vector2(18, bar_1.GetComponent<RectTransform>().sizeDelta.y + 2.5f);
                    bar_2.GetComponent<RectTransform>().sizeDelta = new Vector2(18, bar_2.GetComponent<RectTransform>().sizeDelta.y + 2.5f);
                }
                else
                {
                    // Cleared before togglePause so the loop exits after this frame instead of
                    // toggling again.
                    pause_flip = false;

                    // pause after animation
                    togglePause();
                }
            }
            yield return null;
        }
    }
    /// <summary>
    /// Clearing pause_flip stops a running animatePauseIconUp at its next loop check, so calling
    /// this before the bars fill cancels the pending pause. The bars snap to zero, and the icon's y
    /// halves each frame (100, 50, 25 and so on) toward 0. The loop leaves only when y is negative
    /// or pause_flip is set again.
    /// </summary>
    private IEnumerator animatePauseIconDown()
    {
        pause_flip = false;
        GameObject icon = main_ui.transform.Find("PauseIcon").gameObject;
        GameObject bar_1 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_1").gameObject;
        GameObject bar_2 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_2").gameObject;

        // Reset without animation
        bar_1.GetComponent<RectTransform>().sizeDelta = new Vector2(18, 0);
        bar_2.GetComponent<RectTransform>().sizeDelta = new Vector2(18, 0);

        while(!pause_flip)
        {
            if (icon.GetComponent<RectTransform>().anchoredPosition.y >= 0)
            {
                icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(icon.GetComponent<RectTransform>().anchoredPosition.x, icon.GetComponent<RectTransform>().anchoredPosition.y/2);
            }
            else
            {
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Pauses or resumes depending on exit_screen, which is the overlay pause() shows; nothing
    /// toggles while pause_screen is active. Either way, the icon and bars then return to rest,
    /// undoing any partial animation.
    /// </summary>
    private void togglePause()
    {
        if (!pause_screen.activeSelf)
        {
            if (exit_screen.activeSelf)
            {
                unPause();
            }
            else
            {
                pause();
            }
        }

        GameObject icon = main_ui.transform.Find("PauseIcon").gameObject;
        GameObject bar_1 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_1").gameObject;
        GameObject bar_2 = main_ui.transform.Find("PauseIcon").Find("BarColor").Find("bar_2").gameObject;

        // Reset without animation
        icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        bar_1.GetComponent<RectTransform>().sizeDelta = new Vector2(18, 0);
        bar_2.GetComponent<RectTransform>().sizeDelta = new Vector2(18, 0);
    }

    public void quitGame()
    {
        // timeScale carries over across scene loads, so it is restored before returning to the
        // menu.
        Time.timeScale = 1f;
        Application.LoadLevel("menu");
    }

    public void resumeGame()
    {
        unPause();
    }

    /// <summary>
    /// Entry from the complete screen: hides it and replays the pre-screen for the level EndRound
    /// already advanced to.
    /// </summary>
    public void NextLevel()
    {
        complete_screen.SetActive(false);
        StartCoroutine(ShowPreScreen());
    }

    /// <summary>
    /// Pays active_reward, which was last set when the finished level started, then returns to the
    /// menu with normal time.
    /// </summary>
    public void Collect()
    {
        GlobalManager.Gimme(active_reward);
        Time.timeScale = 1f;
        Application.LoadLevel("menu");
    }

    public void rematch()
    {
        // Restores normal time so the reloaded scene is not left frozen by a pause.
        Time.timeScale = 1f;

        level = 0;
        round = 0;

        Application.LoadLevel("game_2");
    }

    public void startGame()
    {
        // Builds one round: picks a challenge, reads the requisites row for the current level,
        // spawns that many inactive mixtos and picks the hint panel. VerifyMixtos then adjusts the
        // layout and startCountDown shows the hint. The previous list is replaced here, while
        // EndRound destroys the old mixtos beforehand through ClearAllMixtos.
        ResetCam();

        // Hide if there are any lefovers from storms
        HideAllArrangeZones();

        current_challenge = SuperHelpers.GetRandomEnum<Challenge>();
        mixto_list = new ArrayList();
        // Define quantity of mixtos and time limit
        int mixto_q = 4;
        int shape_r = 2;
        int color_r = 2;
        int variable_rand = 0;

        int temp_color = 0;
        int temp_shape = 0;

        switch(current_challenge)
        {
            case Challenge.Arrange:
                variable_rand = Random.Range(0, 1);
                current_submode = variable_rand;
                if (variable_rand == 0) // Similar colors, different shapes to repeat
                {
                    // Arrange A: each mixto gets a random zone index below color_r, a random
                    // shape, and color_list[zone] for both colors; e.g. zone 1 gives both colors
                    // 3. Then one zone per color index is reset with id equal to that index and a
                    // limit of 999, against a limit of 1 in Arrange B.
                    mixto_q = challenge_requisites[CHALLENGE_ARRANGE_A_REQUISITES]._mixto_quantity[level];
                    shape_r = challenge_requisites[CHALLENGE_ARRANGE_A_REQUISITES]._shape_range[level];
                    color_r = challenge_requisites[CHALLENGE_ARRANGE_A_REQUISITES]._color_range[level];
                    time_limit = challenge_requisites[CHALLENGE_ARRANGE_A_REQUISITES]._time_limit[level];

                    for (uint i = 0; i < mixto_q; i++)
                    {
                        temp_color = Random.Range(0, color_r);
                        temp_shape = color_list[temp_color];
                        mixto_list.Add(SpawnMixto("mixto_" + i, temp_color, Random.Range(0, shape_r), temp_shape, temp_shape));
                    }
                    for(int z = 0; z < color_r; z++)
                    {
                        GameObject _zone = arrange_zones.transform.Find("arrange_" + current_submode).Find("level_" + level).Find("zone_" + z).gameObject;
                        _zone.GetComponent<ZoneScript>().id = z;
                        _zone.GetComponent<ZoneScript>().full = false;
                        _zone.GetComponent<ZoneScript>().limit = 999;
                    }
                }
                else if(variable_rand == 1)
                {
                    // Arrange B: the shape doubles as the zone id, and each mixto i gets its own
                    // zone_i with that id and a limit of 1, so the zone count equals mixto_q. The
                    // level's zone group must therefore hold at least mixto_q zones. Colors come
                    // from Random.Range(2, color_r) and Random.Range(0, color_r).
                    mixto_q = challenge_requisites[CHALLENGE_ARRANGE_B_REQUISITES]._mixto_quantity[level];
                    shape_r = challenge_requisites[CHALLENGE_ARRANGE_B_REQUISITES]._shape_range[level];
                    color_r = challenge_requisites[CHALLENGE_ARRANGE_B_REQUISITES]._color_range[level];
                    time_limit = challenge_requisites[CHALLENGE_ARRANGE_B_REQUISITES]._time_limit[level];

                    for (uint i = 0; i < mixto_q; i++)
                    {
                        temp_shape = Random.Range(0, shape_r);
                        temp_color = temp_shape;
                        mixto_list.Add(SpawnMixto("mixto_" + i, temp_shape, temp_color, Random.Range(2, color_r), Random.Range(0, color_r)));
                        GameObject _zone = arrange_zones.transform.Find("arrange_" + current_submode).Find("level_" + level).Find("zone_" + i).gameObject;
                        _zone.GetComponent<ZoneScript>().id = temp_shape;
                        _zone.GetComponent<ZoneScript>().full = false;
                        _zone.GetComponent<ZoneScript>().limit = 1;
                    }
                }

                // Only the chosen sub-variant and level become visible, since HideAllArrangeZones
                // has switched every group and level off.
                arrange_zones.transform.Find("arrange_" + variable_rand).gameObject.SetActive(true);
                arrange_zones.transform.Find("arrange_" + variable_rand).Find("level_" + level).gameObject.SetActive(true);
                mixto_show = mixto_show_objects[0];
                break;

            case Challenge.Find:

                // Find, Empty and Bombs all spawn the same way: zone 0, a shape below shape_r,
                // color_in from 2 to color_r-1 and color_out below color_r. With color_r 6, that
                // means color_in 2 to 5 and color_out 0 to 5. They differ only in the requisites
                // row and the hint panel.
                mixto_q = challenge_requisites[CHALLENGE_FIND_REQUISITES]._mixto_quantity[level];
                shape_r = challenge_requisites[CHALLENGE_FIND_REQUISITES]._shape_range[level];
                color_r = challenge_requisites[CHALLENGE_FIND_REQUISITES]._color_range[level]; // We don't want low numbers so we can do the dwi!
                time_limit = challenge_requisites[CHALLENGE_FIND_REQUISITES]._time_limit[level];

                for (uint i = 0; i < mixto_q; i++)
                {
                    mixto_list.Add(SpawnMixto("mixto_" + i, 0, Random.Range(0, shape_r), Random.Range(2, color_r), Random.Range(0, color_r)));
                }
                mixto_show = mixto_show_objects[2];
                break;

            case Challenge.Empty:

                mixto_q = challenge_requisites[CHALLENGE_EMPTY_REQUISITES]._mixto_quantity[level];
                shape_r = challenge_requisites[CHALLENGE_EMPTY_REQUISITES]._shape_range[level];
                color_r = challenge_requisites[CHALLENGE_EMPTY_REQUISITES]._color_range[level];
                time_limit = challenge_requisites[CHALLENGE_EMPTY_REQUISITES]._time_limit[level];

                for (uint i = 0; i < mixto_q; i++)
                {
                    mixto_list.Add(SpawnMixto("mixto_" + i, 0, Random.Range(0, shape_r), Random.Range(2, color_r), Random.Range(0, color_r)));
                }
                mixto_show = mixto_show_objects[1];
                break;

            case Challenge.Bombs:

                mixto_q = challenge_requisites[CHALLENGE_BOMBS_REQUISITES]._mixto_quantity[level];
                shape_r = challenge_requisites[CHALLENGE_BOMBS_REQUISITES]._shape_range[level];
                color_r = challenge_requisites[CHALLENGE_BOMBS_REQUISITES]._color_range[level];
                time_limit = challenge_requisites[CHALLENGE_BOMBS_REQUISITES]._time_limit[level];

                for (uint i = 0; i < mixto_q; i++)
                {
                    mixto_list.Add(SpawnMixto("mixto_" + i, 0, Random.Range(0, shape_r), Random.Range(2, color_r), Random.Range(0, color_r)));
                }
                mixto_show = mixto_show_objects[3];
                break;
        }
        // Runs before startCountDown, so the layout and the hint panel values are final before
        // anything is shown.
        VerifyMixtos();

        startCountDown();
    }

    /// <summary>
    /// Adjusts a freshly spawned round per challenge; Empty has no case and passes through
    /// unchanged.
    /// </summary>
    private void VerifyMixtos()
    {
        // Check if there's a bad combination and remove it
        switch(current_challenge) 
        {
            case Challenge.Arrange:
                // Moves any mixto that spawned inside a zone carrying its own zone id, resampling
                // the spawn point until it lies outside that zone's box, so no mixto starts
                // already in place. The zone count mirrors CheckInsideZones and OccupyZone: the
                // color range for sub-variant 0 and the mixto count for sub-variant 1.
                for (int i = 0; i < mixto_list.Count; i++)
                {
                    GameObject mixto = mixto_list[i] as GameObject;
                    int zones = 0;
                    if (current_submode == 0)
                    {
                        zones = challenge_requisites[CHALLENGE_ARRANGE_A_REQUISITES]._color_range[level];
                    }
                    else if (current_submode == 1)
                    {
                        zones = challenge_requisites[CHALLENGE_ARRANGE_B_REQUISITES]._mixto_quantity[level];
                    }
                    for (int j = 0; j < zones; j++)
                    {
                        GameObject _zone = arrange_zones.transform.Find("arrange_" + current_submode).Find("level_" + level).Find("zone_" + j).gameObject;
                        if(mixto.GetComponent<Mixto>().zone == _zone.GetComponent<ZoneScript>().id)
                        {
                            while (_zone.GetComponent<BoxCollider>().bounds.Contains(mixto.transform.position))
                            {
                                mixto.transform.position = RePositionMixto();
                            }
                        }
                    }
                }
                break;
            case Challenge.Find:
                // mixto_0 is the target. If any other mixto matches it on shape and both colors,
                // every other mixto receives mixto_0's traits through unRandomize and is
                // refreshed. The hint panel then shows mixto_0's traits and hat.
                bool different = true;
                GameObject m1 = mixto_list[0] as GameObject;
                for (int i = 1; i < mixto_list.Count; i++)
                {
                    GameObject m2 = mixto_list[i] as GameObject;
                    if (m1.GetComponent<Mixto>().shape == m2.GetComponent<Mixto>().shape &&
                        m1.GetComponent<Mixto>().color_in == m2.GetComponent<Mixto>().color_in &&
                        m1.GetComponent<Mixto>().color_out == m2.GetComponent<Mixto>().color_out)
                    {
                        different = false;
                    }
                }
                if (!different)
                {
                    for (int i = 1; i < mixto_list.Count; i++)
                    {
                        GameObject m2 = mixto_list[i] as GameObject;
                        m2.GetComponent<Mixto>().unRandomize(m1.GetComponent<Mixto>().shape, m1.GetComponent<Mixto>().face, m1.GetComponent<Mixto>().color_in, m1.GetComponent<Mixto>().color_out, 0);
                        m2.GetComponent<Mixto>().refresh();
                    }
                }
                mixto_show.transform.Find("ui_mixto").GetComponent<UiMixto>().applyValues(m1.GetComponent<Mixto>().shape, m1.GetComponent<Mixto>().face, m1.GetComponent<Mixto>().color_in, m1.GetComponent<Mixto>().color_out, m1.GetComponent<Mixto>().HatId());
                break;
            case Challenge.Bombs:
                // The first 4 to 6 mixtos (the integer Random.Range excludes 7) become explosive
                // and unplaced, and the rest count as placed from the start. Every Bombs level
                // spawns at least 15 mixtos, so those indices always exist.
                int mixto_bombs = Random.Range(4, 7);
                for (int i = 0; i < mixto_list.Count; i++)
                {
                    GameObject mixto = mixto_list[i] as GameObject;
                    if (i < mixto_bombs)
                    {
                        StartCoroutine(mixto.GetComponent<Mixto>().markAsExplosive());
                        mixto.GetComponent<Mixto>().placed = false;
                    }
                    else
                    {
                        mixto.GetComponent<Mixto>().placed = true;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Returns true when pos lies inside the box of any zone that is not full and whose id equals
    /// z, so a zone filled by OccupyZone stops matching. It relies on current_submode and level as
    /// set by the current Arrange round.
    /// </summary>
    public bool CheckInsideZones(int z, Vector3 pos)
    {
        int zones = 0;
        if (current_submode == 0)
        {
            zones = challenge_requisites[CHALLENGE_ARRANGE_A_REQUISITES]._color_range[level];
        }
        else if (current_submode == 1)
        {
            zones = challenge_requisites[CHALLENGE_ARRANGE_B_REQUISITES]._mixto_quantity[level];
        }

        for (int j = 0; j < zones; j++)
        {
            GameObject _zone = arrange_zones.transform.Find("arrange_" + current_submode).Find("level_" + level).Find("zone_" + j).gameObject;
            if(!_zone.GetComponent<ZoneScript>().full)
            {
                if (z == _zone.GetComponent<ZoneScript>().id)
                {
                    if (_zone.GetComponent<BoxCollider>().bounds.Contains(pos))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public void OccupyZone(int z, Vector3 pos)
    {
        // Marks as full every zone with id z whose box contains pos, without checking whether it
        // is already full; after that, CheckInsideZones skips the zone in either sub-variant.
        int zones = 0;

        if (current_submode == 0)
        {
            zones = challenge_requisites[CHALLENGE_ARRANGE_A_REQUISITES]._color_range[level];
        }
        else if (current_submode == 1)
        {
            zones = challenge_requisites[CHALLENGE_ARRANGE_B_REQUISITES]._mixto_quantity[level];
        }

        for (int j = 0; j < zones; j++)
        {
            GameObject _zone = arrange_zones.transform.Find("arrange_" + current_submode).Find("level_" + level).Find("zone_" + j).gameObject;
            if (z == _zone.GetComponent<ZoneScript>().id)
            {
                if (_zone.GetComponent<BoxCollider>().bounds.Contains(pos))
                {
                    _zone.GetComponent<ZoneScript>().full = true;
                }
            }
        }
    }

    // Mixto creation

    private GameObject SpawnMixto(string name, int zone, int shape, int color_in, int color_out)
    {
        GameObject new_mixto;
        // Samples x and z in -1 to 1, halves them and converts the point from Spawner_0's local
        // space to world space, then forces y to 3. Mixtos therefore appear within a square of
        // half-width 0.5 in the spawner's local space. Each one is created inactive and stays
        // hidden until showMixtos.
        Vector3 pos = new Vector3(Random.Range(-1f, 1f), 3, Random.Range(-1f, 1f));
        pos = GameObject.Find("Spawner_0").transform.TransformPoint(pos * 0.5f);
        pos = new Vector3(pos.x, 3, pos.z);

        new_mixto = Instantiate(ob_type, pos, Quaternion.identity) as GameObject;
        new_mixto.SetActive(false);

        new_mixto.name = name;

        // Variant 4 gives each mixto a random hat from 1 to the HatType count minus one, while
        // other variants keep hat 0. Variant 2 forces color_in to 0 for every challenge, including
        // the Arrange colors the caller chose.
        int hat = 0;
        if(GlobalManager.current_variant == 4)
        {
            System.Array values = System.Enum.GetValues(typeof(HatType));
            hat = Random.Range(1, values.Length);
        }
        else if(GlobalManager.current_variant == 2)
        {
            color_in = 0;
        }

        // The face is random in 0 to 3. The zone is set after applyValues, and it is what
        // VerifyMixtos and the zone checks compare with zone ids.
        new_mixto.GetComponent<Mixto>().applyValues(shape, Random.Range(0, 4), color_in, color_out, hat);
        new_mixto.GetComponent<Mixto>().zone = zone;

        return new_mixto;
    }

    private Vector3 RePositionMixto()
    {
        // Same sampling as SpawnMixto; VerifyMixtos uses it to retry a spawn point.
        Vector3 pos = new Vector3(Random.Range(-1f, 1f), 3, Random.Range(-1f, 1f));
        pos = GameObject.Find("Spawner_0").transform.TransformPoint(pos * 0.5f);
        pos = new Vector3(pos.x, 3, pos.z);

        return pos;
    }

    // GameLogic

    private void EndRound()
    {
        // Runs one second after correct through Invoke. Moves to the next round, or after the last
        // round resets round to 0 and either moves up a level or, after level max_levels-1, ends
        // the run. A level change raises music pitch by 0.1 per level, so level 3 plays at 1.3.
        // The complete screen then waits for NextLevel instead of starting a round.
        ClearAllMixtos();

        if (round + 1 < max_rounds)
        {
            round++;
            startGame();
        }
        else
        {
            round = 0;
            if(level + 1 < max_levels)
            {
                level++;
                sound.setMusicPitch(1f + 0.1f * level);
                ShowCompleteScreen();
            }
            else
            {
                EndGame();
            }
        }
    }

    private void ClearAllMixtos()
    {
        // Deactivates before Destroy because Destroy takes effect only at the end of the frame;
        // the list keeps these references until startGame replaces it.
        for (int i = 0; i < mixto_list.Count; i++)
        {
            GameObject mixto = mixto_list[i] as GameObject;
            mixto.SetActive(false);
            Destroy(mixto);
        }
    }

    // MAIN GAME CALLBACKS
    
    private void EndGame()
    {
        // Shows the final time and active_reward, which by now holds the reward of the last level.
        string minutes = Mathf.Floor(total_time / 60).ToString("00");
        string seconds = Mathf.Floor(total_time % 60).ToString("00");
        end_screen.transform.Find("time").gameObject.GetComponent<Text>().text =  minutes + ":" + seconds;
        end_screen.transform.Find("reward").gameObject.GetComponent<Text>().text = active_reward+"";

        end_screen.transform.Find("yourtime_txt").gameObject.SetActive(true);
        
        end_screen.SetActive(true);
    }

    // Challenge commands

    public void startSpawners()
    {
        // Asks Spawner_0 to Spawner_(n-1) to broadcast, one per networked player, so each of those
        // names must exist in the scene.
        for (int i = 0; i < NetworkManager.player_count; i++)
        {
            GameObject.Find("Spawner_" + i).GetComponent<SpawnerScript>().spawnBroadcast();
        }
    }

    private void HideAllArrangeZones()
    {
        // Turns off both arrange groups and all five level children of each, so a later SetActive
        // on one group and one level shows only that level's zones.
        arrange_zones.transform.Find("arrange_0").gameObject.SetActive(false);
        arrange_zones.transform.Find("arrange_1").gameObject.SetActive(false);
        arrange_zones.transform.Find("arrange_0").Find("level_0").gameObject.SetActive(false);
        arrange_zones.transform.Find("arrange_0").Find("level_1").gameObject.SetActive(false);
        arrange_zones.transform.Find("arrange_0").Find("level_2").gameObject.SetActive(false);
        arrange_zones.transform.Find("arrange_0").Find("level_3").gameObject.SetActive(false);
        arrange_zones.transform.Find("arrange_0").Find("level_4").gameObject.SetActive(false);
        arrange_zones.transform.Find("arrange_1").Find("level_0").gameObject.SetActive(false);
        arrange_zones.transform.Find("arrange_1").Find("level_1").gameObject.SetActive(false);
        arrange_zones.transform.Find("arrange_1").Find("level_2").gameObject.SetActive(false);
        arrange_zones.transform.Find("arrange_1").Find("level_3").gameObject.SetActive(false);
        arrange_zones.transform.Find("arrange_1").Find("level_4").gameObject.SetActive(false);
    }

    public void sendMixto(string id, Vector3 pos, int shape, int face, int color_in, int color_out, int g)
    {
        // RPCMode.AllBuffered runs receiveMixto on every peer, including the sender, and buffers
        // the call for peers that connect later.
        GetComponent<NetworkView>().RPC("receiveMixto", RPCMode.AllBuffered, id, pos, shape, face, color_in, color_out, g);
    }

    public void sendRefreshedMixto(int id, int shape, int face, int color_in, int color_out)
    {
        GetComponent<NetworkView>().RPC("receiveRefreshedMixto", RPCMode.AllBuffered, id, shape, face, color_in, color_out);
    }

    public void showMixtos()
    {
        // Called five seconds after startCountDown, this starts the live phase. game_on enables
        // Update's checks and refreshing false lets mixtos move. timeOut fires after time_limit
        // seconds, and refreshTimer ticks every second from the first second on; correct cancels
        // both.
        game_on = true;
        for (int i = 0; i < mixto_list.Count; i++)
        {
            GameObject mixto = mixto_list[i] as GameObject;
            mixto.SetActive(true);
        }
        mixto_show.SetActive(false);

        refreshing = false;

        Invoke("timeOut", time_limit);

        seconds_passed = 0;
        InvokeRepeating("refreshTimer", 1f, 1f);
    }


    public void hideMixtos()
    {
        for (int i = 0; i < mixto_list.Count; i++)
        {
            GameObject mixto = mixto_list[i] as GameObject;
            mixto.SetActive(false);
        }
    }

    public void takeLife()
    {
        // Breaks the rightmost remaining heart before decrementing (at 3 lives it plays on
        // go_lives[2]) and does nothing at zero lives. When the last life goes, the dead screen
        // shows level, meaning the number of completed levels, and the time only if at least one
        // level was completed.
        if(lives > 0)
        {
            go_lives[lives-1].GetComponent<Animator>().Play("heartbreak");
            
            lives--;

            if (GlobalManager.extras[0])
            {
                GameObject.Find("FragileScreens").GetComponent<ExtraController>().Activate(0);
            }
           
            if (lives == 0)
            {
                if (level > 0)
                {
                    dead_screen.transform.Find("level").gameObject.GetComponent<Text>().text = (level) + "";

                    string minutes = Mathf.Floor(total_time / 60).ToString("00");
                    string seconds = Mathf.Floor(total_time % 60).ToString("00");
                    dead_screen.transform.Find("time").gameObject.GetComponent<Text>().text = minutes + ":" + seconds;

                    dead_screen.transform.Find("yourtime_txt").gameObject.SetActive(true);
                    dead_screen.transform.Find("lastlevel_txt").gameObject.SetActive(true);
                }
                else
                {
                    dead_screen.transform.Find("yourtime_txt").gameObject.SetActive(false);
                    dead_screen.transform.Find("lastlevel_txt").gameObject.SetActive(false);
                }
                
                dead_screen.SetActive(true);
            }
        }        
    }

    public void throwBomb()
    {
        // Needs a bomb, a live round, no active smoke, items not blocked and more than bomb_wait
        // seconds since the last use. With 3 bombs, one throw leaves 2 and hides go_bombs[2], then
        // blockBombs starts cooldowns on icons 0 and 1.
        if(bombs > 0 && game_on && !smoke_on)
        {
            if (!GlobalManager.items_blocked && Time.time - bomb_timer > bomb_wait)
            {
                bomb_timer = Time.time;
                bombs--;
                go_bombs[bombs].SetActive(false);
                blockBombs();
            }
        }
    }
    private void blockBombs()
    {
        // Starts a bomb_wait cooldown on each remaining icon, from go_bombs[bombs-1] down to
        // go_bombs[0]. It also sets the global items_blocked flag that throwBomb checks; this
        // class never clears it. refreshTimer calls this too, when five seconds remain.
        for (int i = bombs; i >= 1; i--)
        {
            go_bombs[i - 1].GetComponent<ItemController>().startCooldown(bomb_wait);
        }
        GlobalManager.items_blocked = true;
    }

    public void addBomb()
    {
        // Caps bombs at 3 and shows the icon at the old count before incrementing, so icon indices
        // follow the count.
        if (bombs < 3)
        {
            go_bombs[bombs].SetActive(true);
            bombs++;
        }
    }
    
    public void clearSmoke()
    {
        smoke_on = false;
    }

    private void refreshTimer()
    {
        // Counts seconds since showMixtos and shows what remains of the truncated limit. With
        // time_limit 10, the fifth call shows 5, blocks bombs and, on the network server, plays
        // ding_5, then ding_4 to ding_1 follow. Once the remainder goes negative the text stops
        // changing, but the repeat keeps running until it is cancelled.
        int time = (int)time_limit;
        seconds_passed++;

		if (time - seconds_passed >= 0) 
		{
            timer.GetComponent<Text>().text = string.Empty + (time - seconds_passed);

            if (time - seconds_passed == 5)
            {
                blockBombs();
            }
            
            if (Network.isServer)
            {
                if (time - seconds_passed == 5)
                {
                    sound.play("sounds/ding_5", 0.08f);
                }
                if (time - seconds_passed == 4)
                {
                    sound.play("sounds/ding_4", 0.08f);
                }
                if (time - seconds_passed == 3)
                {
                    sound.play("sounds/ding_3", 0.08f);
                }
                if (time - seconds_passed == 2)
                {
                    sound.play("sounds/ding_2", 0.08f);
                }
                if (time - seconds_passed == 1)
                {
                    sound.play("sounds/ding_1", 0.08f);
                }
            }
        }
    }

    public void timeOut()
    {
        // Invoked time_limit seconds after showMixtos. Bombs resolves through the Boom coroutine,
        // and Empty succeeds only if every mixto is flying at this moment. Any other challenge,
        // and an unfinished Empty, counts as a failure: both cameras shake, the localized time_up
        // text appears and a life is lost. For Find and Arrange, success has to come through
        // correct before this fires, since correct cancels this invoke.
        game_on = false;

        if(current_challenge == Challenge.Bombs)
        {
            StartCoroutine(Boom());
        }
        else if(current_challenge == Challenge.Empty)
        {
            bool completed_fly = true;
            for (int i = 0; i < mixto_list.Count; i++)
            {
                GameObject mixto = mixto_list[i] as GameObject;
                if(!mixto.GetComponent<Mixto>().flying)
                {
                    completed_fly = false;
                }
            }
            if(completed_fly)
            {
                correct();
            }
            else
            {
                StartCoroutine(SuperHelpers.ShakeCam(GameObject.Find("camera_0"), 0.5f, 0.01f));
                StartCoroutine(SuperHelpers.ShakeCam(GameObject.Find("bg_camera"), 0.5f, 0.01f));
                
                select_msg.GetComponent<Text>().text = lm.GetTextValue("time_up");
                select_msg.SetActive(true);

                takeLife();
            }
        }
        else
        {
            StartCoroutine(SuperHelpers.ShakeCam(GameObject.Find("camera_0"), 0.5f, 0.01f));
            StartCoroutine(SuperHelpers.ShakeCam(GameObject.Find("bg_camera"), 0.5f, 0.01f));

            select_msg.GetComponent<Text>().text = lm.GetTextValue("time_up");
            select_msg.SetActive(true);

            takeLife();
        }
    }

    private IEnumerator Boom()
    {
        // Handles the explosive mixtos that are neither placed nor flying, one at a time. Each
        // explodes on getChance(75), or getChance(60) with extras[1], costing a life and leaving
        // an explosion, a decal chosen by variant and camera shake; otherwise it fizzles. An
        // explosion waits 0.25 s and a fizzle 0.5 s before the next mixto.
        int boom_count = 0;
        int fsss_count = 0;

        for (int i = 0; i < mixto_list.Count; i++)
        {
            GameObject mixto = mixto_list[i] as GameObject;

            if(mixto.GetComponent<Mixto>().explosive && !mixto.GetComponent<Mixto>().placed && !mixto.GetComponent<Mixto>().flying)
            {
                int chance = 75;
                if (GlobalManager.extras[1])
                {
                    chance = 60;
                }

                if (SuperHelpers.getChance(chance))
                {
                    takeLife();

                    boom_count++;

                    GameObject explo = Resources.Load<GameObject>("fx/Boom");
                    Instantiate(explo, new Vector3(mixto.transform.position.x, 4, mixto.transform.position.z), explo.transform.rotation);

                    string s_decal = "fx/blast_decal";
                    if (GlobalManager.current_variant == 2)
                    {
                        s_decal = "fx/shit_decal";
                    }
                    GameObject decal = Resources.Load<GameObject>(s_decal);
                    Instantiate(decal, new Vector3(mixto.transform.position.x, 0.1f, mixto.transform.position.z), decal.transform.rotation);

                    sound.play("sounds/boom", 1f);

                    mixto.GetComponent<Mixto>().markAsExploded();
                    
                    StartCoroutine(SuperHelpers.ShakeCam(GameObject.Find("camera_0"), 0.25f, 0.01f));
                    StartCoroutine(SuperHelpers.ShakeCam(GameObject.Find("bg_camera"), 0.25f, 0.01f));

                    yield return new WaitForSeconds(0.25f);
                }
                else
                {
                    fsss_count++;

                    GameObject fsss = Resources.Load<GameObject>("fx/Fsss");
                    Instantiate(fsss, new Vector3(mixto.transform.position.x, 4, mixto.transform.position.z), fsss.transform.rotation);
                    
                    sound.play("sounds/fsss", 1f);

                    if (GlobalManager.extras[1])
                    {
                        // With extras[1], each fizzle also runs the DealWithIt zoom on that mixto,
                        // found by its name.
                        StartCoroutine(DealWithIt(mixto.GetComponent<Mixto>().name));
                    }
                    
                    yield return new WaitForSeconds(0.5f);
                }
            }
        }

        // At zero lives takeLife has already shown the dead screen, so no win is registered.
        // Otherwise the round counts as won even after explosions, and a round with fizzles but no
        // explosions unlocks extra 1.
        if(lives > 0)
        {
            if(boom_count == 0 && fsss_count > 0)
            {
                GlobalManager.Unlock("extra", 1);
            }
            correct();
        }
    }

    public void correct()
    {
        // gotcha is raised and lowered within this one call, so what keeps the win from firing
        // twice is game_on turning false, which halts Update's all-placed check. For Find with
        // extras[1], it zooms on mixto_0, the target.
        if (!gotcha)
        {
            gotcha = true;
            sound.play("sounds/good", 0.4f);
            found_fx.SetActive(true);
            if(current_challenge == Challenge.Find && GlobalManager.extras[1])
            {
                StartCoroutine(DealWithIt("mixto_0"));
            }
            // The one-second delay leaves the mixtos and found_fx on screen before EndRound
            // destroys them.
            Invoke("EndRound", 1f);
            refreshed_mixtos = 0;
            refreshing = true;
            game_on = false;
            gotcha = false;

            CancelInvoke("timeOut");
            CancelInvoke("refreshTimer");
        }
    }

    public void incorrect()
    {
        // Feedback only: a random squeak and the localized no text; it neither costs a life nor
        // ends the round.
        sound.play("sounds/mip" + Random.Range(1, 4), 1f);

        select_msg.GetComponent<Text>().text =  lm.GetTextValue("no");
        select_msg.SetActive(true);
    }

    private IEnumerator DealWithIt(string name)
    {
        // Zooms camera_0 onto the named mixto for one second, then snaps back to the pose it
        // started from. The target sits at the mixto's x, at height 30 and 20 units behind its z,
        // with orthographic size 9.
        float elapsed_time = 0f;

        Camera current_cam = GameObject.Find("camera_0").GetComponent<Camera>();

        Vector3 current_cam_pos = current_cam.transform.position;
        float current_cam_size = current_cam.orthographicSize;

        GameObject focused_mixto = GameObject.Find(name);

        while (elapsed_time < 1f)
        {
            elapsed_time += Time.deltaTime;

            // t reaches 1 at 0.4 s, and Lerp clamps larger values, so the move finishes at 0.4 s
            // and holds. At 0.2 s, t is 0.5 and the easing also gives 0.5.
            float t = elapsed_time / 0.4f;
            // 6t^5-15t^4+10t^3
            t = t * t * t * (t * (6f * t - 15f) + 10f);

            current_cam.transform.position = Vector3.Lerp(current_cam_pos, new Vector3(focused_mixto.transform.position.x, 30, -30+focused_mixto.transform.position.z+10), t);
            current_cam.orthographicSize = Mathf.Lerp(current_cam_size, 9f, t);

            if(elapsed_time > 0.2f)
            {
                // From 0.2 s on, the dwi overlay and the mixto's extra_1 child appear, and its dwi
                // child slides down 0.25 local units per frame until its y is no longer above 0.
                found_fx.transform.Find("dwi").gameObject.SetActive(true);

                focused_mixto.transform.Find("extra_1").gameObject.SetActive(true);

                Transform dwi_t = focused_mixto.transform.Find("extra_1").Find("dwi");
                if (dwi_t.localPosition.y > 0)
                {
                    dwi_t.localPosition = new Vector3(dwi_t.localPosition.x, dwi_t.localPosition.y - 0.25f, dwi_t.localPosition.z);
                }
            }
            yield return null;
        }
        current_cam.transform.position = current_cam_pos;
        current_cam.orthographicSize = current_cam_size;
        found_fx.transform.Find("dwi").gameObject.SetActive(false);
    }

    public void refreshMixtos()
    {
        // Sends a new look for every mixto over RPC. The mixto at fugitive_id gets
        // fugitive_combination exactly, and every other one gets a fresh Remixto given the
        // fugitive's traits through unRandomize. Each update is tied to its mixto by index i,
        // which relies on the same mixto_list order on every peer.
        for (int i = 0; i < mixto_list.Count; i++)
        {
            Remixto main = fugitive_combination;
            if (i == fugitive_id)
            {
                sendRefreshedMixto(i, main.shape, main.face, main.color_in, main.color_out);
            }
            else
            {
                Remixto random_combination = new Remixto();
                random_combination.unRandomize(main.shape, main.face, main.color_in, main.color_out);

                sendRefreshedMixto(i, random_combination.shape, random_combination.face, random_combination.color_in, random_combination.color_out);
            }
        }
    }

    public void hideDeadScreen()
    {
        dead_screen.SetActive(false);
    }

    public void displayScores()
    {

    }

    private void relocateMixtos()
    {
        // Walks the list, assigning spawners in blocks of mixto_amount: with 15, indices 0 to 14
        // map to Spawner_0 and 15 to 29 map to Spawner_1. Each index therefore needs its Spawner_N
        // in the scene.
        int group = 0;
        int counter = 0;
        for (int i = 0; i < mixto_list.Count; i++)
        {
            Vector3 pos = new Vector3(Random.Range(-1f, 1f), 3, Random.Range(-1f, 1f));
            pos = GameObject.Find("Spawner_" + group).transform.TransformPoint(pos * 0.5f);

            counter++;
            if (counter == mixto_amount)
            {
                group++;
                counter = 0;
            }
        }
    }

    public IEnumerator displayEndScreen(int id)
    {
        yield return new WaitForSeconds(1f);
    }

    public void showEndButtons()
    {
        // Reveals the exit and rematch buttons on the end screen, with a pop sound.
        sound.pop();
        end_screen.transform.Find("ExitButton").gameObject.SetActive(true);
        end_screen.transform.Find("RematchButton").gameObject.SetActive(true);

    }


    // REMOTE

    // Places a Mixto in its right place
    [RPC]
    public void applyMixtoRelocation(int id, Vector3 pos, int group)
    {
        // Snaps mixto id to pos and leaves it waiting and grounded, with its destination equal to
        // its new position. Scale returns to unit size but keeps the sign of x, so a mirrored
        // mixto stays mirrored: an x scale of -1.3 becomes (-1, 1, 1).
        GameObject mixto = mixto_list[id] as GameObject;
        mixto.GetComponent<Mixto>().group = group;
        mixto.GetComponent<Mixto>().destination = pos;
        // Simple displacement.
            
        mixto.GetComponent<Mixto>().walking = false;
        mixto.GetComponent<Mixto>().waiting = true;
        mixto.GetComponent<Mixto>().flying = false;

        mixto.transform.position = pos;

        if (mixto.transform.localScale.x < 0)
        {
            mixto.transform.localScale = new Vector3(-1f, 1f, 1f);
        }
        else
        {
            mixto.transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Aborts the running round and starts another. It stops movement and the live checks, hides
    /// the mixtos, cancels the timer invokes (fugitiveReminder included) and calls startGame, which
    /// replaces mixto_list.
    /// </summary>
    [RPC]
    public void reset()
    {
        refreshed_mixtos = 0;
        refreshing = true;
        game_on = false;
        gotcha = false;
        hideMixtos();
        CancelInvoke("timeOut");
        CancelInvoke("fugitiveReminder");
        CancelInvoke("refreshTimer");
        relocateMixtos();
        startGame();
    }

    /// <summary>
    /// Shows the hint panel, restores one heart per remaining life and prints the limit truncated
    /// to whole seconds. showMixtos follows after five seconds, so the hint stays up that long. In
    /// Bombs, the hint mixto also shows the explosive marking.
    /// </summary>
    [RPC]
    public void startCountDown()
    {
        sound.pop();
        mixto_show.SetActive(true);
        for (int i = 0; i < lives; i++)
        {
            go_lives[i].SetActive(true);
            go_lives[i].GetComponent<Animator>().Play("default");
        }
        timer.GetComponent<Text>().text = string.Empty + (int)time_limit;

        Invoke("showMixtos", 5f);

        if (current_challenge == Challenge.Bombs)
        {
            StartCoroutine( mixto_show.transform.Find("ui_mixto").GetComponent<UiMixto>().markAsExplosive() );
        }
    }

    [RPC]
    public void killPlayer(int id)
    {
    }

    /// <summary>
    /// Puts mixto id into waiting with the given timer values and snaps it onto its destination,
    /// the same state a local arrival sets in Update.
    /// </summary>
    [RPC]
    private void setNewWait(int id, float waiting_timer, float waiting_time)
    {
        GameObject mixto = mixto_list[id] as GameObject;

        mixto.GetComponent<Mixto>().walking = false;
        mixto.GetComponent<Mixto>().waiting = true;
        mixto.GetComponent<Mixto>().waiting_timer = waiting_timer;
        mixto.GetComponent<Mixto>().waiting_time = waiting_time;
        mixto.transform.position = mixto.GetComponent<Mixto>().destination;
    }

    // MAIN MENU COMMANDS

    [RPC]
    public void pause()
    {
        // timeScale 0 freezes deltaTime, WaitForSeconds and Invoke timers, so total_time, the
        // countdowns and timeOut all stop together; the exit screen serves as the pause overlay.
        Time.timeScale = 0f;
        exit_screen.SetActive(true);
    }

    [RPC]
    public void unPause()
    {
        Time.timeScale = 1f;
        exit_screen.SetActive(false);
    }

    /// <summary>
    /// Full restart: three lives and three bombs with all icons shown, all four player statuses set
    /// to 1, zeroed scores. reset then starts a round, and the end and dead screens are hidden.
    /// </summary>
    [RPC]
    public void newGame()
    {
        // CLEAN
        lives = 3;
        bombs = 3;
        go_lives[0].SetActive(true);
        go_lives[1].SetActive(true);
        go_lives[2].SetActive(true);
        go_bombs[0].SetActive(true);
        go_bombs[1].SetActive(true);
        go_bombs[2].SetActive(true);

        players_status = new int[4] { 1, 1, 1, 1 };
        scores = new int[4];
        reset();

        end_screen.SetActive(false);
        dead_screen.SetActive(false);
    }

    [RPC]
    public void goToMenu()
    {
        Time.timeScale = 1f;
        Application.LoadLevel("menu");
    }
}
