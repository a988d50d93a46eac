/*
 * Holds the sketch's distance thresholds, set in centimetres and turned into world distances for
 * the current camera. Update must run each frame before inWorld is read, because every inWorld
 * stays 0 until the first Update.
 */
namespace Walkthrough2D.Sketch {
using UnityEngine;
using System.Collections.Generic;

public sealed class DrawThresholds {
  public Camera updateCamera { get; private set; }
  public CentimeterToWorld preCreate { get; private set; }
  public CentimeterToWorld create { get; private set; }
  public CentimeterToWorld snap { get; private set; }
  /// <summary>
  /// Every threshold made by CreateThreshold is kept here, so that Update refreshes all of them.
  /// </summary>
  List<CentimeterToWorld> thresholds = new List<CentimeterToWorld>();

  /// <summary>
  /// preCreate and snap are 0.5 cm, and create is 1 cm.
  /// </summary>
  public DrawThresholds() {
    preCreate = this.CreateThreshold(0.5f);
    create = this.CreateThreshold(1f);
    snap = this.CreateThreshold(0.5f);
  }

  private CentimeterToWorld CreateThreshold(float cmDistance) {
    var threshold = new CentimeterToWorld(cmDistance);
    thresholds.Add(threshold);
    return threshold;
  }

  public void Update(MmCamera camera) {
    updateCamera = camera.unityCamera;
    foreach (var threshold in thresholds) {
      threshold.Update(camera);
    }
  }

  public class CentimeterToWorld {
    public float inCM { get; private set; }
    public float inWorld { get; private set; }

    internal CentimeterToWorld(float cmDistance) { this.inCM = cmDistance; }

    internal void Update(MmCamera cam) {
      this.inWorld = ScalarConversion.CentimeterToUnityDistance(cam, this.inCM);
    }
  }
}
}
