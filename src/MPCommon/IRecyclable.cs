namespace MPCommon
{
    /// <summary>
    /// A reused message clears its content in Recycle before it is filled again.
    /// </summary>
    public interface IRecyclable
    {
        void Recycle();
    }
}
