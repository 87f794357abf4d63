namespace EVMETOR.ESHOP5.Domain.Core
{
    /// <summary>
    /// Values of the order_status column of the order sheets. Open sheets carry "0" (or "1" and
    /// "3" while partly handled); "2" is a finished order and "5" a stopped one.
    /// </summary>
    public static class OrderStatus
    {
        /// <summary>未完成</summary>
        public const string Not = "0";

        /// <summary>已完成</summary>
        public const string OK = "2";

        /// <summary>已终止</summary>
        public const string Stop = "5";
    }
}
