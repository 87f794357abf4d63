/*
 * Builds the SQL text and parameters for a report of daily purchase, sales, direct-delivery and
 * on-order totals per branch, read from t_da_jxc_daysum joined to branch and item info.
 * GetSqlString fills the template's {0} slot with optional user filters, a branch-permission
 * clause and a brand or class data-grant clause. GetParams supplies values for the @ placeholders,
 * and each placeholder only appears when GetParams adds its value. GetSumSqlString and
 * GetDefaultSort refer to the SELECT's output aliases, and RptPurSaleBranchQueryDTO has one
 * property per alias.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;
    using SqlParameter = System.Data.SqlClient.SqlParameter;
    using Core;
    using System;
    using System.Text;
    using Domain.Admin.Contract;

    /// <summary>
    /// 品类查询-进销存明细查询-单品详细查询 应用服务接口的实现
    /// </summary>
    public class RptPurSaleBranchQueryAppservice : BaseReportAppService<RptPurSaleBranchQueryDTO>
    {
        /// <summary>
        /// 获取数据列表Sql
        /// </summary>
        /// <returns>SQL语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
                                               string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each result row is one branch on one oper_date. Purchases add pi, di and mi. Sales
            // add so and pos and subtract pos_ret. diff adds do to the sales side before
            // subtracting purchases, while sale_amt leaves do out. Example with so=10, do=5,
            // pos=20, pos_ret=2, pi=15, di=0, mi=3: sale_amt=28, pur_amt=18, diff_amt=33-18=15.
            // isnull turns each missing value into 0, so a single null does not make a whole sum
            // null. The oo totals include dc, which is also returned alone.
            const string SqlText = @"SELECT Convert(datetime,A.oper_date) as oper_date,C.branch_no as branch_no,C.branch_name as branch_name,
                             sum(isnull(A.pi_amt,0) +  isnull(A.di_amt,0) +  isnull(A.mi_amt ,0))  as pur_amt,
                             sum(isnull(A.pi_qty,0) +  isnull(A.di_qty,0) +  isnull(A.mi_qty ,0))  as pur_qty,
                             sum(isnull(A.so_amt,0)+  isnull(A.pos_amt,0) -  isnull(A.pos_ret_amt ,0))  as sale_amt,
                             sum(isnull(A.so_qty,0)+  isnull(A.pos_qty,0) -  isnull(A.pos_ret_qty ,0))  as sale_qty,
                             sum(isnull(A.do_amt,0)) as do_amt, 
                             sum(isnull(A.do_qty,0)) as do_qty, 
                             sum(isnull(A.so_amt,0)+  isnull(A.do_amt,0) +  isnull(A.pos_amt,0) -  isnull(A.pos_ret_amt ,0))-sum(isnull(A.pi_amt,0) +  isnull(A.di_amt,0) +  isnull(A.mi_amt ,0)) as diff_amt,
                             sum(isnull(A.so_qty,0)+  isnull(A.do_qty,0) +  isnull(A.pos_qty,0) -  isnull(A.pos_ret_qty ,0))-sum(isnull(A.pi_qty,0) +  isnull(A.di_qty,0) +  isnull(A.mi_qty ,0)) as diff_qty,
                             sum(isnull(A.oo_amt ,0)+isnull(dc_amt,0)) as oo_amt,
                             sum(isnull(A.oo_qty ,0)+isnull(dc_qty,0)) as oo_qty,
                             sum(isnull(dc_amt,0)) as dc_amt,
                             sum(isnull(dc_qty,0)) as dc_qty
                        FROM t_da_jxc_daysum A
                             left join t_bd_branch_info C on C.branch_no = A.branch_no
                             left join t_bd_item_info B on B.item_no=A.item_no
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  
                               {0}
                        GROUP BY C.branch_no,C.branch_name,A.oper_date";

            // A filter is appended only when its key exists and its trimmed value is non-blank.
            // GetParams applies exactly the same test, so changing one check without the other
            // leaves a placeholder without a value or a value without a placeholder.
            var sbCondition = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND A.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND A.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The class filter reads item_clsno through the item join B, so rows whose item
                // has no match in t_bd_item_info cannot satisfy it.
                sbCondition.Append(" AND B.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("day_clear") && !string.IsNullOrEmpty(conditions["day_clear"].ToObject<string>().Trim()))
            {
                // An item with no day-clear flag counts as '0', so a '0' filter also keeps such
                // items.
                sbCondition.Append(" AND isnull(B.item_day_clear,'0') = @day_clear");
            }

            //时间段数据单店权限
            string branchCondition = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo);
            // GrantByBranch receives the alias a and the column branch_no, and its returned text
            // is appended after the user filters.
            sbCondition.Append(branchCondition);
            //权限控制
            DataRightType dataRightType;
            string rightStr;
            bool checkout = UsePriceDataAuthorization(); //校验价格的同时处理其他数据权限
            bool haveGrant = CheckDataGrant(currentOperId, out dataRightType, out rightStr);
            // When price authorization is off, no brand or class clause is added, whatever
            // CheckDataGrant returned. When it is on, a brand grant restricts item_brand and a
            // class grant restricts item_clsno, matching the class code's first two or first one
            // characters against rightStr.
            if (checkout)
            {
                if (haveGrant)
                {
                    //控制品牌
                    if (dataRightType == DataRightType.BrandGrant)
                    {
                        //获取品牌六位的权限标识控制
                        //添加原因:六位品牌任务调整后,与正常品牌权限一起控制;2020.09.21
                        var brand_one_level_6bit = _sysSetSrv.
                            GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // If the system value brand_one_level_6bit is "1", the whole brand code
                        // must be in rightStr. Any other value, including the default "0", matches
                        // the brand's first two or first one characters. For example, brand AB1234
                        // passes if the list holds AB or A.
                        if (brand_one_level_6bit == "1")
                        {
                            sbCondition.AppendFormat(" AND (B.item_brand IN({0})) ", rightStr);
                        }
                        else
                        {
                            sbCondition.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ",
                                                  rightStr);
                        }
                    }
                    else if (dataRightType == DataRightType.ClassGrant)
                    {
                        //控制品类
                        sbCondition.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ",
                                                  rightStr);
                    }
                }
                else
                {
                    // Only a missing grant reaches this branch, and 1=2 makes the WHERE false, so
                    // the report returns no rows. A grant type that is neither brand nor class
                    // adds no clause at all.
                    sbCondition.Append(" AND 1=2");
                }
            }

            // The template contains no braces other than {0}, so string.Format needs no escaping
            // here.
            string sql = string.Format(SqlText, sbCondition);

            return sql;
        }

        /// <summary>
        /// 获取合计Sql
        /// </summary>
        /// <returns>SQL语句</returns>
        protected override string GetSumSqlString()
        {
            // Each SUM names an alias from GetSqlString's SELECT and totals it over all returned
            // rows. An alias renamed there must also be renamed here.
            return @"SUM(pur_amt) AS pur_amt,SUM(pur_qty) AS pur_qty,SUM(sale_amt) AS sale_amt,SUM(sale_qty) AS sale_qty,SUM(diff_amt) AS diff_amt,SUM(diff_qty) AS diff_qty,
                     SUM(oo_amt) AS oo_amt,SUM(oo_qty) AS oo_qty,SUM(dc_amt) AS dc_amt,SUM(dc_qty) AS dc_qty,SUM(do_amt) AS do_amt,SUM(do_qty) AS do_qty";
        }

        /// <summary>
        /// 默认排序方式
        /// </summary>
        /// <returns>SQL语句</returns>
        protected override string GetDefaultSort()
        {
            // Sorts by day first, then branch, using output aliases rather than the A. or C.
            // columns.
            return "oper_date,branch_no";
        }

        /// <summary>
        /// 获取参数列表
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="time">时间设置</param>
        /// <returns>IDbDataParameter集合</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            var paramList = new List<SqlParameter>();
            // A missing or blank date keeps these extreme bounds, so an absent limit excludes
            // nothing on that side.
            System.DateTime beginDate = new System.DateTime(1900, 1, 1, 0, 0, 0);
            System.DateTime endDate = new System.DateTime(9999, 1, 1, 0, 0, 0);

            DateTime? dateTime;

            // A parsed begin date is used as given, time of day included. A token that converts to
            // null leaves the default.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dateTime = conditions["beginDate"].ToObject<DateTime?>();
                if (dateTime != null)
                    beginDate = dateTime.Value;
            }

            paramList.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dateTime = conditions["endDate"].ToObject<DateTime?>();
                if (dateTime != null)
                {
                     //此处用于记住末次日结的时间点
                    DateTime end_Date= dateTime.Value;
                    DateTime today_Date =System.DateTime.Now;
                    
                    // If the end day is today or later and time is supplied, the range ends at
                    // time instead of at the end of that day. A past end day, or a null time, ends
                    // the range at 23:59:59 on that day. Example: an end day of yesterday gives
                    // yesterday 23:59:59, and an end day of today with time at 02:30 gives 02:30.
                    if(System.DateTime.Compare(end_Date,today_Date.Date)>=0 && time!=null)
                        endDate =time.Value;//当前日期，取末次日结的日期时间作为截至时间
                    else
                        endDate = dateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }

             paramList.Add(new SqlParameter("@endDate", endDate));

            // The code filters get a trailing % so that LIKE matches by prefix. For example,
            // branch_no "01" becomes "01%" and matches 01, 010 and 0123.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("day_clear") && !string.IsNullOrEmpty(conditions["day_clear"].ToObject<string>().Trim()))
            {
                // day_clear gets no % because GetSqlString compares it with =.
                paramList.Add(new SqlParameter("@day_clear", conditions["day_clear"].ToObject<string>().Trim()));
            }
            
            // The list always holds @beginDate and @endDate, plus one entry for each non-blank
            // filter.
            return paramList;
        }
    }


    /// <summary>
    /// 品类查询-进销存明细查询-单品详细查询 应用服务传输对象
    /// </summary>
     public  class RptPurSaleBranchQueryDTO:BaseReportDTO
     {
        #region Model
        /// <summary>
        /// Each property's snake_case name equals one column alias in GetSqlString's SELECT, one
        /// for one.
        /// </summary>
        private DateTime? operDate;
        private string branchNo;
        private string branchName;
        private decimal? purAmt;
        private decimal? purQty;
        private decimal? saleAmt;
        private decimal? saleQty;
        private decimal? diffAmt;
        private decimal? diffQty;
        private decimal? ooAmt;
        private decimal? ooQty;
        private decimal? doAmt;
        private decimal? doQty;
        private decimal? dcAmt;
        private decimal? dcQty;
        /// <summary>
        /// 业务日期
        /// </summary>
        public DateTime? oper_date
        {
            set
            {
                operDate = value;
            }
            get
            {
                return operDate;
            }
        }
        /// <summary>
        /// 门店代码
        /// </summary>
        public string branch_no
        {
            set
            {
                branchNo = value;
            }
            get
            {
                return branchNo;
            }
        }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name
        {
            set
            {
                branchName = value;
            }
            get
            {
                return branchName;
            }
        }
        /// <summary>
        /// 采购金额
        /// </summary>
        public decimal? pur_amt
        {
            // Holds the branch-day sum of pi, di and mi amounts.
            set
            {
                purAmt = value;
            }
            get
            {
                return purAmt;
            }
        }
        /// <summary>
        /// 采购数量
        /// </summary>
        public decimal? pur_qty
        {
            set
            {
                purQty = value;
            }
            get
            {
                return purQty;
            }
        }
        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? sale_amt
        {
            set
            {
                saleAmt = value;
            }
            get
            {
                return saleAmt;
            }
        }
        /// <summary>
        /// 零售数量
        /// </summary>
        public decimal? sale_qty
        {
            set
            {
                saleQty = value;
            }
            get
            {
                return saleQty;
            }
        }
        /// <summary>
        /// 差额金额
        /// </summary>
        public decimal? diff_amt
        {
            set
            {
                diffAmt = value;
            }
            get
            {
                return diffAmt;
            }
        }
        /// <summary>
        /// 差额数量
        /// </summary>
        public decimal? diff_qty
        {
            set
            {
                diffQty = value;
            }
            get
            {
                return diffQty;
            }
        }
        /// <summary>
        /// 订货未到金额
        /// </summary>
        public decimal? oo_amt
        {
            // This value already includes dc_amt, which dc_amt also holds on its own.
            set
            {
                ooAmt = value;
            }
            get
            {
                return ooAmt;
            }
        }
        /// <summary>
        /// 订货未到数量
        /// </summary>
        public decimal? oo_qty
        {
            set
            {
                ooQty = value;
            }
            get
            {
                return ooQty;
            }
        }
        /// <summary>
        /// 直配金额
        /// </summary>
        public decimal? do_amt
        {
            set
            {
                doAmt = value;
            }
            get
            {
                return doAmt;
            }
        }
        /// <summary>
        /// 直配数量
        /// </summary>
        public decimal? do_qty
        {
            set
            {
                doQty = value;
            }
            get
            {
                return doQty;
            }
        }
        /// <summary>
        /// 定制订单金额
        /// </summary>
        public decimal? dc_amt
        {
            set
            {
                dcAmt = value;
            }
            get
            {
                return dcAmt;
            }
        }
        /// <summary>
        /// 定制订单数量
        /// </summary>
        public decimal? dc_qty
        {
            set
            {
                dcQty = value;
            }
            get
            {
                return dcQty;
            }
        }
        #endregion Model
     }
}
