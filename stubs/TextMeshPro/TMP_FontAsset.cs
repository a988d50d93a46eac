// Stand-in for TextMeshPro (TMPro): TMP_FontAsset (a font asset; no glyphs are kept) and ShaderUtilities.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }

    public static class ShaderUtilities
    {
        public static int ID_FaceDilate = Shader.PropertyToID("_FaceDilate");
    }
}
