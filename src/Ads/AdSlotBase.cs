using UnityEngine;

namespace Ads
{
    /// <summary>
    /// A place in a scene that shows a billboard banner. AdManager gives it its Id and AdGroup from
    /// the scene's ad data and enables it. While enabled the slot measures the share of the screen
    /// its banner covers (VisibleArea) and counts how long it was seen in each of the five share
    /// buckets AdManager sorts it into.
    /// </summary>
    public abstract class AdSlotBase : App2.ScreenContext
    {
        public int Id = -1;
        /// <summary>
        /// The scene whose ad data fills this slot.
        /// </summary>
        public string SceneName;
        public bool DebugDrawAdRects;
        public AdGroup AdGroup;

        private int shareBucket;
        private readonly float[] secondsSeen = new float[5];

        /// <summary>
        /// Share of the screen, 0 to 1, the banner covered in the last frame.
        /// </summary>
        public float VisibleArea { get; protected set; }

        /// <summary>
        /// Seconds seen so far per share bucket (0 to 4).
        /// </summary>
        public float[] SecondsSeen
        {
            get { return secondsSeen; }
        }

        /// <summary>
        /// An enabled slot is one of the root's hook nodes, so AdManager registers it; disabled,
        /// it is unregistered.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();
            App2.GameRoot.RaiseStateRemoved(this);
        }

        public override void OnDisable()
        {
            App2.GameRoot.RaiseStateChanged(this);
            base.OnDisable();
        }

        /// <summary>
        /// Sets the share bucket (0 to 4) the banner is in.
        /// </summary>
        public void b(int bucket)
        {
            shareBucket = bucket;
        }

        /// <summary>
        /// Adds this frame to the current bucket's time while the banner is seen.
        /// </summary>
        public void aD()
        {
            if (VisibleArea > 0f)
            {
                secondsSeen[shareBucket] += Time.deltaTime;
            }
        }

        /// <summary>
        /// Clears the time counted so far.
        /// </summary>
        public void ab()
        {
            for (int i = 0; i < secondsSeen.Length; i++)
            {
                secondsSeen[i] = 0f;
            }
        }
    }
}
