/*
 * Draws a character from a shape index, face index, inner and outer color indices and a hat, using
 * sprite sheets and palettes chosen by the active variant. applyValues stores the values, loads
 * the sprites and palette, then calls refresh. refresh indexes those arrays, so it needs
 * applyValues to have run first. Start swaps in a different animator controller for variants 1 and
 * 3, and markAsExplosive sets the animator's explosive flag once the object is active.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;

public class UiMixto : MonoBehaviour {

    public int shape;
    public int face;
    public int color_in;
    public int color_out;
    public HatType hat;
    
    public bool explosive;
    public Color[] colors;

    private Sprite[] sprites;
    private Sprite[] face_sprites;
    
    // Use this for initialization
    void Start () {
        // Variant 1 gets the dancing controller and variant 3 the zombie one; other variants keep
        // the default. explosive is reapplied because the controller was swapped.
        if(GlobalManager.current_variant == 1) {
            Animator anim = gameObject.GetComponent<Animator>();
            anim.runtimeAnimatorController = Resources.Load("anim/ui_mixto_dancing") as RuntimeAnimatorController;

            if(explosive) {
                GetComponent<Animator>().SetBool("explosive",true);
            }
        }
        else if(GlobalManager.current_variant == 3) {
            Animator anim = gameObject.GetComponent<Animator>();
            anim.runtimeAnimatorController = Resources.Load("anim/ui_mixto_zombie") as RuntimeAnimatorController;

            if(explosive) {
                GetComponent<Animator>().SetBool("explosive",true);
            }
        }
    }

    public void applyValues(int r_shape, int r_face, int r_color_in, int r_color_out, int r_hat = 0) {
        shape = r_shape;
        face = r_face;
        color_in = r_color_in;
        color_out = r_color_out;
        
        // In variant 2, refresh reads the foreground sprite at shape+3, so shapes are kept to 0–2
        // by mapping 3 and above to 0.
        if(GlobalManager.current_variant == 2 && shape >= 3) shape = 0;
        
        // r_hat indexes the enum's declared values, for example 2 selects the third. 0 leaves the
        // current hat unchanged.
        if(r_hat > 0) {
            Array values = Enum.GetValues(typeof(HatType));
            hat = (HatType) values.GetValue(r_hat);
        }

        if(GlobalManager.extras[3]) {
            transform.Find("extra_3").gameObject.SetActive(true);
        }

		// Variants 2 and 3 replace colors with a palette from the GlobalManager on "GameManager";
		// other variants keep the inspector colors.
		if(GlobalManager.current_variant == 3) {
			colors = GameObject.Find ("GameManager").GetComponent<GlobalManager> ().zombie_colors;
			sprites = Resources.LoadAll<Sprite>("shapes_style_3");
			face_sprites = Resources.LoadAll<Sprite>("faces_style_3");
		} else if(GlobalManager.current_variant == 2) {
            colors = GameObject.Find ("GameManager").GetComponent<GlobalManager> ().shitty_colors;
            sprites = Resources.LoadAll<Sprite>("shapes_style_2");
            face_sprites = Resources.LoadAll<Sprite>("faces");
        } else {
            sprites = Resources.LoadAll<Sprite>("shapes");
            face_sprites = Resources.LoadAll<Sprite>("faces");
        }

        refresh();
    }

    public void refresh() {
        // Each shape sheet holds background shapes first and foreground shapes after them, at
        // shape+8 (shape+3 in variant 2). For example, shape 2 uses sprites[2] and sprites[10].
        transform.Find("bg").gameObject.GetComponent<Image>().sprite = sprites[shape];
        transform.Find("bg").gameObject.GetComponent<Image>().color = colors[color_out];

        if(GlobalManager.current_variant == 2) {
            Debug.Log("shape shape shape: "+shape);
            transform.Find("fg").gameObject.GetComponent<Image>().sprite = sprites[shape+3];
            transform.Find("fg").gameObject.GetComponent<Image>().color = new Color(1,1,1);
        } else {
            transform.Find("fg").gameObject.GetComponent<Image>().sprite = sprites[shape+8];
            transform.Find("fg").gameObject.GetComponent<Image>().color = colors[color_in];
        }

        transform.Find("face").gameObject.GetComponent<Image>().sprite = face_sprites[face];

        // Hides every hat, then shows one. The wooly hat has one version per shape and is tinted
        // with the inner color; other hats are found by their enum name. With none, hat objects
        // are left as they were.
        if(hat != HatType.none) {
            foreach(Transform child in transform.Find("bg").Find("hats")) {
                child.gameObject.SetActive(false);
            }
            GameObject hatObj;
            if(hat == HatType.wooly_hat) {
                hatObj = transform.Find("bg").Find("hats").Find("wooly_hat_"+shape).gameObject;
                hatObj.GetComponent<Image>().color = colors[color_in];
            } else {
                hatObj = transform.Find("bg").Find("hats").Find(hat.ToString()).gameObject;
            }
            hatObj.SetActive(true);
        }
    }

    public IEnumerator markAsExplosive() {
        explosive = true;

        // Polls once per frame until the object itself is active before setting the animator flag.
        // Because explosive is stored first, Start also applies it in variants 1 and 3.
        while(!gameObject.activeSelf) {
            yield return null;
        }

        GetComponent<Animator>().SetBool("explosive",true);
    }
}
