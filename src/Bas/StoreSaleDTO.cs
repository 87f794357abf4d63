/*
 * Pairs a store name with a decimal amount, both freely settable.
 */
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class StoreSaleDTO
    {
        public string StoreName { get; set; }
        public decimal Amount { get; set; }
    }
}
