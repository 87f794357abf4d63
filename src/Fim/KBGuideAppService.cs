/*
 * Loads candidate item rows for a query screen by running the stored procedure
 * pr_kbItem_searchData, and builds and persists sheet master, detail and receivable/payable flow
 * entities. QueryGuideItemData turns a loosely typed condition dictionary into typed SQL
 * parameters and reads the rows inside a read-uncommitted transaction. CreateNewMaster and
 * CreateDetail map DTOs to entities; the master takes its sheet_no from the sheet-number service,
 * and each detail receives that sheet number from its caller. SaveNew and AfterApprove write
 * entities through Repository and report failure through a false result and the ref err message
 * instead of throwing.
 */
using System;
using System.Data.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Fim
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using EVMETOR.ESHOP5.Domain.Core;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Common.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;
    using EVMETOR.ESHOP5.Domain.Common.Implement;
    using EVMETOR.ESHOP5.Entity;

    /// <summary>
    /// 返利申请
    /// </summary>
    public class KBGuideAppService:Core.BaseAppService
    {
        
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        /// <summary>
        /// Supplies the sheet_no given to every master built in CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        public KBGuideAppService()
        {            
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
        }
      

        /// <summary>
        /// 获取明细数据
        /// </summary>
        /// <param name="conditions">过滤条件</param>
        /// <param name="CurrentAreaNo"> 当前连锁号</param>
        /// <param name="CurrentBranchNo">当前登陆门店</param>
        /// <param name="IsAreaLogin">是否连锁登陆</param>
        /// <returns></returns>
        /// 
        #region QueryGuideItemData
        public List<KBGuideItemDTO> QueryGuideItemData(Dictionary<string, object> conditions, int? pageIndex, int? pageSize, string CurrentAreaNo, string CurrentBranchNo, bool IsAreaLogin)
        {
            try
            {
                // Condition values are read as dynamic and converted with ToObject; a missing
                // voucher_no becomes an empty string, and a present one is trimmed.
                string voucher_no = conditions.ContainsKey("voucher_no") == false ? "" : ((dynamic)conditions["voucher_no"]).ToObject<string>().Trim();
                // A missing or null date falls back to 1900-01-01, so with no dates given both
                // bounds are that same day; how this filters is left to the procedure.
                DateTime begin_date = conditions.ContainsKey("begin_date") == false ? DateTime.Parse("1900-01-01") : ((DateTime?)((dynamic)conditions["begin_date"]).ToObject<DateTime?>() ?? DateTime.Parse("1900-01-01"));
                DateTime end_date = conditions.ContainsKey("end_date") == false ? DateTime.Parse("1900-01-01") : ((DateTime?)((dynamic)conditions["end_date"]).ToObject<DateTime?>() ?? DateTime.Parse("1900-01-01"));
                int kb_type = conditions.ContainsKey("kb_type") == false ? 0 : ((dynamic)conditions["kb_type"]).ToObject<int?>();
                var kbStock0 = conditions.ContainsKey("kbStock0") == false ? false : ((dynamic)conditions["kbStock0"]).ToObject<bool>();
                
                StringBuilder sbSql = new StringBuilder();
                List<SqlParameter> paras = new List<SqlParameter>();
                paras.Add(new SqlParameter("@voucher_no", System.Data.SqlDbType.VarChar, 20) { SqlValue = voucher_no });
                paras.Add(new SqlParameter("@begin_date", System.Data.SqlDbType.DateTime) { SqlValue = begin_date });
                paras.Add(new SqlParameter("@end_date", System.Data.SqlDbType.DateTime) { SqlValue = end_date });
                paras.Add(new SqlParameter("@kb_type", System.Data.SqlDbType.Int) { SqlValue = kb_type });
                // The flag is sent inverted: true sends 0, while false or a missing key sends 1.
                paras.Add(new SqlParameter("@kbStock0", System.Data.SqlDbType.Int) { SqlValue = kbStock0 ? 0 : 1});
                // All filter values reach the procedure as bound parameters, never spliced into
                // the command text.
                sbSql.Append(" exec pr_kbItem_searchData @voucher_no =@voucher_no,@begin_date=@begin_date,@end_date=@end_date,@kb_type = @kb_type,@kbStock0=@kbStock0; ");

                // Read-uncommitted lets the query see rows that other transactions have not yet
                // committed.
                using (var transaction = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        var query = Repository.Database.SqlQuery<KBGuideItemDTO>(sbSql.ToString(), paras.ToArray());
                        // SqlQuery is deferred, so ToList forces the read while the transaction is
                        // still open, before the commit.
                        var kblst = query.ToList();     
                        transaction.Commit();
                        return kblst;
                    }
                    catch (Exception ex)
                    {
                        // The transaction is rolled back before the exception propagates, and the
                        // outer catch rethrows it again.
                        transaction.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// 审核后处理，用于保存应收应付
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        #region AfterApprove
        private bool AfterApprove(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // The flow holds the negated sheet amount: a sheet_amt of 150 gives should_amt -150,
            // and a null amount gives 0; all other amounts start at zero.
            t_fm_recpay_flow flow = new t_fm_recpay_flow() {
                pay_type = -1,
                voucher_no = master.sheet_no,
                trans_no = "KB",
                should_amt = -1 * (master.sheet_amt ?? 0),
                sheet_amt = 0,
                already_amt = 0,
                tax_amt = 0,
                sale_way = "A",
                oper_date = master.work_date ,
                settle_flag = "0",
                supcust_no = master.supcust_no ,
                pay_way = "A",
                branch_no = master.branch_no,
                acc_type = "S",
                memo = master.memo,
                check_flag = "0",
                coin_no = "RMB",
                com_flag = "0"              
            };
            try
            {
                // Any failure in Add or Save is turned into err plus a false result, so the caller
                // must check the return value.
                Repository.Add<t_fm_recpay_flow>(flow);
                Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        #endregion

        #region SaveNew
        private bool SaveNew(t_kb_sheet_master master, List<t_kb_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Null or empty details skip the detail insert, but the master is still saved.
                if (details != null && details.Count > 0)
                {
                    Repository.Add<t_kb_sheet_detail>(details);
                    Repository.Save();
                }
                // The master is saved by a second Save call, after the details.
                Repository.Add<t_kb_sheet_master>(master);
                Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        #endregion
        #region CreateNewMaster
        private t_kb_sheet_master CreateNewMaster(KBMasterDTO dto,  string operId, string branchNo)
        {
            // A null DTO yields a null master, which the caller has to handle.
            if (dto == null) return null;
            t_kb_sheet_master sheet = new t_kb_sheet_master();
            sheet.voucher_no = dto.voucher_no;
            sheet.branch_no = dto.branch_no;
            sheet.memo = dto.memo;
            sheet.supcust_no = dto.supcust_no;
            // New sheets start unapproved, with audit_status "0".
            sheet.approve_flag = ApproveFlag.NotApproved;//单据的审核未审核
            sheet.oper_date = dto.oper_date;
            sheet.oper_id = dto.oper_id;
            sheet.time_stamp = dto.time_stamp;//时间戳  
            // The number comes from the logged-in branchNo, not dto.branch_no; branch_flag records
            // the same value.
            sheet.sheet_no = _sheetNoSrv.GetSheetNo("KB", branchNo);
            sheet.trans_no = "KB";
            sheet.audit_status = "0";
            sheet.branch_flag = branchNo;
            sheet.kb_type = dto.kb_type;
            return sheet;
        }
        #endregion

        #region CreateDetail
        private t_kb_sheet_detail CreateDetail(string sheetNo,KBGuideItemDTO dto)
        {
            // price_balance is computed here rather than copied, with a null price counted as 0:
            // old 12.5 and new 10 give 2.5, and old 8 with new null gives 8.
            var entity = new t_kb_sheet_detail()
            {
                flow_id = -1,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                item_no = dto.item_no,
                kb_amt = dto.kb_amt,
                kb_qty = dto.kb_qty,
                new_price = dto.new_price,
                old_price = dto.old_price,   
                price_balance = (dto.old_price ?? 0) - (dto.new_price ?? 0)
            };
            return entity;
        }
        #endregion
    }
}
