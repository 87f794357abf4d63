namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// 组合拆分单参数. The CS sheet service holds one but reads no setting of its own through it.
    /// </summary>
    public interface ICSSetting
    {
    }
}
