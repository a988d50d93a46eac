/*
 * Finds its light and glow mesh among its children at start, then switches the light on only when
 * the object's storey is the current storey, tinting the mesh to match.
 */
using UnityEngine;

public class Downlight : MonoBehaviour
{
    private GameObject mLightGeom;
    private GameObject mLightObj;

    void Start()
    {
        // Only direct children are searched; if several carry a Light, the last one found is kept.
        foreach (Transform child in transform)
        {
            Light light = child.gameObject.GetComponent<Light>();
            if (light != null)
            {
                mLightObj = child.gameObject;
            }
            if (child.gameObject.name == "LightGeom")
            {
                mLightGeom = child.gameObject;
            }
        }

        Storey storey = CameraController.self.GetStorey(gameObject);
        TurnOn(storey == CameraController.self.currentStorey);
    }

    public void TurnOn(bool on)
    {
        if (mLightObj != null)
        {
            mLightObj.SetActive(on);
        }

        if (mLightGeom != null)
        {
            MeshRenderer renderer = mLightGeom.GetComponent<MeshRenderer>();
            // When on, the mesh takes the light's colour, or white if there is no light child;
            // when off it turns black.
            if (on)
            {
                if (mLightObj != null)
                {
                    Light l = mLightObj.GetComponent<Light>();
                    renderer.material.color = l.color;
                }
                else
                {
                    renderer.material.color = Color.white;
                }
            }
            else
            {
                renderer.material.color = Color.black;
            }
        }
    }

    /// <summary>
    /// Acts on direct children only, so renderers deeper in the hierarchy keep their state.
    /// </summary>
    public void ToggleMeshRenderer(bool isEnabled)
    {
        foreach (Transform child in transform)
        {
            MeshRenderer renderer = child.GetComponent<MeshRenderer>();
            if(renderer != null)
            {
                renderer.enabled = isEnabled;
            }
        }
    }
}
