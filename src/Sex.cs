/// <summary>
/// A rider's sex; network riders get Female for any non-male gender.
/// </summary>
public enum Sex
{
    Male = 0,
    Female
}
