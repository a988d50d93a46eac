/*
 * Wraps a single private point and exposes no members.
 */
using UnityEngine;

public class SnapPoint {
	private Vector3 pt;
}
