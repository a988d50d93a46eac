/*
 * Hands out notification views of one kind: Create reuses a view that Destroy returned, first
 * undoing its remove animation, or else clones the template under the parent. Destroy hides the
 * view, puts it back under the parent and clears its data.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes notification views from a template and keeps the removed ones to show later notifications.
/// </summary>
public class NotificationInstancePool<T> where T : NotificationItemViewInstance, new()
{
	private readonly Transform parent;
	private readonly NotificationItemView template;
	private readonly Stack<T> unused = new Stack<T>();

	public NotificationInstancePool(Transform parent, NotificationItemView template)
	{
		this.parent = parent;
		this.template = template;
	}

	public T Create(APEXNotificationUI.ItemData data)
	{
		T instance;
		if (unused.Count > 0)
		{
			instance = unused.Pop();
			instance.view.ResetView();
		}
		else
		{
			instance = new T();
			GameObject go = Object.Instantiate(template.gameObject);
			go.transform.SetParent(parent, false);
			instance.view = go.GetComponent<NotificationItemView>();
			instance.cachedTransforms = go.GetComponentsInChildren<Transform>(true);
		}

		instance.data = data;
		instance.view.gameObject.SetActive(true);
		instance.view.SetData(data);
		return instance;
	}

	public void Destroy(NotificationItemViewInstance instance)
	{
		// An instance of another kind is left alone.
		T pooled = instance as T;
		if (pooled == null)
		{
			return;
		}

		pooled.view.gameObject.SetActive(false);
		pooled.view.transform.SetParent(parent, false);
		pooled.data = null;
		// Pushing the same instance twice would let two notifications share one view.
		if (!unused.Contains(pooled))
		{
			unused.Push(pooled);
		}
	}
}
