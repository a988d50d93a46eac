/*
 * When this component is destroyed, it destroys extra objects chosen per transform, for its own
 * transform only or for every transform in its hierarchy. Subclasses choose the objects by
 * overriding OnGetObjectToDestroy. An attached fallBack handler is asked whenever the override
 * returns null. Create adds the component and sets its options in one call.
 * GameObjectMaterialsCleaner instead destroys the hierarchy's materials through Utils when its
 * object is destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;


//Destroys the objects returned for this object or its children when it is destroyed.
public class GameObjectCleaner : MonoBehaviour
{
    public bool immediate=false;
    public bool includeChildren = true;
    public delegate Object FallbackOnGetObjectToDestroy(Transform tr);
    public event FallbackOnGetObjectToDestroy fallBack;

    protected virtual Object OnGetObjectToDestroy(Transform tr)
    {
        return null;
    }


    void OnDestroy()
    {
        var objs = OnGetObjectsToDestroy();
        var count = objs.Count;
        for (var i=0; i < count; ++i)
        {
            // DestroyImmediate removes the object at once, which edit mode needs. Destroy defers
            // removal to the end of the frame.
            if(immediate)
                Object.DestroyImmediate(objs[i]);
            else
                Object.Destroy(objs[i]);
        }
    }

    Object OnGetObjectToDestroyAndFallBack(Transform tr)
    {
        var obj = OnGetObjectToDestroy(tr);
        if (obj != null)
            return obj;
        return fallBack(tr);
    }

    List<Object> OnGetObjectsToDestroy()
    {
        // The delegate is chosen once here, so the loop below needs no per-transform check for
        // fallBack.
        var getObjectToDestory = new FallbackOnGetObjectToDestroy(OnGetObjectToDestroy);
        if (fallBack != null)
        {
            getObjectToDestory = new FallbackOnGetObjectToDestroy(OnGetObjectToDestroyAndFallBack);
        }

        var objs = new List<Object>();
        if (includeChildren)
        {
            // Includes this object's own transform. Inactive children are skipped, because
            // includeInactive defaults to false.
            var trs = GetComponentsInChildren<Transform>();
            var count = trs.Length;
            for(var i=0; i< count; ++i)
            {
                var obj = getObjectToDestory(trs[i]);
                if(obj!=null)
                    objs.Add(obj);
            }
        }
        else
        {
            var obj = getObjectToDestory(transform);
            objs.Add(obj);
        }
        return objs;
    }

    public static T Create<T>(GameObject go, bool includeChildren, bool immediate = false, FallbackOnGetObjectToDestroy fallBack = null) where T : GameObjectCleaner
    {
        var cleaner =  go.AddComponent<T>();
        cleaner.includeChildren = includeChildren;
        cleaner.immediate = immediate;
        cleaner.fallBack = fallBack;
        return cleaner;
    }
}


//For object, clean its materials.
public class GameObjectMaterialsCleaner : MonoBehaviour
{
    void OnDestroy()
    {
		Utils.DestroyHierarchyMaterials(this.gameObject); 
    }
}
