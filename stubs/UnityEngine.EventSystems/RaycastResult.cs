// Stand-in for Unity UI (UnityEngine.EventSystems): RaycastResult.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
            set { m_GameObject = value; }
        }

        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector2 screenPosition;

        public bool isValid
        {
            get { return module != null && gameObject != null; }
        }

        public override string ToString()
        {
            // This prints fewer fields than Unity's RaycastResult.ToString, which also lists the
            // positions, the normal and the sorting values.
            if (!isValid) return "";
            return "Name: " + gameObject + "\nmodule: " + module + "\ndistance: " + distance + "\nindex: " + index + "\ndepth: " + depth;
        }
    }
}
