using UnityEngine;

namespace Ads
{
    /// <summary>
    /// A banner drawn over the screen instead of on a 3D object. Placed like a GUITexture: the
    /// transform's position gives its lower left corner and its scale its size, both as shares of
    /// the screen. AdManager hides the object's renderer; the banner is drawn with its material's
    /// texture.
    /// </summary>
    public class AdSlotGui : AdSlotBase
    {
        public void Update()
        {
            Rect area = ScreenShare();
            VisibleArea = BannerTexture() != null ? area.width * area.height : 0f;
        }

        public void OnGUI()
        {
            Texture texture = BannerTexture();
            if (texture == null)
            {
                return;
            }
            Rect share = ScreenShare();
            Rect rect = new Rect(share.x * Screen.width, (1f - share.y - share.height) * Screen.height, share.width * Screen.width, share.height * Screen.height);
            GUI.DrawTexture(rect, texture);
        }

        /// <summary>
        /// The banner's screen rect as shares, origin bottom left, clipped to the screen.
        /// </summary>
        private Rect ScreenShare()
        {
            Vector3 position = transform.position;
            Vector3 scale = transform.localScale;
            float xMin = Mathf.Clamp01(position.x);
            float yMin = Mathf.Clamp01(position.y);
            float xMax = Mathf.Clamp01(position.x + scale.x);
            float yMax = Mathf.Clamp01(position.y + scale.y);
            return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }

        private Texture BannerTexture()
        {
            if (AdGroup == null || renderer == null || renderer.sharedMaterial == null)
            {
                return null;
            }
            return renderer.sharedMaterial.mainTexture;
        }
    }
}
