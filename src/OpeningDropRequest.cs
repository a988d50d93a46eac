using UnityEngine;
using Walkthrough2D;

/// <summary>
/// Where the user tapped to insert an opening from the place-objects menu, and which opening was chosen.
/// </summary>
public class OpeningDropRequest
{
    /// <summary>
    /// Null until InformOpeningType stores the path of the chosen item.
    /// </summary>
    public string openingPath;
    public Wall wall;
    public WallSide wallSide;
    public WallReference wall2D;
    public Vector3 worldPoint;
}
