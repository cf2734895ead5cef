/*
 * Builds a gas giant's look on a fresh material. Apply first calls Cleanup to destroy everything
 * made last time, then GetMaterial creates a material from the shader and assigns it to every mesh
 * under meshRoot. Apply(Material) then fills in textures, values and colours, sets up any child
 * Atmosphere, and passes the asteroid and ring descriptors on. The far atmosphere colour takes its
 * hue from NebulaDescriptor.instance, so a nebula descriptor must have run Awake first.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace TelveVia
{
	[ExecuteInEditMode]
	public class GasGiantDescriptor : MonoBehaviour
	{
		public Shader shader;
		public LODGroup meshRoot;
		private Material myMat;

		[Serializable]
		public class Data
		{
			public Texture2D FlowHeightTexture; //flow heights
			public TextureOrGrad SurfaceGrad;
			public float AtmosphereHeight;
			public float Speed;
			public float Turbulence;
			public float OffsetY;
			public Color AtmosphereNear, AtmosphereFar;
			public Gradient Lighting;
			public Color Specular;
			public Gradient DensityColor, TwilightColor;
			public AsteroidDescriptor AsteroidDesc;
			public RingDescriptor RingDesc;

			public void Clear()
			{
				FlowHeightTexture = null;
				if (AsteroidDesc != null) AsteroidDesc.Clear();
				if (RingDesc != null) RingDesc.Clear();
			}
		}

		public Data data = new Data();
		private List<UnityEngine.Object> generatedObjects = new List<UnityEngine.Object>();

		void OnDestroy()
		{
			Cleanup();
			if (data != null) data.Clear();
		}

		private void Cleanup()
		{
			for (int i = 0; i < generatedObjects.Count; ++i)
			{
				if (generatedObjects[i] != null)
				{
					GameObject.DestroyImmediate(generatedObjects[i]);
				}
			}
			generatedObjects.Clear();
		}

		private void Apply(Material m)
		{
			// With no texture given, the gradient is baked into a 128-wide texture that this
			// component owns and destroys at the next Cleanup.
			if ( data.SurfaceGrad.texture == null )
			{
				var tex = GradientUtl.GradientToTexture( data.SurfaceGrad.gradient, 128, true );
				generatedObjects.Add( tex );
				m.SetTexture( "_gradient", tex );
			}
			else
			{
				m.SetTexture("_gradient", data.SurfaceGrad.texture );
			}

			m.SetTexture("_heightflow", data.FlowHeightTexture);

			m.SetFloat("_speed", data.Speed);
			m.SetFloat("_turbulence", data.Turbulence);

			var nebulaGen = NebulaDescriptor.instance;
			HSBColor nebulaColor = new HSBColor(nebulaGen.data.fogColor);
			HSBColor gasGiantColor = new HSBColor(data.AtmosphereFar);
			// Only the hue is replaced, so the gas giant keeps its own saturation and brightness;
			// a bright red far colour under a blue nebula fog becomes a bright blue.
			gasGiantColor.h = nebulaColor.h;
			Color atmFar = gasGiantColor.ToColor();

			m.SetColor("_atmosphere_near", data.AtmosphereNear);
			m.SetColor("_atmosphere_far", atmFar);
			// Under Unity's _ST convention, this sets tiling to 3 by 2.75, with no x offset and a
			// y offset of OffsetY.
			m.SetVector ("_heightflow_ST", new Vector4 (3f, 2.75f, 0f, data.OffsetY));
			m.SetColor("_specular_color", data.Specular);

			Atmosphere atmosphere = transform.GetComponentInChildren<Atmosphere>();
			if (atmosphere != null)
			{
				atmosphere.Setup(data.AtmosphereHeight, data.DensityColor, data.Lighting, data.TwilightColor);
			}
			PlanetDescriptor.ApplyChildren(transform, data.AsteroidDesc, data.RingDesc);
		}

		private Material GetMaterial()
		{
			if (myMat != null)
			{
				// When reached through Apply, Cleanup has already destroyed myMat with
				// DestroyImmediate, so Unity's null comparison makes this branch skip.
				generatedObjects.Remove(myMat);
				DestroyObject(myMat);
			}
			myMat = new Material(shader);
			generatedObjects.Add(myMat);

			// meshRoot must be assigned, or this line throws before the material is returned.
			PlanetDescriptor.ApplyMaterialToMeshes(meshRoot.gameObject, myMat);
			return myMat;
		}

		void Start()
		{
			if (Application.isPlaying) Apply();
		}

		public void Apply()
		{
			Cleanup();
			Material m = GetMaterial();
			Apply(m);
		}
	}
}
