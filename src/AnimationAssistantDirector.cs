/*
 * Merges clips from ClipBoardAsset groups and per-designation overrides into one master list keyed
 * by designation, then loads every clip into a single Animation component so that clips can be
 * played or sampled by designation and name. Setup runs from Awake, or from Start if Awake did not
 * finish it. Start then launches a coroutine that runs the background actions in order, each after
 * its own delay. Animation events can drive listed actor animations and the spaceship's own
 * director. The audio helpers create AudioSource components when first needed, and spawn temporary
 * child sources while the shared one is busy.
 */
using System.Collections;
using System.Collections.Generic;
using TelveVia;
using UnityEngine;

public class AnimationAssistantDirector : MonoBehaviour
{
	/// <summary>
	/// Replaces every entry with the same Data name in its designation, or is appended when there
	/// is none; a designation no group uses gets a master holding only its overrides.
	/// </summary>
	[System.Serializable]
	public class ClipOverride
	{
		public string designation;
		public ClipBoardAsset.Data data;
	}

	[System.Serializable]
	public class ClipGroup
	{
		public ClipBoardAsset clipBoard;
	}

	[System.Serializable]
	public class ClipMaster
	{
		public string designation;
		public List<ClipBoardAsset.Data> clipData;
	}

	[Tooltip( "Animation Component to feed clips to..." )]
	public Animation anim;

	[Header( "ClipBoardAssets")]
	[Tooltip( "Premade collections of clips..." )]
	public ClipGroup[] clipGroup;

	[Header( "Override Clips")]
	[Tooltip( "These clips will replace any ClipBoard Clips with the same name.")]
	public ClipOverride[] clipOverrides;

	/// <summary>
	/// Built by CreateList with one entry per distinct designation, in the order first seen (clip
	/// groups, then overrides); every lookup below scans it, so it must exist before PlayClip,
	/// SampleClip or the query methods run.
	/// </summary>
	private ClipMaster[] clipMasterList;

	[Tooltip( "Get the SpaceShip instance as an actor on awake" )]
	public bool findSpaceShip;
	/// <summary>
	/// Holds the spaceship model's Animation when findSpaceShip is set and the instance exists at
	/// Awake or Start; otherwise it stays null.
	/// </summary>
	private AnimationActor spaceShipActor;

	[System.Serializable]
	public class AnimationActor
	{
		public string name;
		public Animation anim;
	}
	[Tooltip( "Animations that you want to queue from this parent Animation" )]
	[Header( "Animation Actors")]
	public List<AnimationActor> animationActors = new List<AnimationActor>();

	public enum BackgroundActionType
	{
		play,
		sample
	}

	[System.Serializable]
	public class BackgroundAction
	{
		public AnimationAssistantDirector anim;
		public string designation;
		public string name;
		public WrapMode wrap;
		public BackgroundActionType type;
		public float delay;
		public float speed;
	}
	[Tooltip( "These animations will play after a designated delay once setup is complete" )]
	[Header( "Background Actions")]
	public BackgroundAction[] backgroundActions;

	/// <summary>
	/// Set only at the end of AddClipsToAnim, so Start skips a second setup once Awake has finished
	/// one.
	/// </summary>
	private bool hasSetup;

	private AudioSource loopingSource;
	private AudioSource audioSource;

	void Awake()
	{
		if ( !hasSetup )
		{
			// Must come before AddClipsToAnim, which reads clipMasterList.
			CreateList();
			AddClipsToAnim();
		}

		GetSpaceShipActor();
	}

	public void Start()
	{
		// For Editor purposes
		if ( !hasSetup )
		{
			CreateList();
			AddClipsToAnim();
		}

		GetSpaceShipActor();

		StartCoroutine( ActionBackground() );
	}

