namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Names of query parameters; callers use the member names as dictionary keys.
    /// </summary>
    public enum SearchParamKey
    {
        branchNo,
        dBranchNo
    }
}
