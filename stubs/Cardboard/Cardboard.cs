// Stand-in for the Google Cardboard SDK: Cardboard. No headset here: SDK is the Cardboard component of the scene, if any.
using UnityEngine;

public class Cardboard : MonoBehaviour
{
    static Cardboard sdk;

    public static Cardboard SDK
    {
        get
        {
            if (sdk == null) sdk = FindObjectOfType<Cardboard>();
            return sdk;
        }
    }

    /// <summary>True in the frame the back button (Escape on this machine) went down.</summary>
    public bool BackButtonPressed
    {
        get { return Input.GetKeyDown(KeyCode.Escape); }
    }
}
