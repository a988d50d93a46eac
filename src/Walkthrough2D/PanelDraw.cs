/*
 * Draws the plan symbol of a door panel as Vectrosity lines: a straight panel line and, when
 * requested, a swing arc. Create instantiates the prefab, attaches this component, reads the
 * panel's world endpoints flattened to y = 0, and draws the panel line. AddSwingLine works out the
 * arc's start angle from the door's hinge, swing and direction and draws the arc, while
 * RedrawLines redraws both lines after a camera change. Lines are parented to the holder so they
 * follow it, and the panel and curve lines are destroyed with the component.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

namespace Walkthrough2D
{
  public class PanelDraw : MonoBehaviour
  {
    /// <summary>
    /// The swing arc always spans this many degrees from its start angle, and half of it (20°) is
    /// the threshold for treating the two measured angles as nearly equal.
    /// </summary>
    private const float DOOR_ANGLE = 40f;
    public const float THICKNESS = 0.1f;
    /// <summary>
    /// Shifts the arc center slightly along the panel's right axis from the start point.
    /// </summary>
    private const float DIAMETER_OFFSET = 0.02f;

    private Panel panel;

    [SerializeField]
    private Vector3 _startPt;
    [SerializeField]
    private Vector3 _endPt;
    [SerializeField]
    private Vector3 _dir;
    [SerializeField]
    private bool _isNormalAngle;
    [SerializeField]
    private float _startAngle;
    [SerializeField]
    private float _endAngle;

    public GameObject holder { get; private set; }
    private VectorLine _panelLine;
    private VectorLine _curveLine;
    private VectorLine _doorJam;

    public static PanelDraw Create(Panel panel)
    {
      var holder = Instantiate(Resources.Load<GameObject>("Minimap/DoorPanelPrefab"));
      var panelDraw = holder.AddComponent<PanelDraw>();

      panelDraw.panel = panel;
      panelDraw.holder = holder;

      panelDraw.GetPanelEndpoints();
      panelDraw.DrawPanelLines();

      return panelDraw;
    }

    private void GetPanelEndpoints()
    {
      Vector3 pt1, pt2;

      panel.GetWorldEndPoints(out pt1, out pt2);

      // Both endpoints are flattened to y = 0 so the symbol lies on the plan.
      pt1.y = pt2.y = 0;

      _startPt = pt1;
      _endPt = pt2;
    }

    public void RedrawLines(Camera cam = null)
    {
      // The Vectrosity 3D camera is switched only when a different camera is given.
      if (cam != null && VectorLine.Camera3D != cam)
      {
        VectorLine.SetCamera3D(cam);
      }

      DrawPanelLines();

      if (_curveLine != null)
      {
        DrawAndParentLine(_curveLine);
      }
    }

    private void DrawPanelLines()
    {
      var points = new List<Vector3>(2) { _startPt, _endPt };

      // For single and double doors the line is cut to panelSize along its direction; for example,
      // start (0,0,0), end (3,0,0) and panelSize 0.9 give an end of (0.9,0,0).
      if (panel.parentDoor.type == Door.Type.Single || panel.parentDoor.type == Door.Type.Double)
      {
        var thickness2x = 1;
        var dir = points[1] - points[0];
        float mag = dir.magnitude;
        dir.Normalize();
        
        var pt2 = dir * (thickness2x * panel.parentDoor.panelSize) + points[0];
        points[1] = pt2;
      }
      

      if (_panelLine == null)
      {
        // Width scales with w2dScaleFactor and is divided by 1.5, against 2 for the arc, so the
        // panel line draws thicker than the swing.
        _panelLine = new VectorLine("Panel", points, (THICKNESS * CameraController.self.w2dScaleFactor) / 1.5f);
        _panelLine.color = Color.black;
        _panelLine.texture = Resources.Load("Minimap/ThickLine_black") as Texture2D;
      }
      else
        _panelLine.points3 = points;

      DrawAndParentLine(_panelLine);
    }

    public void AddSwingLine(bool flipDoorDir = false)
    {
      // The previous arc is destroyed first, so repeated calls do not stack arcs.
      VectorLine.Destroy(ref _curveLine);
      var panelSize = panel.parentDoor.panelSize;
      
      SetAngles(flipDoorDir);
      
      DrawCurveLine(panelSize, _startAngle, _endAngle);
    }

    void DrawCurveLine(float diameter, float startDegrees, float endDegrees)
    {
      var thickness = (THICKNESS * CameraController.self.w2dScaleFactor) / 2;
      var centerPos = panel.transform.right * DIAMETER_OFFSET + _startPt;

      _curveLine = new VectorLine("CurveLine", new List<Vector3>(16), thickness);
      _curveLine.texture = Resources.Load("Minimap/ThickLine_black") as Texture2D;
      _curveLine.color = Color.black;
      _curveLine.joins = Joins.Weld;
      // panelSize is passed as both radii, so the arc reaches the panel's length around the offset
      // start point.
      _curveLine.MakeArc(centerPos, Vector3.up, diameter, diameter, startDegrees, endDegrees);

      DrawAndParentLine(_curveLine);
    }

    private void DrawAndParentLine(VectorLine line)
    {
      // Drawn before parenting, so the line's transform exists to follow the holder.
      line.Draw3D();
      W2DUtils.SetParentAndFollow(line.rectTransform, holder.transform);
    }
    
    /// <summary>
    /// Measures the angles from the holder's forward axis to the panel direction and to the
    /// reversed swing direction, which flipDoorDir reverses back. Vector3.Angle is unsigned (0 to
    /// 180), so both angles are negated when the holder's right axis points away from the panel.
    /// Only the final start angle matters, since the end is reset to start + 40.
    /// </summary>
    private void SetAngles(bool flipDoorDir = false)
    {
      var door = panel.parentDoor;
      Vector3 doorDir = _endPt - _startPt;
      Vector3 doorSwingDir = door.GetDoorDirection();
      doorDir.Normalize();

      bool hingeAtStart = door.hingeAtStart;
      bool swingLeft = door.swingLeft;
      Vector3 swingDir = door.GetDoorSwingDirection();

      Vector3 wallDir = door.opening.wall.GetDirection();
      _dir = holder.transform.forward;
      _isNormalAngle = (Vector3.Dot(holder.transform.right, doorDir) > 0);

      doorSwingDir = -doorSwingDir;
      if (flipDoorDir)
        doorSwingDir = -doorSwingDir;

      _startAngle = Vector3.Angle(holder.transform.forward, doorDir);
      _endAngle = Vector3.Angle(holder.transform.forward, doorSwingDir);
      // The angles count as nearly equal when they lie within 20° of each other.
      bool lessThanAngle = (Mathf.Abs(_endAngle - _startAngle) < DOOR_ANGLE / 2);
      // True when the swing direction's x and z are both positive or both negative.
      bool isAngle45 = (swingDir.x > 0 && swingDir.z > 0)
        || (swingDir.x < 0 && swingDir.z < 0);

      if (!_isNormalAngle)
      {
        _startAngle = -_startAngle;
        _endAngle = -_endAngle;
      }

      // Start above end: the angles are swapped. On the non-diagonal branch the swap is undone for
      // swingLeft when not flipped, or for !swingLeft when flipped, so for example an unflipped
      // left-swinging door keeps its original order.
      if (_startAngle > _endAngle && !lessThanAngle)
      {
        TransposeStartEndAngles();

        if (!isAngle45)
        {
          if (flipDoorDir)
          {
            if (hingeAtStart && !swingLeft)
              TransposeStartEndAngles();
            else if (!hingeAtStart && !swingLeft)
              TransposeStartEndAngles();
          }
          else
          {
            if (!hingeAtStart && swingLeft)
              TransposeStartEndAngles();
            else if (hingeAtStart && swingLeft)
              TransposeStartEndAngles();
          }
        }
        else if (isAngle45)
        {
          if (flipDoorDir)
          {
            if (_isNormalAngle)
            {
              // Walls with x strictly between 0 and 1, or between -1 and 0, decide whether the
              // start angle is negated; walls with x of exactly 0 or ±1 leave it unchanged.
              if (wallDir.x > 0 && wallDir.x < 1)
              {
                if (hingeAtStart && swingLeft)
                  _startAngle = -_startAngle;
              }
              else if (wallDir.x > -1 && wallDir.x < 0)
              {
                if (!hingeAtStart && swingLeft)
                  _startAngle = -_startAngle;
              }
            }
            else
            {
              if (wallDir.x > -1 && wallDir.x < 0)
              {
                if (hingeAtStart && swingLeft)
                  _startAngle = -_startAngle;
              }
              else if (wallDir.x > 0 && wallDir.x < 1)
              {
                if (!hingeAtStart && swingLeft)
                  _startAngle = -_startAngle;
              }
            }
          }
          else
          {
            if (_isNormalAngle)
            {
              if (wallDir.x > 0 && wallDir.x < 1)
              {
                if (!hingeAtStart && !swingLeft)
                  _startAngle = -_startAngle;
              }
              else if (wallDir.x > -1 && wallDir.x < 0)
              {
                if (hingeAtStart && !swingLeft)
                  _startAngle = -_startAngle;
              }
            }
            else
            {
              if (wallDir.x > -1 && wallDir.x < 0)
              {
                if (!hingeAtStart && !swingLeft)
                  _startAngle = -_startAngle;
              }
              else if (wallDir.x > 0 && wallDir.x < 1)
              {
                if (hingeAtStart && !swingLeft)
                  _startAngle = -_startAngle;
              }
            }
          }
        }
      }
      else if (_endAngle > _startAngle && !lessThanAngle)
      {
        // End above start with a diagonal swing: the angles are swapped and the new start negated
        // when the swing side matches flipDoorDir (left when flipped, right when not).
        if (isAngle45)
        {
          if (flipDoorDir)
          {
            if (hingeAtStart && swingLeft || !hingeAtStart && swingLeft)
            {
              TransposeStartEndAngles();
              _startAngle = -_startAngle;
            }
          }
          else
          {
            if ((hingeAtStart && !swingLeft) || (!hingeAtStart && !swingLeft))
            {
              TransposeStartEndAngles();
              _startAngle = -_startAngle;
            }
          }
        }
      }

      // Nearly equal angles: the end is negated, and on a diagonal swing it becomes the start by
      // the swap.
      if (lessThanAngle)
      {
        _endAngle = -_endAngle;

        if (isAngle45)
          TransposeStartEndAngles();
      }

      // Fixes the arc to span DOOR_ANGLE from the start; for example, a start of -30 gives an end
      // of 10.
      _endAngle = _startAngle + DOOR_ANGLE;
    }

    private void TransposeStartEndAngles()
    {
      var temp = _startAngle;
      _startAngle = _endAngle;
      _endAngle = temp;
    }

    private void OnDestroy()
    {
      // Vectrosity lines are separate objects, so they are destroyed together with this component.
      VectorLine.Destroy(ref _panelLine);
      VectorLine.Destroy(ref _curveLine);
    }
  }
}
