/*
 * Shows the shared static list of chosen mods as an icon bar, keeps it within a mod cap and sets
 * its colour by whether the player can pay. Every change to the list follows the same order:
 * change current_mods, then UpdateIcons to set icons and check the total price, then Reposition to
 * set a slide target that Update eases toward over a quarter second. Check rebuilds the whole view
 * from the static list on Awake and on OnEnable. A refused add or an unaffordable total starts
 * Flash, a short burst of colour changes on the base image. While the total price is more than
 * GlobalManager.mixtonite, Pulse cycles both base images, and it pauses whenever a flash is
 * running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;

public class ModIndicator : MonoBehaviour{
    
	public GameObject content;
	public GameObject currency_counter;
	/// <summary>
	/// The bar slides to x = position_zero + count * item_width; with three mods that is -20 + 3 *
	/// -35 = -125.
	/// </summary>
	private float position_zero = -20f;
	private float item_width = -35f;
	/// <summary>
	/// Loops stop at the smaller of the two limits, so with 5 and 8 only children mod_0 to mod_4
	/// are ever read or changed.
	/// </summary>
	public static int max_mods_allowed = 5;
	public static int max_mod_capacity = 8;
	bool bar_enabled = false;
    /// <summary>
    /// Static, so every instance shares this list and it outlives the bar being hidden; it holds
    /// boxed Mod values that are cast back when read.
    /// </summary>
    public static ArrayList current_mods = new ArrayList();
	Vector3 target_position;
	bool reposition_required = false;
	/// <summary>
	/// Set when the bar should hide once its slide finishes, either after the last mod is removed
	/// or after Activate.
	/// </summary>
	bool disable_after_reposition = false;
	float reposition_step = 0f;
	float reposition_time = 0.25f;
	Sprite[] textures;
	string[] texture_names;
	bool pulsing = false;
	bool flashing = false;

	void Awake(){
		// texture_names runs parallel to textures, so UpdateIcons can find a sprite's index by its
		// name.
		textures = Resources.LoadAll<Sprite>("mods_atlas");
		texture_names = new string[textures.Length];
		for(int i = 0; i < texture_names.Length; i++){
			texture_names[i] = textures[i].name;
		}
		Check();
	}
	
	void Update(){
		if(reposition_required){
			if(reposition_step < reposition_time){
				reposition_step += Time.deltaTime;
				// Smootherstep curve 6t^5 - 15t^4 + 10t^3, for example t = 0.5 gives 0.5. Each
				// frame lerps from the current position rather than the start, so the ease speeds
				// up toward the end; Vector3.Lerp clamps t if the last step passes 1.
				float t = reposition_step/reposition_time;
				t = t*t*t*(t*(6f*t-15f)+10f);
				Vector3 current_position = content.GetComponent<RectTransform>().anchoredPosition;
				content.GetComponent<RectTransform>().anchoredPosition = Vector3.Lerp(current_position, target_position, t);
			}
			else{
				// Snaps exactly to the target once the time is used up, then hides the bar if that
				// was asked for.
				content.GetComponent<RectTransform>().anchoredPosition = target_position;
				reposition_required = false;
				if(disable_after_reposition){
					Disable();
				}
			}
		}
	}

	void OnEnable(){
		Check();
	}
	
	/// <summary>
	/// Clearing pulsing makes any running Pulse loop exit on its next frame, and UpdateIcons then
	/// starts a new pulse if the total is still unaffordable. An empty list hides the bar at once,
	/// with no slide.
	/// </summary>
	void Check(){
		flashing = false;
		pulsing = false;
		ResetColor();
		if(current_mods.Count == 0){
			Disable();
		}
		else{
			Enable();
			UpdateIcons();
			Reposition();
		}
	}
	
	/// <summary>
	/// Only index 0 is checked, because the selector always inserts or replaces a style mod at the
	/// front.
	/// </summary>
	public bool StyleModActive(){
		if(current_mods.Count > 0){
			if(((Mod)current_mods[0])._type == "style"){
				return true;
			}
		}
		return false;
	}
	
	public bool ModsAllowed(){
		// The add paths refuse at the cap, so the count never goes past it and equality is enough
		// to detect a full bar.
		if(current_mods.Count == max_mods_allowed){
			StartFlashing();
			return false;
		}
		return true;
	}

	public bool ModsAffordable(){
		// The total is compared with the player's mixtonite; for example, a cost of 30 against 20
		// flashes the bar and returns false.
		if (GlobalManager.infinite_power) return true;
		int cost = GetCost();
		if(cost > GlobalManager.mixtonite){
			StartFlashing();
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Sums the prices of the first min(count, max_mods_allowed, max_mod_capacity) mods; prices 10,
	/// 0 and 5 give 15.
	/// </summary>
	public static int GetCost(){
		int price = 0;
		for(int i = 0; i < max_mod_capacity; i++){
			if(i < max_mods_allowed){
				if(i < current_mods.Count){
					Mod mod = (Mod)current_mods[i];
					price += mod._price;
				}
			}
			else {break;}
		}
		return price;
	}
	
	public void AddItem(Mod mod){
		if(current_mods.Count == max_mods_allowed){
			StartFlashing();
			return;
		}
		current_mods.Add(mod);
		UpdateIcons();
		// Only the first mod needs Enable, because the bar is already shown when other mods exist.
		if(current_mods.Count == 1) Enable();
		// Reposition also clears a pending hide from an earlier RemoveItem or Activate, so the new
		// mod stays visible.
		Reposition();
	}
	
	public void AddItem(string type, int id, int price){
		Mod mod = new Mod(type, id, price);
		AddItem(mod);
	}
	
	public void InsertItem(int index, string type, int id, int price){
		// An empty list goes through AddItem so the bar gets enabled; otherwise index must lie
		// within 0..Count or ArrayList.Insert throws.
		if(current_mods.Count == 0){
			AddItem(type, id, price);
		}
		else{
			if(current_mods.Count == max_mods_allowed){
				StartFlashing();
				return;
			}
			Mod mod = new Mod(type, id, price);
			current_mods.Insert(index, mod);
			UpdateIcons();
			Reposition();
		}
	}
	
	public void RemoveItem(int index){
		// An index past the end is ignored without an error.
		if(current_mods.Count > index){
			current_mods.RemoveAt(index);
			UpdateIcons();
			Reposition();
            // This must come after Reposition, which clears the flag: the bar slides to
            // position_zero and then hides.
            if (current_mods.Count==0) {
            	disable_after_reposition = true;
            }
		}
	}
	
	public void ReplaceItem(int index, string type, int id, int price){
		// The count is unchanged, so there is no Reposition; an index past the end appends the mod
		// instead and is subject to the cap.
		if(current_mods.Count > index){
			Mod mod = new Mod(type, id, price);
			current_mods[index] = mod;
			UpdateIcons();
		}
        else{
        	AddItem(type, id, price);
        }
	}
	
	/// <summary>
	/// Returns matching indexes in ascending order, or an empty list when none match; type defaults
	/// to "extra".
	/// </summary>
	public List<int> FindItem(int id, string type = "extra"){
		List<int> indexes = new List<int>();
		for(int i = 0; i < current_mods.Count; i++){
			Mod mod = (Mod)current_mods[i];
			if(mod._id == id && mod._type == type){
				indexes.Add(i);
			}
		}
		return indexes;
	}
	
	/// <summary>
	/// Removes from the last match back, so removing one does not shift the indexes still to go.
	/// </summary>
	public void FindAndRemove(int id, string type = "extra"){
		List<int> indexes = FindItem(id, type);
		for(int i = indexes.Count - 1; i >= 0; i--){
			RemoveItem(indexes[i]);
		}
	}
	
	/// <summary>
	/// Slides the bar back to position_zero and hides it afterwards, but leaves current_mods
	/// unchanged.
	/// </summary>
	public void Activate(){
		reposition_required = true;
		disable_after_reposition = true;
		reposition_step = 0f;
		target_position = new Vector3(position_zero, 0, 0);
	}
	
	/// <summary>
	/// The flashing flag pauses Pulse, so the two coroutines do not both write the base colour.
	/// </summary>
	void StartFlashing(){
		flashing = true;
		StartCoroutine(Flash());
	}
	
	/// <summary>
	/// Four cycles, each a 0.08-second fade to flash_color and back, about 0.64 seconds plus frame
	/// overrun. A fade switches direction only once Lerp has reached its end colour, that is when t
	/// has clamped at 1.
	/// </summary>
	IEnumerator Flash(){
		Color flash_color = new Color(1f,0.2f,0.6f);
        Color normal_color = new Color(1f,1f,1f);
		bool switch_flash = false;
		float lerp_time = 0.08f;
		float lerp_step = 0f;
		float t = 0;
		int flashes = 0;
		while(flashes < 4){
			lerp_step += Time.deltaTime;
			t = lerp_step/lerp_time;
			t = t*t*t*(t*(6f*t-15f)+10f);
			if(switch_flash){
				content.transform.Find("base").gameObject.GetComponent<Image>().color = Color.Lerp(flash_color, normal_color, t);	
				if(content.transform.Find("base").gameObject.GetComponent<Image>().color == normal_color){
					switch_flash = false;
					lerp_step = 0f;
					flashes += 1;
				}
			}
			else{
				content.transform.Find("base").gameObject.GetComponent<Image>().color = Color.Lerp(normal_color, flash_color, t);
				if(content.transform.Find("base").gameObject.GetComponent<Image>().color == flash_color){
					switch_flash = true;
					lerp_step = 0f;
				}
			}
			yield return null;
		}
		content.transform.Find("base").gameObject.GetComponent<Image>().color = normal_color;
		flashing = false;
	}
	
	void StartPulsing(){
		// The guard stops a second Pulse coroutine from starting while one is already running.
		if(pulsing) return;
		pulsing = true;
		StartCoroutine(Pulse());
	}
	
	/// <summary>
	/// Only clears the flag; Pulse sees it on its next frame, exits and restores white on both
	/// images.
	/// </summary>
	void StopPulsing(){
		pulsing = false;
	}
	
	/// <summary>
	/// Like Flash but slower, at 0.36 seconds a fade, with no cycle limit. It colours both base and
	/// base_ext, and it keeps yielding without changing anything while a flash runs.
	/// </summary>
	IEnumerator Pulse(){
		Color pulse_color = new Color(1f,0.2f,0.1f);
        Color normal_color = new Color(1f,1f,1f);
		bool switch_pulse = false;
		float lerp_time = 0.36f;
		float lerp_step = 0f;
		float t = 0;
		while(pulsing){
			if(!flashing){
				lerp_step += Time.deltaTime;
				t = lerp_step/lerp_time;
				t = t*t*t*(t*(6f*t-15f)+10f);
				if(switch_pulse){
					content.transform.Find("base").gameObject.GetComponent<Image>().color = Color.Lerp(pulse_color, normal_color, t);	
					content.transform.Find("base_ext").gameObject.GetComponent<Image>().color = Color.Lerp(pulse_color, normal_color, t);	
					if(content.transform.Find("base").gameObject.GetComponent<Image>().color == normal_color){
						switch_pulse = false;
						lerp_step = 0f;
					}
				}
				else{
					content.transform.Find("base").gameObject.GetComponent<Image>().color = Color.Lerp(normal_color, pulse_color, t);	
					content.transform.Find("base_ext").gameObject.GetComponent<Image>().color = Color.Lerp(normal_color, pulse_color, t);	
					if(content.transform.Find("base").gameObject.GetComponent<Image>().color == pulse_color){
						switch_pulse = true;
						lerp_step = 0f;
					}
				}
			}
			yield return null;
		}
		content.transform.Find("base").gameObject.GetComponent<Image>().color = normal_color;
		content.transform.Find("base_ext").gameObject.GetComponent<Image>().color = normal_color;

	}
	
	void ResetColor(){
		content.transform.Find("base").gameObject.GetComponent<Image>().color = new Color(1f,1f,1f);
		content.transform.Find("base_ext").gameObject.GetComponent<Image>().color = new Color(1f,1f,1f);
	}

	void Reposition(){
		reposition_required = true;
		disable_after_reposition = false;
		reposition_step = 0f;
		// The slide target depends only on the count, so a replace that keeps the count does not
		// need this.
		target_position = new Vector3(position_zero + current_mods.Count*item_width, 0, 0);
	}
    
	void UpdateIcons(){
		int price = 0;
		for(int i = 0; i < max_mod_capacity; i++){
			if(i < max_mods_allowed){
				GameObject mod_icon = content.transform.Find("mod_" + i).gameObject;
				if(i < current_mods.Count){
					Mod mod = (Mod)current_mods[i];
					mod_icon.SetActive(true);
					// Every mod needs a sprite named type_id in mods_atlas, for example "extra_3";
					// otherwise IndexOf returns -1 and the array index throws.
					mod_icon.GetComponent<Image>().sprite = textures[System.Array.IndexOf(texture_names, mod._type + "_"+ mod._id)];
					price += mod._price;
				} else {
					mod_icon.SetActive(false);
				}
			}
			else{
				break;
			}
		}
		// The price is summed the same way as in GetCost; infinite power skips both pulse calls.
		if(GlobalManager.infinite_power){
			return;
		}
		if(price > GlobalManager.mixtonite){
			StartPulsing();
		}
		else{
			StopPulsing();
		}
	}
	
	void Enable(){
		content.SetActive(true);
		bar_enabled = true;
	}
	
	void Disable(){
		content.SetActive(false);
		bar_enabled = false;
	}
		
}
