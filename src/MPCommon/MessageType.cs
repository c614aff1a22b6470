namespace MPCommon
{
    /// <summary>
    /// The byte that precedes each message.
    /// </summary>
    public enum MessageType : byte
    {
        RidersInfo = 1,
        RidersRuntimeData,
        RidersInfoRequest,
        SplitResults,
        SplitResultsRequest
    }
}
