namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// A pair of values.
    /// </summary>
    public class ValuePair<T1, T2>
    {
        public T1 Item1 { get; set; }

        public T2 Item2 { get; set; }
    }
}
