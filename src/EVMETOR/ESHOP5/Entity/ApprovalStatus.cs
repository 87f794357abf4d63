namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Approval state of a plan row. The unset value 0 means not yet approved.
    /// </summary>
    public enum ApprovalStatus
    {
        Approve = 1,
        Stop = 2
    }
}
