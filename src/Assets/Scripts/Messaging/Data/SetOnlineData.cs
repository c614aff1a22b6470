using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// The multiplayer server's address and the app's id of <c>set_online</c>.
    /// </summary>
    [Serializable]
    public class SetOnlineData
    {
        public string ipAddress;
        public string clientAppId;
    }
}
