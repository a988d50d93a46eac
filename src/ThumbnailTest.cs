using UnityEngine;

public class ThumbnailTest : MonoBehaviour {
    public Transform camTrans;
    public Transform obj;

    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update () {
        // Runs every frame, so the camera follows obj while it moves.
        camTrans.LookAt(obj);
	}
}
