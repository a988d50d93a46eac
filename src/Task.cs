using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A coroutine that can be started, stopped and asked whether it is still running.
/// Not System.Threading.Tasks.Task: it runs on the main thread, frame by frame.
/// </summary>
public class Task
{
  /// <summary>
  /// One runner shared by all tasks, created on the first Start.
  /// </summary>
  private static TaskRunner runner;

  private IEnumerator routine;
  private Coroutine coroutine;

  public bool Running { get; private set; }
  public bool Finished { get; private set; }

  public Task(IEnumerator routine, bool autoStart = true)
  {
    this.routine = routine;
    if (autoStart)
    {
      Start();
    }
  }

  public void Start()
  {
    // A task runs at most once; a finished or stopped task cannot be restarted.
    if (Running || Finished)
    {
      return;
    }
    Running = true;
    coroutine = Runner.StartCoroutine(Run());
  }

  public void Stop()
  {
    if (!Running)
    {
      return;
    }
    Running = false;
    // A stopped task counts as Finished, so IsFinishedAllTasks treats it as done.
    Finished = true;
    if (runner != null && coroutine != null)
    {
      runner.StopCoroutine(coroutine);
    }
    coroutine = null;
    // Disposing the iterator runs the finally blocks it is suspended in.
    IDisposable disposable = routine as IDisposable;
    if (disposable != null)
    {
      disposable.Dispose();
    }
  }

  private IEnumerator Run()
  {
    while (Running)
    {
      bool hasNext;
      try
      {
        hasNext = routine.MoveNext();
      }
      catch (Exception e)
      {
        // An exception ends the task as finished instead of reaching the caller.
        Debug.LogException(e);
        hasNext = false;
      }

      if (!hasNext)
      {
        break;
      }
      yield return routine.Current;
    }
    Running = false;
    Finished = true;
    coroutine = null;
  }

  /// <summary>
  /// Stops every task of the list that is still running.
  /// </summary>
  public static void StopAllTasks(List<Task> tasks)
  {
    if (tasks == null)
    {
      return;
    }
    // Iterates a copy, so the list may change while tasks stop.
    foreach (Task task in tasks.ToArray())
    {
      task.Stop();
    }
  }

  /// <summary>
  /// True when the list holds tasks and none of them is running any more.
  /// </summary>
  public static bool IsFinishedAllTasks(List<Task> tasks)
  {
    if (tasks == null || tasks.Count == 0)
    {
      return false;
    }
    foreach (Task task in tasks)
    {
      if (!task.Finished)
      {
        return false;
      }
    }
    return true;
  }

  private static TaskRunner Runner
  {
    get
    {
      if (runner == null)
      {
        GameObject go = new GameObject("TaskRunner");
        // Kept across scene loads, so loading a scene does not end running tasks.
        UnityEngine.Object.DontDestroyOnLoad(go);
        runner = go.AddComponent<TaskRunner>();
      }
      return runner;
    }
  }

  private sealed class TaskRunner : MonoBehaviour
  {
  }
}
