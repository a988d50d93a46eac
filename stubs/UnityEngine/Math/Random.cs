// Stand-in for the Unity engine (UnityEngine): Random.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        /// <summary>
        /// Draws from System.Random rather than Unity's own generator, so the sequences differ from
        /// Unity's.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive > minInclusive ? generator.Next(minInclusive, maxExclusive) : minInclusive;
    }
}
