// Stand-in for the Post Processing Stack v1 (UnityEngine.PostProcessing): PostProcessingBehaviour. Nothing is rendered here.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
    }
}
