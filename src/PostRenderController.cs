/*
 * Runs deferred actions from two one-shot queues and unloads unused assets every 15 seconds. The
 * camera queue is drained after any camera finishes rendering, and the mesh queue only when
 * InvokeMeshPostRender is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PostRenderController : MonoBehaviour
{
	private readonly Queue<Action> meshPostRenders = new Queue<Action>();
	private readonly Queue<Action> cameraPostRenders = new Queue<Action>();
	private readonly WaitForSeconds cleanupDelay = new WaitForSeconds(15f);

	private AsyncOperation currentOperation;

	IEnumerator Start()
	{
		while (true)
		{
			// A new unload is started only after the previous one has finished, so unload
			// operations never overlap.
			if (currentOperation == null || currentOperation.isDone)
			{
				currentOperation = Resources.UnloadUnusedAssets();
			}

			yield return cleanupDelay;
		}
	}

	void Awake()
	{
		// The hook fires for every camera, so queued camera actions run after the first camera
		// render that follows their enqueue.
		Camera.onPostRender += (cam) => { InvokeCallback(cameraPostRenders); };
    }

	public void InvokeMeshPostRender()
	{
		InvokeCallback(meshPostRenders);
    }

	/// <summary>
	/// Each action runs once and is removed; an action enqueued while draining still runs in the
	/// same pass, because the loop re-checks Count.
	/// </summary>
	private static void InvokeCallback(Queue<Action> callbacks)
	{
		while (callbacks.Count > 0)
		{
			callbacks.Dequeue()();
		}
	}

	public void AddPostCamRenderCallback(Action action)
	{
		cameraPostRenders.Enqueue(action);
	}

	public void AddPostMeshCallbacks(Action action)
	{
		meshPostRenders.Enqueue(action);
	}

    #region Debugging
    private void ShowUnityObjects()
	{
		Material[] materials = FindObjectsOfType<Material>();
		Mesh[] meshes = FindObjectsOfType<Mesh>();

		RuntimeValues.StartGroup("Unity");

		RuntimeValues.Watch("Material", materials.Length);
		RuntimeValues.Watch("Meshes", meshes.Length);

		RuntimeValues.EndGroup();
	}
	#endregion
}
