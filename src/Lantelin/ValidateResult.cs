namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 商品校验结果: what the item checks of the count sheet return when no item (0) or exactly one
    /// item (1) passed; a larger number is the count of the candidates that passed.
    /// </summary>
    public enum ValidateResult
    {
        Failure = 0,
        Success = 1
    }
}