	public void GetSpaceShipActor()
	{
		// Set spaceShip actor
		if ( findSpaceShip && TelveVia.SpaceShip.instance != null )
		{
			spaceShipActor = new AnimationActor();
			spaceShipActor.name = "SpaceShip_Instance";
			spaceShipActor.anim = TelveVia.SpaceShip.instance.model.animAD.anim;
		}
	}
	/// <summary>
	/// Example: groups A and B with designation "ship", group C with "fx", and an override ("ship",
	/// "idle") give masters ["ship", "fx"]; "ship" holds A's clips then B's, with any "idle"
	/// entries swapped for the override's data, or the override appended if none exist.
	/// </summary>
	private void CreateList()
	{
		// Get list of Designations
		List<string> desList = new List<string>();
		for ( int i = 0; i < clipGroup.Length; i ++ )
		{
			ClipGroup cg = clipGroup[i];

			// Each clip group needs a clipBoard assigned; a null one throws here.
			if ( !desList.Contains( cg.clipBoard.ClipDesignation ) )
			{
				desList.Add( cg.clipBoard.ClipDesignation );
			}
		}

		for ( int i = 0; i < clipOverrides.Length; i ++ )
		{
			ClipOverride pr = clipOverrides[i];

			if ( !desList.Contains( pr.designation ) )
			{
				desList.Add( pr.designation );
			}
		}

		// Create Master Clip List
		clipMasterList = new ClipMaster[desList.Count];
		for ( int i = 0; i < clipMasterList.Length; i ++ )
		{
			ClipMaster master = new ClipMaster();
			clipMasterList[i] = master;

			master.designation = desList[i];
			master.clipData = new List<ClipBoardAsset.Data>();


			// For each clipGroup with matching designation...
			for ( int j = 0; j < clipGroup.Length; j ++ )
			{
				ClipGroup cg = clipGroup[j];

				if ( cg.clipBoard.ClipDesignation == master.designation )
				{
					for ( int k = 0; k < cg.clipBoard.Clips.Length; k ++ )
					{
						master.clipData.Add( cg.clipBoard.Clips[k] );
					}
				}
			}

			// Overrides
			for ( int j = 0; j < clipOverrides.Length; j ++ )
			{
				ClipOverride cp = clipOverrides[j];

				if ( cp.designation == master.designation )
				{
					bool replaced = false;
					// There is no break, so every entry with that name is replaced; a later
					// override with the same name also replaces an earlier one.
					for ( int k = 0; k < master.clipData.Count; k ++ )
					{
						if ( master.clipData[k].name == cp.data.name )
						{
							master.clipData[k] = cp.data;
							replaced = true;
						}
					}

					if ( !replaced )
					{
						master.clipData.Add( cp.data );
					}
				}
			}

		}
	}

	/// <summary>
	/// If the Animation already has clips, the component is destroyed and a fresh one is added to
	/// clear them, and the anim field then points at the new component. Clips are registered under
	/// the AnimationClip's own name, not the Data name.
	/// </summary>
	private void AddClipsToAnim()
	{
		// Cleanup
		if ( anim.GetClipCount() > 0 )
		{
			GameObject go = anim.gameObject;
			DestroyImmediate( anim );
			anim = go.AddComponent<Animation>();
		}

		// Add all clips
		for ( int i = 0; i < clipMasterList.Length; i ++ )
		{
			ClipMaster master = clipMasterList[i];

			for ( int j = 0; j < master.clipData.Count; j ++ )
			{
				ClipBoardAsset.Data data = master.clipData[j];

				// Null entries and entries with no clip are skipped.
				if ( data != null && data.clip != null )
				{
					anim.AddClip( data.clip, data.clip.name );
				}
			}
		}
		hasSetup = true;
	}

	/// <summary>
	/// Scans every Data whose name matches target in the matching designation; there is no break,
	/// so the last match is the one left playing. Returns the clip length in seconds, not scaled by
	/// speed (a 2 s clip at speed 2 still returns 2), or 0 when nothing matches. With queue set,
	/// the clip waits for the clips already playing to finish.
	/// </summary>
	public float PlayClip(string des, string target, float speed = 1, WrapMode wrap = WrapMode.ClampForever, bool queue = false )
	{
		// Plays a clip and thens returns the length
		float retVal = 0;
		bool pass = false;

		for ( int i = 0; i < clipMasterList.Length; i ++ )
		{
			ClipMaster master = clipMasterList[i];

			if ( master.designation == des )
			{
				for ( int j = 0; j < master.clipData.Count; j ++ )
				{
					ClipBoardAsset.Data data = master.clipData[j];

					if ( data.name == target )
					{
						anim.clip = data.clip;
						// The state is looked up by clip name, so the clip must have been added by
						// AddClipsToAnim or this throws.
						anim[data.clip.name].speed = speed;
						anim.wrapMode = wrap;

						if ( !queue )
						{
							anim.Play( PlayMode.StopAll );
						}
						else
						{
							anim.PlayQueued( anim.clip.name );
						}

						retVal = data.clip.length;

						pass = true;
					}
				}
			}
		}

		return retVal;
	}

	/// <summary>
	/// Plays the clip named by stringParameter on the actor at index intParameter; an index outside
	/// the list throws.
	/// </summary>
	public void QueueActor( AnimationEvent evt )
	{
		// Zero Indexed
		AnimationActor actor = animationActors[evt.intParameter];

		if ( actor != null && !string.IsNullOrEmpty( evt.stringParameter ) )
		{
			actor.anim.Play( actor.anim.GetClip( evt.stringParameter ).name );
		}
	}

	/// <summary>
	/// Sends stringParameter as a clip name to the spaceship's director under the "engine"
	/// designation.
	/// </summary>
	public void QueueSpaceShip( AnimationEvent evt )
	{
		if ( TelveVia.SpaceShip.instance != null )
		{
			TelveVia.SpaceShip.instance.model.animAD.PlayClip( "engine", evt.stringParameter, 1, WrapMode.ClampForever );
		}
	}

