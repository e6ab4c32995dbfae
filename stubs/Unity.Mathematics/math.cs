// Stand-in for Unity.Mathematics: the one function the scripts call.
namespace Unity.Mathematics
{
    public static class math
    {
        /// <summary>Maps x from the range [a, b] onto [c, d].</summary>
        public static float remap(float a, float b, float c, float d, float x) => c + (x - a) / (b - a) * (d - c);
    }
}
