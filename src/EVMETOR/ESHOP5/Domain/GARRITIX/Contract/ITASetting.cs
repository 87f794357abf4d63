namespace EVMETOR.ESHOP5.Domain.GARRITIX.Contract
{
    /// <summary>
    /// 退单参数.
    /// </summary>
    public interface ITASetting
    {
        /// <summary>销售转试用需总部审批 (sale_to_try_appr_hq)</summary>
        bool SaleToTryApprHQ();
    }
}
