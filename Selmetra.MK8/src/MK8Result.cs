namespace Selmetra.MK8
{
    /// <summary>
    /// The outcome of one device operation. IsValid is false when the board could not be reached or
    /// its reply was refused or short; Result then holds the type's default.
    /// </summary>
    public class MK8Result<T>
    {
        public T Result { get; set; }
        public bool IsValid { get; set; }
    }
}
