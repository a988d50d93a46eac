/*
 * Each controller owns one W2DStructure. While the structure is active, the Add methods queue
 * scene changes into it. Show or Generate runs the generators once, and after that every Update
 * runs the runners and then empties the per-frame sets and trackers. Awake must create the
 * structure before anything else touches it. Start adds the controller to a static list that
 * LateUpdateAll walks, and OnDestroy takes it off that list. The generic subclass only fixes which
 * structure type Awake creates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WindowsReference = Walkthrough2D.WindowReference;

namespace Walkthrough2D
{
	public abstract class W2DController<T> : W2DController where T : W2DStructure, new()
	{
		/// <summary>
		/// Hides the base property. The getter returns null when the stored structure is not a T.
		/// </summary>
		public new T structure
		{
			get => base.structure as T;
			set => base.structure = value;
		}

		/// <summary>
		/// Awake calls this override, so a generic controller always starts with a fresh T.
		/// </summary>
		protected override void InitializeStructure() => structure = new T();
	}

	public abstract class W2DController : MonoBehaviour
	{
		private W2DStructure _structure;
		protected bool _isGenerated = false;
		/// <summary>
		/// The factory results are cached on first use, so OnAdditionalGenerators and
		/// OnAdditionalRunners run once and later calls reuse the same instances.
		/// </summary>
		private IGenerateWalkthrough2D[] _originalGeneratorsRef;
		private IUpdateWalkthrough2D[] _originalRunnersRef;

		/// <summary>
		/// Shared by every controller, and holds only those that have run Start and have not yet
		/// been destroyed.
		/// </summary>
		private static List<W2DController> w2dList = new List<W2DController>();

		protected abstract IGenerateWalkthrough2D[] OnAdditionalGenerators();

		protected abstract IUpdateWalkthrough2D[] OnAdditionalRunners();

		public W2DStructure structure
		{
			get => _structure;
			set => _structure = value;
		}

		public bool isGenerated => _isGenerated;
		public bool isActive => _structure.isActive;

		/// <summary>
		/// The Add methods fill per-frame sets that Update empties right after the runners run. A
		/// runner therefore sees what was added since the previous Update. Only this method also
		/// checks the structure for null.
		/// </summary>
		public void AddModifiedObjects(GameObject go)
		{
			if (structure != null && structure.isActive)
				_structure.modified3Ds.Add(go);
		}

		public void AddNewObject2D(ObjectInfo info)
		{
			if (structure.isActive)
				_structure.addedObject2D.Add(info);
		}

		public void AddNewStairs(Stairs stairs)
		{
			if (structure.isActive)
				_structure.addedStairs.Add(stairs);
		}

		public void AddNewOpening(Opening opening)
		{
			if (structure.isActive)
				_structure.addedOpening.Add(opening);
		}

		public void AddNewRoom(ArchRoom room)
		{
			if (structure.isActive)
				_structure.addedRooms.Add(room);
		}

		public void StartCoroutineFromMono(IEnumerator coroutineMethod)
		{
			StartCoroutine(coroutineMethod);
		}

		public void AddNewWall(Wall wall)
		{
			if (structure.isActive)
				_structure.addedWalls.Add(wall);
		}

		/// <summary>
		/// Unlike the Add methods, this does not depend on isActive. It queues only the first
		/// WallReference that wraps the given wall.
		/// </summary>
		public void RemoveWall(Wall wall)
		{
			foreach (var wallReference in _structure.walls)
			{
				if (wallReference.wall == wall)
				{
					_structure.removedWalls.Add(wallReference);
					break;
				}
			}
		}

		public float scaleFactor => _structure.scaleFactor;

		private List<IGenerateWalkthrough2D> _generators = new List<IGenerateWalkthrough2D>();
		private List<IUpdateWalkthrough2D> _runners = new List<IUpdateWalkthrough2D>();

		#region MonoBehaviour

		protected virtual void InitializeStructure() => _structure = new W2DStructure();

		/// <summary>
		/// The order matters: the structure has to exist before the controller assigns itself to
		/// it, and before the systems are set.
		/// </summary>
		private void Awake()
		{
			InitializeStructure();
			_structure.controller = this;
			SetOriginalSystems();
		}

		private void Start()
		{
			w2dList.Add(this);
		}

		public static void EnableLights(bool state)
		{
			var allLights = FindObjectsOfType<Downlight>();
			foreach (var light in allLights)
			{
				light.TurnOn(state);
			}
		}

		/// <summary>
		/// Static and not a Unity message, so another caller has to invoke it each frame.
		/// </summary>
		public static void LateUpdateAll()
		{
			for (var i = 0; i < w2dList.Count; i++)
			{
				w2dList[i].LateUpdateThis();
			}
		}

		private void LateUpdateThis()
		{
			// process the runners - make sure we are initialized first
			var runCount = _runners.Count;
			// Only runners that also implement ILateUpdateWalkthrough2D take part. Unlike
			// UpdateRunners, this loop does not wait for generation.
			for (int i = 0; i < runCount; i++)
			{
				var iterateRunner = _runners[i] as ILateUpdateWalkthrough2D;
				iterateRunner?.LateUpdate(structure);
			}
		}

		/// <summary>
		/// Runners run first, then the per-frame sets, trackers and events are emptied. addedWalls
		/// and removedWalls are not emptied here.
		/// </summary>
		private void Update()
		{
			Profile.Start("W2DController.Update");
			UpdateRunners();
			Profile.Record("UpdateRunners");

			_structure.addedRooms.Clear();
			_structure.addedStairs.Clear();
			_structure.addedObject2D.Clear();
			_structure.addedOpening.Clear();
			_structure.modified3Ds.Clear();

			_structure.selectedTracker.ClearState();
			_structure.resizedTracker.ClearState();
			_structure.movedTracker.ClearState();
			_structure.openingTracker.ClearState();

			_structure.events.Clear();

			Profile.End();
		}

		private void OnApplicationQuit()
		{
			BaseEntity.Purge();
		}

		private void OnDestroy()
		{
			w2dList.Remove(this);
		}

		#endregion

		/// <summary>
		/// Set systems and store a reference of original instances.
		/// Note: After generating W2D (calling <see cref="Generate"/>), generator list will be cleaned, 
		/// therefore, we can use stored references to add more instances per generating.
		/// </summary>
		internal void SetOriginalSystems()
		{
			// The ??= assigns only when the field is null. For example, the second call passes the
			// instances stored by the first call, rather than new ones.
			SetGenerators(_originalGeneratorsRef ??= OnAdditionalGenerators());
			SetRunners(_originalRunnersRef ??= OnAdditionalRunners());
		}

		/// <summary>
		/// Clear all systems set in the runner list and set it for this controller
		/// </summary>
		/// <param name="runnerArray"></param>
		protected void SetRunners(params IUpdateWalkthrough2D[] runnerArray)
		{
			_runners.Clear();
			_runners.AddRange(runnerArray);
		}

		/// <summary>
		/// Clear all systems set in the generator list and set it for this controller
		/// </summary>
		/// <param name="generatorArray"></param>
		protected void SetGenerators(params IGenerateWalkthrough2D[] generatorArray)
		{
			_generators.Clear();
			_generators.AddRange(generatorArray);
		}

		private void ExecuteGenerators()
		{
			var count = _generators.Count;
			for (var i = 0; i < count; i++)
			{
				_generators[i].Generate(structure);
			}

			_isGenerated = true;
		}

		/// <summary>
		/// isGenerated is cleared first so that runners stop. Only generators that also implement
		/// ICleanWalkthrough2D get to clean up.
		/// </summary>
		private void CleanGenerators()
		{
			_isGenerated = false;
			BaseEntity.Purge();

			var gCount = _generators.Count;
			for (var i = 0; i < gCount; i++)
			{
				var g = _generators[i];
				if (g is ICleanWalkthrough2D cleaner)
				{
					cleaner.Clean(structure);
				}
			}
		}

		private void UpdateRunners()
		{
			// Because Generators create runners and we get capping errors with runners when a generator cleared runners 
			if (!_isGenerated || _runners == null) return;
			var count = _runners.Count;
			for (var i = 0; i < count; i++)
			{
				_runners[i].Update(structure);
			}
		}

		/// <summary>
		/// With autoClean set to false, the previous output is not cleaned. Show uses this because
		/// it has just cleaned.
		/// </summary>
		protected void Generate(bool autoClean = true)
		{
			if (autoClean)
			{
				CleanGenerators();
			}

			_isGenerated = false;
			ExecuteGenerators();
		}

		//---- Tools

		public void Show(Transform target, bool flag)
		{
			// Disabling the component stops Unity from calling Update, and so stops the runners.
			// The old output is always cleaned; the target is set and generation run only when
			// flag is true.
			this.enabled = flag;

			CleanGenerators();
			if (flag)
			{
				structure.target = target;
				Generate(false);
			}
		}

		#region Find Wall

		private NearWallEvaluator nearWallEvaluator = new NearWallEvaluator();

		internal Wall GetNearestWallFromWallReferenceList(Vector3 worldPosition)
		{
			var walls = structure.walls;
			var count = walls.Count;
			// With float.MaxValue as the starting distance, any finite wall distance wins. An
			// empty wall list returns null.
			nearWallEvaluator.Reset(worldPosition, float.MaxValue);
			
			for (var i = 0; i < count; i++)
			{
				var wallObject = walls[i].GetGameObject().GetComponent<Wall>();
				nearWallEvaluator.Check(wallObject);
			}

			return nearWallEvaluator.nearestWall;
		}

		#endregion

		internal Vector3 GetWorldPositionFromScreenPosition(Vector3 screenPosition)
		{
			// With a perspective camera, the z component of the input sets the distance from the
			// camera.
			return structure.camera.unityCamera.ScreenToWorldPoint(screenPosition);
		}
	}

	/// <summary>
	/// Keeps the wall whose absolute distance from comparePosition is smallest. The comparison is
	/// strict, so on a tie the wall checked first stays. For example, distances of -3, 2 and 2 give
	/// 3, 2 and 2, and the second wall is kept.
	/// </summary>
	internal sealed class NearWallEvaluator
	{
		public Wall nearestWall { get; private set; }

		private float recordedNearest;
		private Vector3 comparePosition;

		public void Reset(Vector3 comparePosition, float startNear = float.PositiveInfinity)
		{
			this.comparePosition = comparePosition;
			recordedNearest = startNear;
			nearestWall = null;
		}

		public void Check(Wall wall)
		{
			var nearness = Mathf.Abs(wall.GetDistanceFromWall(comparePosition, true));
			if (nearness < recordedNearest)
			{
				nearestWall = wall;
				recordedNearest = nearness;
			}
		}
	}
}
