namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// A stock-check sheet number with its branch, for sheet pickers: the check-sheet row of
    /// Entity.Yk under the name the lookups use.
    /// </summary>
    public class CheckNoDTO : Entity.Yk.CheckNoDTO
    {
    }
}
