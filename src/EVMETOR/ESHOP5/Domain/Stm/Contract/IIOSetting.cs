namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// 出入库单参数. The IO sheet service holds one but reads no setting of its own through it.
    /// </summary>
    public interface IIOSetting
    {
    }
}
