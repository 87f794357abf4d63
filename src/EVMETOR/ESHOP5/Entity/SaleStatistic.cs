namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Sale totals shown on the home page.
    /// </summary>
    public class SaleStatistic
    {
        public decimal SaleAmt { get; set; }

        public decimal SaleSaleProfitAmt { get; set; }
    }
}
