namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// 门店盘点参数. The PD sheet service holds one but reads no setting of its own through it.
    /// </summary>
    public interface IPDSetting
    {
    }
}
