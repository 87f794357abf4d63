namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// The extra block of a promotion answer (PromotionInfoResponse.cm), sent to the POS beside the
    /// plan rules, masters and details. Nothing in the back end fills or reads a member of it.
    /// </summary>
    public class CmData
    {
    }
}
