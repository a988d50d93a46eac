/*
 * Builds 2D representations for a storey's drawable objects, and later for objects queued in
 * structure.addedObject2D. Generate walks the storey's linked chain of objects and keeps those the
 * drawable check accepts. It creates an Object2D for each one under the wall holder, then CallDraw
 * creates the views and attaches selection behaviour. Update does the same for the queued objects,
 * drawing the new batch before appending it to structure.object2D. Both entry points first set the
 * shared structure and sketcher fields that the helpers read.
 */
using System.Collections.Generic;
using Vectrosity;
using Walkthrough2D.Sketch;

namespace Walkthrough2D {
	public class DrawObject2D : IGenerateWalkthrough2D, IUpdateWalkthrough2D {
		W2DStructure structure;
		SketchStructure sketcher;
		bool _delay = true;

		public DrawObject2D(bool delay = true) {
			_delay = delay;
		}

		public void Generate(W2DStructure structure) {
			this.structure = structure;
			sketcher = structure as SketchStructure;
			GenerateObject2D();
		}

		void GenerateObject2D() {
			var parent = structure.wallHolder.transform;
			parent.gameObject.layer = structure.assignedLayer;

			var storey = structure.target.GetComponent<Storey>();
			if (storey != null) {
				var list = new List<ObjectInfo>();
				// Follows firstObject/nextInStorey until null; drawable objects are gathered here
				// and their Object2Ds are created only after the whole chain is walked.
				for (var obj = storey.firstObject; obj != null; obj = obj.nextInStorey) {
					if (MainSystem.svgsObjects.IsObjectDrawable(obj)) {
						list.Add(obj);
					}
				}
				foreach (var obj in list) {
					structure.object2D.Add(Object2D.Create(obj, parent, structure.camera));
				}
			}
			// CallDraw runs over every entry in structure.object2D, including any that were
			// present before this call.
			CallDraw(structure.object2D);
		}

		void CallDraw(List<Object2D> object2D) {
			// Vectrosity's 3D camera is set before the loop so every line created below uses the
			// initial camera.
			VectorLine.SetCamera3D(structure.initialCam.unityCamera);
			foreach (var obj in object2D) {
				// Stairs get no dirty checker, created view or selectable here.
				if (obj.objectInfo.GetStairs() != null)
					continue;

				obj.SetupDirtyChecker(structure.modified3Ds);
				obj.view.creator.Create();
				obj.AttachSelectable(structure);
			}
		}


		#region UpdateFloor

		public void Update(W2DStructure structure) {
			this.structure = structure;
			// Returns early when the structure's target has been cleared.
			if (structure != null) {
				if (structure.target == null)
					return;
			}
			sketcher = structure as SketchStructure;
			var newObject2D = PopulateNewObject2D();
			CallDraw(newObject2D);
			// New objects are appended only after drawing, so CallDraw above handles just this
			// batch.
			foreach (var obj in newObject2D) {
				structure.object2D.Add(obj);
			}
		}

		/// <summary>
		/// Shared static buffer: PopulateNewObject2D clears and returns it, so its contents are
		/// overwritten on the next call; Update copies them into structure.object2D first.
		/// </summary>
		static List<Object2D> tempobject2D = new List<Object2D>();

		List<Object2D> PopulateNewObject2D() {
			tempobject2D.Clear();
			var list = tempobject2D;
			var parentForRepresentation = structure.wallHolder.transform;
			parentForRepresentation.gameObject.layer = structure.assignedLayer;

			if (structure.addedObject2D.Count > 0) {
				// Iterates a snapshot array of addedObject2D.
				var arrayAddedObject2D = structure.addedObject2D.ToArray();
				foreach (var objInfo in arrayAddedObject2D) {
					var isDrawable = MainSystem.svgsObjects.IsObjectDrawable(objInfo);
					// CanCreate2D rejects inactive objects, a null element and elements whose
					// Has2D is already set.
					if (objInfo.CanCreate2D(objInfo.element) && isDrawable) {
						list.Add(Object2D.Create(objInfo, parentForRepresentation, structure.camera));
					}
				}
			}
			return list;
		}

		#endregion
	}
}
