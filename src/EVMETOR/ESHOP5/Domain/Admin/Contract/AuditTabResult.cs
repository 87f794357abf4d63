namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// A row of pr_get_sheet_status: the state of a sheet's approval workflow. err "-1" means no
    /// workflow information was found; audit_status "2", "3" and "4" block the approval.
    /// </summary>
    public class AuditTabResult
    {
        public string err { get; set; }

        public string approve_flag { get; set; }

        public string audit_status { get; set; }
    }
}
