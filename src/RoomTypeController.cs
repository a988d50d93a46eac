/*
 * Start creates a sample object at the origin and a dictionary with one Sample entry; an on-screen
 * button then sets that entry's ratio position to (0, 5).
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomTypeController : MonoBehaviour
{
    Dictionary<string, TransformMeta> xformDictionary;
    GameObject go;

    // Use this for initialization
    void Start()
    {
        go = new GameObject("SampleGO");
        go.transform.position = Vector3.zero;

        xformDictionary = new Dictionary<string, TransformMeta>();
        xformDictionary.Add("Sample", new TransformMeta());
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(0, 0, 200, 50), "Assign Transform"))
        {
            var transformMeta = xformDictionary["Sample"];
            if (transformMeta != null)
            {
                transformMeta.ratioPosition = new Vector2(0, 5f);
                // Reads the value back through the key, not through the local, before logging it.
                Debug.Log(xformDictionary["Sample"].ratioPosition);
            }
        }

    }
}
