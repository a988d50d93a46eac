/*
 * Component that links a game object to a FloorView.
 */
using UnityEngine;

public class FloorViewObj : MonoBehaviour
{
    public FloorView floorView;
}
