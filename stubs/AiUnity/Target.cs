// Stand-in for AiUnity's NLog asset (a Unity asset, not served): hands on to the NLog package.

namespace AiUnity.NLog.Core.Targets
{
    /// <summary>
    /// Where log messages are written (an NLog target).
    /// </summary>
    public class Target
    {
        internal Target()
        {
        }
    }
}
