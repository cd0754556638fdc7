using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;

/// <summary>
/// A menu button for one mod option that keeps GlobalManager state and the shared ModIndicator list
/// in step with what the player picks. Start collects the sibling selectors that share its type and
/// group as links, and this list includes the button itself. Select acts as a radio choice when
/// exclusive is set and as an on/off toggle when it is not. Any refusal from the mod cap returns
/// before the button gets selected. Lock and Unlock change the icon, name and price tag, and only
/// unlocked buttons respond to Select.
/// </summary>
public class ModSelectorScript : MonoBehaviour {
	
	public int id;
	public int group;
	/// <summary>
	/// Stored as GlobalManager.current_duration or current_variant when chosen; id instead indexes
	/// the price and name tables and builds sprite names.
	/// </summary>
	public int value;
	public bool exclusive;
	public bool locked;
	public ModType type;
	public bool selected;
	ModIndicator mod_indicator;
	Transform container;
	public GameObject option_text;
	List<ModSelectorScript> links;

	void Start(){
		if(selected){
			if(option_text){
				option_text.GetComponent<Text>().text = GlobalManager.variants[GlobalManager.current_variant]._desc;
			}
			
		}
		// Needs a scene object named "ActiveMods" that carries a ModIndicator.
		mod_indicator = GameObject.Find("ActiveMods").GetComponent<ModIndicator>();
		container = transform.parent;
		links = new List<ModSelectorScript>();
		foreach(Transform child in container){
			if(child.gameObject.GetComponent<ModSelectorScript>()){
				ModSelectorScript selector = child.gameObject.GetComponent<ModSelectorScript>();
				if(selector.type == type && selector.group == group){
					links.Add(selector);
				}
			}
		}
	}

	public void Select(){
		if(locked){
			return;
		}
		// Runs for every press on an unlocked button, including presses later refused by the cap.
		GameObject.Find("MainMenuController").GetComponent<MainMenuController>().JustPop();
		if(exclusive){
			// Pressing an exclusive button that is already selected does nothing, so an exclusive
			// group cannot be emptied this way.
			if(!selected){
				switch(type){
					case ModType.duration:
						GlobalManager.current_duration = value;
						foreach(ModSelectorScript link in links){
							link.Deactivate();
						}
						break;
					case ModType.style:
						// Style id 0 means no style mod: it only removes an existing style entry
						// from the front. Other ids replace that entry in place or, if the cap
						// allows, insert one at index 0.
						if(id == 0){
							if(mod_indicator.StyleModActive()){
                                mod_indicator.RemoveItem(0);
							}
						}
						else{
							if(mod_indicator.StyleModActive()){
								mod_indicator.ReplaceItem(0, "style", id, GlobalManager.variants_prices[id]);
							}
							else{
								if(mod_indicator.ModsAllowed()){
									mod_indicator.InsertItem(0, "style", id, GlobalManager.variants_prices[id]);
								}
								else{
									return;
								}
							}
						}
						GlobalManager.current_variant = value;
						if(option_text){
							option_text.GetComponent<Text>().text = GlobalManager.variants[GlobalManager.current_variant]._desc;
						}	
						foreach(ModSelectorScript link in links){
							link.Deactivate();
						}	
						break;
					case ModType.extra:
						// Removes every linked extra from GlobalManager and the bar first, so
						// their slots are free before the cap check; if the cap still refuses, the
						// group is left empty.
						foreach(ModSelectorScript link in links){
						    GlobalManager.extras[link.id] = false;
						    mod_indicator.FindAndRemove(link.id);
						    link.Deactivate();
						}
						if(mod_indicator.ModsAllowed()){
							GlobalManager.extras[id] = true;
							if(!locked){
								mod_indicator.AddItem("extra", id, GlobalManager.extras_prices[id]);
							}
						}
						else{
							return;
						}
						break;
				}
				// Runs after the links, which include this button, were all deactivated, so this
				// button is left as the only selected one.
				Activate();
			}
		}
		else{
		    if(selected){
		    	Deactivate();
		    	if(type == ModType.extra){
		           GlobalManager.extras[id] = false;
		           // FindAndRemove drops every "extra" entry with this id, not just one.
		           mod_indicator.FindAndRemove(id);
		    	}  	
		    }
		    else{
		    	if(mod_indicator.ModsAllowed()){
		    		Activate();
		    		if(type == ModType.extra){
		    		   GlobalManager.extras[id] = true;
		    		   if(!locked){
		    			  mod_indicator.AddItem("extra", id, GlobalManager.extras_prices[id]);
		    		   }
		    		}
		        }
		        else{
		        	return;
		        } 		       	
		    }
		}
	}
		
