/*
 * Checks BezierSpline's world-space point lookup and SplineCamera's arrow-key motion along a
 * track.
 */
using UnityEngine;
using Xunit;

public class SplineCameraTests : GameTest {
	static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) {
		Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", got " + actual);
	}

	[Fact]
	public void Job19_SplineCamera_ArrowKeysMoveItAlongTheTrackLookingAtIt() {
		// A straight track from x 0 to 6, moved to x 1, so in world space it runs from x 1 to 7.
		BezierSpline track = Scenes.Add<BezierSpline>(Scenes.Obj("Track"), s => s.points = new[] { Vector3.zero, new Vector3(2, 0, 0), new Vector3(4, 0, 0), new Vector3(6, 0, 0) });
		track.transform.position = new Vector3(1, 0, 0);
		GameObject cam = Scenes.Obj("Main Camera");
		Scenes.Add<Camera>(cam, c => c.orthographic = false);
		Scenes.Add<SplineCamera>(cam, s => s.spline = track);
		Frames(0.1f);
		// The camera sits at offset (0, 5, -10) from its track point and looks back at it, along
		// (0, -5, 10) normalized.
		Near(new Vector3(1, 5, -10), cam.transform.position);
		Near(new Vector3(0, -5, 10).normalized, cam.transform.forward);

		Input.SetKey(KeyCode.RightArrow, true);
		Frames(0.5f);
		// After half a second of the right arrow the camera is halfway along, at x 4 within 0.15.
		// A further second stops it at the end, x 7.
		Near(new Vector3(4, 5, -10), cam.transform.position, 0.15f);
		Frames(1f);
		Near(new Vector3(7, 5, -10), cam.transform.position);

		Input.SetKey(KeyCode.RightArrow, false);
		Input.SetKey(KeyCode.LeftArrow, true);
		Frames(2f);
		Near(new Vector3(1, 5, -10), cam.transform.position);
	}

	[Fact]
	public void BezierSpline_CurvesShareEqualPartsAndFollowTheirObject() {
		BezierSpline spline = Scenes.Add<BezierSpline>(Scenes.Obj("Track"), s => s.points = new[] {
			Vector3.zero, new Vector3(0, 4, 0), new Vector3(4, 4, 0), new Vector3(4, 0, 0),
			new Vector3(4, -2, 0), new Vector3(8, -2, 0), new Vector3(8, 0, 0) });
		spline.transform.position = new Vector3(0, 0, 5);
		spline.transform.rotation = Quaternion.AngleAxis(90, Vector3.up);
		spline.transform.localScale = new Vector3(2, 2, 2);
		// Applies scale, then rotation, then translation, matching the spline object's transform.
		Vector3 World(Vector3 p) { return new Vector3(0, 0, 5) + Quaternion.AngleAxis(90, Vector3.up) * (p * 2); }

		Near(World(Vector3.zero), spline.GetPoint(0));
		// Seven points form two cubic curves, so t 0.25 is the middle of the first one:
		// 0.375·(0,4,0) + 0.375·(4,4,0) + 0.125·(4,0,0) = (2,3,0).
		Near(World(new Vector3(2, 3, 0)), spline.GetPoint(0.25f));
		Near(World(new Vector3(4, 0, 0)), spline.GetPoint(0.5f));
		Near(World(new Vector3(8, 0, 0)), spline.GetPoint(1));
		// Values of t outside 0 to 1 are expected to give the end points.
		Near(World(new Vector3(8, 0, 0)), spline.GetPoint(1.2f));
		Near(World(Vector3.zero), spline.GetPoint(-0.1f));
	}
}
