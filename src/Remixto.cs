/*
 * Holds one random figure's attributes as integer indices and rolls them according to
 * GlobalManager.current_variant. randomize draws fresh values. unRandomize keeps drawing until the
 * shape, inner colour or outer colour differs from the given ones. Variant 2 limits shapes to 3
 * and fixes the inner colour at 0, and variant 4 also rolls a hat.
 */
using UnityEngine;
using System;

public class Remixto {
		public int shape;
		public int face;
		public int color_in;
		public int color_out;
		public int hat;

		public void randomize () {
				int num_shapes = 8;
				int num_colors = 6;

				// Var for variant 2
				if (GlobalManager.current_variant == 2) {
						num_shapes = 3;
				}

				// Integer Range excludes its upper bound, so shape is 0–7 (0–2 in variant 2) and
				// face is 0–3.
				shape = UnityEngine.Random.Range (0, num_shapes);
				face = UnityEngine.Random.Range (0, 4);

				// Var for variant 2
				if (GlobalManager.current_variant == 2) {
						color_in = 0;
				} else {
						// The inner colour skips 0 and 1, giving 2–5, while the outer colour spans
						// 0–5.
						color_in = UnityEngine.Random.Range (2, num_colors);
				}

				color_out = UnityEngine.Random.Range (0, num_colors);

				//Var for variant 4
				if (GlobalManager.current_variant == 4) {
						var values = Enum.GetValues (typeof(HatType));
						// Hat 0 is never drawn; other variants leave hat at its previous value.
						hat = UnityEngine.Random.Range (1, values.Length);
				}
		}

		public void unRandomize (int s, int f, int i, int o) {
				int num_shapes = 8;
				int num_colors = 6;

				// Var for variant 2
				if (GlobalManager.current_variant == 2) {
						num_shapes = 3;
				}

				// Rerolls while shape, inner and outer colour all match; the face argument f is
				// not compared. In variant 2 with i = 0, a try matches with chance 1 in 18 (3
				// shapes times 6 colours).
				do {
						shape = UnityEngine.Random.Range (0, num_shapes);
						face = UnityEngine.Random.Range (0, 4);

						// Var for variant 2
						if (GlobalManager.current_variant == 2) {
								color_in = 0;
						} else {
								color_in = UnityEngine.Random.Range (2, num_colors);
						}

						color_out = UnityEngine.Random.Range (0, num_colors);
				} while (shape == s && color_in == i && color_out == o);

				//Var for variant 4
				if (GlobalManager.current_variant == 4) {
						var values = Enum.GetValues (typeof(HatType));
						hat = UnityEngine.Random.Range (1, values.Length);
				}
		}
}
