/*
 * Places flotsam for each Data entry into its own holder child, re-run by Apply, ApplyCoroutine or
 * CreateFlotsam and on Start in play mode. CreateFlotsamAsync walks every cell of the config's
 * noise grid and spawns a number of pieces there that grows with how far the sampled noise exceeds
 * the threshold. It yields whenever a frame's slice exceeds maxMs, and each holder is statically
 * batched once its layer is done. Placement draws come from a System.Random seeded with the
 * entry's randSeed.
 */
using UnityEngine;
using System.Collections;
using System.Diagnostics;

namespace TelveVia
{
	[ExecuteInEditMode]
	public class FlotsamDescriptor : MonoBehaviour
	{
		[System.Serializable]
		public class Data
		{
			public FlotsamConfigAsset	config;
			public float 				globalNoise;
			public float				density;
			public int					randSeed;
		}

		public Data[]	datas;
		public float	globalNoise;

		public static FlotsamDescriptor instance;

		private Stopwatch timer = new Stopwatch();
		
		private Coroutine creationRoutine;
		
		void Awake()
		{
			// The last one to wake becomes the static instance.
			FlotsamDescriptor.instance = this;
		}

		public void Apply(float maxMs = 8)
		{
			// Each entry point stops the tracked pass first, so a new call replaces a pass still
			// in progress rather than running beside it.
			if (creationRoutine != null)
				StopCoroutine(creationRoutine);

			this.creationRoutine = StartCoroutine(CreateFlotsamAsync(maxMs));
		}

		public Coroutine ApplyCoroutine(float maxMs = 8)
		{
			if (creationRoutine != null)
				StopCoroutine(creationRoutine);

			this.creationRoutine = StartCoroutine(CreateFlotsamAsync(maxMs));
			return creationRoutine;
		}

		public void CreateFlotsam(float maxMs = 8)
		{
			if (creationRoutine != null)
				StopCoroutine(creationRoutine);
			
			this.creationRoutine = StartCoroutine(CreateFlotsamAsync(maxMs));
		}
		
		void Start()
		{
			// ExecuteInEditMode also calls Start in the editor, where generation is left to
			// explicit calls.
			if (Application.isPlaying)
			{
				CreateFlotsam();
			}
		}
		
		public void ClearGeo()
		{
			// Children are holders so remove the geo from them
			for (int i=0; i<transform.childCount; i++)
			{
				transform.GetChild(i).ClearChildren();
			}
		}
		
		public IEnumerator CreateFlotsamAsync(float maxMs)
		{
			// Old pieces are removed from the existing holders, but the holders themselves are
			// kept and reused by index.
			ClearGeo();
			
			if (datas == null)
				yield break;
			
			// Holders beyond the number of data entries are destroyed from the front until the
			// counts match.
			while (transform.childCount > datas.Length)
			{
				DestroyImmediate(transform.GetChild(0).gameObject);
			}

			for (int d=0; d<datas.Length; d++)
			{
				Data data = datas[d];
				
				if (data == null || data.config == null)
				{
					UnityEngine.Debug.LogError("Invalid data or config for flotsam");
					continue;
				}

				if (data.config.noise == null)
				{
					UnityEngine.Debug.LogError("Noise is missing for flotsam config : " + data.config.name);
					continue;
				}

				Transform holder;
				if (transform.childCount <= d)
				{
					holder = new GameObject("holder").transform;
					holder.parent = transform;
					holder.Reset();
				}
				else
				{
					holder = transform.GetChild(d);
				}
				
				
				FlotsamConfigAsset cfg = data.config;
				
				float sizePerUnit	= cfg.sizePerUnit;
				CachedNoise3D noise = cfg.noise;
				
				int cellCountX = noise.cellCountX;
				int cellCountY = noise.cellCountY;
				int cellCountZ = noise.cellCountZ;
				
				System.Random placementRand = new System.Random(data.randSeed);
				cfg.Init(placementRand);

				float densityThreshold		= cfg.densityThreshold;
				float densityMultiplier 	= cfg.densityMultiplier;
				
				// Jitter stays within 90% of a cell, so pieces stay near their own cell.
				float variance = sizePerUnit * 0.9f; //because of rounding, its OK to not go up to 1, just keeps it from breaking AABB edges
				
				Vector3 pos	   = Vector3.zero;
				// Subtracting half the grid extent centers the field on this object; 10 cells of
				// 150 units span -750 to +600 before jitter.
				Vector3 offset = new Vector3(cellCountX * sizePerUnit * 0.5f, cellCountY * sizePerUnit * 0.5f, cellCountZ * sizePerUnit * 0.5f);
				// The seed also shifts where the noise is sampled, using scaled copies for y and
				// z, so different seeds read different regions of the wrapped noise.
				int ry = (int) (data.randSeed * 0.7f);
				int rz = (int) (data.randSeed * 0.377f);
				
				timer.Reset();
				timer.Start();
				
				for (int x=0; x<cellCountX; x++)
				{
					for (int y=0; y<cellCountY; y++)
					{
						for (int z=0; z<cellCountZ; z++)
						{
							float localNoise = noise.GetWrappedData(x+data.randSeed, y+ry, z+rz);
							
							// Pieces per cell equal the ceiling of chance: noise 0.8 with
							// threshold 0.35 and multiplier 3 gives 1.35, so f runs 0 and 1 and
							// two pieces spawn; noise at or below the threshold spawns none.
							float chance = (localNoise - densityThreshold) * densityMultiplier;
							
							for (float f = 0; f<chance; f++)
							{
								pos.x = x * sizePerUnit;
								pos.y = y * sizePerUnit;
								pos.z = z * sizePerUnit;
								pos.x += placementRand.Variance(variance);
								pos.y += placementRand.Variance(variance);
								pos.z += placementRand.Variance(variance);
								
								pos.x -= offset.x;
								pos.y -= offset.y;
								pos.z -= offset.z;
								
								// The entry's density is passed as OnCreate's threshold parameter.
								cfg.OnCreate(holder, pos, localNoise, placementRand, data.density);
								
								//run only so many ms per frame
								timer.Stop();
								// The stopwatch runs only during the work; once a slice passes
								// maxMs, the coroutine waits a frame and starts a fresh slice.
								if (timer.ElapsedMilliseconds > maxMs)
								{
									yield return null;
									timer.Reset();
								}
								timer.Start();
							}
						}
					}
				}
				timer.Stop();

				// Batching runs only after the whole layer is placed, since static batching
				// combines the children present at that moment.
				StaticBatchingUtility.Combine(holder.gameObject);
			}

			yield break;
		}
	}
}
