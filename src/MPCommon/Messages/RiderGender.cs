/*
 * A rider's gender, stored as one byte when RiderInfo travels.
 */
namespace MPCommon.Messages
{
    public enum RiderGender : byte
    {
        Male,
        Female
    }
}
