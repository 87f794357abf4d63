namespace EVMETOR.ESHOP5.Domain.Lantelin.Contract
{
    /// <summary>
    /// 领料单参数. The LliaoOut sheet service holds one but reads no setting of its own through it.
    /// </summary>
    public interface ILliaoOutSetting
    {
    }
}
