/*
 * Builds a member portrait report for one card, partly through the stored procedure
 * pr_rpt_vip_portrait_analysis and partly through inline SQL. GetParams turns the JSON conditions
 * into the date-range and card parameters that each query method starts from. The procedure-based
 * methods then add their own report id (portrait_sale, portrait_acc) and an output message
 * parameter. Query calls QueryByBase, QueryBySale and QueryByAcc in that order and gathers their
 * messages into the caller's error text, while QueryByJicun and QueryByJici return lists on their
 * own. Each database call runs in a read-uncommitted transaction that is rolled back before an
 * exception is rethrown.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipPortraitAnalysisAppService : BaseAppService
    {
        /// <summary>
        /// Grant service created by the constructor, one per service instance, and exposed
        /// read-only through GrantSrv.
        /// </summary>
        private IOperGrantService _grantSrv;

        /// <summary>
        /// 权限Service
        /// </summary>
        protected IOperGrantService GrantSrv { get { return _grantSrv; } }

        public RptVipPortraitAnalysisAppService()
            : base()
        {
            _grantSrv = new Domain.Admin.Implement.OperGrantService();
        }

        protected virtual List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstParam = new List<SqlParameter>();


            // Defaults for an absent bound; both lie inside SQL Server's datetime range, so they
            // bind without overflow.
            DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
            DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);


            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var tempDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tempDate != null)
                {
                    beginDate = (DateTime)tempDate;
                }
            }

            lstParam.Add(new SqlParameter("@beginDate", SqlDbType.DateTime) { SqlValue = beginDate }); //开始日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var tempDate = conditions["endDate"].ToObject<DateTime?>();
                if (tempDate != null)
                {
                    // When the requested end day is today or later by the server's local date and
                    // a time was passed, the bound is that exact time. Otherwise it becomes
                    // 23:59:59 on the requested day, so that BETWEEN in the SQL covers the whole
                    // day. Example: an end date of a past day D gives D 23:59:59; with D equal to
                    // today and a time T passed, the bound is T.
                    if (DateTime.Compare((DateTime)tempDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = ((DateTime)tempDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            lstParam.Add(new SqlParameter("@endDate", SqlDbType.DateTime) { SqlValue = endDate });//结束日期



            // The card id is trimmed both for the blank check and for the bound value, so " 123 "
            // binds as "123".
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@card_id", SqlDbType.VarChar)
                {
                    SqlValue = conditions["card_id"].ToObject<string>().Trim()
                }); //会员卡号
            }
            return lstParam;
        }

        /// <summary>
        /// 查询日期范围上限
        /// </summary>
        public virtual int QueryDayRange
        {
            get
            {
                // Read from the system settings service on every access; nothing is cached here.
                return base.SysSettingSrv.ReportQueryDayRange();
            }
        }

        /// <summary>
        /// baseMessage is one variable passed by ref to all three sections. After each call a
        /// non-empty value is appended to error followed by ", ", so messages "A", then "", then
        /// "B" add "A, B, ". A null error concatenates as empty. If any section throws, the partial
        /// result is discarded: null is returned and error is replaced by the exception message,
        /// which drops the messages gathered so far.
        /// </summary>
        public virtual RptVipPortraitAnalysisDTO Query(
            Dictionary<string, JToken> conditions,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType,
            Boolean isAreaLogin,
            string currentAreaNo,
            DateTime? time,
            ref string error)
        {
            RptVipPortraitAnalysisDTO result = new RptVipPortraitAnalysisDTO();
            try
            {
                string baseMessage = string.Empty;
                result.Base = QueryByBase(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time, ref baseMessage);
                if (baseMessage != null && baseMessage != string.Empty)
                {
                    error = error + baseMessage + ", ";
                }

                result.Sale = QueryBySale(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time, ref baseMessage);
                if (baseMessage != null && baseMessage != string.Empty)
                {
                    error = error + baseMessage + ", ";
                }

            


                result.Acc = QueryByAcc(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time, ref baseMessage);
                if (baseMessage != null && baseMessage != string.Empty)
                {
                    error = error + baseMessage + ", ";
                }
            }
            catch (Exception ex)
            {
                result = null;
                error = ex.Message;
            }
            return result;
        }





        /// <summary>
        /// Runs the procedure with report id portrait_sale and sorts the rows by their flag column:
        /// "item" into items, "cls" into clss and "brand" into brands. The comparison is exact and
        /// case-sensitive, and rows with any other flag are dropped. The three lists are created
        /// before sorting, so an empty result still yields empty lists.
        /// </summary>
        public RptVipPortraitAnalysisSaleDTO QueryBySale(
           Dictionary<string, JToken> conditions,
            string CurrentOperId,
            string CurrentBranchNo,
            string CurrentBranchTradeType,
            Boolean IsAreaLogin,
            string CurrentAreaNo,
            DateTime? time,
            ref string error)
        {


            RptVipPortraitAnalysisSaleDTO result = new RptVipPortraitAnalysisSaleDTO();

            List<SqlParameter> lstParam = GetParams(conditions, time);
            // The exec text binds every parameter by name (@rpt_id = @rpt_id and so on), so the
            // order in which the report id and the message are appended does not matter.
            SqlParameter param_rpt_id = new SqlParameter("@rpt_id", SqlDbType.VarChar, 50) { SqlValue = "portrait_sale" };
            // Its Value is read only after ToList, because a stored procedure's output parameters
            // are filled only once its result set has been fully read.
            SqlParameter param_Message = new SqlParameter("@message", SqlDbType.VarChar, 2000) { SqlValue = "", Direction = ParameterDirection.Output };
            lstParam.Add(param_Message);
            lstParam.Add(param_rpt_id);

            List<RptVipPortraitAnalysisItemDTO> lstResult = new List<RptVipPortraitAnalysisItemDTO>();

            using (DbContextTransaction tran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    DbRawSqlQuery<RptVipPortraitAnalysisItemDTO> resultTemp = Repository.Database.SqlQuery<RptVipPortraitAnalysisItemDTO>(@"exec pr_rpt_vip_portrait_analysis @rpt_id = @rpt_id , @card_id = @card_id, @beginDate = @beginDate, @endDate = @endDate, @message = @message out  ", lstParam.ToArray());
                    if (resultTemp != null)
                    {
                        lstResult = resultTemp.ToList();
                        result.items = new List<RptVipPortraitAnalysisItemDTO>();
                        result.clss = new List<RptVipPortraitAnalysisItemDTO>();
                        result.brands = new List<RptVipPortraitAnalysisItemDTO>();

                        lstResult.ForEach((v) =>
                        {
                            if (v.flag == "item")
                            {
                                result.items.Add(v);
                            }
                            else if (v.flag == "cls")
                            {
                                result.clss.Add(v);
                            }
                            else if (v.flag == "brand")
                            {
                                result.brands.Add(v);
                            }
                        });
                    }
                    // DBNull becomes an empty string before SIConverter.TryStr, and the result
                    // overwrites error instead of appending to it.
                    string msg = (param_Message.Value == DBNull.Value ? "" : (string)param_Message.Value);
                    if (msg != null)
                    {
                        error = SIConverter.TryStr(msg);
                    }
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    throw ex;
                }
            }
            return result;
        }



        /// <summary>
        /// Runs the procedure with report id portrait_acc and keeps only the first returned row as
        /// the account DTO; any further rows are ignored.
        /// </summary>
        public RptVipPortraitAnalysisAccDTO QueryByAcc(
           Dictionary<string, JToken> conditions,
            string CurrentOperId,
            string CurrentBranchNo,
            string CurrentBranchTradeType,
            Boolean IsAreaLogin,
            string CurrentAreaNo,
            DateTime? time,
            ref string error)
        {


            RptVipPortraitAnalysisAccDTO result = new RptVipPortraitAnalysisAccDTO();

            List<SqlParameter> lstParam = GetParams(conditions, time);
            SqlParameter param_rpt_id = new SqlParameter("@rpt_id", SqlDbType.VarChar, 50) { SqlValue = "portrait_acc" };
            SqlParameter param_Message = new SqlParameter("@message", SqlDbType.VarChar, 2000) { SqlValue = "", Direction = ParameterDirection.Output };
            lstParam.Add(param_Message);
            lstParam.Add(param_rpt_id);

            List<RptVipPortraitAnalysisAccDTO> lstResult = new List<RptVipPortraitAnalysisAccDTO>();

            using (DbContextTransaction tran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    DbRawSqlQuery<RptVipPortraitAnalysisAccDTO> resultTemp = Repository.Database.SqlQuery<RptVipPortraitAnalysisAccDTO>(@"exec pr_rpt_vip_portrait_analysis @rpt_id = @rpt_id , @card_id = @card_id, @beginDate = @beginDate, @endDate = @endDate, @message = @message out  ", lstParam.ToArray());
                    if (resultTemp != null)
                    {
                        lstResult = resultTemp.ToList();
                        // With no rows the empty DTO is returned at once. This leaves the using
                        // block and skips the message read, so error keeps the value the caller
                        // passed in.
                        if(lstResult==null || lstResult.Count==0)
                            return result;
                        result = lstResult[0];
                    }
                    string msg = (param_Message.Value == DBNull.Value ? "" : (string)param_Message.Value);
                    if (msg != null)
                    {
                        error = SIConverter.TryStr(msg);
                    }
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    throw ex;
                }
            }
            return result;
        }


        /// <summary>
        /// Sums deposited and taken quantities for one member. Rows of t_rm_tend_luggage_info with
        /// a null or empty other2 and an oper_date inside the range are grouped per branch, flow
        /// number and item. limit_qty is summed as limit_qty and real_qty as take_qty, and a null
        /// sum is reported as 0. Although vip is a left join, the card_id filter on it keeps only
        /// rows that match a member. The transaction is committed once the rows are read.
        /// </summary>
        public List<RptVipPortraitAnalysisJicunDTO> QueryByJicun(
          Dictionary<string, JToken> conditions,
            string CurrentOperId,
            string CurrentBranchNo,
            string CurrentBranchTradeType,
            Boolean IsAreaLogin,
            string CurrentAreaNo,
            DateTime? time,
            ref string error)
        {

            string sql = @"select 
	                        a.branch_no,
	                        bi.branch_name,
	                        a.flow_no,
	                        a.item_no,
	                        b.item_name,
	                        isnull(sum(a.limit_qty),0) as limit_qty,
	                        isnull(sum(a.real_qty),0) as take_qty,
	                        b.item_brand,
	                        c.item_brandname,
	                        b.item_clsno,
	                        d.item_clsname
                        from t_rm_tend_luggage_info a with(nolock)
                        left join t_rm_vip_info vip with(nolock) on a.card_no = vip.card_no
                        left join t_bd_branch_info bi with(nolock) on bi.branch_no = a.branch_no
                        left join t_bd_item_info b with(nolock) on a.item_no = b.item_no
                        left join t_bd_item_brand c with(nolock) on b.item_brand = c.item_brand
                        left join t_bd_item_cls d with(nolock) on b.item_clsno = d.item_clsno
                        where vip.card_id=@card_id and isnull(a.other2,'')='' and a.oper_date between @beginDate and @endDate
                        group by a.branch_no,bi.branch_name,a.flow_no,a.item_no,b.item_name,b.item_brand,c.item_brandname,b.item_clsno,d.item_clsname";
            List<SqlParameter> lstParam = GetParams(conditions, time);

            using (DbContextTransaction tran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    DbRawSqlQuery<RptVipPortraitAnalysisJicunDTO> result = Repository.Database.SqlQuery<RptVipPortraitAnalysisJicunDTO>(sql, lstParam.ToArray());
                    List<RptVipPortraitAnalysisJicunDTO> list = result.ToList();
                    tran.Commit();
                    return list;
                }
                catch (Exception e)
                {
                    tran.Rollback();
                    throw e;
                }
            }
        }

        public List<RptVipPortraitAnalysisJiciDTO> QueryByJici(
         Dictionary<string, JToken> conditions,
           string CurrentOperId,
           string CurrentBranchNo,
           string CurrentBranchTradeType,
           Boolean IsAreaLogin,
           string CurrentAreaNo,
           DateTime? time,
           ref string error)
        {

            // valid_date is converted with style 120 into nvarchar(10), giving yyyy-mm-dd. type_no
            // like 'JC' has no wildcard, so it matches 'JC' only. branch_name comes from a
            // subquery on the stored record's own branch.
            string sql = @"select distinct
	                        m.server_no,
	                        n.server_name,
	                        b.code_name,
	                        m.tot_num,
	                        (case n.stored_flag when '0' then m.ret_num else 0 end) as ret_num,
	                        convert(nvarchar(10),m.valid_date,120) as valid_date,
	                        --(case n.branch_no 
		                       -- when ''ALL'' then ''所有门店'' 
		                       -- else (select branch_name from t_bd_branch_info d with(nolock) where d.branch_no = n.branch_no) 
	                        --end) as branch_name, --使用门店
							(select branch_name from t_bd_branch_info d with(nolock) where d.branch_no = m.branch_no) as branch_name,
	                        m.sheet_no,
	                        case n.stored_flag
		                        when '0' then '普通卡'
		                        when '1' then '月卡'
		                        when '2' then '季度卡'
		                        when '3' then '年卡'
		                        else '' 
	                        end as stored_flag,
							stored_flag as stored_flag_val
                        from t_rm_vip_stored m with(nolock)
                        left join t_rm_vip_storedinfo n with(nolock) on m.server_no = n.server_no and m.server_type_code = n.server_id
                        left join t_bd_base_code b with(nolock) on n.server_id = b.code_id and b.type_no like 'JC'
                        where m.approve_flag = '1' and m.card_id = @card_id";
            List<SqlParameter> lstParam = GetParams(conditions, time);

            using (DbContextTransaction tran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    DbRawSqlQuery<RptVipPortraitAnalysisJiciDTO> result = Repository.Database.SqlQuery<RptVipPortraitAnalysisJiciDTO>(sql, lstParam.ToArray());
                    List<RptVipPortraitAnalysisJiciDTO> list = result.ToList();
                    tran.Commit();
                    return list;
                }
                catch (Exception e)
                {
                    tran.Rollback();
                    throw e;
                }
            }
        }
    }
}
