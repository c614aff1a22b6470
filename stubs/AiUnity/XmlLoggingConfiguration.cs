// Stand-in for AiUnity's NLog asset (a Unity asset, not served): hands on to the NLog package.

namespace AiUnity.NLog.Core.Config
{
    /// <summary>
    /// A configuration read from a file in NLog's XML format.
    /// </summary>
    public class XmlLoggingConfiguration : LoggingConfiguration
    {
        public XmlLoggingConfiguration(string fileName) : base(new global::NLog.Config.XmlLoggingConfiguration(fileName))
        {
        }
    }
}
