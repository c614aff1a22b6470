// Stand-in for AiUnity's NLog asset (a Unity asset, not served): hands on to the NLog package.

namespace AiUnity.Common.InternalLog
{
    /// <summary>
    /// The asset's log of its own workings. NLog keeps its own (NLog.Common.InternalLogger), so nothing
    /// goes through here; the type holds the namespace the game's files import.
    /// </summary>
    public static class InternalLogger
    {
    }
}
