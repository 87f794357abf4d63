namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// The statements DeleteSheet runs, each with the sheet number as its one positional
    /// parameter (@p0), as the branch rows' statement takes it.
    /// </summary>
    public partial class DMAppService
    {
        protected override string GetDeleteDetailSql(string sheetNo)
        {
            return "DELETE FROM t_dm_sheet_detail WHERE sheet_no=@p0";
        }

        protected override string GetDeleteMasterSql(string sheetNo)
        {
            return "DELETE FROM t_dm_sheet_master WHERE sheet_no=@p0";
        }

        /// <summary>删除审核流明细: the sheet's steps in the approval flow.</summary>
        private string GetDeleteAuditSql(string sheetNo)
        {
            return "DELETE FROM t_au_sheet_auditflow WHERE sheet_no=@p0";
        }

        /// <summary>删除审核主表: the sheet's entry in the approval list.</summary>
        private string GetDeleteAuditMasterSql(string sheetNo)
        {
            return "DELETE FROM t_au_sheet_master WHERE sheet_no=@p0";
        }
    }
}
