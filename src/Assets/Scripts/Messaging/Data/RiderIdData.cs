using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// A rider named by its user id, as <c>remove_rider</c> and <c>remove_virtual_rider</c> carry it.
    /// </summary>
    [Serializable]
    public class RiderIdData
    {
        public int ID;
    }
}
