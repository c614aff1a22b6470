namespace Assets.Scripts.Network
{
    /// <summary>
    /// Where a network controller finds the multiplayer server, as the host app sets it.
    /// </summary>
    public interface INetworkProvider
    {
        string IpAddress { get; set; }
        string ClientAppId { get; set; }
    }
}
