namespace EVMETOR.ESHOP5.Domain.Lantelin.Contract
{
    /// <summary>
    /// MC单参数. The MC sheet service holds one but reads no setting of its own through it.
    /// </summary>
    public interface IMCSetting
    {
    }
}
