/*
 * On Start, scales the RectTransform to 0.8 in x and y when UIUtils reports a phone, and sets
 * phoneSize for subclasses.
 */
using Assets.Scripts.Utils;
using UnityEngine;

public abstract class PhoneSizeScalingScript : MonoBehaviourWithLog
{
	private const float PhoneComponentScale = 0.8f;
	protected bool phoneSize;

	/// <summary>
	/// Overrides that skip base.Start lose the phone scaling.
	/// </summary>
	protected virtual void Start()
	{
		if (UIUtils.IsPhone)
		{
			SetPhoneSize();
		}
	}

	public virtual void SetPhoneSize()
	{
		var rect = GetComponent<RectTransform>();
		// Without a RectTransform, phoneSize stays false.
		if (rect == null)
		{
			logger.Error("RectTransform Component not attached");
			return;
		}
		phoneSize = true;
		rect.localScale = new Vector3(PhoneComponentScale, PhoneComponentScale, 1);
	}
}
