/*
 * Wraps a stairway in an entity with a 2D procedural view. It handles either a solid up stairway
 * drawn from its own geometry or a down stairway drawn through a room's floor hole. Each factory
 * first builds the entity, its ProceduralView and the source-modified checker. It then creates the
 * matching builder and wires it as the view's creator, destroyer and refresher. Finally it shares
 * the builder's line dictionary and records which GameObject should be watched for changes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Walkthrough2D
{
	public sealed class Stairs2D : BaseComponent
	{
		public bool isSolid { get; private set; }
		public Dictionary<string, Vectrosity.VectorLine> lines { get; private set; }
		public UpStairsBuilder upStairs { get; private set; }
		public DownStairsBuilder downStairs { get; private set; }
		public GameObject source { get { return isModified.sourceGo; } }
		public Stairs stairs3D { get; private set; }
		public ProceduralView view { get; private set; }

		private IsSourceModified isModified;
		public Mesh cachedMesh;

		internal static Stairs2D Create(Stairs stair, Transform parent, MmCamera zoomingCamera)
		{
			// A null stair returns null before any entity is created.
			if (stair == null) return null;
			var stairs2D = Create(stair);
			var builder = stairs2D.upStairs = new UpStairsBuilder(stair, parent, zoomingCamera);
			stairs2D.isSolid = true;
			stairs2D.SetupBuilderFields(builder);
			// The same dictionary instance is shared, so lines the builder adds later show up here
			// too.
			stairs2D.lines = builder.lines;

			stairs2D.isModified.sourceGo = stair.GetRootObject();
			return stairs2D;
		}
		internal static Stairs2D Create(DownStairHoles stairHoles, Transform parent, MmCamera zoomingCamera)
		{
			var stairs = stairHoles.stairs;
			var stairs2D = Create(stairs);
			var builder = stairs2D.downStairs = new DownStairsBuilder(parent, stairHoles, zoomingCamera);
			stairs2D.isSolid = false;
			stairs2D.SetupBuilderFields(builder);
			stairs2D.lines = builder.vectorLines;
			// Down stairs watch the room, because their drawing comes from the room's floor hole.
			stairs2D.isModified.sourceGo = stairHoles.archRoom.gameObject;
			return stairs2D;
		}

		void SetupBuilderFields<T>(T builder)
			where T : ViewCreator, ViewDestroyer, ViewRefresher
		{
			view.SetCreator(builder)
				.SetDestroyer(builder)
				.SetRefresher(builder);
			// The builder's view GameObject already exists from its constructor, so it can become
			// the entity core before Create runs.
			view.entity.core.SetCore(builder.createdView);
		}

		public void SetupDirtyChecker(HashSet<GameObject> modifiedObjects)
		{
			// The set is held by reference, so objects added to it later are seen by the checker.
			isModified.modifiedSet = modifiedObjects;
		}

		static Stairs2D Create(Stairs source)
		{
			var entity = BaseEntity.Create();
			var component2D = entity.AddComponent<Stairs2D>();
			component2D.stairs3D = source;
			component2D.view = entity.AddComponent<ProceduralView>();
			component2D.isModified = new IsSourceModified();
			component2D.view.SetNeedsModifyChecker(component2D.isModified);
			return component2D;
		}
	}
}
