/*
 * Pools GameObjects on top of SimPool: Create reuses a queued object or builds one through the
 * supplied factory, and Destroy hides, detaches and queues it again, with optional callbacks on
 * each side. The three delegates come from an IPoolEvent or are passed in directly, and only the
 * factory is required.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameObjectSimPool : SimPool<GameObject>
{
    public interface IPoolEvent
    {
        GameObject OnCreateNew();

        void OnRecycle(GameObject go);
        void OnDestroy(GameObject go);
    }

    Action<GameObject> OnRecycle;
    Func<GameObject> OnCreateNew;
    Action<GameObject> OnDestroy;

    public GameObjectSimPool(IPoolEvent poolEvent)
    {
        Initialize(poolEvent.OnCreateNew, poolEvent.OnRecycle, poolEvent.OnDestroy);
    }

    public GameObjectSimPool(Func<GameObject> OnCreateNew, Action<GameObject> OnRecycle, Action<GameObject> OnDestroy, string containerName = "GameObjectSimPool")
    {
        Initialize(OnCreateNew, OnRecycle, OnDestroy, "GameObjectSimPool");
    }

    private void Initialize(Func<GameObject> OnCreateNew, Action<GameObject> OnRecycle, Action<GameObject> OnDestroy, string containerName = "GameObjectSimPool")
    {
        if (OnCreateNew == null)
        {
            throw new Exception("Create New Must not be null");
        }

        this.OnCreateNew = OnCreateNew;
        this.OnRecycle   = OnRecycle;
        this.OnDestroy   = OnDestroy;
    }

    #region PUBLIC_FUNCTIONS
    public override GameObject Create()
    {
        // Reused objects come from GetPooledItem, which resets their scale; fresh ones come from
        // the factory, and OnRecycle runs on both.
        var go = HasPooledItem == true ? GetPooledItem() : OnCreateNew();

        go.transform.SetParent(null);
        go.SetActive(true);

        if (OnRecycle != null)
        {
            OnRecycle(go);
        }

        activeItems.Add(go);

        return go;
    }

    protected override GameObject GetPooledItem()
    {
        var obj = base.GetPooledItem();
        obj.transform.localScale = Vector3.one;
        return obj;

    }

    public override bool Destroy(GameObject target)
    {
        // Unity's overloaded == also treats a destroyed GameObject as null, so such an object is
        // rejected here.
        if(target == null)
        {
            return false;
        }

        target.SetActive(false);
        target.transform.SetParent(null);

        if (OnDestroy != null)
        {
            OnDestroy(target);
        }

        if (activeItems.Contains(target))
        {
            activeItems.Remove(target);
        }

        inactiveItems.Enqueue(target);

        return true;
    }

    public void Clean()
    {
        // i++ and i-- cancel, so i stays 0. Each Destroy removes the front item, and a null item
        // is removed by RemoveAt, so three active items take three passes and the loop ends at
        // Count 0.
        for (int i = 0; i < activeItems.Count; i++, i--)
        {
            if (!Destroy(activeItems[i]))
            {
                activeItems.RemoveAt(i);
            }
        }

        activeItems.Clear();
    }
    #endregion
}
