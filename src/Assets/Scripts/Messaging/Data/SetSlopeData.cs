using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// The slope (%) to set on a rider's trainer, sent with <c>set_slope</c>.
    /// </summary>
    [Serializable]
    public class SetSlopeData
    {
        public int ID;
        public float slope;
    }
}
