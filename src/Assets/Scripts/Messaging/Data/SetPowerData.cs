using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// The power (W) to set on a rider's trainer, sent with <c>set_power</c>.
    /// </summary>
    [Serializable]
    public class SetPowerData
    {
        public int ID;
        public float power;
    }
}
