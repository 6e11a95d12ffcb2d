// Stand-in for the Unity Thread Helper asset: Dispatch queues an action that runs on the main thread
// in the next frame's Update.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityThreadHelper : MonoBehaviour
{
	public class ActionDispatcher
	{
		internal readonly Queue<Action> actions = new Queue<Action>();
		public void Dispatch(Action action) { lock (actions) actions.Enqueue(action); }
	}

	static readonly ActionDispatcher dispatcher = new ActionDispatcher();
	static UnityThreadHelper helper;

	public static ActionDispatcher Dispatcher
	{
		get
		{
			if (helper == null)
			{
				GameObject go = new GameObject("UnityThreadHelper");
				DontDestroyOnLoad(go);
				helper = go.AddComponent<UnityThreadHelper>();
			}
			return dispatcher;
		}
	}

	void Update()
	{
		while (true)
		{
			Action a;
			lock (dispatcher.actions) { if (dispatcher.actions.Count == 0) return; a = dispatcher.actions.Dequeue(); }
			a();
		}
	}
}
