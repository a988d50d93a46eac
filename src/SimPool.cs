/*
 * SimPool<T> keeps a queue of idle items and a list of live ones, and subclasses decide how items
 * are made, shown and hidden. LinePool does this for Vectrosity lines by toggling each line's
 * GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

internal class LinePool : SimPool<Vectrosity.VectorLine>
{
    private static List<Vector3> EMPTY_LIST = new List<Vector3>();

    public override Vectrosity.VectorLine Create()
    {
        // A new line gets an empty name, the shared empty point list and width 1.
        var line = HasPooledItem == true ? GetPooledItem() : new Vectrosity.VectorLine("",EMPTY_LIST,1);
        line.rectTransform.gameObject.SetActive(true);

        activeItems.Add(line);
        return line;
    }

    public override bool Destroy(Vectrosity.VectorLine target)
    {
        target.rectTransform.gameObject.SetActive(false);

        activeItems.Remove(target);
        inactiveItems.Enqueue(target);

        return true;
    }

    public void Clear()
    {
        // i stays 0, since i++ and i-- cancel; Destroy removes the front line each pass, so the
        // loop ends when the list is empty.
        for (int i = 0; i < activeItems.Count; i++, i--)
        {
            Destroy(activeItems[i]);
        }

        activeItems.Clear();
    }
}

public abstract class SimPool<T>
{
    public abstract bool Destroy(T target);

    public abstract T Create();

    protected Queue<T> inactiveItems = new Queue<T>();
    protected List<T> activeItems = new List<T>();

    protected bool HasPooledItem
    {
        get
        {
            return InactiveCount > 0;
        }
    }

    protected virtual T GetPooledItem()
    {
        // Throws on an empty queue, so callers check HasPooledItem first.
        return inactiveItems.Dequeue();
    }

    public int InactiveCount
    {
        get { return inactiveItems.Count; }
    }

    public int ActiveCount
    {
        get { return activeItems.Count; }
    }
}
