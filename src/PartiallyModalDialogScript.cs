using UnityEngine;

/// <summary>
/// A dialog over part of the screen: the ride goes on around it.
/// </summary>
public class PartiallyModalDialogScript : MonoBehaviour
{
}