	/// <summary>
	/// Poses the object at time sample (in seconds) of the matching clip and leaves it there. Play
	/// enables the state so that Sample evaluates it, and Stop plus clearing anim.clip keep it from
	/// advancing further.
	/// </summary>
	public void SampleClip(string des, string target, float sample)
	{
		bool pass = false;

		for ( int i = 0; i < clipMasterList.Length; i ++ )
		{
			ClipMaster master = clipMasterList[i];

			if ( master.designation == des )
			{
				for ( int j = 0; j < master.clipData.Count; j ++ )
				{
					ClipBoardAsset.Data data = master.clipData[j];

					if ( data.name == target )
					{
						anim.clip = data.clip;

						anim.Play( PlayMode.StopAll );
						anim[data.clip.name].time = sample;
						anim.Sample();
						anim.Stop();
						anim.clip = null;

						pass = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Actions run one after another, so delays add up: delays of 1 and 2 fire at 1 s and 3 s.
	/// WaitForSeconds uses scaled time.
	/// </summary>
	IEnumerator ActionBackground()
	{
		int i = 0;
		while ( i < backgroundActions.Length )
		{
			BackgroundAction act = backgroundActions[i];
			yield return new WaitForSeconds( act.delay );

			// Play or Sample
			if ( act.type == BackgroundActionType.sample )
			{
				act.anim.SampleClip( act.designation, act.name, act.delay );
			}
			else if ( act.type == BackgroundActionType.play )
			{
				act.anim.PlayClip( act.designation, act.name, act.speed, act.wrap );
			}

			++ i;
		}
	}

	/// <summary>
	/// Null clips are ignored. The first call creates a 2D source on the cutscenes mixer group;
	/// while it is playing, a new clip goes to a temporary source so that sounds overlap.
	/// </summary>
	public void PlayOneShotAudio(AudioClip clip)
	{
		if ( clip == null )
		{
			return;
		}

		if ( audioSource == null )
		{
			audioSource = gameObject.AddComponent<AudioSource>();
			audioSource.playOnAwake = false;
			audioSource.spatialBlend = 0;
			audioSource.outputAudioMixerGroup = MasterMixer.instance.groups.cutscenes;
		}

		if ( audioSource.isPlaying )
		{
			StartCoroutine( CreateAdditionalAudio( clip ) );
		}
		else
		{
			audioSource.clip = clip;
			audioSource.PlayOneShot( clip );
		}
	}

	/// <summary>
	/// The temporary source sits on a child at the local origin and is destroyed after clip.length
	/// seconds of scaled time.
	/// </summary>
	public IEnumerator CreateAdditionalAudio(AudioClip clip)
	{
		GameObject temp = new GameObject();
		AudioSource tempAudio = temp.AddComponent<AudioSource>();
		temp.transform.SetParent( transform );
		temp.transform.localPosition = Vector3.zero;
		tempAudio.playOnAwake = false;
		tempAudio.spatialBlend = 0;
		tempAudio.outputAudioMixerGroup = MasterMixer.instance.groups.cutscenes;


		tempAudio.clip = clip;
		tempAudio.PlayOneShot( clip );

		yield return new WaitForSeconds( clip.length );

		Destroy( temp );
	}

	/// <summary>
	/// Uses one looping 2D source on the cutscenes_background group; each call replaces the current
	/// clip and restarts playback.
	/// </summary>
	public void PlayLoopingAudio(AudioClip clip)
	{
		if ( clip == null )
		{
			return;
		}

		if ( loopingSource == null )
		{
			loopingSource = gameObject.AddComponent<AudioSource>();
			loopingSource.playOnAwake = false;
			loopingSource.spatialBlend = 0;
			loopingSource.loop = true;
			loopingSource.outputAudioMixerGroup = MasterMixer.instance.groups.cutscenes_background;
		}

		loopingSource.clip = clip;
		loopingSource.Play();
	}

	/// <summary>
	/// Returns the Data name of a random entry (the key PlayClip expects), or null if the
	/// designation is absent. The integer Random.Range excludes its upper bound, so every index can
	/// be chosen; an empty clip list gives index 0 and throws.
	/// </summary>
	public string RandomClipFromDesignation(string des)
	{
		string retVal = null;
		for ( int i = 0; i < clipMasterList.Length; i ++ )
		{
			ClipMaster master = clipMasterList[i];

			if ( master.designation == des )
			{
				int rand = Random.Range( 0, master.clipData.Count );
				retVal = master.clipData[rand].name;
			}
		}

		return (retVal == null) ? null : retVal;
	}

	/// <summary>
	/// Takes target before des, the reverse of PlayClip's order.
	/// </summary>
	public bool CheckForClipFromDesignation(string target, string des)
	{
		bool retVal = false;

		for ( int i = 0; i < clipMasterList.Length; i ++ )
		{
			ClipMaster master = clipMasterList[i];

			if ( master.designation == des )
			{
				for ( int j = 0; j < master.clipData.Count; j ++ )
				{
					ClipBoardAsset.Data data = master.clipData[j];

					if ( data.name == target )
					{
						retVal = true;
					}
				}
			}
		}

		return retVal;
	}
}
