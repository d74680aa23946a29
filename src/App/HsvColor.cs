/*
 * Stores a colour as hue, saturation and value, and converts it to an opaque RGB Color with the
 * six-sector HSV formula.
 */
using UnityEngine;

namespace App
{
    /// <summary>
    /// A colour given by hue, saturation and value, each in [0,1].
    /// </summary>
    public class HsvColor
    {
        public float H;
        public float S;
        public float V;

        public HsvColor(float h, float s, float v)
        {
            H = h;
            S = s;
            V = v;
        }

        /// <summary>
        /// The opaque RGB colour.
        /// </summary>
        public Color A()
        {
            // Only the fraction of H is kept, so hue wraps: H = 1.25 acts as 0.25, giving h = 1.5,
            // sector 1 and f = 0.5.
            float h = (H - (float)System.Math.Floor(H)) * 6f;
            int sector = (int)h % 6;
            float f = h - (float)System.Math.Floor(h);
            // With S = 0, p, q and t all equal V, which gives grey.
            float p = V * (1f - S);
            float q = V * (1f - S * f);
            float t = V * (1f - S * (1f - f));
            switch (sector)
            {
                case 0: return new Color(V, t, p, 1f);
                case 1: return new Color(q, V, p, 1f);
                case 2: return new Color(p, V, t, 1f);
                case 3: return new Color(p, q, V, 1f);
                case 4: return new Color(t, p, V, 1f);
                default: return new Color(V, p, q, 1f);
            }
        }
    }
}
