/*
 * Simplex noise in 1, 2 and 3 dimensions, values roughly in -1..1, smooth and repeatable: the same
 * Seed gives the same field. Used for camera drift, engine flicker and the generated space
 * features.
 */
namespace SimplexNoise {

	public static class Noise {

		private static readonly byte[] sPerm = new byte[512];
		private static int sSeed;

		static Noise() {
			Seed = 0;
		}

		/// <summary>
		/// Rebuilds the permutation that shapes the field.
		/// </summary>
		public static int Seed {
			get { return sSeed; }
			set {
				sSeed = value;
				var p = new byte[256];
				for (int i = 0; i < 256; i++) {
					p[i] = (byte)i;
				}
				var rng = new XorShift32((uint)value);
				for (int i = 255; i > 0; i--) {
					int j = (int)rng.GenerateUpTo((uint)(i + 1));
					byte t = p[i]; p[i] = p[j]; p[j] = t;
				}
				for (int i = 0; i < 512; i++) {
					sPerm[i] = p[i & 255];
				}
			}
		}

		private static int Floor(float x) {
			int i = (int)x;
			return x < i ? i - 1 : i;
		}

		private static float Grad1(int hash, float x) {
			int h = hash & 15;
			float g = 1f + (h & 7);
			return (h & 8) != 0 ? -g * x : g * x;
		}

		private static float Grad2(int hash, float x, float y) {
			// Eight directions around the square.
			switch (hash & 7) {
				case 0: return x + y;
				case 1: return -x + y;
				case 2: return x - y;
				case 3: return -x - y;
				case 4: return x;
				case 5: return -x;
				case 6: return y;
				default: return -y;
			}
		}

		private static float Grad3(int hash, float x, float y, float z) {
			// The twelve edge midpoints of a cube.
			int h = hash % 12;
			float u = h < 8 ? x : y;
			float v = h < 4 ? y : z;
			return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
		}

		public static float Generate(float x) {
			int i0 = Floor(x);
			int i1 = i0 + 1;
			float x0 = x - i0;
			float x1 = x0 - 1f;
			float t0 = 1f - x0 * x0;
			t0 *= t0;
			float n0 = t0 * t0 * Grad1(sPerm[i0 & 255], x0);
			float t1 = 1f - x1 * x1;
			t1 *= t1;
			float n1 = t1 * t1 * Grad1(sPerm[i1 & 255], x1);
			return 0.395f * (n0 + n1);
		}

		public static float Generate(float x, float y) {
			const float F2 = 0.36602540378f;   // (sqrt(3) - 1) / 2
			const float G2 = 0.2113248654f;    // (3 - sqrt(3)) / 6

			float s = (x + y) * F2;
			int i = Floor(x + s);
			int j = Floor(y + s);
			float t = (i + j) * G2;
			float x0 = x - (i - t);
			float y0 = y - (j - t);

			int i1 = x0 > y0 ? 1 : 0;
			int j1 = 1 - i1;

			float x1 = x0 - i1 + G2;
			float y1 = y0 - j1 + G2;
			float x2 = x0 - 1f + 2f * G2;
			float y2 = y0 - 1f + 2f * G2;

			int ii = i & 255;
			int jj = j & 255;

			float n = Corner2(x0, y0, sPerm[ii + sPerm[jj]])
				+ Corner2(x1, y1, sPerm[ii + i1 + sPerm[jj + j1]])
				+ Corner2(x2, y2, sPerm[ii + 1 + sPerm[jj + 1]]);
			return 40f * n;
		}

		private static float Corner2(float x, float y, int hash) {
			float t = 0.5f - x * x - y * y;
			if (t < 0f) {
				return 0f;
			}
			t *= t;
			return t * t * Grad2(hash, x, y);
		}

		public static float Generate(float x, float y, float z) {
			const float F3 = 1f / 3f;
			const float G3 = 1f / 6f;

			float s = (x + y + z) * F3;
			int i = Floor(x + s);
			int j = Floor(y + s);
			int k = Floor(z + s);
			float t = (i + j + k) * G3;
			float x0 = x - (i - t);
			float y0 = y - (j - t);
			float z0 = z - (k - t);

			// Which of the six simplices of the skewed cube holds the point.
			int i1, j1, k1, i2, j2, k2;
			if (x0 >= y0) {
				if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
				else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
				else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
			}
			else {
				if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
				else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
				else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
			}

			float x1 = x0 - i1 + G3, y1 = y0 - j1 + G3, z1 = z0 - k1 + G3;
			float x2 = x0 - i2 + 2f * G3, y2 = y0 - j2 + 2f * G3, z2 = z0 - k2 + 2f * G3;
			float x3 = x0 - 1f + 3f * G3, y3 = y0 - 1f + 3f * G3, z3 = z0 - 1f + 3f * G3;

			int ii = i & 255;
			int jj = j & 255;
			int kk = k & 255;

			float n = Corner3(x0, y0, z0, sPerm[ii + sPerm[jj + sPerm[kk]]])
				+ Corner3(x1, y1, z1, sPerm[ii + i1 + sPerm[jj + j1 + sPerm[kk + k1]]])
				+ Corner3(x2, y2, z2, sPerm[ii + i2 + sPerm[jj + j2 + sPerm[kk + k2]]])
				+ Corner3(x3, y3, z3, sPerm[ii + 1 + sPerm[jj + 1 + sPerm[kk + 1]]]);
			return 32f * n;
		}

		private static float Corner3(float x, float y, float z, int hash) {
			float t = 0.6f - x * x - y * y - z * z;
			if (t < 0f) {
				return 0f;
			}
			t *= t;
			return t * t * Grad3(hash, x, y, z);
		}
	}
}
