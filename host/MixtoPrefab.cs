using UnityEngine;

public static partial class Scenes {
	// The mixto prefab asset: what Mixto, the controllers and the spawners look up on a mixto.
	public static GameObject MixtoPrefab() {
		GameObject m = Obj("mixto");
		Add<Mixto>(m, x => x.colors = mixto_colors);
		Add<Animator>(m);
		Add<BoxCollider>(m, b => b.size = new Vector3(1.5f, 2f, 1.5f));
		Add<ShadowFix>(Add<SpriteRenderer>(Obj("shadow", m)).gameObject).transform.localPosition = new Vector3(0, -2.5f, -0.15f);
		GameObject bg = Obj("bg", m);
		Add<SpriteRenderer>(bg);
		GameObject hats = Obj("hats", bg);
		for (int i = 0; i < 8; i++) Add<SpriteRenderer>(Obj("wooly_hat_" + i, hats, false));
		Add<SpriteRenderer>(Obj("fg", m));
		Add<SpriteRenderer>(Obj("face", m));
		GameObject googly = Obj("extra_3", m, false);
		for (int i = 0; i < 2; i++) Add<GooglyEyesScript>(Obj("eye_" + i, googly));
		Obj("dwi", Obj("extra_1", m, false));
		return Engine.MakeAsset(m);
	}

	// The effect prefab assets under fx/: the blasts end with their particles, the decals lie turned.
	public static void FxPrefabs() {
		foreach (string name in new[] { "Boom", "Fsss" }) {
			GameObject fx = Obj(name);
			Add<ParticleAutoDestroy>(fx, p => p.particle = Add<ParticleSystem>(fx));
			Engine.RegisterAsset("fx/" + name, fx);
		}
		foreach (string name in new[] { "blast_decal", "shit_decal" }) {
			GameObject decal = Obj(name);
			Add<SpriteRenderer>(Obj("sprite", decal));
			Add<BlastDecalAutoRotation>(decal);
			Engine.RegisterAsset("fx/" + name, decal);
		}
	}
}
