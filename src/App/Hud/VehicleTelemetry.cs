using ClientUpdate;

namespace App.Hud
{
    /// <summary>
    /// One recorded sample of the vehicle's wheels and input, filled by
    /// VehicleController.WriteWheelData. J* fields are the front wheel, i* the rear wheel.
    /// </summary>
    public class VehicleTelemetry
    {
        /// <summary>Front wheel contact point.</summary>
        public Vector3D JC;

        /// <summary>Front wheel forward direction along the ground.</summary>
        public Vector3D Jb;

        /// <summary>Whether the front wheel touches the ground.</summary>
        public bool JD;

        /// <summary>Surface id under the front wheel (0 for none).</summary>
        public int Jc;

        /// <summary>Rear wheel contact point.</summary>
        public Vector3D iy;

        /// <summary>Rear wheel forward direction along the ground.</summary>
        public Vector3D iY;

        /// <summary>Whether the rear wheel touches the ground.</summary>
        public bool iz;

        /// <summary>Surface id under the rear wheel (0 for none).</summary>
        public int iZ;

        /// <summary>Extra flag of the sample; the vehicle controller writes false.</summary>
        public bool JE;

        /// <summary>Throttle input.</summary>
        public float JA;
    }
}
