/*
 * Holds a room name with its storey index and a 2D point.
 */
using UnityEngine;

public class IFCRoomName {
	public int storeyIdx;
	public string name;
	public Vector2 pt;
}
