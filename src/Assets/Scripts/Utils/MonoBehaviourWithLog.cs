/*
 * Gives Unity components a logger created on first access and cached per instance.
 */
using UnityEngine;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;

namespace Assets.Scripts.Utils
{
	public class MonoBehaviourWithLog : MonoBehaviour
	{
		private NLogger _logger;
		protected NLogger logger
		{
			get
			{
				return _logger ?? (_logger = NLogManager.Instance.GetLogger(this));
			}
		}
	}
}
