/*
 * Renders the window's fill mesh as one object with the materials of the "Window" resource, and
 * creates no panels.
 */
using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D;

public class OpeningFiller3DBuilder : Window3DBuilder {
    private Material[] sharedMaterials;

    /// <summary>
    /// Materials are read once per builder from the resource's renderer and shared, not copied.
    /// </summary>
    public OpeningFiller3DBuilder() {
        GameObject gameObject = Resources.Load<GameObject>("Window");
        this.sharedMaterials = gameObject.GetComponent<MeshRenderer>().sharedMaterials;
    }

    protected override void PopulatePanel(List<Panel2D> panel) { }

    protected override void OnCreate3D() {
        holderGameobject.AddComponent<MeshRenderer>().sharedMaterials = this.sharedMaterials;
        holderGameobject.AddComponent<MeshFilter>();
        Utils.SetObjectMesh(holderGameobject, this.window.fill, null, 0);
        // The holder follows the window transform with identity local rotation.
        W2DUtils.SetParentAndFollow(holderGameobject.transform, window.transform);
        holderGameobject.transform.localRotation = Quaternion.identity;
    }
}
