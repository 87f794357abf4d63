namespace EVMETOR.ESHOP5.Domain.Base.Contract
{
    /// <summary>
    /// Fixed values the services compare against.
    /// </summary>
    public static class Constant
    {
        /// <summary>
        /// The built-in administrator, the operator that every grant check lets through
        /// (the same super operator as OperGrantService).
        /// </summary>
        public const string DefaultAdminUserID = "1001";
    }
}
