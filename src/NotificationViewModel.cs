/*
 * Shows a stacked list of notification views. AddNotification queues item data and activates the
 * object. Update first starts removal of expired views, then builds at most one view per frame
 * from the queue, once the show delay has passed and fewer than four non-persistent views are
 * tracked. Each shown view gets an invisible dummy of the same size in a mock layout area, and the
 * real views tween to the dummies' laid-out y positions. Removal plays a slide-out animation and
 * only then returns the view to its pool and drops its tracker. Queue growth and every removal
 * recalculate the remaining views' expiry durations, so a longer queue shortens them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class NotificationViewModel : MonoBehaviour
{
	private GameObjectSimPool dummyPool;
	
	/// <summary>
	/// Cap on non-persistent views held in nonPersistentViews; when reached, queued items wait
	/// until a removal finishes and shrinks that list.
	/// </summary>
	private const int MAX_NON_PERSISTENT_SLOT = 4;
	private const float BASE_EXPIRE_TIME = 5f;
	private const float MIN_EXPIRE_TIME = 0.5f;
	/// <summary>
	/// Each pending item cuts this many seconds from a visible view's target duration, e.g. 4
	/// pending gives 5 - 1.4 = 3.6 before blending and clamping.
	/// </summary>
	private const float EXPIRE_REDUCE_PER_PENDING = 0.35f;
	/// <summary>
	/// Minimum spacing between two views built from the queue.
	/// </summary>
	private const float DELAY_SHOW_TIME = 0.5f;

	[SerializeField]
	private NotificationItemView persistentTemplate;
	private NotificationInstancePool<PersistentView> persistentPool;

	[SerializeField]
	private NotificationItemView nonPersistentTemplate;
	private NotificationInstancePool<NonPersistentView> nonpersistentPool;

	[SerializeField]
	private GameObject deleteTemplate;
	private GameObjectSimPool deletePool; 

	private Queue<APEXNotificationUI.ItemData> pendingItems = new Queue<APEXNotificationUI.ItemData> ();
	
	[SerializeField]
	private RectTransform contentArea;

	[SerializeField]
	private RectTransform mockContentArea;

	/// <summary>
	/// Subset of trackedViews holding only non-persistent instances; only its count is read, to
	/// gate creation.
	/// </summary>
	private List<NonPersistentView> nonPersistentViews = new List<NonPersistentView> ();
	/// <summary>
	/// Every shown view, persistent or not, in creation order; an entry leaves only when its
	/// destroy animation completes.
	/// </summary>
	private List<TrackedView> trackedViews = new List<TrackedView>();

	/// <summary>
	/// Starts one delay in the past so the first queued item can appear at once.
	/// </summary>
	private float targetShowNewViewTime = -DELAY_SHOW_TIME;

	private void Awake()
	{
		// Delete overlays are reparented back under this object when returned to the pool, so they
		// leave the item's holder.
		deletePool = new GameObjectSimPool(()=>{
			return Instantiate(deleteTemplate);
		}, null, (destroyed)=>{
			destroyed.transform.SetParent (transform);
		}, "NotificationViewModel - Delete Pool");

		persistentPool = new NotificationInstancePool<PersistentView> (transform, persistentTemplate);
		nonpersistentPool = new NotificationInstancePool<NonPersistentView> (transform, nonPersistentTemplate);

		// Deactivating here stops Update until AddNotification turns the object back on.
		Show (false);
	}

	private void Show(bool show)
	{
		this.transform.gameObject.SetActive (show);
	}

	public void AddNotification(APEXNotificationUI.ItemData itemData)
	{
		Show (true);
		pendingItems.Enqueue (itemData);
		

		// refresh tracked views
		foreach(TrackedView v in trackedViews)
		{
			// Pending count changed, so each visible view's duration is recalculated against the
			// longer queue.
			SetExpireDurationOfTrackedView (v);
		}
	}

	private void SetExpireDurationOfTrackedView(TrackedView target)
	{
		// set new expire duration when new notification is added
		float expireOverride = (BASE_EXPIRE_TIME != target.itemInstance.data.expireTime) ? target.itemInstance.data.expireTime : BASE_EXPIRE_TIME;
		
		// Fraction of the full duration still left; a view whose clock has not started has
		// createdTime -infinity, so this is -infinity.
		float currentState = (target.expireTime - Time.time) / expireOverride;
		currentState = Mathf.Min (currentState, 1);
		
		float targetExpireTime = expireOverride;
		targetExpireTime = expireOverride - pendingItems.Count * EXPIRE_REDUCE_PER_PENDING;
		// Lerp clamps its factor to 0..1, so a view with the full time left keeps the full
		// duration and an unstarted view takes the fully reduced value. Example: 5s duration, 4
		// pending, 2.5s left gives factor 0.5 and Lerp(3.6, 5, 0.5) = 4.3.
		targetExpireTime = Mathf.Lerp (targetExpireTime, expireOverride, currentState);
		// Clamp keeps the result between 0.5s and the item's own duration, however long the queue
		// grows.
		target.expireDuration = Mathf.Clamp (targetExpireTime, MIN_EXPIRE_TIME, expireOverride);
	}

	public void SetPositionOnParent(Transform parent)
	{
		// Stretches this object to fill the new parent with zero offsets, keeping its own layout
		// values.
		RectTransform tr = this.transform as RectTransform;
		tr.SetParent (parent, false);
		tr.localScale = Vector3.one;
		UIHelper.ChangeAnchor(tr, UIAnchor.ALLSTRETCH, Vector2.one * .5f);
		UIHelper.SetRectOffsetMax(tr, Vector2.zero, false);
		UIHelper.SetRectOffsetMin(tr, Vector2.zero, false);
	}

	class TrackedView
	{
		public float expireDuration;
		public float createdTime = float.NegativeInfinity;
		public bool isOnDestroyState = false;
		public GameObject dummyView;
		public NotificationItemViewInstance itemInstance;

		/// <summary>
		/// Equals -infinity until EvaluateExpiredViews sets createdTime, so an unstarted view never
		/// counts as expired.
		/// </summary>
		public float expireTime{
			get{
				return createdTime + expireDuration;
			}
		}
	}

	private void GenerateViewFromPendingQueue()
	{
		// Resets the gate checked by EvaluateViewCreation, spacing out consecutive views.
		targetShowNewViewTime = Time.time + DELAY_SHOW_TIME;
		APEXNotificationUI.ItemData itemData = pendingItems.Dequeue ();
		
		NotificationItemViewInstance itemInstance = null;
		TrackedView tracker = null;
		if (itemData.isPersistent)
		{
			itemInstance = persistentPool.Create (itemData);
		}
		else
		{
			// set close button
			itemInstance = nonpersistentPool.Create (itemData);
			UIHelper.GetObject<APEXButton> (itemInstance.cachedTransforms, "CLOSE").onClick.AddListener (() => {
				RemoveTrackedView(tracker);
			});
		}

		// set locals to default values
		RectTransform rectTr = itemInstance.view.transform as RectTransform;
		rectTr.transform.SetParent (contentArea, false);
		rectTr.localScale = Vector3.one;
		// Newest view goes first in the content area; its on-screen position comes from the
		// dummy's layout, not this order.
		rectTr.SetAsFirstSibling ();

		tracker = SetupTrackerOnView (itemInstance);
		ApplyDummyView (tracker);
		DoShowNotificationAnimation (tracker);
	}

	private TrackedView SetupTrackerOnView(NotificationItemViewInstance viewInstance)
	{
		// set new expire duration when this update is called
		float expireOverride = (BASE_EXPIRE_TIME != viewInstance.data.expireTime) ? viewInstance.data.expireTime : BASE_EXPIRE_TIME;
		TrackedView view = new TrackedView ();
		view.itemInstance = viewInstance;
		view.expireDuration = expireOverride;

		if (!viewInstance.data.isPersistent)
		{
			NonPersistentView nonPersistent = viewInstance as NonPersistentView;
			nonPersistentViews.Add (nonPersistent);
		}

		trackedViews.Add (view);

		return view;
	}

	/// <summary>
	/// Counts tracked persistent views, giving the sibling index just after all persistent dummies,
	/// where a new non-persistent dummy is placed.
	/// </summary>
	private int NonPersistentSlot
	{
		get{
			int res = 0;
			foreach (TrackedView v in trackedViews)
			{
				if (v.itemInstance.data.isPersistent)
				{
					++res;
				}
			}

			return res;
		}
	}

	private void ApplyDummyView(TrackedView tracker)
	{
		NotificationItemViewInstance itemInstance = tracker.itemInstance;
		// Empty RectTransform object standing in for the item inside the mock layout area.
		GameObject dummyView = tracker.dummyView = new GameObject ("DummyView");
		RectTransform dummyRectTr = dummyView.AddComponent<RectTransform> ();

		RectTransform itemViewRect = itemInstance.view.transform as RectTransform;
		// Forces the item's layout now so its sizeDelta is final before being copied to the dummy.
		LayoutRebuilder.ForceRebuildLayoutImmediate (itemViewRect);
		Vector2 newSizeDelta = itemViewRect.sizeDelta;
		dummyRectTr.sizeDelta = newSizeDelta;

		tracker.dummyView = dummyView; 
	}

	private void DoShowNotificationAnimation(TrackedView trackedView)
	{
		RectTransform dummyTransform = trackedView.dummyView.transform as RectTransform;
		RectTransform realTransform = trackedView.itemInstance.view.transform as RectTransform;

		dummyTransform.transform.SetParent (mockContentArea, false);
		dummyTransform.localScale = Vector3.one;

		if (trackedView.itemInstance.data.isPersistent)
		{	// persistent goes first sibling
			dummyTransform.SetAsFirstSibling ();
		}
		else
		{	// nonpersistent puts the latest with first sibling of nonpersistent order
			// and must be after the last persistent order
			dummyTransform.SetSiblingIndex (NonPersistentSlot);
		}

		// Rebuilds the mock area so the new dummy already has its laid-out position before its
		// anchors and pivot are copied.
		LayoutRebuilder.ForceRebuildLayoutImmediate (mockContentArea);

		realTransform.anchorMax = dummyTransform.anchorMax;
		realTransform.anchorMin = dummyTransform.anchorMin;
		realTransform.pivot = dummyTransform.pivot;
		Vector2 startPos = dummyTransform.anchoredPosition;
		// Starts the real view well above its slot; UpdatePlacementOfActiveViews then tweens it
		// down into place.
		startPos.y = 500;
		realTransform.anchoredPosition = startPos;

		UpdatePlacementOfActiveViews ();
	}

	private void UpdatePlacementOfActiveViews()
	{
		LayoutRebuilder.ForceRebuildLayoutImmediate (mockContentArea);
		foreach (TrackedView view in trackedViews)
		{
			RectTransform dummyTransform = view.dummyView.transform as RectTransform;
			RectTransform realTransform = view.itemInstance.view.transform as RectTransform;

			// Kills any running tween first, so repeated calls restart from the current position
			// instead of stacking moves.
			realTransform.DOKill ();
			realTransform.DOAnchorPosY (dummyTransform.anchoredPosition.y, .25f)
			.SetEase(Ease.InOutQuad);
		}
	}

	private void EvaluateViewCreation()
	{
		bool hasPending = pendingItems.Count > 0;
		bool maxNonPersistent = nonPersistentViews.Count >= MAX_NON_PERSISTENT_SLOT;
		// Checks run in order: show delay, then an empty queue, then the non-persistent cap; any
		// of them defers creation to a later frame.
		if (Time.time < targetShowNewViewTime)
		{
			return;
		}
		
		if (!hasPending)
		{
			return;
		}

		if (maxNonPersistent)
		{
			// Must delay because the views are currently shtting down themselves
			// otherwise the queue will be showed instantly because the queue is being consumed during destroy action of each non persistent view
			return;
		}

		GenerateViewFromPendingQueue ();
	}

	public void RemoveVisibleItem(APEXNotificationUI.ItemData itemdata)
	{
		foreach(TrackedView trackedView in trackedViews)
		{
			// Matches by data reference and removes only the first match.
			if (trackedView.itemInstance.data == itemdata)
			{
				RemoveTrackedView (trackedView);
				return;
			}
		}
		Debug.LogWarning ("Itemdata is not available, Item might not be currently visible or Item is nonexistent");
	}

	private void RemoveTrackedView(TrackedView trackedView)
	{
		// Set by DoDestroyAnimation; both the close button and expiry can reach here for the same
		// view.
		if (trackedView.isOnDestroyState)
		{
			// prevent late double destroy calls from other sources
			return;
		}

		DoDestroyAnimation (trackedView, ()=>{

			if (!trackedView.itemInstance.data.isPersistent)
			{
				nonpersistentPool.Destroy (trackedView.itemInstance);
				nonPersistentViews.Remove (trackedView.itemInstance as NonPersistentView);
			}
			else
			{
				persistentPool.Destroy (trackedView.itemInstance);
			}

			DestroyImmediate (trackedView.dummyView);

			trackedViews.Remove (trackedView);
			
			UpdatePlacementOfActiveViews ();
			
			// Hides the whole panel only when nothing is visible and nothing waits in the queue.
			if (pendingItems.Count == 0 && trackedViews.Count== 0)
			{
				Show (false);
			}
		});

		// refresh expire time of active object
		// the expire duration is not exactly the same value because other factors may appear
		// use the active expire duration to generate new expire duration value
		foreach(TrackedView v in trackedViews)
		{
			SetExpireDurationOfTrackedView (v);
		}
	}

	private void DoDestroyAnimation(TrackedView tracker, Action onFinish)
	{
		tracker.isOnDestroyState = true;
		var rectTr = UIHelper.GetObject<RectTransform> (tracker.itemInstance.cachedTransforms, "MAIN_HOLDER");
		GameObject deleteGo = deletePool.Create ();
		RectTransform deleteTransform = deleteGo.transform as RectTransform;
		
		// Layout components on the holder's parent are turned off so they cannot snap the sliding
		// holder or the overlay back into layout.
		rectTr.parent.GetComponent<ContentSizeFitter>().enabled = false;
		rectTr.parent.GetComponent<LayoutGroup>().enabled = false;

		deleteTransform.SetParent (rectTr.parent, false);
		deleteTransform.localScale = Vector3.one;
		deleteTransform.SetAsFirstSibling ();
		LayoutRebuilder.ForceRebuildLayoutImmediate (deleteTransform);
		deleteTransform.localScale = Vector3.one;
		
		deleteTransform.anchorMax = rectTr.anchorMax;
		deleteTransform.anchorMin = rectTr.anchorMin;
		deleteTransform.pivot = rectTr.pivot;
		// The overlay copies the holder's anchors, pivot, size and position so it covers it
		// exactly.
		deleteTransform.sizeDelta = rectTr.sizeDelta;
		deleteTransform.anchoredPosition = rectTr.anchoredPosition;

		RectTransform[] rects = deleteTransform.GetComponentsInChildren<RectTransform>();
		RectTransform dia1 = UIHelper.GetObject<RectTransform> (rects, "DIA_1");
		RectTransform dia2 = UIHelper.GetObject<RectTransform> (rects, "DIA_2");

		dia1.rotation = dia2.rotation = Quaternion.identity;
		
		float viewWidth = rectTr.sizeDelta.x;
		float rotateOffset = 45;
		float rotateDurations = 0.1f;
		float hideDurations = 0.25f;

		// Each diagonal waits 0.1s, then turns 45 degrees in opposite directions over 0.1s.
		dia1.DORotate (Vector3.forward * rotateOffset, rotateDurations)
		.SetEase (Ease.InOutQuad)
		.SetDelay (rotateDurations);

		dia2.DORotate (Vector3.forward * -rotateOffset, rotateDurations)
		.SetEase (Ease.InOutQuad)
		.SetDelay (rotateDurations);
		
		// The holder slides left by its own width in 0.25s, then the overlay slides the same way;
		// onFinish runs after both, about 0.5s in total.
		rectTr.DOAnchorPosX (-viewWidth, hideDurations)
		.SetEase (Ease.InOutQuad)
		.OnComplete (()=>{
			
			deleteTransform.DOAnchorPosX (-viewWidth, hideDurations)
			.SetEase (Ease.InOutQuad)
			.OnComplete (()=>{
			deletePool.Destroy (deleteGo);
				onFinish ();
			});
			
		});
	}

	private void EvaluateExpiredViews()
	{
		if (trackedViews.Count <= 0)
		{
			return;
		}

		for (int i=trackedViews.Count-1; i>=0; --i)
		{
			TrackedView trackedView = trackedViews [i];
			if (trackedView.isOnDestroyState)
			{
				continue;	// ignore trackedview that is on destroy state
			}

			// A view's expiry clock starts only once its data progress reaches 1.
			bool loaded = trackedView.itemInstance.data.progress >= 1;
			
			if (loaded)
			{
				if (trackedView.expireTime <= 0 && loaded)
				{
					trackedView.createdTime = Time.time;
				}
				
				if (trackedView.expireTime < Time.time)
				{
					// Only starts the destroy animation; the list entry is removed later, and the
					// reverse loop tolerates removals anyway.
					RemoveTrackedView (trackedView);
				}
			}
		}
	}

	private void Update()
	{
		// Expiry runs before creation, so a removal started this frame is seen by the creation
		// checks in the same frame.
		EvaluateExpiredViews ();
		EvaluateViewCreation ();
	}
}
