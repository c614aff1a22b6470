using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// The splits of <c>set_splits</c>.
    /// </summary>
    [Serializable]
    public class SplitsData
    {
        public SplitResult[] splits;
    }
}
