using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Adm
{
    /// <summary>
    /// Approval settings of one document type (t_au_project_master).
    /// </summary>
    public class AuditBaseSetDTO : BaseEntityDTO
    {
        public string sheet_id { get; set; }
        public string trans_type { get; set; }
        public string sheet_name { get; set; }
        public string is_audited { get; set; }
        public int? max_cnt { get; set; }
        public int? real_cnt { get; set; }
        public string is_amt { get; set; }
        public string amt_type { get; set; }
        public string table_name { get; set; }
    }

    /// <summary>
    /// One approval step of a document type (t_au_project_detail) with the type's name.
    /// </summary>
    public class AuditNodeSetDTO
    {
        public string sheet_id { get; set; }
        public string sheet_name { get; set; }
        public int au_id { get; set; }
        public string is_pointed { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// One approver of a step (t_au_project_operlist) with the operator's name and amount limit.
    /// </summary>
    public class AuditOperSetDTO
    {
        public string sheet_id { get; set; }
        public int au_id { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public decimal? check_amt { get; set; }
    }

    /// <summary>
    /// An operator who may be named as approver.
    /// </summary>
    public class ValidAuditOperDTO
    {
        public string oper_id { get; set; }
        public string oper_name { get; set; }
    }

    /// <summary>
    /// A document type under approval, for the approval centre's type list.
    /// </summary>
    public class ProjectDTO
    {
        public string sheet_id { get; set; }
        public string sheet_name { get; set; }
    }

    /// <summary>
    /// One approval decision on a sheet's step (t_au_sheet_auditflow).
    /// </summary>
    public class AuditFlowDTO
    {
        public decimal flow_id { get; set; }
        public string is_audited { get; set; }
        public string is_pass { get; set; }
        public string memo { get; set; }
    }
}
