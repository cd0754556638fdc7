/*
 * Moves the camera along the spline while the arrow keys are held, staying above and behind the
 * current point and aimed at it.
 */
using UnityEngine;

public class SplineCamera : MonoBehaviour {
	
	public BezierSpline spline;
	float progress;
	float speed=1;
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKey(KeyCode.LeftArrow)){
			if(progress>0){
				// Clamping to 0 happens on a later frame, so progress can briefly overshoot.
				progress = progress - ( speed * Time.deltaTime);
			}else {
				progress=0;
			}
		}else if(Input.GetKey(KeyCode.RightArrow)){
			if(progress<1){
				progress = progress + ( speed * Time.deltaTime);
			}else {
				progress=1;
			}
		} 
		// The offset is in world axes, 5 up and 10 back along z.
		transform.position= new Vector3(spline.GetPoint(progress).x,(spline.GetPoint(progress).y+5),spline.GetPoint(progress).z-10);
		transform.LookAt(spline.GetPoint(progress));
	}
}
