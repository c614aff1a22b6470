namespace MPCommon
{
    /// <summary>
    /// The refusals carry the byte the server rejects a join with.
    /// </summary>
    public enum ClientState : byte
    {
        Disconnected,
        Connecting,
        Connected,
        ServerRefusedOldClient,
        ServerRefusedRiderAlreadyConnected
    }
}
