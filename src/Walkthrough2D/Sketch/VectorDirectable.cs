/*
 * Wraps a direction vector, either taken as given or computed from start to end and, by default,
 * normalized.
 */
using UnityEngine;

namespace Walkthrough2D.Sketch {
  public class VectorDirectable : Directable {
    public Vector3 direction { get; private set; }

    public VectorDirectable(Vector3 direction) {
      this.direction = direction;
    }

    public VectorDirectable(Vector3 start, Vector3 end, bool doNormalize=true) {
      direction = end - start;
      if(doNormalize) {
        direction = direction.normalized;
      }
    }
  }
}
