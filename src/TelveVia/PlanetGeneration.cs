using UnityEngine;

namespace TelveVia
{
	// Turns a seed into a planet's look with a PlanetRandomizer's curves: picks a palette, draws the
	// numeric properties from the curves, and bakes a surface texture whose height field comes from
	// seeded simplex noise and whose colours come from the palette's surface gradient.
	public static class PlanetGeneration
	{
		public static void Generate(this PlanetRandomizer r, PlanetDescriptor planet, PlanetPaletteAsset[] palettes, int seed, int size = 64)
		{
			Random.InitState(seed);
			SimplexNoise.Noise.Seed = seed;
			PlanetDescriptor.Data d = planet.data;
			PlanetPaletteAsset pal = palettes[Random.Range(0, palettes.Length)];

			d.WaterHeight = GeneratorBase.EvalAnimCurve(r.WaterHeight);
			d.AtmosphereHeight = GeneratorBase.EvalAnimCurve(r.AtmosphereHeight);
			d.CloudSpeed = GeneratorBase.EvalAnimCurve(r.CloudSpeed);
			d.CloudDensity = GeneratorBase.EvalAnimCurve(r.CloudDensity);
			d.TechHeight = GeneratorBase.EvalAnimCurve(r.TechHeight);
			float scale = GeneratorBase.EvalAnimCurve(r.SurfaceScale);
			d.SurfaceScales = new Vector3(scale, scale, scale);
			d.SurfaceGradient = new TextureOrGrad { texture = pal.SurfaceTexture, gradient = pal.SurfaceGradient };
			d.OverlayColor = pal.OverlayColor;
			if (pal.NightLightColors != null && pal.NightLightColors.Length > 0)
				d.NightLightColor = pal.NightLightColors[Random.Range(0, pal.NightLightColors.Length)];

			PlanetAtmospherePaletteAsset.Data atmo = pal.InlineAtmosphere;
			if (pal.Atmospheres != null && pal.Atmospheres.Length > 0)
				atmo = pal.Atmospheres[Random.Range(0, pal.Atmospheres.Length)].Palette;
			if (atmo != null)
			{
				d.WaterDiffuse = atmo.WaterDiffuse;
				d.WaterSpecular = atmo.WaterSpecular;
				d.ShorelineColor = atmo.ShorelineColor;
				d.WaterEmissive = atmo.WaterEmissive;
				d.AtmosphereNear = atmo.AtmosphereNear;
				d.AtmosphereFar = atmo.AtmosphereFar;
				d.CloudColor = atmo.CloudColor;
				d.Lighting = atmo.Lighting;
				d.DensityColor = atmo.DensityColor;
				d.TwilightColor = atmo.TwilightColor;
			}

			// Equirectangular bake: each pixel is a point on the unit sphere, its noise height picks
			// the colour from the palette ramp.
			Texture2D ramp = d.SurfaceGradient.Get();
			Vector3 offset = new Vector3(Random.value, Random.value, Random.value) * 100f;
			Texture2D tex = new Texture2D(size, size);
			for (int y = 0; y < size; y++)
			{
				float lat = (y + 0.5f) / size * Mathf.PI - Mathf.PI / 2f;
				for (int x = 0; x < size; x++)
				{
					float lon = (x + 0.5f) / size * Mathf.PI * 2f;
					Vector3 p = new Vector3(Mathf.Cos(lat) * Mathf.Cos(lon), Mathf.Sin(lat), Mathf.Cos(lat) * Mathf.Sin(lon)) * 2f * scale + offset;
					float h = Mathf.Clamp01(0.5f + 0.5f * SimplexNoise.Noise.Generate(p.x, p.y, p.z));
					tex.SetPixel(x, y, ramp.GetPixel(Mathf.RoundToInt(h * (ramp.width - 1)), 0));
				}
			}
			tex.Apply();
			if (d.SurfaceGradient.texture == null) Object.DestroyImmediate(ramp);
			planet.bakedTex = tex;
		}
	}
}
