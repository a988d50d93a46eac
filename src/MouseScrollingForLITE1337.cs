using UnityEngine;

public class MouseScrollingForLITE1337 : MonoBehaviour
{

    public float mouseScrollClampZ = 20;
    public float sensitivity = 20;

    // Update is called once per frame
    void Update()
    {
        float scroll = Input.GetAxis("Mouse ScrollWheel");

        //Scroll up = forward
        //Scroll down = backwards
        if (scroll != 0.0f)
        {
            Vector3 newPosition = transform.position;
            // Only z changes, clamped to between -mouseScrollClampZ and mouseScrollClampZ; x and y
            // stay as they are.
            newPosition.z = Mathf.Clamp(newPosition.z + scroll * sensitivity * Time.deltaTime, -mouseScrollClampZ, mouseScrollClampZ);
            transform.position = newPosition;
        }
    }
}