	public void Activate(){
		transform.Find("selector").gameObject.SetActive(true);
		selected = true;
	}	
	
	public void Deactivate(){
		transform.Find("selector").gameObject.SetActive(false);
		selected = false;
	}
	
	/// <summary>
	/// Rebuilds links from the current parent instead of using the list from Start, so it works
	/// even before Start has run; it also deselects this button.
	/// </summary>
	public void DeactivateLinked(){
		container = transform.parent;
		links = new List<ModSelectorScript>();
		foreach(Transform child in container){
			if(child.gameObject.GetComponent<ModSelectorScript>()){
				ModSelectorScript selector = child.gameObject.GetComponent<ModSelectorScript>();
				if(selector.type == type && selector.group == group){
					links.Add(selector);
				}
			}
		}
		if(links.Count > 0){
			foreach(ModSelectorScript link in links){
				link.Deactivate();
			}
		}
	}
	
	public void Unlock(){
		Sprite[] sprites = Resources.LoadAll<Sprite>("mods_atlas");
		
		Sprite reference = null;
		
		foreach(Sprite asset in sprites){
			// Builds names like "extra_3" from the enum name and id; if several sprites match the
			// last one wins, and if none match the image gets no sprite.
			if(asset.name == type.ToString()+"_"+id){
				reference = asset;
			}
		}
		
		transform.Find("base").gameObject.GetComponent<Image>().sprite = reference;
		
		GameObject pricetag = transform.Find("Pricetag").gameObject;
		
		pricetag.SetActive(true);
		
		if(type == ModType.style){
	       transform.Find("name").gameObject.GetComponent<Text>().text = GlobalManager.variants[id]._name;
	       // A zero price shows GlobalManager.free_txt, and any other price shows the number.
	       if(GlobalManager.variants_prices[id] == 0){
		      pricetag.transform.Find("price").gameObject.GetComponent<Text>().text = GlobalManager.free_txt; 
	       }
	       else{
		      pricetag.transform.Find("price").gameObject.GetComponent<Text>().text = GlobalManager.variants_prices[id] + ""; 
	       }
		}
		else{
		   transform.Find("name").gameObject.GetComponent<Text>().text = GlobalManager.extras_names[id];
	       if(GlobalManager.extras_prices[id] == 0){
		      pricetag.transform.Find("price").gameObject.GetComponent<Text>().text = GlobalManager.free_txt; 
	       }
	       else{
		      pricetag.transform.Find("price").gameObject.GetComponent<Text>().text = GlobalManager.extras_prices[id] + ""; 
	       }
		}

		locked = false;
	}
	
	/// <summary>
	/// Deselects the button but leaves GlobalManager.extras and the bar's mod list unchanged.
	/// </summary>
	public void Lock(){
		Sprite[] sprites = Resources.LoadAll<Sprite>("mods_atlas");
		
		Sprite reference = null;
		
		foreach(Sprite asset in sprites){
			if(asset.name == "mod_locked"){
				reference = asset;
			}
		}
		
		transform.Find("base").gameObject.GetComponent<Image>().sprite = reference;
		
		GameObject pricetag = transform.Find("Pricetag").gameObject;
		
		pricetag.SetActive(false);

		transform.Find("name").gameObject.GetComponent<Text>().text = "?";
		
		Deactivate();
		
		locked = true;
	}
	
}
