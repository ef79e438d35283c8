using System;
using System.Linq;
using System.Windows.Media;

namespace ZendeTia {
    internal class ColorHelper {
        private const byte Maximum = 255;
        private const byte Minimum = 0;

        /// <summary>
        /// Maps a position on a 0..255 scale (times 6 gives 0..1530) onto the hue wheel in six
        /// 255-wide segments. The segment picks which channel ramps and the remainder is that
        /// channel's level. Example: hue 100 gives 600, segment 2, remainder 90, so the colour is
        /// (0, 255, 90).
        /// </summary>
        public Color SpectrumIterator(double hue) {
            hue *= 6;
            byte remainder = (byte)(hue % Maximum);
            switch ((int)(hue / Maximum)) {
                case 0:                    
                    return Color.FromArgb(Maximum, Maximum, remainder, Minimum);
                case 1:                    
                    return Color.FromArgb(Maximum, (byte)(Maximum - remainder), Maximum, Minimum);
                case 2:                    
                    return Color.FromArgb(Maximum, Minimum, Maximum, remainder);
                case 3:                    
                    return Color.FromArgb(Maximum, Minimum, (byte)(Maximum - remainder), Maximum);
                case 4:
                    return Color.FromArgb(Maximum, remainder, Minimum, Maximum);
                case 5:
                    return Color.FromArgb(Maximum, Maximum, Minimum, (byte)(Maximum - remainder));
                // Only reached at hue 255 and a little above (1530..1784 after scaling). It
                // repeats segment 0, so the wheel wraps back to red instead of ending in black.
                case 6:
                    return Color.FromArgb(Maximum, Maximum, remainder, Minimum);
                default:
                    break;
            }
            // Any scaled hue of 1785 or more falls outside all seven segments and yields opaque
            // black.
            return Colors.Black;
        }

        public String GetRGB(Color color) {

            return string.Format("R:{0} G:{1}, B:{2}", color.R.ToString(), color.G.ToString(), color.B.ToString());
        }

        /// <summary>
        /// Takes hue in degrees and saturation and value in 0..1. Example: hue 90, sat 1, val 1
        /// gives var_h 1.5 and var_i 1. Then p = t = Math.Round(127.5) = 128 (round-half-to-even),
        /// so the result is (128, 255, 0).
        /// </summary>
        public Color GetColor(double hue, double sat, double val) {
            hue /= 360d;
            // The negated test also sends a NaN saturation down the grey path.
            if (!(sat > 0d))  // return early if grayscale
            {
                byte gray = (byte)(val * Maximum);
                return Color.FromArgb(Maximum, gray, gray, gray);
            }
            double var_h = hue * 6d;
            // Hue 360 would give segment 6, which has no case; it is folded to 0 so 360 degrees
            // renders as red.
            if (var_h >= 6d)
                var_h = 0d;  // H must be < 1.
            int var_i = (int)Math.Floor(var_h);
            byte v_val = (byte)Math.Round(Maximum * val);
            // v is the smallest channel, p falls across the segment and t rises across it.
            byte v = (byte)Math.Round(Maximum * val * (1d - sat));
            byte p = (byte)Math.Round(Maximum * val * (1d - (sat * (var_h - var_i))));
            byte t = (byte)Math.Round(Maximum * val * (1d - (sat * (1d - (var_h - var_i)))));
            switch (var_i) {
                case 0:
                    return Color.FromArgb(Maximum, v_val, t, v);
                case 1:
                    return Color.FromArgb(Maximum, p, v_val, v);
                case 2:
                    return Color.FromArgb(Maximum, v, v_val, t);
                case 3:
                    return Color.FromArgb(Maximum, v, p, v_val);
                case 4:
                    return Color.FromArgb(Maximum, t, v, v_val);
                case 5:
                    return Color.FromArgb(Maximum, v_val, v, p);
                default:
                    // A negative hue floors to a negative segment and lands here as fully
                    // transparent black.
                    return Color.FromArgb(Minimum, Minimum, Minimum, Minimum);
            }
        }

        /// <summary>
        /// Hue is returned in degrees, so each of the six sectors spans 60.
        /// </summary>
        const double hueScale = 60d;
        // http://en.wikipedia.org/wiki/HSL_and_HSV#Converting_from_RGB_to_HSL_or_HSV

        public RColorConvert.RHSVColor ConvertToRHSV(Color c) {
        
            // HSL header says: 
                                // Returned triplet consists of: 
                                // - A hue, from 0 (red) to 360 (purple) degrees; undefined when there is no saturation. 
                                // - A saturation in the range of 0..1 (0% to 100%) 
                                // - A value in the range of 0..100% (0..1)
        
            double max, min, R, G, B, H, V;

            R = c.R / 255D;  // Where R, G and B are your chosen RGB values
            G = c.G / 255D;  // where R, G, B values are between 0 and 255
            B = c.B / 255D;

            max = Math.Max(R, Math.Max(G, B)); // Let MAX be equal to your highest value of R, G, or B
            min = Math.Min(R, Math.Min(G, B)); // Let MIN be equal to your lowest value of R, G, or B

            if (max == min) { // if max == min, then set H = 0
                H = 0d;
            } else if (max == R && G >= B) {
                H = hueScale * (G - B) / (max - min) + 0 * hueScale;
            } else if (max == R && G < B) {
                // Red is the largest channel and blue exceeds green, so the raw hue is negative;
                // adding 360 keeps H within 0..360.
                H = hueScale * (G - B) / (max - min) + 6 * hueScale;
            } else if (max == G) {
                H = hueScale * (B - R) / (max - min) + 2 * hueScale;
            } else if (max == B) {
                H = hueScale * (R - G) / (max - min) + 4 * hueScale;
            } else {
                H = 0d;
            }

            double S;
            if (max == 0d) {
                S = 0d;
            } else {
                // Example: (255, 128, 0) gives max 1, min 0, so S = 1, V = 1 and H = 60 * 0.502 =
                // about 30.1.
                S = 1d - (min / max);
            }

            V = max;              
            // H is reported as 0 rather than NaN, matching the no-saturation case.
            if (double.IsNaN(H)) {
                H = 0d;
            }

            return new RColorConvert.RHSVColor(H, S, V);
        }

    }
}
