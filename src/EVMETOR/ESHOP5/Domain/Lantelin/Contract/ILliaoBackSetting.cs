namespace EVMETOR.ESHOP5.Domain.Lantelin.Contract
{
    /// <summary>
    /// 退料单参数. The LliaoBack sheet service holds one but reads no setting of its own through it.
    /// </summary>
    public interface ILliaoBackSetting
    {
    }
}
