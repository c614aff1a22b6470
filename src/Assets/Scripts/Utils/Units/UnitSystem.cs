/*
 * Chooses metric or English units, for example when distances are formatted.
 */
namespace Assets.Scripts.Utils.Units
{
    public enum UnitSystem
    {
        Metric,
        English
    }
}
