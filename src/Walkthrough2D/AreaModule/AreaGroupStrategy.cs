/*
 * Base for groups and layers: totalArea sums metricArea over whatever allMeshes returns, which
 * subclasses supply.
 */
using UnityEngine;

namespace Walkthrough2D.AreaModule {
 public class AreaGroupStrategy {
  public float     totalArea  { get { 
    var sum = 0f;
    foreach (var mesh in allMeshes)
     sum += mesh.metricArea;
    return sum;
   } }
  public virtual AreaMesh[] allMeshes { get; protected set; }
 }
}
