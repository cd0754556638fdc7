/*
 * Solo-game tests for a single mixto in Find rounds of mode 2. RoundIn boots once, sets the style
 * and loads game_2 before each round. The cases then check the sprites, colours, animator and
 * extras that each style gives, and how the mixto walks, is dragged and dropped, and lands after a
 * flick. Vec3Near lets positions match within a small distance.
 */
using UnityEngine;
using Xunit;
using Challenge = SoloChallenge.Challenge;

// A mixto in the solo game: its look per style, walking, drag and drop, flick and landing.
public class MixtoTests : SoloTest {
	static SpriteRenderer Part(Mixto m, string path) { return m.transform.Find(path).GetComponent<SpriteRenderer>(); }
	static GlobalManager Manager { get { return Find("GameManager").GetComponent<GlobalManager>(); } }

	// A Find round in the style; the game boots the first time.
	static Mixto RoundIn(int variant) {
		// Boot runs only when no GameManager exists yet, so later rounds reuse the booted game.
		// Mode and variant are set before LoadLevel so that the loaded scene uses them.
		if (!Find("GameManager")) Boot();
		GlobalManager.current_mode = 2;
		GlobalManager.current_variant = variant;
		Application.LoadLevel("game_2");
		// One step starts the scene before the round is requested.
		Engine.Step();
		NextRound(Challenge.Find);
		return M(1);
	}

	[Fact]
	public void Job13_Mixto_LookFollowsTheStyle() {
		Mixto m = RoundIn(0);
		Assert.Equal("shapes_" + m.shape, Part(m, "bg").sprite.name);
		// The foreground sprite index is the shape plus 8; for example, shape 2 uses shapes_10.
		Assert.Equal("shapes_" + (m.shape + 8), Part(m, "fg").sprite.name);
		Assert.Equal("faces_" + m.face, Part(m, "face").sprite.name);
		Assert.Equal(Scenes.mixto_colors[m.color_out], Part(m, "bg").color);
		Assert.Equal(Scenes.mixto_colors[m.color_in], Part(m, "fg").color);

		m = RoundIn(2);
		Assert.Equal("shapes_style_2_" + m.shape, Part(m, "bg").sprite.name);
		Assert.Equal(Manager.shitty_colors[m.color_out], Part(m, "bg").color);
		Assert.Equal(new Color(1, 1, 1), Part(m, "fg").color);
		// In style 2, applying these values leaves shape 0 while the foreground uses sprite 3.
		m.applyValues(5, 1, 0, 2);
		Assert.Equal(0, m.shape);
		Assert.Equal("shapes_style_2_3", Part(m, "fg").sprite.name);

		m = RoundIn(3);
		Assert.Equal("shapes_style_3_" + m.shape, Part(m, "bg").sprite.name);
		Assert.Equal("faces_style_3_" + m.face, Part(m, "face").sprite.name);
		Assert.Equal(Manager.zombie_colors[m.color_in], Part(m, "fg").color);
		Assert.Equal("mixto_zombie", m.GetComponent<Animator>().runtimeAnimatorController.name);

		// The extra is switched on before the scene loads, so the mixtos spawn with the wooly hat
		// and the extra_3 child.
		GlobalManager.extras[3] = true;
		m = RoundIn(4);
		Assert.Equal(HatType.wooly_hat, m.hat);
		Assert.True(m.transform.Find("bg/hats/wooly_hat_" + m.shape).gameObject.activeSelf);
		Assert.Equal(Scenes.mixto_colors[m.color_in], Part(m, "bg/hats/wooly_hat_" + m.shape).color);
		Assert.True(m.transform.Find("extra_3").gameObject.activeSelf);
	}

	[Fact]
	public void Job13_Mixto_WalksAndIsDroppedInsideItsArea() {
		Mixto m = RoundIn(0);
		Vector3 start = m.transform.position;
		Frames(1f);
		Assert.True(m.GetComponent<Animator>().GetBool("walking"));
		Assert.NotEqual(start, m.transform.position);

		// Dragged past the area's right side (x 6), short of the screen's border band.
		Press(PointOn(m));
		Engine.Step();
		Engine.Step();
		// The two steps after the press let the press register before the pointer moves right,
		// past the area.
		Input.mousePosition = new Vector3(1150, 640, 0);
		Engine.Step();
		Assert.True(m.dragging);
		// While dragged, the mixto is held at height 4.
		Assert.Equal(4f, m.transform.position.y);
		Engine.Step();
		Release();
		Assert.False(m.dragging);
		// On release the drop is clamped to the area's right side, x 6, within Vec3Near's
		// tolerance.
		Assert.Equal(new Vector3(6f, 2.8f, 3.89f), m.transform.position, new Vec3Near());
		Assert.Equal(0.3f, m.transform.Find("shadow").position.y, 3);
		Assert.False(UiOf("SelectMsg").activeSelf);
	}

	[Fact]
	public void Job13_Mixto_FlickThrowsItAndItLandsBackInsideItsArea() {
		Mixto m = RoundIn(0);
		Flick(m);
		Assert.True(m.flying);
		Frames(0.5f);
		Assert.True(m.transform.position.y > 6f);
		Frames(3f);
		Assert.False(m.flying);
		Assert.True(m.gameObject.activeSelf);
		Assert.Contains("landing complete", Debug.lines);
		Bounds area = Find("Spawner_0").GetComponent<BoxCollider>().bounds;
		// Height is set to 0, so only the horizontal landing point is checked against the
		// spawner's bounds.
		Assert.True(area.Contains(new Vector3(m.transform.position.x, 0, m.transform.position.z)));
		// The absolute value is taken because the sign of the x scale may flip with facing.
		Assert.Equal(1f, Mathf.Abs(m.transform.localScale.x));
	}

	class Vec3Near : System.Collections.Generic.IEqualityComparer<Vector3> {
		/// <summary>
		/// Two vectors count as equal when they are less than 0.02 apart. The constant hash keeps
		/// hashing from separating vectors that are near each other.
		/// </summary>
		public bool Equals(Vector3 a, Vector3 b) { return (a - b).magnitude < 0.02f; }
		public int GetHashCode(Vector3 v) { return 0; }
	}
}
