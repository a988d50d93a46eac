/*
 * Holds an IFC command with id and argument strings; sorting orders nodes by ascending id, with
 * null placed first.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class IFCNode : IComparable<IFCNode> {
    public int id;
    public string cmd; // command type
    public string[] args; // command arguments

    public int CompareTo(IFCNode node) {
        if (node == null) return 1;
        return this.id.CompareTo(node.id);
    }
}
