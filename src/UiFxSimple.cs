/*
 * Animates a UI element and an optional child named "Image" with a sine-driven rotation wobble and
 * size pulse. Start computes the bounds once from the inspector maxima, optionally randomized.
 * With accelerometer_leveled set, the outer element tilts toward device gravity instead of
 * wobbling. It also counts left-right swings into the persisted stat "stats_totaltitleshakes",
 * which unlocks extra 3 at 100. The object named "ModsButton" also pulses its color while
 * unlock_marker is set. Field names ending in out refer to this element and those ending in in
 * refer to the child.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiFxSimple : MonoBehaviour {
    /// <summary>
    /// The rotation maxima are in degrees. A factor of 0 disables the wobble for that element.
    /// </summary>
    [Range(0,1080)]
    public float maximum_rotation_in;
    [Range(0,1080)]
    public float maximum_rotation_out;
    [Range(0,1)]
    public float maximum_scale_x_in;
    [Range(0,1)]
    public float maximum_scale_y_in;
    [Range(0,1)]
    public float maximum_scale_x_out;
    [Range(0,1)]
    public float maximum_scale_y_out;
    [Range(-10,10)]
    public float rotation_speed_in;
    [Range(-10,10)]
    public float scale_speed_in;
    [Range(-10,10)]
    public float rotation_speed_out;
    [Range(-10,10)]
    public float scale_speed_out;
    [Range(-10,10)]
    public float acceleration;
    public bool random = false;
    public bool accelerometer_leveled;

    private RectTransform rt_in;
    private RectTransform rt_out;

    private float rotation_factor_in;
    private float rotation_factor_out;
    
    private float scaling_factor_x_in;
    private float scaling_factor_x_out;
    
    private float scaling_factor_y_in;
    private float scaling_factor_y_out;

    private Quaternion rotation_start_out;
    private Quaternion rotation_end_out;

    private Quaternion rotation_start_in;
    private Quaternion rotation_end_in;

    private Vector2 scale_start_in;
    private Vector2 scale_start_out;

    private Vector2 scale_end_in;
    private Vector2 scale_end_out;

    private bool has_in = false;

    private Vector3 out_up;

    /// <summary>
    /// Nothing in this class reads or writes these three fields.
    /// </summary>
    float rot_speed;

    int total_shakes;
    int local_shakes;
    bool shake_stepper = false;

    Image img;

    void Start () {
        img = GetComponent<Image> ();
        rt_out = GetComponent<RectTransform>();

        // The resting up direction is stored once.
        out_up = rt_out.up;

        if(transform.Find ("Image")) {
            has_in = true;
            rt_in = transform.Find ("Image").GetComponent<RectTransform>();
        }

        rotation_factor_out = 0.0f;
        rotation_factor_in = 0.0f;

        if(maximum_rotation_out > 0) {
            // Randomized factors are drawn from 1 up to the maximum; otherwise the maximum is used
            // as is.
            if(random) rotation_factor_out = Random.Range(1.0f,maximum_rotation_out);
            else rotation_factor_out = maximum_rotation_out;
        }

        if(maximum_rotation_in > 0) {
            if(random) rotation_factor_in = Random.Range(1.0f,maximum_rotation_in);
            else rotation_factor_in = maximum_rotation_in;
        }

        // The bounds are centered on the current z angle. For example, z 0 with factor 15 swings
        // between 15 and -15 degrees.
        rotation_start_out = Quaternion.AngleAxis(rt_out.rotation.eulerAngles.z+rotation_factor_out,Vector3.forward);
        rotation_end_out = Quaternion.AngleAxis(rt_out.rotation.eulerAngles.z-rotation_factor_out,Vector3.forward);

        if(has_in) {
            rotation_start_in = Quaternion.AngleAxis(rt_in.rotation.eulerAngles.z+rotation_factor_in,Vector3.forward);
            rotation_end_in = Quaternion.AngleAxis(rt_in.rotation.eulerAngles.z-rotation_factor_in,Vector3.forward);
        }

        scaling_factor_x_out = 0.0f;
        scaling_factor_x_in = 0.0f;

        if(maximum_scale_x_out > 0) {
            // Randomized scale factors start at 0.5, so a random pulse is at least ±50 % of the
            // size.
            if(random) scaling_factor_x_out = Random.Range(0.5f,maximum_scale_x_out);
            else scaling_factor_x_out = maximum_scale_x_out;
        }

        if(maximum_scale_x_in > 0) {
            if(random) scaling_factor_x_in = Random.Range(0.5f,maximum_scale_x_in);
            else scaling_factor_x_in = maximum_scale_x_in;
        }

        scaling_factor_y_out = 0.0f;
        scaling_factor_y_in = 0.0f;

        if(maximum_scale_y_out > 0) {
            if(random) scaling_factor_y_out = Random.Range(0.5f,maximum_scale_y_out);
            else scaling_factor_y_out = maximum_scale_y_out;
        }

        if(maximum_scale_y_in > 0) {
            if(random) scaling_factor_y_in = Random.Range(0.5f,maximum_scale_y_in);
            else scaling_factor_y_in = maximum_scale_y_in;
        }

        // The size pulses between (1 - factor) and (1 + factor) times the starting sizeDelta. For
        // example, 100x50 with factors 0.2 gives 80x40 to 120x60.
        scale_start_out = new Vector2(rt_out.sizeDelta.x*(1-scaling_factor_x_out),rt_out.sizeDelta.y*(1-scaling_factor_y_out));
        scale_end_out = new Vector2(rt_out.sizeDelta.x*(1+scaling_factor_x_out),rt_out.sizeDelta.y*(1+scaling_factor_y_out));

        if(has_in) {
            scale_start_in = new Vector2(rt_in.sizeDelta.x*(1-scaling_factor_x_in),rt_in.sizeDelta.y*(1-scaling_factor_y_in));
            scale_end_in = new Vector2(rt_in.sizeDelta.x*(1+scaling_factor_x_in),rt_in.sizeDelta.y*(1+scaling_factor_y_in));
        }

        if(accelerometer_leveled) {
            // Reads the stored swing total so progress toward the unlock carries over between
            // sessions.
            total_shakes = GlobalManager.GetStatInt("stats_totaltitleshakes");
        }
	}

	void FixedUpdate () {
        if(accelerometer_leveled) {
            // Lerping from the current up eases only part of the way each tick, so the tilt
            // follows the device without jumping.
            rt_out.up = Vector3.Lerp(rt_out.up, new Vector3(-Input.acceleration.normalized.x,-Input.acceleration.normalized.y,0), Time.deltaTime * 11.5f);

            // Swing counting stops once the stored total passes 100.
            if(total_shakes < 101) {
                // A two-state detector. It arms when z is between 1 and 10 degrees, then counts
                // one swing when z rises above 350, which means the element crossed upright to the
                // other side.
                if(shake_stepper) {
                    if(rt_out.localRotation.eulerAngles.z > 350) {
                        local_shakes++;
                        shake_stepper = false;
                    }
                } 
                else {
                    if(rt_out.localRotation.eulerAngles.z < 10) {
                        if(rt_out.localRotation.eulerAngles.z > 1) {
                            shake_stepper = true;
                        }
                    }
                }
                // Swings are saved in batches of 10, so the stored total grows 10, 20, and so on
                // up to 100.
                if(local_shakes == 10) {
                    GlobalManager.SetStatInt("stats_totaltitleshakes", total_shakes+local_shakes);
                    total_shakes = total_shakes+local_shakes;
                    local_shakes = 0;
                }
                if(total_shakes == 100) {
                    GlobalManager.Unlock("extra",3);
                }
            }
        } else {
            if(rotation_factor_out > 0) {
                // (sin+1)/2 maps the sine into 0..1, so Lerp sweeps between the two bounds. One
                // full cycle takes 2π/speed seconds, for example about 3.14 s at speed 2.
                rt_out.rotation = Quaternion.Lerp(rotation_start_out,rotation_end_out,(Mathf.Sin(Time.time*rotation_speed_out)+1)/2);

                if(name == "ModsButton") {
                    if(GlobalManager.unlock_marker) {
                        // Color cycles at twice the rotation frequency between a pink-red and a
                        // green.
                        img.color = Color.Lerp(new Color(0.89f,0.25f,0.41f),new Color(0.58f,0.94f,0.26f),(Mathf.Sin(Time.time*rotation_speed_out*2)+1)/2);
                    } else {
                        img.color = new Color(1,1,1);
                    }
                }
            }
        } 

        // The size pulse runs in both modes. A speed of zero leaves sizeDelta untouched.
        if(scale_speed_out != 0)
            rt_out.sizeDelta = Vector2.Lerp(scale_start_out,scale_end_out,(Mathf.Sin(Time.time * scale_speed_out)+1)/2);

        // Child effects run only if Start found a child named "Image".
        if(has_in) {
            if(scale_speed_in != 0)
                rt_in.sizeDelta = Vector2.Lerp(scale_start_in,scale_end_in,(Mathf.Sin(Time.time * scale_speed_in)+1)/2);

            if(rotation_factor_in > 0)
                rt_in.rotation = Quaternion.Lerp(rotation_start_in,rotation_end_in,(Mathf.Sin(Time.time*rotation_speed_in)+1)/2);
        }
	}
}
