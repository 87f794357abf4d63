/*
 * Assembles a portrait of one member card: basic attributes with tags and optional baby details,
 * sales preferences, account figures, and deposit and stored-service lists. GetParams converts the
 * JSON conditions into date-range and card parameters that each query method starts from. The
 * procedure-based methods add a report id and an output message, and they read the message only
 * after consuming the rows. Query runs the base, sale and account sections in order, joins their
 * messages into one error string, and returns null if any section throws. GetGrantBranch and
 * IsBranchHeader read the branch table through their own repository to derive branch lists, apart
 * from the report queries.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

 

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员画像查询
    /// </summary>
    public class RptVipPortraitAnalysisAppService : BaseAppService
    {
        /// <summary>
        /// Created in the constructor; used by GetGrantBranch to fetch the operator's granted
        /// branches on area logins.
        /// </summary>
        private IOperGrantService _grantSrv;
        protected IOperGrantService GrantSrv { get { return _grantSrv; } }
        public RptVipPortraitAnalysisAppService()
        {
            _grantSrv = new OperGrantService();
        }

        /// <summary>
        /// 构造查询参数
        /// </summary> 
        protected virtual List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            // Always yields @beginDate and @endDate, plus a trimmed @card_id only when a non-blank
            // card id is given. A bound that is absent, blank or null after conversion keeps the
            // wide default below, so that side of the range does not filter. A new list is built
            // on each call, so callers can append parameters freely.
            List<SqlParameter> listParams = new List<SqlParameter>();

            //开始时间
            DateTime beginDate = new DateTime(1900, 1, 1);
            //结束时间
            DateTime endDate = new DateTime(9999, 1, 1);

            DateTime? tmpDate;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                tmpDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpDate.HasValue)
                    beginDate = tmpDate.Value;
            }
            listParams.Add(new SqlParameter("@beginDate", System.Data.SqlDbType.DateTime) { SqlValue = beginDate });

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                tmpDate = conditions["endDate"].ToObject<DateTime?>();
                if (tmpDate.HasValue)
                {
                    // When the end day is today or later by the server's local date and a time was
                    // supplied, the bound is that time. Otherwise it is 23:59:59 of the end day,
                    // so the SQL BETWEEN includes the whole day; a past day D therefore gives D
                    // 23:59:59.
                    if (DateTime.Compare(tmpDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = tmpDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            listParams.Add(new SqlParameter("@endDate", System.Data.SqlDbType.DateTime) { SqlValue = endDate });


            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@card_id", System.Data.SqlDbType.VarChar) { SqlValue = conditions["card_id"].ToObject<string>().Trim() });
            }
            
            return listParams;
        }

        /// <summary>
        /// 查找权限门店列表
        /// </summary>
        protected virtual string GetGrantBranch(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo, bool notChild = true)
        {
            // Produces a comma-separated list of single-quoted branch numbers, or an empty string
            // when the operator id is exactly "1001". Without an area login the list is only the
            // current branch, so B1 gives "'B1'". With an area login it starts from the branches
            // granted by the grant service and may drop branches derived from the trade_type "1"
            // rows below.
            string result = string.Empty;
            if (currentOperId != "1001")//非超级管理员登录
            {
                if (isAreaLogin)
                {
                    GrantBranch grantBranch = _grantSrv.GetGrantBranchForSheet(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    List<string> lstBranchNo = grantBranch.GrantBranchNoList();//去除次级部门
                    //首先判断当前门店或商场是否为总部
                    EvmetorRepository repository = new EvmetorRepository();
                    // Selects every branch whose first four characters equal the number of a
                    // branch with trade_type "1". The trade_type "1" branch itself is included
                    // when its number is four characters long. Example: with such a branch H1 and
                    // branches H101 and H102 (H1 being four characters), all three are returned.
                    var branch = from a in repository.t_bd_branch_info
                                 join b in repository.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4)
                                 where a.trade_type == "1"
                                 select b.branch_no;

                    var lstBranch = new List<string>();

                    if (branch.Any())
                    {
                        lstBranch = branch.ToList();
                        //存在总部则取出总部属性门店或商场
                        var lst = from a in repository.t_bd_branch_info
                                  where a.trade_type != "5" && lstBranch.Contains(a.branch_header)
                                  select a.branch_no;
                        //若该总部下有门店或商场则查询为总部属性的门店或商场,没有则返回原本的查询结构
                        var lst1 = from a in lst
                                   join b in repository.t_bd_branch_info on a equals b.branch_no.Substring(0, 4)
                                   select b.branch_no;
                        // lst holds the non-"5" branches whose branch_header is one of the
                        // branches found above, and lst1 the branches whose four-character prefix
                        // is in lst. Only when lst1 has rows does it replace the earlier list.
                        if (lst1.Any())
                        {
                            lstBranch = lst1.ToList();
                        }

                        // With notChild true (the default), every branch in lstBranch is removed
                        // from the granted list; with false the granted list is kept whole.
                        // Example: granted H1, H101 and B2 with lstBranch H1 and H101 leaves only
                        // B2, giving "'B2'".
                        if (notChild)
                        {
                            lstBranchNo = lstBranchNo.FindAll(s => !lstBranch.Contains(s));
                        }

                    }

                    // Each number is wrapped in single quotes and the results are comma-joined, so
                    // B1 and B2 give "'B1','B2'". An empty granted list gives "".
                    List<string> lstResult = lstBranchNo.Select(e => string.Format("'{0}'", e)).ToList();
                    result = string.Join(",", lstResult);
                }
                else
                {
                    result = string.Format("'{0}'", currentBranchNo);
                }
            }
            return result;
        }

        /// <summary>
        /// 判断是否是总部
        /// </summary>
        protected virtual Boolean IsBranchHeader(string currentBranchNo)
        {
            //首先判断当前门店或商场是否为总部
            EvmetorRepository repository = new EvmetorRepository();
            // True only when a branch with exactly this number has trade_type "1". A new
            // repository is created for each call.
            var Header = from a in repository.t_bd_branch_info
                         where a.branch_no == currentBranchNo&&a.trade_type=="1"
                         select a;
            if (Header.Any()) return true;
            return false;
        }

        /// <summary>
        /// 查询日期范围天数
        /// </summary>
        public virtual int QueryDayRange
        {
            get
            {
                // Read from the system settings service on every access; nothing is cached.
                return SysSettingSrv.ReportQueryDayRange();
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public virtual RptVipPortraitAnalysisDTO Query(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time, ref string error)
        {
            // otherError is one variable shared by ref across the three sections, and each
            // non-empty value is appended to error with ", " after it. An exception from any
            // section discards everything: the method returns null, and error holds only the
            // exception message, replacing what had been gathered.
            RptVipPortraitAnalysisDTO result = new RptVipPortraitAnalysisDTO();

            try
            {
                string otherError = string.Empty;
                //基本属性
                result.Base = QueryByBase(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time, ref otherError);
                if (otherError != null && otherError != string.Empty) error += otherError + ", ";
                //销售偏好
                result.Sale = QueryBySale(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time, ref otherError);
                if (otherError != null && otherError != string.Empty) error += otherError + ", ";
                //账户信息
                result.Acc = QueryByAcc(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time, ref otherError);
                if (otherError != null && otherError != string.Empty) error += otherError + ", ";
            }
            catch (Exception ex)
            {
                result = null;
                error = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 基本属性
        /// </summary>
        public RptVipPortraitAnalysisBaseDTO QueryByBase(Dictionary<string, JToken> conditions, string CurrentOperId, string CurrentBranchNo, string CurrentBranchTradeType, bool IsAreaLogin, string CurrentAreaNo, DateTime? time, ref string error)
        {
            // Runs the procedure with report id portrait_base and uses the first row as the DTO.
            // With no rows it returns the empty DTO straight away, skipping the message read, so
            // error is left unchanged. Otherwise tags and, for one trade version, baby details are
            // added from entity queries on the same context, by the row's card_id.
            var dto = new RptVipPortraitAnalysisBaseDTO();

            List<SqlParameter> listParams = GetParams(conditions, time);
            SqlParameter rt_id = new SqlParameter("@rpt_id", System.Data.SqlDbType.VarChar, 50) { SqlValue = "portrait_base" };
            SqlParameter message = new SqlParameter("@message", System.Data.SqlDbType.VarChar, 2000) { SqlValue = "", Direction = System.Data.ParameterDirection.Output };
            listParams.Add(message);
            listParams.Add(rt_id);

            List<RptVipPortraitAnalysisBaseDTO> listDto = new List<RptVipPortraitAnalysisBaseDTO>();
            using (var dbTran = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var query = Repository.Database.SqlQuery<RptVipPortraitAnalysisBaseDTO>("exec pr_rpt_vip_portrait_analysis @rpt_id = @rpt_id , @card_id = @card_id, @beginDate = @beginDate, @endDate = @endDate, @message = @message out  ", listParams.ToArray());
                    if (query != null)
                    {
                        listDto = query.ToList();
                        if (listDto == null || listDto.Count == 0) return dto;

                        dto = listDto[0];

                        //客户标签
                        var query2 = from vt in Repository.t_rm_vip_info_tag
                                     where vt.card_id == dto.card_id
                                     join tag in Repository.t_bd_vip_tag on vt.tag_id equals tag.tag_id
                                     select new VipInfoTagDTO { card_id = vt.card_id, tag_id = vt.tag_id, tag_name = tag.tag_name };
                        // viptags is assigned only when at least one tag joins to a tag name;
                        // otherwise it keeps whatever the row mapping left.
                        if (query2.Any())
                        {
                            dto.viptags = query2.ToList();
                        }


                        // Baby details are read only when TradeVersions returns "2". The first
                        // matching row is used, and the query has no ordering, so the row chosen
                        // among several is not fixed.
                        var tradeType = (new SysSettingService()).TradeVersions();
                        if ("2".Equals(tradeType))
                        {
                            //宝宝信息
                            var query3 = from x in Repository.t_rm_vip_info_spec_mombaby
                                         where x.card_id == dto.card_id
                                         select new RptVipPortraitAnalysisBabyDTO { baby_name = x.baby_name, baby_sex = x.baby_sex, baby_birthday = x.baby_birthday };
                            if (query3.Any())
                            {
                                var v = query3.First();
                                dto.baby_name = v.baby_name;
                                // Sex mapping: null or empty gives an empty string, "F" gives 女,
                                // and any other value gives 男.
                                dto.baby_sex = string.IsNullOrEmpty(v.baby_sex) ? string.Empty : (v.baby_sex == "F" ? "女" : "男");
                                dto.baby_birthday = v.baby_birthday;
                            }

                        }
                    }

                    // Read after the rows, because output parameters are filled only once the
                    // procedure's result set has been consumed. DBNull becomes "" before
                    // SIConverter.TryStr.
                    var msg = message.Value == DBNull.Value ? "" : (string)message.Value;
                    if (msg != null)
                    {
                        error = SIConverter.TryStr(msg);
                    }
                }
                catch (Exception ex)
                {
                    dbTran.Rollback();
                    throw ex;
                }
            }
            return dto;
        }

        /// <summary>
        /// 销售偏好
        /// </summary>
        public RptVipPortraitAnalysisSaleDTO QueryBySale(Dictionary<string, JToken> conditions, string CurrentOperId, string CurrentBranchNo, string CurrentBranchTradeType, bool IsAreaLogin, string CurrentAreaNo, DateTime? time, ref string error)
        {
            // Runs the procedure with report id portrait_sale and distributes the rows by exact,
            // case-sensitive flag: "item" into items, "cls" into clss and "brand" into brands,
            // while other flags are dropped. The lists are created first, so an empty result gives
            // empty lists. The message then overwrites error.
            var dto = new RptVipPortraitAnalysisSaleDTO();

            List<SqlParameter> listParams = GetParams(conditions, time);
            SqlParameter rt_id = new SqlParameter("@rpt_id", System.Data.SqlDbType.VarChar, 50) { SqlValue = "portrait_sale" };
            SqlParameter message = new SqlParameter("@message", System.Data.SqlDbType.VarChar, 2000) { SqlValue = "", Direction = System.Data.ParameterDirection.Output };
            listParams.Add(message);
            listParams.Add(rt_id);

            List<RptVipPortraitAnalysisItemDTO> listDto = new List<RptVipPortraitAnalysisItemDTO>();
            using (var dbTran = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var query = Repository.Database.SqlQuery<RptVipPortraitAnalysisItemDTO>("exec pr_rpt_vip_portrait_analysis @rpt_id = @rpt_id , @card_id = @card_id, @beginDate = @beginDate, @endDate = @endDate, @message = @message out  ", listParams.ToArray());
                    if (query != null)
                    {
                        listDto = query.ToList();

                        dto.items = new List<RptVipPortraitAnalysisItemDTO>();
                        dto.clss = new List<RptVipPortraitAnalysisItemDTO>();
                        dto.brands = new List<RptVipPortraitAnalysisItemDTO>();

                        listDto.ForEach(v => {
                            if (v.flag == "item")
                            {
                                dto.items.Add(v);
                            }
                            else if (v.flag == "cls")
                            {
                                dto.clss.Add(v);
                            }
                            else if (v.flag == "brand")
                            {
                                dto.brands.Add(v);
                            }
                        });
                    }


                    var msg = message.Value == DBNull.Value ? "" : (string)message.Value;
                    if (msg != null)
                    {
                        error = SIConverter.TryStr(msg);
                    }
                }
                catch (Exception ex)
                {
                    dbTran.Rollback();
                    throw ex;
                }
            }


            return dto;
        }

        /// <summary>
        /// 账户信息
        /// </summary>
        public RptVipPortraitAnalysisAccDTO QueryByAcc(Dictionary<string, JToken> conditions, string CurrentOperId, string CurrentBranchNo, string CurrentBranchTradeType, bool IsAreaLogin, string CurrentAreaNo, DateTime? time, ref string error)
        {
            // Runs the procedure with report id portrait_acc and keeps only the first row; any
            // further rows are ignored.
            var dto = new RptVipPortraitAnalysisAccDTO();

            List<SqlParameter> listParams = GetParams(conditions, time);
            SqlParameter rt_id = new SqlParameter("@rpt_id", System.Data.SqlDbType.VarChar, 50) { SqlValue = "portrait_acc" };
            SqlParameter message = new SqlParameter("@message", System.Data.SqlDbType.VarChar, 2000) { SqlValue = "", Direction = System.Data.ParameterDirection.Output };
            listParams.Add(message);
            listParams.Add(rt_id);

            List<RptVipPortraitAnalysisAccDTO> listDto = new List<RptVipPortraitAnalysisAccDTO>();
            using (var dbTran = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var query = Repository.Database.SqlQuery<RptVipPortraitAnalysisAccDTO>("exec pr_rpt_vip_portrait_analysis @rpt_id = @rpt_id , @card_id = @card_id, @beginDate = @beginDate, @endDate = @endDate, @message = @message out  ", listParams.ToArray());
                    if (query != null)
                    {
                        listDto = query.ToList();
                        // An empty result returns the blank DTO before the message is read, so
                        // error keeps the caller's value.
                        if (listDto == null || listDto.Count == 0) return dto;

                        dto = listDto[0];
                    }

                    var msg = message.Value == DBNull.Value ? "" : (string)message.Value;
                    if (msg != null)
                    {
                        error = SIConverter.TryStr(msg);
                    }
                }
                catch (Exception ex)
                {
                    dbTran.Rollback();
                    throw ex;
                }
            }
            return dto;
        }

        /// <summary>
        /// 寄存明细
        /// </summary>
        public List<RptVipPortraitAnalysisJicunDTO> QueryByJicun(Dictionary<string, JToken> conditions, string CurrentOperId, string CurrentBranchNo, string CurrentBranchTradeType, bool IsAreaLogin, string CurrentAreaNo, DateTime? time, ref string error)
        {
            // Groups a member's deposit rows per branch, flow number and item within the date
            // range, skipping rows whose other2 is non-empty. Quantities are summed, with a null
            // sum shown as 0. The card_id filter on the left-joined member table drops rows
            // without a matching member.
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

            List<SqlParameter> listParams = GetParams(conditions, time);

            using (var dbTran = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var result = Repository.Database.SqlQuery<RptVipPortraitAnalysisJicunDTO>(sql, listParams.ToArray());
                    var dtos = result.ToList();
                    // Committed only after ToList has read every row; a failure rolls back and
                    // rethrows.
                    dbTran.Commit();
                    return dtos;
                }
                catch (Exception ex)
                {
                    dbTran.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 寄次信息
        /// </summary>
        public List<RptVipPortraitAnalysisJiciDTO> QueryByJici(Dictionary<string, JToken> conditions, string CurrentOperId, string CurrentBranchNo, string CurrentBranchTradeType, bool IsAreaLogin, string CurrentAreaNo, DateTime? time, ref string error)
        {
            // Returns the card's distinct approved stored-service records. stored_flag codes '0'
            // to '3' map to labels and any other code maps to an empty label, with the raw code
            // kept in stored_flag_val. ret_num counts only for code '0'. valid_date is formatted
            // by style 120 as yyyy-mm-dd. The SQL uses only @card_id, so the bound date parameters
            // do not narrow the result.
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

            List<SqlParameter> listParams = GetParams(conditions, time);

            using (var dbTran = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var result = Repository.Database.SqlQuery<RptVipPortraitAnalysisJiciDTO>(sql, listParams.ToArray());
                    var dtos = result.ToList();
                    dbTran.Commit();
                    return dtos;
                }
                catch (Exception ex)
                {
                    dbTran.Rollback();
                    throw ex;
                }
            }
        }

    }
}
