namespace EVMETOR.ESHOP5.Domain.Lantelin.Contract
{
    /// <summary>
    /// MI单参数. The MI sheet service holds one but reads no setting of its own through it.
    /// </summary>
    public interface IMISetting
    {
    }
}
