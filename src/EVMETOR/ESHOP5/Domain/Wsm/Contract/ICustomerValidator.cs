namespace EVMETOR.ESHOP5.Domain.Wsm.Contract
{
    /// <summary>
    /// Checks on a wholesale customer.
    /// </summary>
    public interface ICustomerValidator
    {
        /// <summary>
        /// True when the customer's open receivables plus amount exceed its credit line. A
        /// customer without a positive credit line (or unknown) is never over it.
        /// </summary>
        bool ValidOverCredit(string custId, decimal amount);
    }
}
