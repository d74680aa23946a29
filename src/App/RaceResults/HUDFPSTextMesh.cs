using UnityEngine;

namespace App.RaceResults
{
    /// <summary>
    /// Shows the frame rate, averaged over UpdateInterval seconds, in the TextMesh of its
    /// GameObject, below an info text the race state may set.
    /// </summary>
    public class HUDFPSTextMesh : MonoBehaviour
    {
        public float UpdateInterval = 0.5f;

        private TextMesh textMesh;
        private string info = string.Empty;
        private float elapsed;
        private int frames;
        private float fps;

        public void Start()
        {
            textMesh = GetComponent<TextMesh>();
        }

        public void Update()
        {
            // Unscaled frame time, so a slowed or paused race still shows the real rate.
            if (Time.timeScale > 0f)
            {
                elapsed += Time.deltaTime / Time.timeScale;
            }
            frames++;
            if (elapsed >= UpdateInterval)
            {
                fps = frames / elapsed;
                elapsed = 0f;
                frames = 0;
                Show();
            }
        }

        /// <summary>Sets the info text shown above the frame rate.</summary>
        public void A(string text)
        {
            info = text ?? string.Empty;
            Show();
        }

        private void Show()
        {
            if (textMesh != null)
            {
                textMesh.text = info + fps.ToString("0.0") + " FPS";
            }
        }
    }
}
