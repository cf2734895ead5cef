/*
 * Per-layer flotsam settings read by FlotsamDescriptor: the prefabs to scatter, the cached 3D
 * noise that decides where, cell size, scale range and density controls. Subclasses override Init,
 * called once per generation pass with the placement random, and OnCreate, called for each
 * placement, which can delegate to DoStandardCreate.
 */
using UnityEngine;

namespace TelveVia
{
	public class FlotsamConfigAsset : ScriptableObject
	{
		public GameObject[] prefabs;

		public CachedNoise3D	noise;
		public float			sizePerUnit = 150;
		
		public Vector2	scaleRange = new Vector2(1.5f, 9f);
		
		[Range(0.1f, 16.0f)]
		public float 	densityMultiplier = 3f;
		
		[Range(0, 1)] 
		public float	densityThreshold = 0.35f;
		
		[Tooltip("Does this render on an iPad2 level device (ld, 512mb")]
		public bool		drawOnLowEndHardware = true;

		public virtual void Init(System.Random rand)
		{
		}

		public virtual void OnCreate(Transform rootTrans, Vector3 pos, float localNoise, System.Random rand, float threshold)
		{
		}
		
		protected Transform DoStandardCreate(Transform rootTrans, Vector3 pos, float localNoise, System.Random rand, float threshold)
		{
			float distNorm = rand.Range(0f, 1f);
			// Squaring biases toward small pieces: a draw of 0.5 becomes 0.25, giving scale 3.375
			// with the default 1.5–9 range.
			distNorm *= distNorm;
			float scale = Mathf.Lerp(scaleRange.x, scaleRange.y, distNorm);

			int prefabIndex = (int)rand.Range(0f, prefabs.Length);

			GameObject go = GameObject.Instantiate(prefabs[prefabIndex]) as GameObject;
			Transform t = go.transform;
			t.parent = rootTrans;
			t.localPosition = pos;
			// Each axis gets an independent random Euler angle from Variance(180), applied in
			// world space, since rotation rather than localRotation is set.
			t.rotation = Quaternion.Euler(rand.Variance(180f), rand.Variance(180f), rand.Variance(180f));
			t.localScale = new Vector3(scale, scale, scale);
			
			return t;
		}
	}
}
