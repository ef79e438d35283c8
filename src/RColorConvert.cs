/*
 * Holds a colour as an immutable hue, saturation and value triple.
 */
namespace ZendeTia
{
    public static class RColorConvert
    {
        /// <summary>
        /// A colour as hue (0..360 degrees), saturation (0..1) and value (0..1).
        /// </summary>
        public struct RHSVColor
        {
            /// <summary>
            /// this() zero-fills the struct first, so the auto-property setters may be called
            /// before every backing field is assigned.
            /// </summary>
            public RHSVColor(double hue, double saturation, double value) : this()
            {
                H = hue;
                S = saturation;
                V = value;
            }

            public double H { get; private set; }
            public double S { get; private set; }
            public double V { get; private set; }
        }
    }
}
