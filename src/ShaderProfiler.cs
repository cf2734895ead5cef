/*
 * Measures, one shader per rendered frame, how long it takes to draw a full-screen quad many times
 * with each listed shader, and shows the rolling results as a sortable table. Start fills in a
 * result for each shader with its pass count. After each render of the camera it sits on, Profile
 * swaps the next shader onto a shared material and its child renderers, draws, records the frame
 * time, then rebuilds and sorts the list that OnGUI prints. After the last test, one extra frame
 * only resets the index and advances the frame counter.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShaderProfiler : MonoBehaviour
{
	[System.Serializable]
	public class Test
	{
		public Shader shader;
		/// <summary>
		/// Shader texture property names that receive the profiler's texture before drawing.
		/// </summary>
		public List<string> textureIds = new List<string>();
	}

	public Texture2D texture;
	public int drawCount = 50;

	public bool ignoreHidden = true;

	public List<Test> tests = new List<Test>();
	/// <summary>
	/// Keyed by shader name, so tests that share a shader also share one Result.
	/// </summary>
	public Dictionary< string, Result > results = new Dictionary<string, Result>();
	public List< ResultDisplay > resultDisplay = new List<ResultDisplay>();

	Vector2	scroll;
	Texture2D background;

	public class ResultDisplay
	{
		public string name;
		public float average;
		public float last;
		public Vector2 minMax;
		public int passes;
	}
	public class Result
	{
		public int passes;
		/// <summary>
		/// Rolling window: Add drops the oldest sample once more than 10 are held.
		/// </summary>
		List<float> data = new List<float>();

		public void Add(float f)
		{
			data.Add(f);
			if(data.Count > 10) data.RemoveAt(0);
		}

		public ResultDisplay GetDisplayData()
		{
			var d = new ResultDisplay();
			d.passes = passes;
			float min,max,average;
			Stats( out average, out min, out max );
			d.average = average;
			d.minMax.x = min;
			d.minMax.y = max;
			d.last = Last();
			return d;
		}

		public void Stats( out float average, out float min, out float max )
		{
			// These starting values are returned unchanged when there are no samples: average 0,
			// min 100000000, max 0.
			min = 100000000.0f;
			max = 0.0f;
			average = 0.0f;

			if( data.Count == 0 ) return;

			float[] arr = data.ToArray();
			for (int i = 0; i < arr.Length; i++)
			{
				float n = arr[i];
				average +=n;
				if( n < min ) min = n;
				if( n > max ) max = n;
			}

			average /= arr.Length;
		}

		public float Last()
		{
			if(data.Count==0) return 0;
			return data[data.Count-1];
		}
	}

	private enum SortMode
	{
		Name = 0,
		Average = 1,
		Min = 2,
		Max = 3,
		Last = 4,
		Passes = 5,
	}


	/// <summary>
	/// A sortDir of 1 ranks larger values first, because each numeric comparer returns sortDir when
	/// x is smaller. Name sorting ignores sortDir.
	/// </summary>
	SortMode sorting = SortMode.Average;
	private int sortDir = 1;

    /// <summary>
    /// Clicking the current column flips the direction, while clicking another column keeps the
    /// current direction.
    /// </summary>
    private void SortToggle(SortMode mode)
    {
		if( sorting == mode)
			sortDir *= -1;
		else
			sorting = mode;
    }

    void OnGUI()
	{
		// A 1x1 dark translucent texture, made once, is stretched behind the table's left 1030
		// pixels.
		if( background == null )
		{
			background = new Texture2D(1,1);
			background.SetPixel(0,0, new Color(0.1f, 0.1f, 0.1f, 0.8f));
			background.Apply();
		}
		GUI.DrawTexture(new Rect(0,0, 1030, Screen.height), background);

		GUILayout.BeginHorizontal();
		if(GUILayout.Button("Shader Name", GUILayout.Width(300))) { SortToggle(SortMode.Name);}
		GUILayout.Label("Frame:" + curPass.ToString(), GUILayout.Width(90));
		GUILayout.Label("Draws:" + drawCount.ToString(), GUILayout.Width(90));
		if(GUILayout.Button("Average", GUILayout.Width(100))) { SortToggle(SortMode.Average);}
		if(GUILayout.Button("Last Frame", GUILayout.Width(100))) { SortToggle(SortMode.Last);}
		if(GUILayout.Button("Min", GUILayout.Width(100))) { SortToggle(SortMode.Min);}
		if(GUILayout.Button("Max", GUILayout.Width(100))) { SortToggle(SortMode.Max);}
		if(GUILayout.Button("Passes", GUILayout.Width(100))) { SortToggle(SortMode.Passes);}
		GUILayout.EndHorizontal();

		scroll = GUILayout.BeginScrollView(scroll);
		for (int i = 0; i < resultDisplay.Count; i++)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label( resultDisplay[i].name, GUILayout.Width(500));
			GUILayout.Label( resultDisplay[i].average.ToString(), GUILayout.Width(100));
			GUILayout.Label( resultDisplay[i].last.ToString(), GUILayout.Width(100));
			GUILayout.Label( resultDisplay[i].minMax.x.ToString(), GUILayout.Width(100));
			GUILayout.Label( resultDisplay[i].minMax.y.ToString(), GUILayout.Width(100));
			GUILayout.Label( resultDisplay[i].passes.ToString(), GUILayout.Width(100));
			GUILayout.EndHorizontal();
		}
		GUILayout.EndScrollView();
	}

	void Prefill()
	{
		results.Clear();
		for (int i = 0; i < tests.Count; i++)
		{
			var test = tests[i];
			var shader = test.shader;
			var r = new Result();

			// Assigns each shader to the one material only to read its passCount for the table.
			material.shader = shader;
			r.passes = material.passCount;
			results[shader.name] = r;
		}
	}

	Material material;

	void Start () {
		material = new Material(Shader.Find("Diffuse"));
		Prefill();
	}

	int curPass = 1;
	int curIdx = 0;
	float lastTime = 0.0f;

	/// <summary>
	/// Unity calls this after the camera this component is on renders, so each rendered frame
	/// profiles at most one shader.
	/// </summary>
	void OnPostRender(){
		Profile( drawCount );
	}

	void Profile ( int passCount )
	{
		if( curIdx < tests.Count )
		{
			var test = tests[curIdx];
			var shader = test.shader;
			curIdx ++;


			material.shader = shader;

			// Every child must have a Renderer. They all share the material, so they also draw
			// with the shader under test.
			var childCount = transform.childCount;
			for (int i = 0; i < childCount; i++) 
			{
				var child = transform.GetChild(i);
				var rend = child.GetComponent<Renderer>();
				rend.sharedMaterial = material;
			}

			for (int i = 0; i < test.textureIds.Count; ++i) 
			{
				material.SetTexture(test.textureIds[i], texture);
			}

			// Each of the passCount repetitions draws a quad covering the whole orthographic 0..1
			// view once per material pass, so 50 draws of a two-pass shader submit 100 quads.
			for (int n = 0; n < passCount; n++) 
			{
				GL.PushMatrix();
				GL.Color(Color.white);
				GL.LoadOrtho();
				for (int i = 0; i < material.passCount; i++){
					material.SetPass(i);
					GL.Begin(GL.QUADS);
					GL.TexCoord(Vector3.zero);            GL.Vertex3(0,0,0);
					GL.TexCoord(new Vector3(0,1,0));        GL.Vertex3(0,1,0);
					GL.TexCoord(new Vector3(1,1,0));        GL.Vertex3(1,1,0);
					GL.TexCoord(new Vector3(1,0,0));        GL.Vertex3(1,0,0);
					GL.End();
				}
				GL.PopMatrix();
			}


			// The sample is the real time between successive profiled frames, so it includes the
			// rest of the frame alongside these draws.
			var t = Time.realtimeSinceStartup - lastTime;
			lastTime = Time.realtimeSinceStartup;
			results[ shader.name ].Add( t );
		}
		else
		{
			curIdx = 0;
			curPass ++;
		}

		resultDisplay.Clear();
		foreach (var key in results.Keys) 
		{
			var res = results[key];
			var data = res.GetDisplayData();
			data.name = key;
			resultDisplay.Add(data);
		}

		switch(sorting)
		{
		case SortMode.Average:
			resultDisplay.Sort( (x,y)=>{
				return x.average == y.average ? 0 : x.average < y.average ? sortDir : -1*sortDir;
			});
			break;

		case SortMode.Last:
			resultDisplay.Sort( (x,y)=>{
				return x.last == y.last ? 0 : x.last < y.last ? sortDir : -1*sortDir;
			});
			break;

		case SortMode.Min:
			resultDisplay.Sort( (x,y)=>{
				return x.minMax.x == y.minMax.x ? 0 : x.minMax.x < y.minMax.x ? sortDir : -1*sortDir;
			});
			break;

		case SortMode.Max:
			resultDisplay.Sort( (x,y)=>{
				return x.minMax.y == y.minMax.y ? 0 : x.minMax.y < y.minMax.y ? sortDir : -1*sortDir;
			});
			break;

		case SortMode.Name:
			resultDisplay.Sort( (x,y)=>{
				return x.name.CompareTo( y.name );
			});
			break;

		case SortMode.Passes:
			resultDisplay.Sort( (x,y)=>{
				return x.passes == y.passes ? 0 : x.passes < y.passes ? sortDir : -1*sortDir;
			});
			break;
		}
	}
}
