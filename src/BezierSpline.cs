using UnityEngine;

/// <summary>
/// A chain of cubic Bezier curves: points 0-3 are the first curve, 3-6 the second and so on, so a
/// spline of n curves has 3n+1 points, in this object's local space.
/// </summary>
public class BezierSpline : MonoBehaviour {

	public Vector3[] points;

	/// <summary>
	/// The world position at t in 0..1 over the whole spline, each curve taking an equal share of t.
	/// </summary>
	public Vector3 GetPoint(float t){
		if(points == null || points.Length == 0){
			return transform.position;
		}
		int curves = (points.Length - 1) / 3;
		if(curves == 0){
			return transform.TransformPoint(points[0]);
		}
		t = Mathf.Clamp01(t) * curves;
		int curve = Mathf.Min((int)t, curves - 1);
		t -= curve;
		int i = curve * 3;
		float u = 1f - t;
		Vector3 point = u * u * u * points[i]
			+ 3f * u * u * t * points[i + 1]
			+ 3f * u * t * t * points[i + 2]
			+ t * t * t * points[i + 3];
		return transform.TransformPoint(point);
	}
}
