using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// A rider's measured values of <c>rider_data</c>; a negative value was not measured.
    /// </summary>
    [Serializable]
    public class RiderSampleData
    {
        public int ID;
        public float power;
        public float cadence;
        public float heartRate;
    }
}
