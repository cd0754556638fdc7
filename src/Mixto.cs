/*
 * Runs one draggable character in a Unity scene: touch or mouse input picks it up, drags it,
 * throws it, drops it or selects it. It also walks it around its spawner area and builds its look
 * from shape, face, colour and hat values. Update reads smoke_on and game_on from whichever
 * controller matches GlobalManager.current_mode. It then routes input through touchMe, holdMe,
 * dragMe and releaseMe. A throw ends in swipeMe, where the flyMe coroutine either sends a
 * networked landing RPC or lands the character again locally through beginLanding and landMe.
 * applyValues must run before refresh, because it loads the sprite arrays and colours that refresh
 * indexes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SmartLocalization;

public class Mixto : MonoBehaviour
{

	/// <summary>
	/// Throw directions. Down never flies: swipeMe turns it into a plain drop. The others map to
	/// exit points around the spawner in flyMe and to entry points in beginLanding.
	/// </summary>
	enum SwipeDirection
	{
		Up,
		Down,
		Left,
		Right,
		TopRight,
		TopLeft
	}

	public int shape;
	public int face;
	public int color_in;
	public int color_out;
	public HatType hat;
	public float speed = 2f;
	public bool walking;
	public bool waiting = true;
	public float waiting_time = 1f;
	/// <summary>
	/// Time.time when the current wait began; Update ends the wait once waiting_time has passed
	/// since this moment.
	/// </summary>
	public float waiting_timer;
	public bool detail;
	public bool explosive;
	public bool exploded;
	public Color[] colors;
	Sprite[] sprites;
	Sprite[] face_sprites;
	public Vector3 destination;
	public bool facing_right;

	/// <summary>
	/// Minimum flick distance, in centimetres, measured between the release point and the pre-last
	/// drag sample. Start replaces this default with a value scaled from the screen width.
	/// </summary>
	float swipe_sensitivity = 0.75f;
	/// <summary>
	/// Largest movement in screen pixels, between the last drag sample and the release point, that
	/// still counts as a tap for selection.
	/// </summary>
	float select_sensitivity = 2.0f;
	public bool handling;
	public bool dragging;
	public bool flying;
	/// <summary>
	/// Per-pointer drag samples. The mouse uses slot 0 and touches use their fingerId as the index.
	/// The pre-last array holds the sample before the last one, so a release can measure the flick
	/// over two frames.
	/// </summary>
	Vector2[] swipe_last_position;
	Vector2[] swipe_pre_last_position;
	/// <summary>
	/// A drop also counts as a selection if it comes within this many seconds of the touch, or if
	/// the character moved less than traverse_distance_limit units since the touch.
	/// </summary>
	float traverse_time_limit = 0.08f;
	float traverse_distance_limit = 1.2f;
	Vector3 traverse_start_pos;
	float traverse_start_time;
	float hold_timer;
	/// <summary>
	/// Seconds a press must last before holdMe switches from handling to dragging.
	/// </summary>
	float hold_time = 0.035f;
	/// <summary>
	/// fingerId of the touch holding this character. -1 means mouse or no holder, and it is reset
	/// to -1 whenever a drag ends.
	/// </summary>
	int holding_finger = -1;
	/// <summary>
	/// Index of the spawner this character belongs to. It is used to find "Spawner_" + group for
	/// walking, dropping and flight paths.
	/// </summary>
	public int group;
	public int zone;
	public bool placed;

	GameObject game_controller;
	SoundManager sound;

	void Start ()
	{
		waiting_timer = Time.time;
		waiting_time = 0.2f;
		// Screen width converted to centimetres, then multiplied by a fixed factor, so the flick
		// threshold grows with physical screen size.
		swipe_sensitivity = (Screen.width / SuperHelpers.ScreenPixelsPerCm) * 0.120967741935484f;
		swipe_last_position = new Vector2[] {
			new Vector2 (0, 0),
			new Vector2 (0, 0),
			new Vector2 (0, 0),
			new Vector2 (0, 0),
			new Vector2 (0, 0)
		};
		swipe_pre_last_position = new Vector2[] {
			new Vector2 (0, 0),
			new Vector2 (0, 0),
			new Vector2 (0, 0),
			new Vector2 (0, 0),
			new Vector2 (0, 0)
		};
		
		game_controller = GameObject.Find ("GameMode");
		sound = GameObject.Find ("GameManager").GetComponent<SoundManager>();

		// Variants 1 and 3 swap in a different animator controller. The explosive flag has to be
		// set again afterwards so the new controller shows it. Variant 3 also slows walking from 2
		// to 1.5 units per second.
		if (GlobalManager.current_variant == 1) {
			Animator anim = gameObject.GetComponent<Animator> ();
			anim.runtimeAnimatorController = Resources.Load ("anim/mixto_dancing") as RuntimeAnimatorController;
			if (explosive) {
				GetComponent<Animator> ().SetBool ("explosive", true);
			}
		} else if (GlobalManager.current_variant == 3) {
			Animator anim = gameObject.GetComponent<Animator> ();
			anim.runtimeAnimatorController = Resources.Load ("anim/mixto_zombie") as RuntimeAnimatorController;
			if (explosive) {
				GetComponent<Animator> ().SetBool ("explosive", true);
			}
			speed = 1.5f;
		}
	}

	void LateUpdate ()
	{
		if (exploded) {
			applyValues (shape, face, 6, 1, 0);
		}
	}

	
	void Update ()
	{

		// Both flags stay false if the mode is not 0, 1 or 2, so all input below is ignored in
		// that case.
		bool smoke_on = false;
		bool game_on = false;
		if (GlobalManager.current_mode == 0) {
			smoke_on = game_controller.GetComponent<FugitiveController> ().smoke_on;
			game_on = game_controller.GetComponent<FugitiveController> ().game_on;
		} else if (GlobalManager.current_mode == 1) {
			smoke_on = game_controller.GetComponent<BoomController> ().smoke_on;
			game_on = game_controller.GetComponent<BoomController> ().game_on;
		} else if (GlobalManager.current_mode == 2) {
			smoke_on = game_controller.GetComponent<SoloChallenge> ().smoke_on;
			game_on = game_controller.GetComponent<SoloChallenge> ().game_on;
		}

		// Characters flagged as detail never take input or walk. Flying ones only get the pickup
		// check further down.
		if (!detail && !flying) {
			
			// Swipe off if there's some smoke keT
			if (smoke_on || !game_on) {
				handling = false;
				dragging = false;
				autoDropMe ();
			}

			//Check if it's in a place for solo mode
			if (GlobalManager.current_mode == 2 && game_controller.GetComponent<SoloChallenge>().current_challenge == SoloChallenge.Challenge.Arrange && !handling) {
				if(game_controller.GetComponent<SoloChallenge>().CheckInsideZones(zone, transform.position)){
					placed = true;
					if(game_controller.GetComponent<SoloChallenge>().current_submode == SoloChallenge.SubMode.Fill){
						game_controller.GetComponent<SoloChallenge>().OccupyZone(zone, transform.position);
						return;
					}
				} else {
					placed = false;
				}
			}

			// Touch input has priority. The mouse is read only when no touches exist, so both
			// paths share the same touch, hold and release handlers.
			if (Input.touchCount > 0) {
				
				for (int i=0; i<Input.touchCount; i++) {
					if (Input.GetTouch (i).phase == TouchPhase.Began) {
				
						if (!smoke_on && game_on) {
							touchMe (Input.GetTouch (i).fingerId);
						}
					} else if (Input.GetTouch (i).phase == TouchPhase.Ended || Input.GetTouch (i).phase == TouchPhase.Canceled) {
						
						if (!smoke_on && game_on) {
							// Only the finger that picked the character up can release it; other
							// fingers ending touches are ignored.
							if (Input.GetTouch (i).fingerId == holding_finger) {
								releaseMe (Input.GetTouch (i).fingerId);
							}
						}
					} else if (Input.GetTouch (i).phase == TouchPhase.Moved) {
				
						if (!smoke_on && game_on) {
							holdMe ();
						}
					}
				}
		
			} else {
		
				if (Input.GetMouseButtonDown (0)) {

					if (!smoke_on && game_on) {
						touchMe ();
					}
			
				} else if (Input.GetMouseButtonUp (0)) {
			
					if (!smoke_on && game_on) {
						releaseMe ();
					}
				}
		
				// GetMouseButton is true on the press frame too, so holdMe runs in the same frame
				// as touchMe. Dragging still starts only after hold_time has passed.
				if (Input.GetMouseButton (0)) {
		
					if (!smoke_on && game_on) {
						holdMe ();
					}
				}
			}


			//If dragging feet don't touch ground
			if (dragging) { 
			

				if (!smoke_on && game_on) { 
					dragMe ();
				}

			
			} else {
		
				//Check if it's waiting to set walk
				if (waiting) {
					if (gameObject.activeSelf) {
						GetComponent<Animator> ().SetBool ("walking", false);
					}
					// Example: with waiting_time 0.2 set in Start, walking can resume 0.2 s after
					// the drop that set waiting.
					if (Time.time - waiting_timer > waiting_time) {
						waiting = false;
					}
				}

				//Check if it's walking
				if (walking && (transform.position != destination)) {
					if (gameObject.activeSelf) {
						GetComponent<Animator> ().SetBool ("walking", true);
					}
					if (destination.x > transform.position.x && isFacingLeft ()) {
						faceRight ();
					} else if (destination.x < transform.position.x && !isFacingLeft ()) {
						faceLeft ();
					}


					transform.position = Vector3.MoveTowards (transform.position, destination, Time.deltaTime * speed);
				}

			}
		} else if (flying) {
			

			// A flying character can be caught again only while it is still below height 3;
			// touchMe clears flying on a hit.
			if (transform.position.y < 3f) {
			
				if (Input.touchCount > 0) {
				
					for (int i=0; i<Input.touchCount; i++) {
					
						if (Input.GetTouch (i).phase == TouchPhase.Began) {
					
							if (!smoke_on && game_on) {
								touchMe (Input.GetTouch (i).fingerId);
							}
						}
					}
			
				} else {
			
					if (Input.GetMouseButtonDown (0)) {

						if (!smoke_on && game_on) {
							touchMe ();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Casts a ray from the pointer and claims the character only if the hit collider's GameObject
	/// has the same name as this one. So names must be unique among pickable objects. The touch
	/// time and position are recorded here for the selection test in releaseMe.
	/// </summary>
	void touchMe (int finger = -1)
	{		
		Vector3 touch_pos;
		if (finger == -1) {
			touch_pos = Input.mousePosition;
		} else {
			// Finds the current touch with this fingerId. Its screen position becomes the ray
			// origin.
			touch_pos = System.Array.Find (Input.touches, t => t.fingerId == finger).position;
		}
		
		// Check if who it's touching, set the touched object as his mixto
		Ray ray = Camera.main.ScreenPointToRay (touch_pos);
		RaycastHit hit;
	
		if (Physics.Raycast (ray, out hit, Mathf.Infinity)) {
			if (hit.collider.gameObject.name == name) {
				handling = true;
				hold_timer = Time.time;
				holding_finger = finger;

				traverse_start_time = Time.time;
				traverse_start_pos = transform.position;
				flying = false;
			}
		}
	}

	void holdMe ()
	{
		
		// Dragging starts once the press has lasted longer than hold_time (0.035 s). The chance
		// call plays one of two sounds only on the frame dragging starts.
		if (handling && ((Time.time - hold_timer) > hold_time)) {
			if(!dragging && SuperHelpers.getChance(25)){
				// The integer Random.Range excludes its upper bound, so this picks sound 1 or 2.
				sound.play("sounds/mimi" + UnityEngine.Random.Range(1,3), 1f);
			}
			dragging = true;
		}
	}

	void dragMe ()
	{
		Vector3 screen;
		
		// Half a centimetre of screen, in pixels. A drag that reaches this close to the left,
		// right or top edge counts as a throw in that direction.
		float border_limit = 0.5f * SuperHelpers.ScreenPixelsPerCm;
		if (holding_finger == -1) {
			screen = Input.mousePosition;
	
			if (screen.x >= Screen.width - border_limit) {
				swipeMe (SwipeDirection.Right);
			} else if (screen.x <= 0 + border_limit) {
				swipeMe (SwipeDirection.Left);
			} else if (screen.y >= Screen.height - border_limit) {
				int front_p = 9;
				if (GlobalManager.current_mode == 0) {
					front_p = game_controller.GetComponent<FugitiveController> ().player_front;
				} else if (GlobalManager.current_mode == 1) {
					front_p = game_controller.GetComponent<BoomController> ().player_front;
				}

				// front_p starts as 9 and keeps it in modes other than 0 and 1. When it is 9, a
				// top-edge throw becomes TopRight or TopLeft depending on which half of the screen
				// the pointer is in. Otherwise it is a straight Up throw.
				if(front_p == 9){
					if (screen.x > Screen.width / 2) {
						swipeMe (SwipeDirection.TopRight);
					} else {
						swipeMe (SwipeDirection.TopLeft);
					}
				} else {
					swipeMe (SwipeDirection.Up);
				}
			}

			// The previous sample moves down one slot before the new one is stored. releaseMe
			// later measures the flick from the older of the two.
			swipe_pre_last_position [0] = swipe_last_position [0];
			swipe_last_position [0] = screen;

		
		} else {
			
			screen = System.Array.Find (Input.touches, t => t.fingerId == holding_finger).position;
			if (screen.x >= Screen.width - border_limit) {
				swipeMe (SwipeDirection.Right);
			} else if (screen.x <= 0 + border_limit) {
				swipeMe (SwipeDirection.Left);
			} else if (screen.y >= Screen.height - border_limit) {
				
				int front_p = 9;
				if (GlobalManager.current_mode == 0) {
					front_p = game_controller.GetComponent<FugitiveController> ().player_front;
				} else if (GlobalManager.current_mode == 1) {
					front_p = game_controller.GetComponent<BoomController> ().player_front;
				}
				
				if(front_p == 9){
					if (screen.x > Screen.width / 2) {
						swipeMe (SwipeDirection.TopRight);
					} else {
						swipeMe (SwipeDirection.TopLeft);
					}
				} else {
					swipeMe (SwipeDirection.Up);
				}
			}
			swipe_pre_last_position [holding_finger] = swipe_last_position [holding_finger];
			swipe_last_position [holding_finger] = screen;

		}
		
		// The pointer ray meets a horizontal plane at y 2.8, the ground height used by dropMe. The
		// character is then placed above it at y 4, so it looks lifted.
		Ray ray = Camera.main.ScreenPointToRay (screen);
		Plane plane_object = new Plane (Vector3.up, new Vector3 (0, 2.8f, 0));
		float distance;
		Vector3 hitPoint;
		if (plane_object.Raycast (ray, out distance)) {
			hitPoint = ray.GetPoint (distance);
			transform.position = new Vector3(hitPoint.x,  4, hitPoint.z);
		}
	}

	/// <summary>
	/// Clears every hold state before acting so input stops driving the character. Down becomes an
	/// immediate drop; every other direction starts the flight coroutine.
	/// </summary>
	void swipeMe (SwipeDirection dir)
	{
		flying = true;
		handling = false;
		dragging = false;
		holding_finger = -1;

		if (dir == SwipeDirection.Down) {
			dropMe ();
		} else {
			StartCoroutine (flyMe (dir));
		}
	}

	IEnumerator flyMe (SwipeDirection dir)
	{
		// The flight goes from the current position to a point at height 10 beyond the spawner: 22
		// units forward in z or 18 units sideways in x. Diagonal throws move forward and shift
		// sideways by a random integer from 2 to 11. The scale grows by half during the flight.
		float max_height = 10.0f;
		float lerpTime = 1.5f;
		float currentLerpTime = 0;
		
		Vector3 startPos = transform.position;
		Vector3 endPos = new Vector3 (0, 0, 0);

		Vector3 startScale = transform.localScale;
		Vector3 endScale = new Vector3 (transform.localScale.x * 1.5f, transform.localScale.y * 1.5f, transform.localScale.z);
		
		// Starts as 9 and is replaced only in modes 0 and 1, from the controller's front, left or
		// right player for the chosen direction.
		int destination_player = 9;



		GameObject spawner = GameObject.Find ("Spawner_" + group);

		float exit_zone;

		switch (dir) {
		case SwipeDirection.Up:
			if (GlobalManager.current_mode == 0) {
				destination_player = game_controller.GetComponent<FugitiveController> ().player_front;
			} else if (GlobalManager.current_mode == 1) {
				destination_player = game_controller.GetComponent<BoomController> ().player_front;
			}
			exit_zone = spawner.transform.position.z + 22f;
			endPos = new Vector3 (spawner.transform.position.x, max_height, exit_zone);
			break;
		case SwipeDirection.Left:
			if (GlobalManager.current_mode == 0) {
				destination_player = game_controller.GetComponent<FugitiveController> ().player_left;
			} else if (GlobalManager.current_mode == 1) {
				destination_player = game_controller.GetComponent<BoomController> ().player_left;
			}
			exit_zone = spawner.transform.position.x - 18f;
			endPos = new Vector3 (exit_zone, max_height, spawner.transform.position.z);
			break;
		case SwipeDirection.Right:
			if (GlobalManager.current_mode == 0) {
				destination_player = game_controller.GetComponent<FugitiveController> ().player_right;
			} else if (GlobalManager.current_mode == 1) {
				destination_player = game_controller.GetComponent<BoomController> ().player_right;
			}
			exit_zone = spawner.transform.position.x + 18f;
			endPos = new Vector3 (exit_zone, max_height, spawner.transform.position.z);
			break;
		case SwipeDirection.TopRight:
			if (GlobalManager.current_mode == 0) {
				destination_player = game_controller.GetComponent<FugitiveController> ().player_right;
			} else if (GlobalManager.current_mode == 1) {
				destination_player = game_controller.GetComponent<BoomController> ().player_right;
			}
			exit_zone = spawner.transform.position.x + UnityEngine.Random.Range (2,12);
			endPos = new Vector3 (exit_zone, max_height, spawner.transform.position.z + 22f);
			break;
		case SwipeDirection.TopLeft:
			if (GlobalManager.current_mode == 0) {
				destination_player = game_controller.GetComponent<FugitiveController> ().player_left;
			} else if (GlobalManager.current_mode == 1) {
				destination_player = game_controller.GetComponent<BoomController> ().player_left;
			}
			exit_zone = spawner.transform.position.x - UnityEngine.Random.Range (2,12);
			endPos = new Vector3 (exit_zone, max_height, spawner.transform.position.z + 22f);
			break;
		}

		// The eased t is sin(progress × 0.9π). It peaks at 1 when progress is 1/1.8, about 0.83 s
		// into the 1.5 s flight, so the character can come within 1 unit of endPos and end the
		// loop.
		while(Mathf.Abs ((endPos - transform.position).magnitude)  > 1.0f){


			
			currentLerpTime += Time.deltaTime;
			float t = currentLerpTime / lerpTime;
			t = Mathf.Sin (t * Mathf.PI * 0.9f);
			if (currentLerpTime > lerpTime) {
				currentLerpTime = lerpTime;
			}
			transform.position = Vector3.Lerp (startPos, endPos, t);

			//Scale
			transform.localScale = Vector3.Lerp (startScale, endScale, t);

			yield return null;	
		}

		// In networked modes the character is hidden here. It only comes back when a landing is
		// started through beginLanding.
		if (GlobalManager.current_mode != 2) {
			gameObject.SetActive (false);

			//Check if destination player is playing
			int status_alive = 0;
			if (GlobalManager.current_mode == 0) {
				status_alive = game_controller.GetComponent<FugitiveController> ().players_status [destination_player];
			} else if (GlobalManager.current_mode == 1) {
				status_alive = game_controller.GetComponent<BoomController> ().players_status [destination_player];
			}
		
			// If the target player's status is 0 and more than two players exist, the first player
			// index that is neither the local player nor the original target is used instead.
			// Example: with 4 players, me 0 and a dead target 1, the throw goes to player 2.
			if(status_alive == 0 && NetworkManager.player_count > 2){
				for(int i = 0; i<NetworkManager.player_count; i++){
					if(i != NetworkManager.my_player_id && i != destination_player){
						destination_player = i;
						break;
					}
				}
			}
		

			//Communicate with network
			int destination_group = 0;
			if (GlobalManager.current_mode == 0) {
				destination_group = game_controller.GetComponent<FugitiveController> ().players_positions [destination_player];
			} else if (GlobalManager.current_mode == 1) {
				destination_group = game_controller.GetComponent<BoomController> ().players_positions [destination_player];
			}
			
			// Random point within half a unit of the target spawner's centre, in the spawner's
			// local space, at local height 1.5, then converted to world space.
			Vector3 destination = new Vector3 (UnityEngine.Random.Range (-1f, 1f), 3, UnityEngine.Random.Range (-1f, 1f));
			destination = GameObject.Find ("Spawner_" + destination_group).transform.TransformPoint (destination * 0.5f);
			
			if (GlobalManager.current_mode == 0) {
				// The character's number comes from its name after the six-character "mixto_"
				// prefix, so "mixto_12" sends 12. AllBuffered also delivers the call to clients
				// that join later.
				game_controller.GetComponent<FugitiveController> ().GetComponent<NetworkView> ().RPC ("prepareMixtoLanding", RPCMode.AllBuffered, int.Parse (name.Substring (6)), destination_player, dir.ToString (), destination, destination_group);
			} else if (GlobalManager.current_mode == 1) {
				game_controller.GetComponent<BoomController> ().GetComponent<NetworkView> ().RPC ("prepareMixtoLanding", RPCMode.AllBuffered, int.Parse (name.Substring (6)), destination_player, dir.ToString (), destination, destination_group);
			}

		} else {
			// Solo mode has no other players. In the Empty challenge every thrown character counts
			// as placed and vanishes. In Bombs only explosive ones do; every other throw lands
			// back on Spawner_0.
			if(game_controller.GetComponent<SoloChallenge>().current_challenge == SoloChallenge.Challenge.Empty){
				placed = true;
				gameObject.SetActive (false);
			} else {

				if(game_controller.GetComponent<SoloChallenge>().current_challenge == SoloChallenge.Challenge.Bombs){
					if(explosive){
						placed = true;
						gameObject.SetActive (false);
					} else {
						Vector3 newpos = new Vector3 (UnityEngine.Random.Range (-1f, 1f), 3, UnityEngine.Random.Range (-1f, 1f));
						newpos = GameObject.Find ("Spawner_0").transform.TransformPoint (newpos * 0.5f);
						beginLanding(newpos, dir.ToString());
					}
				} else {					
					Vector3 newpos = new Vector3 (UnityEngine.Random.Range (-1f, 1f), 3, UnityEngine.Random.Range (-1f, 1f));
					newpos = GameObject.Find ("Spawner_0").transform.TransformPoint (newpos* 0.5f);
					beginLanding(newpos, dir.ToString());
				}
			}
		}
		
	}
	
	/// <summary>
	/// Sets the character at an entry point off the field of its own spawner, makes it visible and
	/// starts landMe towards landing_zone. dir is the enum name sent by flyMe or the RPC. For
	/// sideways throws the entry side is mirrored: a "Right" throw enters from x − 18, a "Left" one
	/// from x + 18. An unknown string leaves the entry at the origin.
	/// </summary>
	public void beginLanding (Vector3 landing_zone, string dir)
	{
		// Position it out of the field
		GameObject spawner = GameObject.Find ("Spawner_" + group);
		float exit_zone = 0;
		float max_height = 10.0f;
		
		Vector3 entry_pos = new Vector3 (0, 0, 0);
		switch (dir) {
		case "Up":
			exit_zone = spawner.transform.position.z + 22f;
			entry_pos = new Vector3 (spawner.transform.position.x, max_height, exit_zone);
			break;
		case "Right":
			exit_zone = spawner.transform.position.x - 18f;
			entry_pos = new Vector3 (exit_zone, max_height, spawner.transform.position.z);
			break;
		case "Left":
			exit_zone = spawner.transform.position.x + 18f;
			entry_pos = new Vector3 (exit_zone, max_height, spawner.transform.position.z);
			break;
		case "TopRight":
			exit_zone = spawner.transform.position.x - 18f;
			entry_pos = new Vector3 (exit_zone, max_height, spawner.transform.position.z + 22f);
			break;
		case "TopLeft":
			exit_zone = spawner.transform.position.x + 18f;
			entry_pos = new Vector3 (exit_zone, max_height, spawner.transform.position.z + 22f);
			break;

		}
		gameObject.SetActive (true);
		// Go to that position with a zoom out effect
		StartCoroutine (landMe (entry_pos, landing_zone));
	}
	
	IEnumerator landMe (Vector3 from, Vector3 to)
	{
		
		// Lerp it in
		
		float lerpTime = 1.5f;
		float currentLerpTime = 0;
		
		Vector3 startPos = from;
		Vector3 endPos = to;

		Vector3 startScale, endScale;
		// A negative x scale means the character faces right, so the sign is kept. It shrinks from
		// 1.5 to the normal size of 1 while it flies in.
		if (transform.localScale.x < 0) {
			startScale = new Vector3(-1.5f, 1.5f, 1f);
			endScale = new Vector3(-1f, 1f, 1f);
		} else {			
			startScale = new Vector3(1.5f, 1.5f, 1f);
			endScale = new Vector3(1f, 1f, 1f);
		}
		
		// Uses the same sine easing as flyMe. The loop ends within 0.5 units of the target, and
		// the position and scale then snap to their exact final values.
		while(Mathf.Abs ((endPos - transform.position).magnitude) > 0.5f){
			
			currentLerpTime += Time.deltaTime;
			float t = currentLerpTime / lerpTime;
			t = Mathf.Sin (t * Mathf.PI  * 0.9f);
			if (currentLerpTime > lerpTime) {
				currentLerpTime = lerpTime;
			}
			transform.position = Vector3.Lerp (startPos, endPos, t);

			//Scale
			transform.localScale = Vector3.Lerp (startScale, endScale, t);
			yield return null;
		}
		
		UnityEngine.Debug.Log ("landing complete");
		transform.position = to;
		transform.localScale = endScale;

		
		if (GlobalManager.current_mode == 0) {
			// Every peer is told the landing finished. In mode 1 an explosive character also
			// restarts its explosive animation once it is active again.
			game_controller.GetComponent<FugitiveController> ().GetComponent<NetworkView> ().RPC ("mixtoLanded", RPCMode.AllBuffered, int.Parse (name.Substring (6)));
		} else if (GlobalManager.current_mode == 1) {			
			game_controller.GetComponent<BoomController> ().GetComponent<NetworkView> ().RPC ("mixtoLanded", RPCMode.AllBuffered, int.Parse (name.Substring (6)));

			if(explosive){
				StartCoroutine (markAsExplosive());	
			}
		} else if (GlobalManager.current_mode == 2) {
			// Only solo mode clears flying here, which lets the character take ground input again.
			flying = false;
		}
	}


	/// <summary>
	/// Places the character on the ground at y 2.8. If its x/z position lies outside the spawner's
	/// box collider, it is moved to the closest point on that box. It also stops all movement and
	/// hold states and restarts the wait. Other peers get the new spot buffered, so late joiners
	/// see it too.
	/// </summary>
	void dropMe ()
	{
		BoxCollider boundary = GameObject.Find ("Spawner_" + group).GetComponent<BoxCollider> ();
		
		// The bounds test uses y 0, so the box has to span that height for a point inside it to be
		// kept as it is.
		Vector3 point = new Vector3 (transform.position.x, 0, transform.position.z);
	
		if (!boundary.bounds.Contains (point)) {
			point = boundary.ClosestPointOnBounds (point);
		}
		
		transform.position = new Vector3 (point.x, 2.8f, point.z);

		destination = transform.position;
		// The shadow sits just above the ground, offset 0.15 units back in z from the character.
		transform.Find ("shadow").position = new Vector3 (point.x, 0.3f, point.z - 0.15f);
		walking = false;
		waiting = true;
		handling = false;
		dragging = false;
		flying = false;
		holding_finger = -1;

		if (GlobalManager.current_mode == 0) {
			game_controller.GetComponent<FugitiveController> ().GetComponent<NetworkView> ().RPC ("setDropDestination", RPCMode.OthersBuffered, int.Parse (name.Substring (6)), destination);
		} else if (GlobalManager.current_mode == 1) {
			game_controller.GetComponent<BoomController> ().GetComponent<NetworkView> ().RPC ("setDropDestination", RPCMode.OthersBuffered, int.Parse (name.Substring (6)), destination);
		}
	}


	/// <summary>
	/// Drops the character where it is without clamping it to the spawner or telling the network.
	/// Update uses this every frame while smoke is on or the game is off.
	/// </summary>
	void autoDropMe ()
	{
		transform.position = new Vector3 (transform.position.x, 2.8f, transform.position.z);
		
		destination = transform.position;
		transform.Find ("shadow").position = new Vector3 (transform.position.x, 0.3f, transform.position.z - 0.15f);
		walking = false;
		waiting = true;
		handling = false;
		dragging = false;
		flying = false;
		holding_finger = -1;
	}

	/// <summary>
	/// Decides what a release means. A drag whose movement over the last two samples covers at
	/// least swipe_sensitivity centimetres is a throw. The direction is the dominant axis of the
	/// movement since the last sample, and a downward flick is a drop. A shorter drag drops the
	/// character and may count as a selection. A press that never became a drag drops and selects
	/// it.
	/// </summary>
	void releaseMe (int finger = -1)
	{

		if (dragging) {
			Vector3 screen; 
		
			Vector2 delta_swipe;
			float delta_distance;
			if (holding_finger == -1) {
				screen = Input.mousePosition;
				delta_swipe = new Vector2 (screen.x, screen.y) - swipe_last_position [0];
				delta_distance = (new Vector2 (screen.x, screen.y) - swipe_pre_last_position [0]).magnitude / SuperHelpers.ScreenPixelsPerCm;
			} else {
				// The release position comes from the finger passed in, while the samples are
				// indexed by holding_finger. Update calls this only when the two are equal.
				screen = System.Array.Find (Input.touches, t => t.fingerId == finger).position;
				delta_swipe = new Vector2 (screen.x, screen.y) - swipe_last_position [holding_finger];
				delta_distance = (new Vector2 (screen.x, screen.y) - swipe_pre_last_position [holding_finger]).magnitude / SuperHelpers.ScreenPixelsPerCm;
				
			}
			
			if (delta_distance >= swipe_sensitivity) {
				if (Mathf.Abs (delta_swipe.x) > Mathf.Abs (delta_swipe.y)) {
					if (delta_swipe.x > 0) {
						swipeMe (SwipeDirection.Right);
					} else {
						swipeMe (SwipeDirection.Left);
					}
				} else {
					if (delta_swipe.y > 0) {
						int front_p = 9;
						if (GlobalManager.current_mode == 0) {
							front_p = game_controller.GetComponent<FugitiveController> ().player_front;
						} else if (GlobalManager.current_mode == 1) {
							front_p = game_controller.GetComponent<BoomController> ().player_front;
						}

						if(front_p == 9){
							if (delta_swipe.x > 0) {
								swipeMe (SwipeDirection.TopRight);
							} else {
								swipeMe (SwipeDirection.TopLeft);
							}
						} else {
							swipeMe (SwipeDirection.Up);
						}
					} else {
						swipeMe (SwipeDirection.Down);
					}
				}
			} else {
				dropMe ();
				// A tap counts as a selection only if the last frame moved less than
				// select_sensitivity pixels. Then it must also be quick (under 0.08 s since the
				// touch) or short (under 1.2 units from where it was picked up).
				if (delta_swipe.magnitude < select_sensitivity) {
					Vector3 started = traverse_start_pos - transform.position;
					float time_delta = Time.time - traverse_start_time;
					if (time_delta < traverse_time_limit) {
						selectMe ();
					} else if (started.magnitude < traverse_distance_limit) {
						selectMe ();
					}

				}
			
			}
		} else if (handling) {
			dropMe ();
			selectMe ();
		}
		// All hold states are cleared on every path, even when release did nothing.
		handling = false;
		dragging = false;
		holding_finger = -1;
	}

	/// <summary>
	/// Reports a selection to the active mode. In mode 0 it is correct only for the character named
	/// after the controller's fugitive_id. In the solo Find challenge it is correct only for
	/// "mixto_0". Any other mode or challenge ignores it.
	/// </summary>
	void selectMe ()
	{
		if (GlobalManager.current_mode == 0) {
			if (name == "mixto_" + game_controller.GetComponent<FugitiveController> ().fugitive_id) {
				
				game_controller.GetComponent<FugitiveController> ().correct ();	
				
			} else {
				game_controller.GetComponent<FugitiveController> ().incorrect ();
			}
		} else if (GlobalManager.current_mode == 2 && game_controller.GetComponent<SoloChallenge>().current_challenge == SoloChallenge.Challenge.Find) {
			if (name == "mixto_0") {
				game_controller.GetComponent<SoloChallenge> ().correct ();
			} else {
				game_controller.GetComponent<SoloChallenge> ().incorrect ();
			}
		}
	}
	
	/// <summary>
	/// Picks a random point within half a unit of the spawner's centre in local space. The pick
	/// repeats until the point is no more than 5 world units from the current position, and then
	/// walking starts towards it.
	/// </summary>
	public void walkSomewhere ()
	{
		Vector3 new_point;
		do {
			new_point = new Vector3 (UnityEngine.Random.Range (-1f, 1f), 3, UnityEngine.Random.Range (-1f, 1f));
			GameObject spawner = GameObject.Find ("Spawner_" + group);
			new_point = spawner.transform.TransformPoint (new_point * 0.5f);
	
		} while (Vector3.Distance (new_point, transform.position) > 5);
		
		destination = new_point;
		walking = true;
		GetComponent<Animator> ().SetBool ("walking", true);
	}
	
	/// <summary>
	/// Uses the same sampling as walkSomewhere but only returns the point; the character does not
	/// move.
	/// </summary>
	public Vector3 getNewDestination ()
	{
		Vector3 new_point;
		do {
			new_point = new Vector3 (UnityEngine.Random.Range (-1f, 1f), 3, UnityEngine.Random.Range (-1f, 1f));
			GameObject spawner = GameObject.Find ("Spawner_" + group);
			new_point = spawner.transform.TransformPoint (new_point * 0.5f);
		} while (Vector3.Distance (new_point, transform.position) > 5);

		return new_point;
	}

	/// <summary>
	/// Integer Random.Range excludes its upper bound. So shape is 0 to 7 (0 to 2 in variant 2),
	/// face 0 to 3, the inner colour 2 to 5 (always 0 in variant 2) and the outer colour 0 to 5. In
	/// variant 4 the hat is any enum value except the first one.
	/// </summary>
	public void randomize ()
	{
		int max_shape = 8;
		int max_color_in = 6;
		if (GlobalManager.current_variant == 2) {
			max_shape = 3;
		}
		shape = UnityEngine.Random.Range (0, max_shape);

		face = UnityEngine.Random.Range (0, 4);
		if (GlobalManager.current_variant == 2) {
			color_in = 0;
		} else {
			color_in = UnityEngine.Random.Range (2, max_color_in);
		}
		color_out = UnityEngine.Random.Range (0, 6);
		
		//Get HAT
		if (GlobalManager.current_variant == 4) {
			Array types = Enum.GetValues (typeof(HatType));
			hat = (HatType)types.GetValue (UnityEngine.Random.Range (1, types.Length));
		}
		
	}
	
	/// <summary>
	/// Rolls a new look until it differs from the given shape, inner colour or outer colour in at
	/// least one of them; face does not take part in the comparison. A positive h adds a random hat
	/// other than the first enum value. The result is only stored; applyValues has to run for it to
	/// show.
	/// </summary>
	public void unRandomize (int s, int f, int i, int o, int h = 0)
	{
		int max_shape = 8;
		int max_color_in = 6;
		if(GlobalManager.current_variant == 2){
			max_shape = 3;
		}
		
		do {
			shape = UnityEngine.Random.Range (0, max_shape);
			
			face = UnityEngine.Random.Range (0, 4);
			if (GlobalManager.current_variant == 2) {
				color_in = 0;
			} else {
				color_in = UnityEngine.Random.Range (2, max_color_in);
			}
			color_out = UnityEngine.Random.Range (0, 6);
			
		} while(shape == s && color_in == i && color_out == o);
		
		
		if(h > 0){
			Array types = Enum.GetValues (typeof(HatType));
			hat = (HatType) types.GetValue (UnityEngine.Random.Range (1, types.Length));
		}
		
	}
	
	public void setValues (int r_shape, int r_face, int r_color_in, int r_color_out, int r_hat = 0)
	{
		shape = r_shape;
		face = r_face;
		color_in = r_color_in;
		color_out = r_color_out;
		
		if (r_hat > 0) {
			Array types = Enum.GetValues (typeof(HatType));
			// r_hat is a position in the enum's value list, not the enum value itself. HatId gives
			// the matching position back.
			hat = (HatType) types.GetValue (r_hat);
		}
		exploded = false;
	}

	/// <summary>
	/// Stores the look and shows it. Variant 2 has only three shapes, so larger shape numbers fall
	/// back to 0. Variants 3 and 2 replace the colour palette; other variants keep the colours
	/// already in the field. The sprite sheet is reloaded for each variant before refresh indexes
	/// it.
	/// </summary>
	public void applyValues (int r_shape, int r_face, int r_color_in, int r_color_out, int r_hat = 0)
	{
		shape = r_shape;
		face = r_face;
		color_in = r_color_in;
		color_out = r_color_out;
		if (GlobalManager.current_variant == 2) {
			if(shape >= 3){
				shape = 0;
			}
		}
		
		if (r_hat > 0) {
			Array types = Enum.GetValues (typeof(HatType));
			hat = (HatType) types.GetValue (r_hat);
		}
		
		if (GlobalManager.extras[3]) {
			transform.Find("extra_3").gameObject.SetActive (true);
		}
		
		
		if (GlobalManager.current_variant == 3) {
			colors = GameObject.Find ("GameManager").GetComponent<GlobalManager> ().zombie_colors;
			sprites = Resources.LoadAll<Sprite>("shapes_style_3");
			face_sprites = Resources.LoadAll<Sprite>("faces_style_3");
		} else if (GlobalManager.current_variant == 2) {
			colors = GameObject.Find ("GameManager").GetComponent<GlobalManager> ().shitty_colors;
			sprites = Resources.LoadAll<Sprite>("shapes_style_2");
			face_sprites = Resources.LoadAll<Sprite>("faces");
		} else {
			sprites = Resources.LoadAll<Sprite>("shapes");
			face_sprites = Resources.LoadAll<Sprite>("faces");
		}
		refresh ();
	}

	
	public void refresh ()
	{
		// The shape sheet lists background sprites first and foreground sprites after them. The
		// foreground offset is 8 here and 3 in variant 2, matching each variant's shape count. So
		// shape 2 uses sprites 2 and 10, or 2 and 5 in variant 2.
		transform.Find("bg").gameObject.GetComponent<SpriteRenderer> ().sprite = sprites [shape];
		transform.Find("bg").gameObject.GetComponent<SpriteRenderer> ().color = colors [color_out];

		
		if (GlobalManager.current_variant == 2) {

			Debug.Log("shape shape shape: "+shape);
			transform.Find("fg").gameObject.GetComponent<SpriteRenderer> ().sprite = sprites [shape + 3];
			transform.Find("fg").gameObject.GetComponent<SpriteRenderer> ().color = new Color(1f,1f,1f);
		} else {
			transform.Find("fg").gameObject.GetComponent<SpriteRenderer> ().sprite = sprites [shape + 8];
			transform.Find("fg").gameObject.GetComponent<SpriteRenderer> ().color = colors [color_in];
		}
		transform.Find("face").gameObject.GetComponent<SpriteRenderer> ().sprite = face_sprites [face];
		
		// With no hat, any hat child left on from before stays visible. Otherwise every hat child
		// is hidden and only the matching one is shown. The wooly hat has one child per shape and
		// takes the inner colour.
		if (hat != 0) {
			foreach (Transform hatt in transform.Find("bg").Find("hats")) {
				hatt.gameObject.SetActive (false);
			}
			
			GameObject this_hat;
			if(hat == HatType.wooly_hat){
				this_hat = transform.Find("bg").Find("hats").Find("wooly_hat_"+shape).gameObject;
				this_hat.GetComponent<SpriteRenderer> ().color = colors [color_in];
			} else {
				this_hat = transform.Find("bg").Find("hats").Find(hat.ToString ()).gameObject;
			}

			this_hat.SetActive (true);
		}
		
		
	}
	
	/// <summary>
	/// A positive x scale means facing left. flip negates the scale and keeps its size, while
	/// faceLeft and faceRight set x to exactly 1 or -1.
	/// </summary>
	void flip ()
	{
		facing_right = !facing_right;
		Vector3 localScale = transform.localScale;
		localScale.x *= -1;
		transform.localScale = localScale;
	}
	
	void faceLeft ()
	{
		facing_right = false;
		Vector3 localScale = transform.localScale;
		localScale.x = 1;
		transform.localScale = localScale;
	}
	
	void faceRight ()
	{
		facing_right = true;
		Vector3 localScale = transform.localScale;
		localScale.x = -1;
		transform.localScale = localScale;
	}
	
	bool isFacingLeft ()
	{
		if (transform.localScale.x > 0) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Coroutine that sets the flags at once but waits until the object is active before it sets
	/// the animator flag.
	/// </summary>
	public IEnumerator markAsExplosive() {
		explosive = true;
		exploded = false;

		while (!gameObject.activeSelf) {
			yield return null;
		}

		GetComponent<Animator> ().SetBool ("explosive", true);
	}

	public void markAsExploded() {
		explosive = false;
		GetComponent<Animator> ().SetBool ("explosive", false);
		exploded = true;
	}

	/// <summary>
	/// Returns the position of the current hat in the enum's value list, the index that setValues
	/// and applyValues take. If the hat is not found it returns 0.
	/// </summary>
	public int HatId() {
		Array types = Enum.GetValues (typeof(HatType));
		for(int i = 0; i<types.Length; i++){
			if((int)types.GetValue(i) == (int)hat){
				return i;
			}
		}
		return 0;
	}

}
