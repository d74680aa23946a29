using App2;
using UnityEngine;

namespace Startup
{
    /// <summary>
    /// Put on a camera whose aspect ScreenManager sets while the screen is scaled.
    /// </summary>
    public class CameraFullscreenAspect : ScreenContext
    {
        public void SetAspect(float aspect)
        {
            GetComponent<Camera>().aspect = aspect;
        }

        /// <summary>Returns the camera to the screen's aspect.</summary>
        public void ResetAspect()
        {
            GetComponent<Camera>().aspect = (float)Screen.width / Screen.height;
        }
    }
}
