using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// The gear of a rider's trainer, sent with <c>set_gear</c>.
    /// </summary>
    [Serializable]
    public class SetGearData
    {
        public int ID;
        public int gear;
    }
}
