namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// Base of the eShop API's answers to the POS (operators, payments, promotions, stock ...).
    /// Each answer class adds the data it carries; the base adds none, as nothing reads one from it.
    /// </summary>
    public class ApiResponse
    {
    }
}
