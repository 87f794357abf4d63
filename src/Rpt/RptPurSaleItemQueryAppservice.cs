/*
 * Builds the SQL text and parameters for a per-item daily report of purchase, sales,
 * direct-delivery, on-order and custom-order amounts from t_da_jxc_daysum, joined to item info for
 * names and for class and brand filtering. GetSqlString fills {0} with user filters, the
 * branch-permission clause and the data-grant clause, and GetParams supplies the matching @ values
 * under identical key tests. Only amount columns are produced, and GetSumSqlString, GetDefaultSort
 * and RptPurSaleItemQueryDTO all follow the SELECT's aliases.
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
    public class RptPurSaleItemQueryAppservice : BaseReportAppService<RptPurSaleItemQueryDTO>
    {
        /// <summary>
        /// 获取数据列表Sql
        /// </summary>
        /// <returns>SQL语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
                                               string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each row is one item on one oper_date, summed across every branch that passes the
            // filters, because branch is not grouped. Example: so=8, pos=12, pos_ret=1, do=4,
            // pi=10, mi=2 gives sale_amt=19, pur_amt=12 and diff_amt=23-12=11. oo_amt adds dc, and
            // dc_amt repeats dc alone.
            const string SqlText = @"SELECT Convert(datetime,A.oper_date) as oper_date,A.item_no as item_no,B.item_name as item_name,
                             sum(isnull(A.pi_amt,0) +  isnull(A.di_amt,0) +  isnull(A.mi_amt ,0))  as pur_amt,
                             sum(isnull(A.so_amt,0)+  isnull(A.pos_amt,0) -  isnull(A.pos_ret_amt ,0))  as sale_amt,
                             sum(isnull(A.do_amt,0)) as do_amt, 
                             sum(isnull(A.so_amt,0)+  isnull(A.do_amt,0) +  isnull(A.pos_amt,0) -  isnull(A.pos_ret_amt ,0))-sum(isnull(A.pi_amt,0) +  isnull(A.di_amt,0) +  isnull(A.mi_amt ,0)) as diff_amt,
                             sum(isnull(A.oo_amt ,0)+isnull(dc_amt,0)) as oo_amt,sum(isnull(dc_amt,0)) as dc_amt
                        FROM t_da_jxc_daysum A
                             left join t_bd_branch_info C on C.branch_no = A.branch_no
                             left join t_bd_item_info B on B.item_no=A.item_no  
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate )  
                               {0}
                        GROUP BY A.item_no,B.item_name,A.oper_date";

            // Every clause here has a twin check in GetParams that adds its parameter, so the two
            // lists must change together.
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
                sbCondition.Append(" AND B.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("day_clear") && !string.IsNullOrEmpty(conditions["day_clear"].ToObject<string>().Trim()))
            {
                // A null day-clear flag compares as '0'.
                sbCondition.Append(" AND isnull(B.item_day_clear,'0') = @day_clear");
            }

            //时间段数据单店权限
            string branchCondition = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The branch filter and the branch-permission clause both narrow which branch rows
            // feed each item's daily sums.
            sbCondition.Append(branchCondition);
            //权限控制
            DataRightType dataRightType;
            string rightStr;
            bool checkout = UsePriceDataAuthorization(); //校验价格的同时处理其他数据权限
            bool haveGrant = CheckDataGrant(currentOperId, out dataRightType, out rightStr);
            // A grant is applied only while price authorization is on. If the switch is on but
            // there is no grant, the query is forced empty.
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
                        // With "1", brands must match rightStr whole. Otherwise a brand passes on
                        // its first two or first one characters, for example CD5 with CD or C in
                        // the list.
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
                    // The always-false predicate yields an empty result instead of unrestricted
                    // data.
                    sbCondition.Append(" AND 1=2");
                }
            }

            // {0} is the only brace pair in the template, so the formatted text is the whole
            // query.
            string sql = string.Format(SqlText, sbCondition);

            return sql;
        }

        /// <summary>
        /// 获取合计Sql
        /// </summary>
        /// <returns>SQL语句</returns>
        protected override string GetSumSqlString()
        {
            // Totals only the three amounts, and each refers to an alias from the SELECT.
            return "SUM(pur_amt) AS pur_amt,SUM(sale_amt) AS sale_amt,SUM(diff_amt) AS diff_amt";
        }

        /// <summary>
        /// 默认排序方式
        /// </summary>
        /// <returns>SQL语句</returns>
        protected override string GetDefaultSort()
        {
            // Orders by day, then item code, using output aliases.
            return "oper_date,item_no";
        }

        /// <summary>
        /// 获取参数列表
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="time">时间设置</param>
        /// <returns>IDbDataParameter集合</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramList = new List<SqlParameter>();
            // These bounds remain when no usable date is given, leaving that side open.
            System.DateTime beginDate = new System.DateTime(1900, 1, 1, 0, 0, 0);
            System.DateTime endDate = new System.DateTime(9999, 1, 1, 0, 0, 0);

            DateTime? dateTime;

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
                    DateTime end_Date = dateTime.Value;
                    DateTime today_Date = System.DateTime.Now;

                    // A current or future end day with time set is cut off at time, while earlier
                    // days run to 23:59:59. Example: an end day of today with time at 01:15 stops
                    // at 01:15.
                    if (System.DateTime.Compare(end_Date, today_Date.Date) >= 0 && time != null)
                        endDate = time.Value;//当前日期，取末次日结的日期时间作为截至时间
                    else
                        endDate = dateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }

            paramList.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The added % turns LIKE into a prefix match, so item_no "10" matches 10, 101 and
                // 1099.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("day_clear") && !string.IsNullOrEmpty(conditions["day_clear"].ToObject<string>().Trim()))
            {
                // No % here, because the clause uses equality.
                paramList.Add(new SqlParameter("@day_clear", conditions["day_clear"].ToObject<string>().Trim()));
            }

            // Holds the two date bounds plus one parameter per non-blank filter.
            return paramList;
        }
    }


    /// <summary>
    /// 品类查询-进销存明细查询-单品详细查询 应用服务传输对象
    /// </summary>
    public class RptPurSaleItemQueryDTO : BaseReportDTO
    {
        #region Model
        /// <summary>
        /// These fields back properties whose names equal the nine SELECT aliases.
        /// </summary>
        private DateTime? operDate;
        private string itemNo;
        private string itemName;
        private decimal? purAmt;
        private decimal? saleAmt;
        private decimal? diffAmt;
        private decimal? ooAmt;
        private decimal? doAmt;
        private decimal? dcAmt;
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
        /// 商品代码
        /// </summary>
        public string item_no
        {
            set
            {
                itemNo = value;
            }
            get
            {
                return itemNo;
            }
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name
        {
            set
            {
                itemName = value;
            }
            get
            {
                return itemName;
            }
        }
        /// <summary>
        /// 采购金额
        /// </summary>
        public decimal? pur_amt
        {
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
        /// 订货未到金额
        /// </summary>
        public decimal? oo_amt
        {
            // Stores oo plus dc together, while dc_amt stores dc alone.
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
        #endregion Model
    }
}
