namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The result of an item lookup of a sheet (GetItems): Error (0), nothing usable was found and the
    /// message says why; Success (1), exactly one item was found and filled in. A larger count is the
    /// number of items found for the user to choose from.
    /// </summary>
    public enum BaseAppResult
    {
        Error = 0,
        Success = 1
    }
}
