/*
 * Collects a RawOpening for each opening on each wall reference, skipping references whose
 * GameObject or Wall component is missing. For an AreaModuleStructure the results are stored in a
 * fresh rawOpenings set. For any other structure this method keeps none of them.
 */
using AreaModuleStructure = Walkthrough2D.AreaModule.AreaModuleStructure;
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D
{
    public class GetOpeningReferences : IGenerateWalkthrough2D
    {
        public void Generate(W2DStructure structure)
        {
            AreaModuleStructure areaStructure = structure as AreaModuleStructure;
            if (areaStructure != null) {
                // A new set on each run, so openings from earlier runs are dropped.
                areaStructure.rawOpenings = new HashSet<RawOpening>();
            }

            if (structure.walls != null && structure.walls.Count > 0) {
                foreach (WallReference wallRef in structure.walls) {
                    GameObject wall = wallRef.GetGameObject();
                    if (wall == null) {
                        continue;
                    }

                    Wall currentWall = wall.GetComponent<Wall>();
                    if (currentWall == null) {
                        continue;
                    }

                    foreach (Opening o in currentWall.openings) {
                        RawOpening rawOpening = RawOpening.Create(o, structure, false);
                        if (areaStructure != null) {
                            areaStructure.rawOpenings.Add(rawOpening);
                        }
                    }
                }
            }
        }
    }
}
