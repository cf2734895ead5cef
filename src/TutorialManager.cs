/*
 * Turns tutorial command messages into TutorialCommand objects and runs them one at a time. The
 * next command starts only when the current one calls its completion callback, with two
 * end-of-frame waits in between. When the queue runs dry, executeOnEnqueue makes the next enqueued
 * command start at once. The class also maps "Panel:id" strings to GameObjects registered by
 * TutorialID, and holds UI-targeting actions until their target registers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MiniJSON;

public class TutorialManager : SingletonMonoBehaviour<TutorialManager, CreateOnRequest>
{
	public event Action OnQueueEmpty;
	/// <summary>
	/// A tutorial key containing NPE_PREFIX is accepted only when the number after the prefix is at
	/// least this value.
	/// </summary>
	static int MIN_NPE_VERSION = 17;
	const string NPE_PREFIX = "stt_npe_v";
	public event Action<string, GameObject> OnTutorialIDRegistered;
	public event Action<string> OnTutorialIDDeregistered;

	// Tutorial IDs
	private Dictionary<string, GameObject> tutorialIds = new Dictionary<string, GameObject>();
	private List<long> currentDeferredCommands = new List<long>();
	/// <summary>
	/// Seeded with the current time in milliseconds, since a tick is 100 nanoseconds, and then
	/// incremented, so each deferred command gets a distinct id.
	/// </summary>
	private long deferredId = DateTime.Now.Ticks/10000;


	// Command queue state
	private Queue<TutorialCommand> queue = new Queue<TutorialCommand>();
	private bool paused = false;
	private bool executeOnEnqueue = false;		// Whether to start executing when commands are queued

	// Retain the current running command to prevent garbage collection
	private TutorialCommand runningCommand = null;

	// Basic protection against multiple commands from the server in the unlikely
	// event that our message ack gets lost
	private string lastMsgIdentifier = string.Empty;

	private bool started = false;
	private bool resetSent = false;

	// Support for UI targeting commands
	private Dictionary<string, Queue<Action<List<GameObject>>>> queuedUITargetCommands = new Dictionary<string, Queue<Action<List<GameObject>>>>();

	// Command queue processing
	static char[] delimiters = { ':' };

	/// <summary>
	/// Nothing runs until this is called. If the queue is empty at this point, OnQueueEmpty fires
	/// and executeOnEnqueue is turned on.
	/// </summary>
	public void StartProcessingCommands()
	{
		started = true;
		ExecuteNextCommand();
	}

	public void Pause(bool paused)
	{
		if (this.paused == paused)
		{
			return;
		}
		this.paused = paused;
		// Resuming starts the next command only when none is running and processing has begun.
		// Pausing never interrupts the running command; it only stops the next one from being
		// taken.
		if (!this.paused && runningCommand == null && started)
		{
			ExecuteNextCommand();
		}
	}

	public void PrepareSkip()
	{
		// New commands run as soon as they arrive only if processing has already started.
		queue.Clear();
		executeOnEnqueue = started;
	}

	public int QueueSize()
	{
		return queue.Count;
	}

	public bool HasCommands()
	{
		return (queue.Count > 0 || runningCommand != null);
	}

	List<string> commandNames = new List<string>();

	public string QueueInfo()
	{
		if (!HasCommands())
		{
			return string.Empty;
		}
		commandNames.Clear();
		if (runningCommand != null)
		{
			commandNames.Add(string.Format("<#FF0000FF>{0}</color>", runningCommand.Info()));
		}
		foreach (var command in queue)
		{
			commandNames.Add(command.Info());
		}
		return string.Join("\n", commandNames.ToArray());
	}

	private void ExecuteNextCommand()
	{
		// This check comes before the pause check, so OnQueueEmpty still fires while paused.
		if (queue.Count == 0)
		{
			HandleEmptyQueue();
			return;
		}

		if (paused)
		{
			return;
		}

		executeOnEnqueue = false;
		runningCommand = queue.Dequeue();

		// Only this callback moves the queue forward, so a command that never calls it stalls
		// every command behind it.
		runningCommand.Execute(() =>
		{
			runningCommand = null;

			if (queue.Count > 0)
			{
				StartCoroutine(ExecuteNextCommandAfterFrame());
			}
			else
			{
				HandleEmptyQueue();
			}
		});
	}

	void HandleEmptyQueue()
	{
		executeOnEnqueue = true;
		if (OnQueueEmpty != null)
		{
			OnQueueEmpty();
		}
	}

	IEnumerator ExecuteNextCommandAfterFrame()
	{
		// Allow Unity to handle deleted objects before running the next command.
		// Commands that unlock the UI need a couple of frames before the targeting
		// commands after them are ready to run.
		yield return Yielders.EndOfFrame;
		yield return Yielders.EndOfFrame;

		ExecuteNextCommand();
	}

	long GetNextDeferredId() 
	{
		deferredId = deferredId + 1;
		return deferredId;
	}

	public void ReceiveCommands(string msgIdentifier, string messageKey, string[] commands)
	{

		// Only an exact repeat of the last identifier is ignored; an older identifier that arrives
		// later is processed again.
		if (lastMsgIdentifier != msgIdentifier)
		{
			lastMsgIdentifier = msgIdentifier;

			// For example, the key "stt_npe_v17:3" gives step "stt_npe_v17" and step id "3". The
			// second part must parse as an int for the analytics events.
			string[] splitKey = messageKey != null ? messageKey.Split(delimiters) : null;
			string messageStepId = splitKey != null ? splitKey[1] : null;

			if (messageKey != null)
			{
				new TalreRia.CustomEvent(this, "cmds-recv")
					.Category("Tutorial")
					.Subcategory(splitKey[0])
					.Value((int.Parse(splitKey[1])))
					.Gameplace("GameClient")
					.Send();
			}


			string step = (splitKey == null) ? Account.Instance.environment.current_tutorial : splitKey[0];
			if (IsValidTutorial(step)) {

				currentDeferredCommands.Clear();

				for (int i = 0; i < commands.Length; ++i)
				{
					string commandJson = commands[i];
					var json = Json.Deserialize(commandJson) as IDictionary<string, object>;
					

					// A deferred command is queued after its given number of seconds, so it lands
					// behind the message's non-deferred commands, which are queued right away in
					// order.
					if (json.ContainsKey("defer")) {
						
						StartCoroutine(DeferredCommand(json, GetNextDeferredId(), Convert.ToInt32(json["defer"]), messageStepId));

					}else {
                        QueueCommand(json, messageStepId);
					}
				}

			}else {
				// Once the skip event is sent, resetSent makes every later key valid, so this
				// branch runs at most once.
				new TalreRia.SkipTutorial(this, Config.GetString("platform"), ConfigFromServer.Instance.platform.realm.cid, ConfigFromServer.Instance.platform.realm.pid, Account.Instance.dbid).Send();
				resetSent = true;
			}

			if (messageKey != null)
			{
				new TalreRia.CustomEvent(this, "cmds-queued")
					.Category("Tutorial")
					.Subcategory(splitKey[0])
					.Value(int.Parse(splitKey[1]))
					.Gameplace("GameClient")
					.Send();
			}
		}
	}

	public IEnumerator DeferredCommand(IDictionary<string, object> json, long deferredId, int seconds, string stepId) 
	{
		// The id is recorded before the first yield, so a Clear from a later valid message during
		// the wait cancels this command.
		currentDeferredCommands.Add(deferredId);
		yield return new WaitForSeconds(seconds);
		if (currentDeferredCommands.Contains(deferredId)) {
			QueueCommand(json, stepId);
		}
	}

	private void QueueCommand(IDictionary<string, object> json, string stepId)
	{
		TutorialCommand command = TutorialCommands.Process(json);
		if (command == null)
		{
			Debug.LogWarning("Tutorial Manager: Error processing tutorial command:" + json);
			return;
		}

		if (stepId != null)
		{
			command.StepId = stepId + " ";
		}

		
		queue.Enqueue(command);

		if (runningCommand != null) {
			// Gives the running command a chance to react to the newly queued one.
			runningCommand.CheckInterrupt();
		}

		if (executeOnEnqueue)
		{
			ExecuteNextCommand();
		}
	}

	// They keep trying to send tutorial commands after they reset the tutorial.
	bool IsValidTutorial( string key ) {
		if (resetSent) {
			return true;
		}
		if ( key != null && key.Contains(NPE_PREFIX) ) {
			int tut_version = 0;
			string version = key.Substring(NPE_PREFIX.Length);
			if ( int.TryParse( version, out tut_version ) ) 
				return ( tut_version >= MIN_NPE_VERSION );
			else
				return false;
		}
		return true;
	}

	public void RegisterTutorialID(string id, GameObject obj)
	{
		if (tutorialIds.ContainsKey(id))
		{
			Debug.LogError(string.Format("Tutorial ID {0} used by multile objects: {1}, {2}", id, tutorialIds[id], obj));
			return;
		}
		tutorialIds[id] = obj;
		// Queued UI-targeting actions for this id run after the frame ends, not inside the
		// caller's Start.
		StartCoroutine(ProcessQueuedUITargetCommands(id));
		if (OnTutorialIDRegistered != null)
		{
			OnTutorialIDRegistered(id, obj);
		}
	}

	public void DeregisterTutorialID(string id)
	{
		tutorialIds.Remove(id);

		if (OnTutorialIDDeregistered != null)
		{
			OnTutorialIDDeregistered(id);
		}
	}

	//Return a list of all game objects that match the given id.
	public List<GameObject> GetTutorialObjects(string id)
	{
		List<GameObject> gos = new List<GameObject>();

		string[] ids = id.Split(':');
		if(ids.Length == 2)
		{
			if(ids[1] == "*") {

				// get all tutorial ids for the given panel
				string panelPrefix = id.Substring(0, id.Length - 1);
				foreach (var kvp in tutorialIds) {
					if (kvp.Key.StartsWith(panelPrefix))
						gos.Add(kvp.Value);
				}
			} else if(tutorialIds.ContainsKey(id))
			{
				gos.Add(tutorialIds[id]);
			}
		}
		else if(ids.Length == 3)
		{
			string targetId = string.Format("{0}:{1}", ids[0], ids[1]);
			if(tutorialIds.ContainsKey(targetId))
			{
				int childLevel = int.Parse(ids[2]);
				GameObject go = tutorialIds[targetId];
				if(childLevel < go.transform.childCount)
				{
					GameObject goChild = go.transform.GetChild(childLevel).gameObject;
					gos.Add(goChild);
				}
			}
		}
		return gos;
	}

	/// <summary>
	/// The action runs now if the id resolves. Otherwise it is queued under that exact string and
	/// runs only when an object registers under the same string.
	/// </summary>
	public void ExecuteCommandOnRegister(string id, Action<List<GameObject>> command)
	{
		List<GameObject> gos = GetTutorialObjects(id);
		if (gos != null && gos.Count > 0)
		{
			command(gos);
		}
		else
		{
			if (!queuedUITargetCommands.ContainsKey(id))
			{
				queuedUITargetCommands[id] = new Queue<Action<List<GameObject>>>();
			}
			queuedUITargetCommands[id].Enqueue(command);
		}
	}

	IEnumerator ProcessQueuedUITargetCommands(string id)
	{
		yield return new WaitForEndOfFrame();
		if (queuedUITargetCommands.ContainsKey(id))
		{
			List<GameObject> gameObjects = GetTutorialObjects(id);
			// If the object was deregistered before the frame ended, the actions stay queued for a
			// later registration.
			if (gameObjects != null && gameObjects.Count > 0)
			{
				Queue<Action<List<GameObject>>> queue = queuedUITargetCommands[id];
				queuedUITargetCommands.Remove(id);
				while (queue.Count > 0)
				{
					Action<List<GameObject>> command = queue.Dequeue();
					command(gameObjects);
				}
			}
		}
	}

	
	/**
	 * Forces the running modeless tooltip to close when the expected action is known to have
	 * been performed.  Normally the tooltip closes through its tutorial_id trigger on
	 * {@link TutorialMaskPanel}; this is for cases where that does not happen.
	 * 
	 * Example:
	 * 
	 * <code>
	 * TutorialManager.instance.ForceFire(GameObject.Find("A_FOR_OXEN").GetComponent<TutorialID>());
	 * </code>
	 * 
	 * @param id	The TutorialID instance whose target you wish to forcibly close this tooltip.
	 * */
	public void ForceFire(TutorialID id)
	{
		// Acts only when the running command is a modeless tooltip whose trigger matches the
		// TutorialID's fully qualified id.
		ModelessTooltipCommand modeless = runningCommand as ModelessTooltipCommand;
		if (modeless != null && modeless.HasTrigger(id.fullyQualifiedId) )
		{
			modeless.Complete();
		}
	}
	
}
