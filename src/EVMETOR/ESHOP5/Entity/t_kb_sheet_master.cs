/*
 * Describes a kb sheet header adding audit_status, kb_type, supcust_no and voucher_no to
 * BaseBusinessMaster.
 */
namespace EVMETOR.ESHOP5.Entity
{
    public class t_kb_sheet_master : BaseBusinessMaster
    {
        public string audit_status { get; set; }
        public string kb_type { get; set; }
        public string supcust_no { get; set; }
        public string voucher_no { get; set; }
    }
}
