using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// The reality level (%) of <c>set_reality_level</c>.
    /// </summary>
    [Serializable]
    public class RealityLevelData
    {
        public float value;
    }
}
