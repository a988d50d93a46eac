/*
 * Returns floor names from the user preferences at a running index, which callers advance, step
 * back or reset. GetFloorName returns null when the index is at or past the end of the array or
 * the entry has no name.
 */
using UnityEngine;

public class FloorNameController : MonoBehaviour {

    private UserPreference userPreference;
    private int currentIndex = 0;

    public void Init()
    {
        // The preferences are fetched lazily, so GetFloorName works without an earlier Init call.
        if (userPreference == null)
        {
            userPreference = MainSystem.userPrefs;
        }
    }

    public void ResetFloor()
    {
        currentIndex = 0;
    }

    /// <summary>
    /// Reads the name at the current index without moving the index; AddFloorIndex has to be called
    /// separately.
    /// </summary>
    public FloorName AddFloor()
    {
        return GetFloorName();
    }

    public void AddFloorIndex()
    {
        currentIndex++;
    }

    public void DeleteFloorIndex()
    {
        currentIndex--;
    }

    public FloorName GetFloorName()
    {
        Init();
        FloorName floorName = null;

        if (userPreference.floorNames != null 
         && currentIndex < userPreference.floorNames.Length 
         && userPreference.floorNames[currentIndex] != null
         && !string.IsNullOrEmpty(userPreference.floorNames[currentIndex].name))
        {
            floorName = userPreference.floorNames[currentIndex];
        }
        return floorName;
    }
}
