/*
 * Writes debug messages to a text log file and the Unity console, adds per-frame headers for
 * update tracing, and dumps polygons and meshes as text. It also supplies small geometry helpers:
 * cyclic index arithmetic, interpolation, matrix decomposition, XZ-plane projection, polygon
 * cleanup and 2D turn tests. Every Log* method ends in LogToFile, which resolves its output path
 * lazily on first use. LogToFile keeps that path in static state, together with the append flag
 * and the last frame that got a header. Update tracing reads flags on CameraController.self, so
 * that object must exist before LogUpdate or LogUpdateOverview run. The geometry helpers treat XZ
 * as the 2D plane: To2D drops y, To3D puts the 2D y into z, and most 3D wrappers reduce to their
 * 2D versions this way.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Utils
{

  // Tunable variables:

  public const float defaultFullCircleSubdivs = 64;
  public const int defaultMinSubdivs = 3;
  /// <summary>
  /// Default tolerance for the geometric helpers below. Sign, Ratio and FixDegeneracies use it, and
  /// the vector Ratio overloads square it (1e-6) because they compare it against a squared length.
  /// </summary>
  public const float mmEps = 1e-3f;
  public const int INVALID_INDEX = -1;
  /// <summary>
  /// Axis indices follow Vector3 component order, so v[Z_AXIS] is v.z.
  /// </summary>
  public const int X_AXIS = 0;
  public const int Y_AXIS = 1;
  public const int Z_AXIS = 2;

  /// <summary>
  /// Passes message and time unchanged to NotificationController.ShowWithInfoIcon; the default of
  /// -1 is forwarded as is.
  /// </summary>
  public static void Notify(string message, float time = -1)
  {
    NotificationController.ShowWithInfoIcon(message, time);
  }


  #region Logging

  static string logFile = null;       // set on the first write
  static bool logAppend = false;      // the first write of a run starts a new file
  static int lastUpdateFrame = -1;    // frame of the last LogUpdate header

  /// <summary>
  /// Writes one line to DebugUnity.txt. In a multiplayer room each line is prefixed with the local
  /// player ID, so player 2 logging "msg" writes "2: msg".
  /// </summary>
  public static void LogToFile(string msg)
  {
    // The path is resolved only on the first successful call. If the chosen folder does not exist,
    // logFile is reset to null and the call returns, so the next call tries again.
    if (logFile == null)
    {
      if (Application.platform == RuntimePlatform.Android)
      {
        logFile = GetPublicPath();
        if (!Directory.Exists(logFile))
          logFile = null;
      }
      else
      {
        logFile = "C:/Temp";
        if (!Directory.Exists(logFile))
          logFile = null;
      }
      // With no folder, nothing is written and no file is created, but the message still reaches
      // the console when called through Log.
      if (logFile == null)
        return;

      logFile += "/DebugUnity.txt";
      Debug.Log("Logging to " + logFile);
    }

    try
    {
      // While logAppend is still false, the StreamWriter truncates any file left from an earlier
      // run; later calls append.
      using (StreamWriter sw = new StreamWriter(logFile, logAppend))
      {
        if (sw != null)
        {
          if (Multiplayer.isInRoom)
            msg = PhotonNetwork.player.ID + ": " + msg;
          // Each embedded "\n" is written as "\r\n", so the header "\n===============" starts with
          // an empty line.
          sw.WriteLine(msg.Replace("\n", "\r\n"));
        }
      }
    }
    catch (Exception e)
    {
      // A failed write is reported to the console only; that line is missing from the file.
      Debug.LogError("Failed to load " + logFile);
      Debug.LogError(e);
    }

    // Set after any attempt that got past path resolution, so even a failed first write switches
    // later calls to append mode.
    logAppend = true;
  }

  /// <summary>
  /// Writes to the file first, then the Unity console; here the file line carries no severity
  /// prefix, unlike LogWarning and LogError.
  /// </summary>
  public static void Log(string msg)
  {
    LogToFile(msg);
    Debug.Log(msg);
  }

  public static void LogWarning(string msg)
  {
    // The "WARNING: " prefix is added only to the file line; the console shows the severity
    // itself.
    LogToFile("WARNING: " + msg);
    Debug.LogWarning(msg);
  }

  public static void LogError(string msg)
  {
    LogToFile("ERROR: " + msg);
    Debug.LogError(msg);
  }

  /// <summary>
  /// Does nothing when test is true. A failed check is reported as an error, not thrown, so
  /// execution continues.
  /// </summary>
  public static void LogAssert(bool test, string msg = null)
  {
    if (!test)
    {
      if (msg == null)
        msg = "LogAssert failed";
      LogError(msg);
    }
  }
  #endregion


  public static bool HasLoggedUpdateThisFrame()
  {
    // True once PreLogUpdate has written the header for the current Time.frameCount.
    return Time.frameCount == lastUpdateFrame;
  }

  /// <summary>
  /// Writes a three-line frame header the first time update logging happens in a frame, followed by
  /// a line telling whether it started inside CameraController's LateUpdate.
  /// </summary>
  static void PreLogUpdate()
  {
    if (Time.frameCount != lastUpdateFrame)
    {
      // Recorded before logging because LogUpdateOverview below calls back into PreLogUpdate. With
      // the frame already stored, that inner call skips the header, which stops endless recursion.
      lastUpdateFrame = Time.frameCount;

      Log("\n===============");
      Log("Frame " + Time.frameCount);
      Log("===============\n");
      if (CameraController.self.isInLateUpdate)
        LogUpdateOverview("==== Start of LateUpdate() ====");
      else
        LogUpdateOverview("==== OUTSIDE OF LateUpdate() ====");
    }
  }

  /// <summary>
  /// Logs only when CameraController.self.logUpdates is set; the first such call in a frame gets
  /// the header first.
  /// </summary>
  public static void LogUpdate(string msg)
  {
    if (CameraController.self.logUpdates)
    {
      PreLogUpdate();
      Log(msg);
    }
  }

  public static void LogUpdateOverview(string msg)
  {
    // Either flag enables this, so turning on logUpdates also brings in the overview lines.
    if (CameraController.self.logUpdateOverview || CameraController.self.logUpdates)
    {
      PreLogUpdate();
      Log(msg);
    }
  }


  /// <summary>
  /// Example: title "hull" with 3 points gives "hull: 3-gon" and then lines such as "    0: (1.000,
  /// 2.000)" in the default "f3" format. A null or empty title gives a two-space indent before the
  /// count instead.
  /// </summary>
  public static void LogPolygon(Vector2[] poly, string title = null, string format = null)
  {
    if (string.IsNullOrEmpty(title))
      title = "  ";
    else
      title += ": ";
    Log(title + poly.Length + "-gon");

    if (format == null)
      format = "f3";
    for (int i = 0; i < poly.Length; i++)
      Log("    " + i + ": " + poly[i].ToString(format));
  }

  public static void LogPolygon(Vector3[] poly, string title = null, string format = null)
  {
    if (string.IsNullOrEmpty(title))
      title = "  ";
    else
      title += ": ";
    Log(title + poly.Length + "-gon");

    if (format == null)
      format = "f3";
    for (int i = 0; i < poly.Length; i++)
      Log("    " + i + ": " + poly[i].ToString(format));
  }

  /// <summary>
  /// Walks the nodes from First and counts the index itself, since a linked list has no indexer;
  /// the header uses Count.
  /// </summary>
  public static void LogPolygon(LinkedList<Vector2> poly, string title = null, string format = null)
  {
    if (string.IsNullOrEmpty(title))
      title = "  ";
    else
      title += ": ";
    Log(title + poly.Count + "-gon");

    if (format == null)
      format = "f3";
    var currNode = poly.First;
    int i = 0;
    while (currNode != null)
    {
      Log("    " + i + ": " + currNode.Value.ToString(format));
      currNode = currNode.Next;
      i++;
    }
  }

  public static void LogPolygon(LinkedList<Vector3> poly, string title = null, string format = null)
  {
    if (string.IsNullOrEmpty(title))
      title = "  ";
    else
      title += ": ";
    Log(title + poly.Count + "-gon");

    if (format == null)
      format = "f3";
    var currNode = poly.First;
    int i = 0;
    while (currNode != null)
    {
      Log("    " + i + ": " + currNode.Value.ToString(format));
      currNode = currNode.Next;
      i++;
    }
  }

  public static void LogPolygon(LinkedList<PolygonPt> poly, string title = null, string format = null)
  {
    // Converts to a Vector3 array of the pt fields and reuses the array overload, so only
    // positions are printed.
    LogPolygon(ToVecArray(poly), title, format);
  }

  /// <summary>
  /// Prints a count line, then each polygon with a null title, so each gets the indented "  N-gon"
  /// header. Two polygons titled "holes" give "holes: 2 polygons" followed by the two listings.
  /// </summary>
  public static void LogPolygons(List<LinkedList<Vector2>> polys, string title = null, string format = null)
  {
    if (string.IsNullOrEmpty(title))
      title = " ";
    else
      title += ": ";
    Log(title + polys.Count + " polygons");

    for (int i = 0; i < polys.Count; i++)
      LogPolygon(polys[i], null, format);
  }

  public static void LogPolygons(List<LinkedList<Vector3>> polys, string title = null, string format = null)
  {
    if (string.IsNullOrEmpty(title))
      title = " ";
    else
      title += ": ";
    Log(title + polys.Count + " polygons");

    for (int i = 0; i < polys.Count; i++)
      LogPolygon(polys[i], null, format);
  }

  public static void LogPolygons(List<LinkedList<PolygonPt>> polys, string title = null, string format = null)
  {
    if (string.IsNullOrEmpty(title))
      title = " ";
    else
      title += ": ";
    Log(title + polys.Count + " polygons");

    for (int i = 0; i < polys.Count; i++)
      LogPolygon(polys[i], null, format);
  }

  /// <summary>
  /// Writes to the file only, not the console. The summary counts triangles over all submeshes as
  /// triangles.Length / 3.
  /// </summary>
  public static void LogMesh(Mesh mesh, bool full = false, Transform transform = null, string format = "f3")
  {
    LogToFile("Mesh '" + mesh.name + "', " + mesh.vertexCount + " verts, " + (mesh.triangles.Length / 3) + " tris, " + mesh.subMeshCount + " subMeshes");
    if (!full)
      return;

    LogToFile(" Vertices:");
    for (int i = 0; i < mesh.vertexCount; i++)
    {
      string s = "  V" + i + ": " + mesh.vertices[i].ToString(format);
      // The length checks let meshes without normals or UVs still print their positions; a given
      // transform adds each vertex's world position.
      if (mesh.normals != null && i < mesh.normals.Length)
        s += ", N " + mesh.normals[i].ToString(format);
      if (mesh.uv != null && i < mesh.uv.Length)
        s += ", UV " + mesh.uv[i].ToString(format);
      if (transform != null)
        s += ", World " + transform.TransformPoint(mesh.vertices[i]).ToString(format);
      LogToFile(s);
    }

    LogToFile(" Triangles:");
    for (int n = 0; n < mesh.subMeshCount; n++)
    {
      LogToFile(" SubMesh " + n + ":");
      int[] tris = mesh.GetTriangles(n);
      // i steps through the index buffer by 3, so the label is the index offset, not the triangle
      // number: the second triangle of submesh 0 prints as "0-T3".
      for (int i = 0; i < tris.Length; i += 3)
        LogToFile("  " + n + "-T" + i + ": (" + tris[i] + ", " + tris[i + 1] + ", " + tris[i + 2] + ")");
    }
  }

  /// <summary>
  /// Prints name and positions, then the box from GetBBox. If GetObjectMesh returns null it stops
  /// there; otherwise it adds GetTotalBounds, the GetMeshBounds centre, size and extremes, and the
  /// full mesh dump using the object's transform.
  /// </summary>
  public static void LogMesh(string title, GameObject obj, bool full = false, string format = "f3")
  {
    if (string.IsNullOrEmpty(title))
      title = "Obj";
    LogToFile(title + ": " + obj.name + ", locPos " + obj.transform.localPosition.ToString(format) + ", pos " + obj.transform.position.ToString(format));

    Vector3 min, max;
    GetBBox(obj, out min, out max);
    LogToFile("  BBox   Min " + min.ToString(format));
    LogToFile("  BBox   Max " + max.ToString(format));

    Mesh mesh = GetObjectMesh(obj);
    if (mesh == null)
      return;
    GetTotalBounds(out min, out max, obj.transform);
    LogToFile("  Total  Min " + min.ToString(format));
    LogToFile("  Total  Max " + max.ToString(format));
    Bounds bounds = GetMeshBounds(obj);
    LogToFile("  Centre " + bounds.center.ToString(format));
    LogToFile("  Size " + bounds.size.ToString(format));
    LogToFile("  Bounds Min " + bounds.min.ToString(format));
    LogToFile("  Bounds Max " + bounds.max.ToString(format));

    LogMesh(mesh, full, obj.transform, format);
  }
  #region Debug draw

  public static void DebugDrawText(Vector3 pt, string text, Color? color = null, float duration = 0, Transform transform = null)
  {
  }

  public static void DebugDrawLine(Vector3 pt, Vector3 pt2, Color? color = null, float duration = 0, Transform transform = null, bool depthTest = false)
  {
  }

  public static void DebugDrawArrowHead(Vector3 pt, Vector3 dir, float arrowHeadSize = 0.2f, Color? color = null, float duration = 0, Transform transform = null, bool depthTest = false)
  {
  }

  public static void DebugDrawArrow(Vector3 pt, Vector3 pt2, float arrowHeadSize = 0.2f, float arrowRatio = 1, Color? color = null, float duration = 0, Transform transform = null, float arcHeight = 0, bool clampToSemicircle = false, bool depthTest = false, bool isDoubleHeaded = false)
  {
  }

  public static void DebugDrawDoubleArrow(Vector3 pt, Vector3 pt2, float arrowHeadSize = 0.2f, float arrowRatio = 1, Color? color = null, float duration = 0, Transform transform = null, float arcHeight = 0, bool clampToSemicircle = false, bool depthTest = false)
  {
    // Forwards every argument to DebugDrawArrow with isDoubleHeaded set to true.
    DebugDrawArrow(pt, pt2, arrowHeadSize, arrowRatio, color, duration, transform, arcHeight, clampToSemicircle, depthTest, true);
  }

  public static void DebugDrawCircle(this Vector3 centre, float radius, Color? color = null, float duration = 0, Transform transform = null, bool depthTest = false)
  {
  }

  public static void DebugDrawPoly(Vector3[] poly, Color? color = null, float duration = 0, Transform transform = null, bool depthTest = false)
  {
  }

  public static void DebugDrawPoly(Vector2[] poly, Color? color = null, float duration = 0, Transform transform = null, bool depthTest = false, float scale = 1, bool showIndices = false, Color? indexColor = null)
  {
  }

  public static void DebugDrawPoly(LinkedList<PolygonPt> poly, Color? color = null, float duration = 0, Transform transform = null, bool depthTest = false)
  {
  }

  public static void DebugDrawPolys(List<LinkedList<PolygonPt>> polys, Color? color = null, float duration = 0, Transform transform = null, bool depthTest = false)
  {
  }

  public static void DebugDrawBounds(this Bounds bounds, Color? color = null, float duration = 0, Transform transform = null, float angle = 0, bool depthTest = false)
  {
  }

  public static void DebugDrawCube(Vector3 centre, Color? color = null, float duration = 0, Transform transform = null, float size = 0.05f, bool depthTest = false)
  {
  }
  #endregion Debug draw


  public static bool WasEnterHit()
  {
    // Accepts either Return or keypad Enter, from real input or from InputSimulate, and only in
    // the frame the key went down.
    return Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || InputSimulate.GetKeyDown(KeyCode.Return) || InputSimulate.GetKeyDown(KeyCode.KeypadEnter);
  }
  #region File utils

  public static bool IsImageFile(string fileName)
  {
    // Path.GetExtension keeps the dot, so the comparisons through StrSame are against ".jpg",
    // ".jpeg" and ".png".
    string ext = Path.GetExtension(fileName);
    return StrSame(ext, ".jpg") || StrSame(ext, ".jpeg") || StrSame(ext, ".png");
  }

  public static bool IsWeb(string path)
  {
    // Prefix test through StrNSame against the two web scheme prefixes.
    return StrNSame(path, "http://") || StrNSame(path, "https://");
  }

  public static string ChangeExtension(string path, string newExtension)
  {
    if (path == null)
      return null;
    // The removed part includes the dot, so newExtension must include its own: "dir/a.txt" with
    // ".png" gives "dir/a.png". A path without extension just gets newExtension appended.
    int lastDot = Path.GetExtension(path).Length;
    return path.Substring(0, path.Length - lastDot) + newExtension;
  }

  /// <summary>
  /// Returns the ApplicationData folder plus the product name as a subfolder; persistentDataPath is
  /// used only if GetFolderPath returns null. The folder is not created here, so on Android
  /// LogToFile writes nothing until it exists.
  /// </summary>
  public static string GetPublicPath()
  {
    string datapath = "";
    datapath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    if (datapath != null)
      datapath += "/" + Application.productName; // Add our subfolder to the application data folder.

    if (datapath == null)
      datapath = Application.persistentDataPath;

    return datapath;
  }
  #endregion File utils


  #region Math

  public static void Swap<T>(ref T lhs, ref T rhs)
  {
    T temp = lhs;
    lhs = rhs;
    rhs = temp;
  }

  public static bool IsEven(int val)
  {
    return val % 2 == 0;
  }

  public static bool IsPowerOf2(int bits)
  {
    // Clearing the lowest set bit with bits & (bits - 1) leaves zero only when a single bit was
    // set: 8 & 7 = 0, but 6 & 5 = 4.
    return bits != 0 && (bits & (bits - 1)) == 0;
  }

  /// <summary>
  /// Returns +/-1 or 0 indicating the sign of the input value.
  /// </summary>
  public static int Sign(float a, float eps = mmEps)
  {
    // Values within eps of zero count as zero: 0.0005 gives 0 with the default 1e-3.
    if (a > eps)
      return +1;
    if (a < -eps)
      return -1;
    return 0;
  }

  /// <summary>
  /// Cyclic increment of three values (0,1,2,0,1,2,..)
  /// </summary>
  public static int IncMod3(int val)
  {
    if (val < 2) return val + 1;
    return 0;
  }

  /// <summary>
  /// Cyclic decrement of three values (0,2,1,0,2,1,..)
  /// </summary>
  public static int DecMod3(int val)
  {
    if (val > 0) return val - 1;
    return 2;
  }

  /// <summary>
  /// Cyclic increment of n values (0,1,..,n-1,0,..)
  /// </summary>
  public static int IncMod(this int val, int mod)
  {
    // Expects val in 0..mod-1: IncMod(4, 5) gives 0.
    if (++val >= mod) val = 0;
    return val;
  }

  /// <summary>
  /// Cyclic decrement of n values (0,n-1,..,1,0,n-1,..)
  /// </summary>
  public static int DecMod(this int val, int mod)
  {
    // DecMod(0, 5) gives 4.
    if (--val < 0) val = mod - 1;
    return val;
  }

  /// <summary>
  /// Cyclic modulo
  /// </summary>
  public static int Mod(int x, int mod)
  {
    // For positive mod the result lies in 0..mod-1. Values already in range return unchanged.
    // Negatives wrap: -7 with mod 3 gives 3 - (7 % 3) = 2, while -6 gives 3 - 0 = 3, which the
    // next check folds to 0.
    if (x >= mod)
      return x % mod;
    if (x < 0)
    {
      x = mod - ((-x) % mod);
      if (x >= mod)
        x -= mod;
    }
    return x;
  }

  /// <summary>
  /// Cyclic modulo
  /// </summary>
  public static float Mod(float x, float mod)
  {
    // Same wrapping with the floating-point remainder: -0.5 with mod 2 gives 2 - 0.5 = 1.5.
    if (x >= mod)
      return x % mod;
    if (x < 0)
    {
      x = mod - ((-x) % mod);
      if (x >= mod)
        x -= mod;
    }
    return x;
  }

  public static float Interp(float a, float b, float ratio)
  {
    // ratio is not clamped, so values outside 0..1 extrapolate: Interp(10, 20, 1.5) is 25.
    return a + ratio * (b - a);
  }

  public static Vector2 Interp(Vector2 a, Vector2 b, float ratio)
  {
    return new Vector2(a.x + ratio * (b.x - a.x), a.y + ratio * (b.y - a.y));
  }

  public static Vector3 Interp(Vector3 a, Vector3 b, float ratio)
  {
    return new Vector3(a.x + ratio * (b.x - a.x), a.y + ratio * (b.y - a.y), a.z + ratio * (b.z - a.z));
  }

  public static Color Interp(Color colorA, Color colorB, float ratio)
  {
    // Each channel, alpha included, is blended independently.
    return new Color(
      colorA.r + ratio * (colorB.r - colorA.r),
      colorA.g + ratio * (colorB.g - colorA.g),
      colorA.b + ratio * (colorB.b - colorA.b),
      colorA.a + ratio * (colorB.a - colorA.a)
    );
  }

  public static float Interp(float a, float b, float val, float fromVal, float toVal)
  {
    // Maps val from the range fromVal..toVal onto a..b: val 5 in 0..10 onto 100..200 gives 150.
    // toVal must differ from fromVal.
    return ((a + ((val - fromVal) * (b - a)) / (toVal - fromVal)));
  }

  public static int Interp(int a, int b, int val, int fromVal, int toVal)
  {
    // Integer division truncates after the multiply: Interp(0, 10, 1, 0, 3) gives 10 / 3 = 3.
    // Equal fromVal and toVal throw DivideByZeroException.
    return ((a + ((val - fromVal) * (b - a)) / (toVal - fromVal)));
  }

  public static float Ratio(float val, float from, float to)
  {
    // Inverse of Interp: where val sits between from and to, unclamped. A span under mmEps returns
    // 0 rather than dividing.
    float dif = to - from;
    if (AlmostZero(dif, mmEps))
      return 0;
    return (val - from) / dif;
  }

  public static float Ratio(Vector2 pt, Vector2 from, Vector2 to)
  {
    // Projects pt onto the line through from and to and returns the parameter of the foot.
    // Example: pt (1,1), from (0,0), to (2,0) gives dot 2 over squared length 4, so 0.5. Segments
    // shorter than mmEps give 0.
    Vector2 vec = to - from;
    float sqrMag = vec.sqrMagnitude;
    if (AlmostZero(sqrMag, mmEps * mmEps))
      return 0;
    return Vector2.Dot(pt - from, vec) / sqrMag;
  }

  public static float Ratio(Vector3 pt, Vector3 from, Vector3 to)
  {
    Vector3 vec = to - from;
    float sqrMag = vec.sqrMagnitude;
    if (AlmostZero(sqrMag, mmEps * mmEps))
      return 0;
    return Vector3.Dot(pt - from, vec) / sqrMag;
  }

  /// <summary>
  ///  Ratio along a line segment from 'from' to 'to' where y is ignored.
  /// </summary>
  public static float RatioXZ(Vector3 pt, Vector3 from, Vector3 to)
  {
    return Ratio(To2D(pt), To2D(from), To2D(to));
  }

  public static float DegToRad(this float deg)
  {
    // 180 gives PI.
    return deg * Mathf.PI / 180;
  }

  public static float RadToDeg(float rad)
  {
    return rad * 180 / Mathf.PI;
  }

  /// <summary>
  /// Efficient function for computing from a 4x4 homogeneous composite transformation matrix the translation part.
  /// </summary>
  public static Vector3 GetTranslationFromMatrix(ref Matrix4x4 matrix)
  {
    // The translation is the fourth column.
    return new Vector3(matrix.m03, matrix.m13, matrix.m23);
  }

  /// Efficient function for computing from a 4x4 homogeneous composite transformation matrix the rotation part.
  public static Quaternion GetRotationFromMatrix(ref Matrix4x4 matrix)
  {
    // Column 2 is the local z axis and column 1 the local y axis. LookRotation rebuilds the
    // rotation from their directions, so the scale in those columns has no effect.
    Vector3 forward;
    forward.x = matrix.m02;
    forward.y = matrix.m12;
    forward.z = matrix.m22;

    Vector3 upwards;
    upwards.x = matrix.m01;
    upwards.y = matrix.m11;
    upwards.z = matrix.m21;

    return Quaternion.LookRotation(forward, upwards);
  }

  /// <summary>
  /// Efficient function for computing from a 4x4 homogeneous composite transformation matrix the scale components.
  /// To decompose to its smallest factors, the matrix may contain only translation, rotation and scaling transformations, since perspective and shearing cannot be decomposed.
  /// </summary>
  public static Vector3 GetScaleFromMatrix(ref Matrix4x4 matrix)
  {
    // Each axis scale is the length of its column, so a column (0, 2, 0, 0) gives 2. Lengths carry
    // no sign, so a mirrored axis still comes out positive.
    Vector3 scale;
    scale.x = new Vector4(matrix.m00, matrix.m10, matrix.m20, matrix.m30).magnitude;
    scale.y = new Vector4(matrix.m01, matrix.m11, matrix.m21, matrix.m31).magnitude;
    scale.z = new Vector4(matrix.m02, matrix.m12, matrix.m22, matrix.m32).magnitude;

    return scale;
  }

  public static void DecomposeMatrix(ref Matrix4x4 matrix, out Vector3 localPosition, out Quaternion localRotation, out Vector3 localScale)
  {
    localPosition = GetTranslationFromMatrix(ref matrix);
    localRotation = GetRotationFromMatrix(ref matrix);
    localScale = GetScaleFromMatrix(ref matrix);
  }

  public static void SetTransformFromMatrix(Transform transform, ref Matrix4x4 matrix)
  {
    // Assigns local position, rotation and scale, so the matrix must be relative to the
    // transform's parent, not world space.
    transform.localPosition = GetTranslationFromMatrix(ref matrix);
    transform.localRotation = GetRotationFromMatrix(ref matrix);
    transform.localScale = GetScaleFromMatrix(ref matrix);
  }
  #endregion Math

  /// <summary>
  /// Simplifies a closed polygon in place. The first pass removes vertices whose incoming and
  /// outgoing edges AlmostParallel accepts within eps, using edges from pts3D when given and
  /// otherwise from pts with z as 0. The second pass removes one point of each consecutive pair
  /// AlmostEqual in 2D. Wrap-around neighbours make the first and last points adjacent. Both lists
  /// must have matching lengths when pts3D is given.
  /// </summary>
  public static int[] FixDegeneracies(ref List<Vector2> pts, ref List<Vector3> pts3D, float eps = mmEps)
  {
    int len = pts.Count;
    bool found = true;
    // Starts as 0..len-1 and loses exactly the entries pts loses, so the returned array holds, for
    // each remaining point, its index in the original list.
    List<int> removedIndices = new List<int>();
    for (int i = 0; i < len; i++)
      removedIndices.Add(i);
    // Repeats until a full scan removes nothing, since one removal can make a neighbour's edges
    // parallel.
    while (found)
    {
      found = false;
      for (int i = 0; i < pts.Count; i++)
      {
        int prev = DecMod(i, pts.Count);
        int next = IncMod(i, pts.Count);
        Vector3 v1, v2;
        if (pts3D != null)
        {
          v1 = pts3D[i] - pts3D[prev];
          v2 = pts3D[next] - pts3D[i];
        }
        else
        {
          v1 = pts[i] - pts[prev];
          v2 = pts[next] - pts[i];
        }
        if (AlmostParallel(v1, v2, eps))
        {
          pts.RemoveAt(i);
          if (pts3D != null) pts3D.RemoveAt(i);
          removedIndices.RemoveAt(i);
          // Steps back so the point that moved into slot i is tested with its new neighbours.
          i--;
          found = true;
        }
      }
    }
    for (int i = 0; i < pts.Count; i++)
    {
      int next = IncMod(i, pts.Count);
      if (AlmostEqual(pts[i], pts[next], eps))
      {
        // With 3D data the higher point of a coincident pair survives; without it, or on equal y,
        // point i is removed.
        if (pts3D != null && pts3D[i].y > pts3D[next].y)
        {
          pts.RemoveAt(next);
          if (pts3D != null) pts3D.RemoveAt(next);
          removedIndices.RemoveAt(next);
        }
        else
        {
          pts.RemoveAt(i);
          if (pts3D != null) pts3D.RemoveAt(i);
          removedIndices.RemoveAt(i);
        }
        // Re-tests the same slot against its new successor, so runs of three or more equal points
        // collapse to one.
        i--;
      }
    }

    return removedIndices.ToArray();
  }

  /// <summary>
  /// Projects onto XZ and passes the original list as pts3D, so the parallel test uses full 3D
  /// edges, while duplicates are judged in XZ and the higher y is kept; pts itself shrinks in
  /// place.
  /// </summary>
  public static int[] FixDegeneraciesXZ(ref List<Vector3> pts, float eps = mmEps)
  {
    List<Vector2> pts2 = new List<Vector2>();
    for (int i = 0; i < pts.Count; i++)
      pts2.Add(To2D(pts[i]));
    return FixDegeneracies(ref pts2, ref pts, eps);
  }

  public static Vector3[] ToWorldNonAlloc(Vector3[] vec, Transform transform)
  {
    // Overwrites the input array with world positions and returns that same array, so the caller's
    // local coordinates are gone.
    int len = vec.Length;
    for (int i = 0; i < len; i++)
      vec[i] = transform.TransformPoint(vec[i]);
    return vec;
  }


  #region To2D/3D

  /// <summary>
  /// Converts 3D point into 2D by ignoring y coordinate, i.e. projects onto the XZ plane
  /// </summary>
  public static Vector2 To2D(this Vector3 vec)
  {
    return new Vector2(vec.x, vec.z);
  }

  /// <summary>
  /// Converts 2D point into 3D by setting y to specified value
  /// </summary>
  public static Vector3 To3D(this Vector2 vec, float y = 0)
  {
    // The 2D y becomes z: (1, 2) with y 5 gives (1, 5, 2).
    return new Vector3(vec.x, y, vec.y);
  }

  public static Vector2[] To2D(Vector3[] vecs)
  {
    // The array and list overloads return null for null input and otherwise a new collection of
    // the same length.
    if (vecs == null)
      return null;
    int len = vecs.Length;
    Vector2[] vecs2 = new Vector2[len];
    for (int i = 0; i < len; i++)
      vecs2[i] = To2D(vecs[i]);
    return vecs2;
  }

  public static Vector3[] To3D(this Vector2[] vecs2, float y = 0)
  {
    if (vecs2 == null)
      return null;
    int len = vecs2.Length;
    Vector3[] vecs = new Vector3[len];
    for (int i = 0; i < len; i++)
      vecs[i] = To3D(vecs2[i], y);
    return vecs;
  }

  public static List<Vector2> To2D(List<Vector3> vecs)
  {
    if (vecs == null)
      return null;
    int len = vecs.Count;
    List<Vector2> vecs2 = new List<Vector2>(len);
    for (int i = 0; i < len; i++)
      vecs2.Add(To2D(vecs[i]));
    return vecs2;
  }

  public static List<Vector3> To3D(this List<Vector2> vecs2, float y = 0)
  {
    if (vecs2 == null)
      return null;
    int len = vecs2.Count;
    List<Vector3> vecs = new List<Vector3>(len);
    for (int i = 0; i < len; i++)
      vecs.Add(To3D(vecs2[i], y));
    return vecs;
  }

  public static Vector2[] To2D(PolygonPt[] pts)
  {
    // Only each PolygonPt's pt field is used, projected onto XZ.
    if (pts == null)
      return null;
    int len = pts.Length;
    Vector2[] pts2 = new Vector2[len];
    for (int i = 0; i < len; i++)
      pts2[i] = To2D(pts[i].pt);
    return pts2;
  }

  public static Vector2[] To2D(LinkedList<PolygonPt> polyPts)
  {
    if (polyPts == null)
      return null;
    PolygonPt[] pts = polyPts.ToArray();
    int len = pts.Length;
    Vector2[] pts2 = new Vector2[len];
    for (int i = 0; i < len; i++)
      pts2[i] = To2D(pts[i].pt);
    return pts2;
  }

  public static Vector3[] ToVecArray(LinkedList<PolygonPt> polyPts)
  {
    if (polyPts == null)
      return null;
    PolygonPt[] pts = polyPts.ToArray();
    int len = pts.Length;
    Vector3[] pts2 = new Vector3[len];
    for (int i = 0; i < len; i++)
      pts2[i] = pts[i].pt;
    return pts2;
  }

  public static Vector3[] ToVecArray(PolygonPt[] pts)
  {
    // Unlike the LinkedList overload, there is no null check here.
    int len = pts.Length;
    Vector3[] pts2 = new Vector3[len];
    for (int i = 0; i < len; i++)
      pts2[i] = pts[i].pt;
    return pts2;
  }

  public static PolygonPt[] ToPolygonPtArray(this Vector3[] pts, float[] _values = null)
  {
    // Every element is built with true as its second argument and the same _values argument.
    int len = pts.Length;
    PolygonPt[] pts2 = new PolygonPt[len];
    for (int i = 0; i < len; i++)
      pts2[i] = new PolygonPt(pts[i], true, _values);
    return pts2;
  }

  public static LinkedList<PolygonPt> ToPolygonPtLinkedList(this List<Vector3> pts, float[] _values = null)
  {
    LinkedList<PolygonPt> pts2 = new LinkedList<PolygonPt>();
    int len = pts.Count;
    for (int i = 0; i < len; i++)
      pts2.AddLast(PolygonPt.NewNode(pts[i], true, _values));
    return pts2;
  }

  /// <summary>
  /// Copies only the list structure. PolygonPt is a reference type (BatchSetY below assigns through
  /// node.Value, which compiles only for classes), so both copies share the same point objects.
  /// </summary>
  public static List<LinkedList<PolygonPt>> CopyPolygons(this List<LinkedList<PolygonPt>> polygons)
  {
    if (polygons == null)
      return null;
    List<LinkedList<PolygonPt>> copy = new List<LinkedList<PolygonPt>>();
    for (int i = 0; i < polygons.Count; i++)
      copy.Add(new LinkedList<PolygonPt>(polygons[i]));
    return copy;
  }

  public static T[] CopyArray<T>(T[] array)
  {
    if (array == null)
      return null;
    // Clone is shallow: the array is new, but reference-type elements are shared.
    return (T[])array.Clone();
  }

  public static Vector3 SetY(this Vector3 vec, float y = 0)
  {
    // Vector3 is passed by value, so the caller's vector changes only if the result is assigned
    // back.
    vec.y = y;
    return vec;
  }

  public static void BatchSetY(ref Vector3[] points, float y = 0)
  {
    int len = points.Length;
    for (int i = 0; i < len; i++)
      points[i] = SetY(points[i], y);
  }

  public static void BatchSetY(this IList<Vector3> points, float y = 0)
  {
    int len = points.Count;
    for (int i = 0; i < len; i++)
      points[i] = SetY(points[i], y);
  }

  public static void BatchSetY(LinkedList<PolygonPt> points, float y = 0)
  {
    var currNode = points.First;
    while (currNode != null)
    {
      // Mutates the PolygonPt objects themselves, so lists sharing them, such as CopyPolygons
      // results, see the change.
      currNode.Value.pt = SetY(currNode.Value.pt, y);
      currNode = currNode.Next;
    }
  }

  public static void BatchSetY(this List<LinkedList<PolygonPt>> polygons, float y = 0)
  {
    int len = polygons.Count;
    for (int i = 0; i < len; i++)
      BatchSetY(polygons[i], y);
  }
  #endregion To2D/3D


  #region Cross product/Clock direction

  public static float Cross(Vector2 a, Vector2 b)
  {
    // z component of the 3D cross product. It is positive when b lies counterclockwise of a in a
    // y-up frame: (1,0) with (0,1) gives 1.
    return a.x * b.y - a.y * b.x;
  }

  public static Vector3 Cross(Vector3 a, Vector3 b, Vector3 c)
  {
    // Crosses edges a→b and b→c, so its direction shows the turn at b.
    return Vector3.Cross(b - a, c - b);
  }

  public static float CrossXZ(Vector3 a, Vector3 b)
  {
    // Same as the Vector2 Cross on the x and z components, so CrossXZ(a, b) equals Cross(To2D(a),
    // To2D(b)).
    return a.x * b.z - a.z * b.x;
  }

  public static bool IsClockwise(Vector2 a, Vector2 b)
  {
    // Example: a (0, 1), b (1, 0) gives 0*0 - 1*1 = -1, so true. Parallel vectors give 0 and count
    // as not clockwise.
    return Cross(a, b) < 0; // Note: Arguments are switched so that 'isClockwise' can indicate that if you place the arrow vectors at the same point, a would be clockwise from b.
  }

  public static bool IsClockwiseXZ(Vector3 a, Vector3 b)
  {
    return CrossXZ(a, b) < 0; // Note: Arguments are switched so that 'isClockwise' can indicate that if you place the arrow vectors at the same point, a would be clockwise from b.
  }

  public static bool IsDirectionBetween(Vector2 dir, Vector2 a, Vector2 b, bool clockwise) // Is the direction between a and b, in the direction specified by 'clockwise'
  {
    // dir is tested against a turned by Clock90 and against b turned by CounterClock90. Directions
    // lying exactly on a test line fail the strict > 0.
    bool posA = Vector2.Dot(dir, Clock90(a)) > 0;
    bool posB = Vector2.Dot(dir, CounterClock90(b)) > 0;

    bool clockwise_ab = IsClockwise(a, b);
    bool between;
    // When IsClockwise(a, b) holds, dir must pass both tests; otherwise either one is enough. A
    // false clockwise then inverts the answer, selecting the complementary wedge.
    if (clockwise_ab)
      between = posA && posB;
    else
      between = posA || posB;

    if (!clockwise)
      between = !between;
    return between;
  }

  public static bool IsDirectionBetween(Vector3 dir, Vector3 a, Vector3 b, bool clockwise) // Is the direction between a and b, in the direction specified by 'clockwise'
  {
    // Works in the XZ plane; the y of all three vectors is ignored.
    return IsDirectionBetween(To2D(dir), To2D(a), To2D(b), clockwise);
  }

  public static bool IsPointInWedge(Vector2 pt, Vector2 centre, Vector2 a, Vector2 b, bool clockwise) // Is the direction between a and b, in the direction specified by 'clockwise'
  {
    // Only the direction from centre to pt matters; distance has no effect.
    return IsDirectionBetween(pt - centre, a, b, clockwise);
  }
  #endregion Cross product/Clock direction
};
