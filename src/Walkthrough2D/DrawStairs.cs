/*
 * Builds plan-view stairs. Generate wraps every Stairs component under the target, plus one floor
 * hole per distinct stairs found in ArchRoom.floorHoles, in a Stairs2D under the wall holder and
 * draws them all. Update only draws stairs from structure.addedStairs that
 * Object2DHelper.CanCreate2D allows. CallDraw attaches the dirty checker, gives up and down
 * builders the structure, and creates each view. When the structure is a SketchStructure, solid
 * stairs also get touch, highlight, bounds, move and select behaviour.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;
using Walkthrough2D.Sketch;
using Debug = UnityEngine.Debug;

namespace Walkthrough2D 
{

	public class DrawStairs : IGenerateWalkthrough2D, IUpdateWalkthrough2D
	{
		W2DStructure structure;
		SketchStructure sketcher;

		bool _delay = true;

		public DrawStairs (bool delay = true)
		{
			_delay = delay;
		}

		public void Generate(W2DStructure structure)
		{
			this.structure = structure;
			// Null unless the structure is a SketchStructure; CallDraw adds selection behaviour
			// only in that case.
			sketcher = structure as SketchStructure;

			GenerateStairs ();
		}

		void GenerateStairs ()
		{
			Transform wallHolder = structure.wallHolder.transform;
			wallHolder.gameObject.layer = structure.assignedLayer;

			Stairs[] target = structure.target.GetComponentsInChildren<Stairs>();

			for (int i = 0; i < target.Length; i++)
			{
				Stairs each = target[i];
				structure.stairs.Add(Stairs2D.Create(each, wallHolder, structure.camera));
			}

            //find saved stair hole
            ArchRoom[] roomList = structure.target.GetComponentsInChildren<ArchRoom>();
            List<DownStairHoles> holeList = FindStoreyHoles(roomList);
            foreach (DownStairHoles aHole in holeList) {
                structure.stairs.Add(Stairs2D.Create(aHole, wallHolder, structure.camera));
            }
			CallDraw(structure.stairs);
		}

		void CallDraw (List<Stairs2D> stairs)
		{
			VectorLine.SetCamera3D(structure.initialCam.unityCamera);
			foreach (Stairs2D stair in stairs)
			{
				// The dirty checker is hooked up before the view is created.
				stair.SetupDirtyChecker(structure.modified3Ds);

                UpStairsBuilder 		builderUp 	= stair.view.creator as UpStairsBuilder;
                DownStairsBuilder 		builderDn 	= stair.view.creator as DownStairsBuilder;
				// Only one of the two casts can succeed; the matching builder receives the
				// structure before Create runs.
				if (builderUp != null) builderUp.structure = structure;
                if (builderDn != null) builderDn.structure = structure;

				stair.view.creator.Create ();
                
                if (sketcher != null && stair.isSolid) {
                    IHighlight highlight = new HighlightStairs (stair);
                    ITouchable touch = new TouchStairs (stair);
                    Selectable select = stair.entity.AddSelectable (touch, highlight);
                    IAccordionInfo info = new ObjectAccordionInfo ("Resize", SelectionGroupType.SKETCH_STAIRS);
                    select.entity.AddSelectable (info);

                    //Add screen boundaries
                    ScreenBoundable bound = new VectorLineBounds (stair.lines, sketcher.mainCamera);
                    select.entity.AddSelectable (bound);

					// Add moving
					stair.entity.AddSelectable (new MoveStairs(stair, highlight));

					// Add select
					select.entity.AddSelectable (new SelectStairs (sketcher, stair));

                    select.SetElement(SceneTrackers.GetStairs(stair.stairs3D));
                    sketcher.selectables.Add(select);
                }
			}
		}

		public void Update(W2DStructure structure)
		{
			this.structure = structure;

			// Returns without drawing when the target has been destroyed.
			if (structure != null && structure.target == null)
				return;

			sketcher = structure as SketchStructure;
			List<Stairs2D> stairs = PopulateNewStairs ();
			// New stairs are drawn first and then appended to structure.stairs, so earlier stairs
			// are not drawn again.
			CallDraw(stairs);

			int stairsCount = stairs.Count;
			for (int i = 0; i < stairsCount; i++)
				structure.stairs.Add (stairs[i]);
		}

		private List<Stairs2D> PopulateNewStairs ()
		{
			// Returns the shared static list itself; Update copies its items out before any later
			// call clears it.
			tempStairs.Clear ();
			List<Stairs2D> stairResult = tempStairs;

			Transform wallHolder = structure.wallHolder.transform;
			wallHolder.gameObject.layer = structure.assignedLayer;

			if (structure.addedStairs.Count > 0)
			{
				Stairs[] addedStairs = structure.addedStairs.ToArray ();
				int addedStairsCount = addedStairs.Length;
				for (int i = 0; i < addedStairsCount; i++)
				{
					Stairs eachAddedStair = addedStairs[i];

					if (Object2DHelper.CanCreate2D(eachAddedStair, eachAddedStair.element))
						stairResult.Add(Stairs2D.Create(eachAddedStair, wallHolder, structure.camera));
				}
			}

			return stairResult;
		}

        //find storey stair hole
        List<DownStairHoles> FindStoreyHoles(ArchRoom[] rooms)
        {
            // Keeps the first hole seen for each stairs object. Later holes from other rooms that
            // point to the same stairs are skipped by a linear search.
            List<DownStairHoles> holeList = new List<DownStairHoles>();

            foreach (ArchRoom eachRoom in rooms) {
                foreach (DownStairHoles stairHole in eachRoom.floorHoles) {
                    if (holeList.Find(x => x.stairs == stairHole.stairs) == null) {
                        holeList.Add(stairHole);
                    }
                }
            }

            return holeList;
        }

		private static List<Stairs2D> tempStairs = new List<Stairs2D>();
	}
}
