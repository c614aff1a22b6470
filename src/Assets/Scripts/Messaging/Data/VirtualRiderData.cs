using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// The virtual rider added with <c>add_virtual_rider</c>, riding at a constant power (W).
    /// </summary>
    [Serializable]
    public class VirtualRiderData
    {
        public string name;
        public int sex;
        public float weight;
        public float bikeWeight;
        public float power;
    }
}
