/*
 * Groups the door prototypes of one asset, finds one by id, and loads a shared copy from Resources
 * the first time it is asked for.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BasicDoorTypes", menuName = "Opening/Door Types")]
public sealed class ArchDoorTypes: ScriptableObject{

    public ArchDoorPrototype singleSwing;
    public ArchDoorPrototype doubleSwing;
    public ArchDoorPrototype bifold;
    public ArchDoorPrototype bifoldCentral;
    public ArchDoorPrototype slide;
    public ArchDoorPrototype slideCavity;
    public ArchDoorPrototype garage;

    /// <summary>
    /// A fresh array is built on each read, in field order, so changing it leaves the fields
    /// untouched.
    /// </summary>
    public ArchDoorPrototype[] all{
        get{
            ArchDoorPrototype[] array = new ArchDoorPrototype[]{
                singleSwing,
                doubleSwing,
                bifold,
                bifoldCentral,
                slide,
                slideCavity,
                garage
            };
            return array;
        }
    }


    public ArchDoorPrototype GetType(string id) {
        foreach (ArchDoorPrototype type in all) {
            // The first match wins; with no match the id is logged and null is returned.
            if (type.id == id) return type;
        }
        Debug.Log("Unable to Get Door Type: " + id);
        return null;
    }




    static ArchDoorTypes _instance = null;
    public static ArchDoorTypes basicDoors
    {
        get{
            if(_instance == null)
                _instance = Resources.Load<ArchDoorTypes>("Openings/BasicDoorTypes");
            return _instance;
        }
    }

}
