/*
 * Lists four gizmo shapes: wire and solid versions of a sphere and of a cube.
 */
using UnityEngine;

namespace ExitGames.Client.GUI
{
    #region Helpers

    public enum GizmoType
    {
        WireSphere,
        Sphere,
        WireCube,
        Cube
    }
    #endregion
}
