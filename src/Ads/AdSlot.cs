using System.Collections.Generic;
using UnityEngine;

namespace Ads
{
    /// <summary>
    /// A banner on a 3D object. AdRects holds its quads, 4 corners each, in the object's local space;
    /// VisibleArea is the share of the screen they cover as seen by the main camera.
    /// </summary>
    public class AdSlot : AdSlotBase
    {
        public List<Vector3> AdRects;

        public void Update()
        {
            VisibleArea = MeasureArea();
        }

        private float MeasureArea()
        {
            Camera camera = Camera.main;
            if (AdRects == null || camera == null)
            {
                return 0f;
            }
            float area = 0f;
            Vector3[] corners = new Vector3[4];
            for (int quad = 0; quad + 3 < AdRects.Count; quad += 4)
            {
                bool inFront = true;
                for (int i = 0; i < 4; i++)
                {
                    Vector3 point = camera.WorldToViewportPoint(transform.TransformPoint(AdRects[quad + i]));
                    inFront = inFront && point.z > 0f;
                    corners[i] = new Vector3(Mathf.Clamp01(point.x), Mathf.Clamp01(point.y), 0f);
                }
                if (!inFront)
                {
                    continue;
                }
                // Shoelace formula over the corners, clamped to the viewport.
                float doubled = 0f;
                for (int i = 0; i < 4; i++)
                {
                    Vector3 p = corners[i];
                    Vector3 q = corners[(i + 1) % 4];
                    doubled += p.x * q.y - q.x * p.y;
                }
                area += Mathf.Abs(doubled) * 0.5f;
            }
            return Mathf.Clamp01(area);
        }
    }
}
