/*
 * Adds the utility component at startup, then sends it a fixed sample find request on F and a
 * retrieve request for a fixed id on R.
 */
using UnityEngine;

public class LoqateController : MonoBehaviour {
    private LoqateUtility loqate;
    // Use this for initialization
    void Start() {
        loqate = this.gameObject.AddComponent<LoqateUtility>();
        Debug.Log("System start up");
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F))
        {
            // Address Search
            loqate.CaptureInteractiveFindv110("Finsbury Park", false, "", "ASDASD", "ASDASD", 10, "asdas", false);
        }
        if (Input.GetKeyDown(KeyCode.R))
        {
            loqate.CaptureInteractiveRetrievev100(new LoqateUtility.FindResponse { id = "asdasdasd" });
        }
    }
}
