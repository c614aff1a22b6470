// Stand-in for AiUnity's NLog asset (a Unity asset, not served): hands on to the NLog package.

using System;

namespace AiUnity.Common.Log
{
    /// <summary>
    /// The levels a logging rule lets through, any combination of them.
    /// </summary>
    [Flags]
    public enum LogLevels
    {
        Trace = 1,
        Debug = 2,
        Info = 4,
        Warn = 8,
        Error = 16,
        Fatal = 32
    }
}
