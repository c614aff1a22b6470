/*
 * Base class giving plain objects a lazily created, per-instance cached logger, like
 * MonoBehaviourWithLog.
 */
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;

public abstract class ObjectWithLog
{
    private NLogger _logger;
    protected NLogger logger
    {
        get
        {
            if (_logger == null) {
                _logger = NLogManager.Instance.GetLogger(this);
            }
            return _logger;
        }
    }
}
