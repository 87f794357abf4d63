/*
 * Builds and runs the daily sales report for each branch. GetSqlString emits one SQL batch: seven
 * SELECT INTO statements fill temp tables with today's figures grouped by the first four
 * characters of branch_no. A final query then lists open branches from t_bd_branch_info with those
 * figures left-joined in, optionally paged by ROW_NUMBER. GetParams fixes the date window to today
 * and turns optional conditions into parameters, using DBNull where the SQL treats a null as no
 * filter. SalesQuery ties the two together and reads the rows inside one read-uncommitted
 * transaction.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售日报
    /// </summary>
    public class MRptTodaySalesAppservice : BasePhoneReportAppService<MRptTodaySalesDTO>
    {

        /// <summary>
        /// Because the aggregates key on left(branch_no,4), a branch row only picks up figures when
        /// its own branch_no equals that four-character prefix.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string strSql = "";
            StringBuilder strWhere = new StringBuilder();
            StringBuilder strBrand = new StringBuilder();
            StringBuilder strSaleTemp = new StringBuilder();
            StringBuilder moreSql = new StringBuilder();

            // #sale sums quantity and amount from t_da_jxc_daysum: pos_qty/pos_amt minus their
            // returns, plus so_qty and so_amt unless @inwholeseale is '0'. Its {0} slot, like {1}
            // in #profit and {0} in #sale1, receives the brand or type filter. These three
            // statements join t_bd_item_info as i, which that filter refers to.
            EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService operGrantSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();//权限
            /*********t_da_jxc_daysum**********/
            strSaleTemp.Append(@"select left(branch_no,4) as  branch_no, 
                        sum(isnull(case @inwholeseale  when '0' then 0 else a.so_qty end,0)+ISNULL(a.pos_qty,0)-ISNULL(a.pos_ret_qty,0)) as sale_qty,sum(isnull(case @inwholeseale when '0' then 0 else a.so_amt end,0)+ISNULL(a.pos_amt,0)-ISNULL(a.pos_ret_amt,0)) as sale_amt 
                        into #sale
                        from t_da_jxc_daysum a   with(nolock) 
                        left join t_bd_item_info i with(nolock) on a.item_no=i.item_no
                        where (@begin_date is null or oper_date>=@begin_date) and (@end_date is null or oper_date<@end_date)
                        and (@branch_no is null or branch_no like @branch_no) {0}
                        group by left(branch_no,4)");

            // profit_amt is net pos_amt less net quantity (pos_qty - pos_ret_qty + pos_send_qty)
            // times cost_price. For example, pos_amt 100, pos_ret_amt 10, pos_qty 5, pos_ret_qty
            // 1, pos_send_qty 0 and cost_price 15 give 90 - 4*15 = 30. The next four statements
            // fill #cz (t_rm_vip_savelist rows with oper_type '4' and db_flag 1), #charge, #qb
            // (certbags_price times sale_num) and #jc (approved t_rm_vip_stored rows). The last
            // three have no null guard on the dates, which GetParams always supplies.
            strSaleTemp.Append(@"select left(branch_no,4) as  branch_no, SUM(Isnull(pos_amt,0) - Isnull(pos_ret_amt,0) - 
                      ( Isnull(pos_qty,0) - Isnull(pos_ret_qty,0) + Isnull(pos_send_qty,0) ) * Isnull(cost_price,0)) as profit_amt
                        into #profit
                        from t_da_jxc_daysum with(nolock)
                        left join t_bd_item_info i with(nolock) on t_da_jxc_daysum.item_no=i.item_no
                        where (@begin_date is null or oper_date>=@begin_date) and (@end_date is null or oper_date<@end_date)
                        and (@branch_no is null or branch_no like @branch_no) {1}
                         group by left(branch_no,4) ");
            /****************会员储值***********************/
            strSaleTemp.Append(@"select left(branch_no,4) as  branch_no, 
                        --sum(case db_flag when 1 then isnull(consum_amt,0) when -1 then -isnull(consum_amt,0) else 0 end) as amt 
                        sum(isnull(consum_amt,0)) as amt
                        into #cz
                        from t_rm_vip_savelist with(nolock) 
                        where (@begin_date is null or ope_date>=@begin_date) and (@end_date is null or ope_date<@end_date)  
                        and (@branch_no is null or branch_no like @branch_no) AND oper_type='4'  and db_flag=1
                        group by left(branch_no,4)");
            /**********项目储值*************/
            strSaleTemp.Append(@"select left(branch_no,4) as  branch_no,sum(isnull(sheet_amt,0)) as amt 
                        into #charge
                        from t_rm_tend_vip_conver_master with(nolock) 
                        where oper_date>=@begin_date and oper_date<@end_date
                        and (@branch_no is null or branch_no like @branch_no)
                        group by left(branch_no,4)");
            /**********收益劵*************/
            strSaleTemp.Append(@"select left(branch_no,4) as  branch_no,sum(isnull(certbags_price,0)*isnull(sale_num,0)) as amt
                        into #qb 
                        from t_vip_certbags_flow  with(nolock) 
                        where oper_date>=@begin_date and oper_date<@end_date
                        and (@branch_no is null or branch_no like @branch_no)
                         group by left(branch_no,4)");
            /******结存***********/
            strSaleTemp.Append(@"select left(branch_no,4) as  branch_no,sum(isnull(ret_amt,0)) as amt 
                        into #jc
                        from t_rm_vip_stored  with(nolock) 
                        where oper_date>=@begin_date and oper_date<@end_date and approve_flag='1' 
                        and (@branch_no is null or branch_no like @branch_no)
                        group by left(branch_no,4)");

            // #sale1 has no GROUP BY, so it holds one row with the totals across every matched
            // branch, taken from t_rm_daysum rather than t_da_jxc_daysum.
            strSaleTemp.Append(@"select sum(isnull( sale_qty,0)) as sale_qty,sum(isnull(sale_amt,0)) as sale_sumamt 
                        into #sale1
                        from t_rm_daysum   with(nolock) 
                        left join t_bd_item_info i with(nolock) on t_rm_daysum.item_no=i.item_no
                        where oper_date>=@begin_date and oper_date<@end_date
                        and (@branch_no is null or branch_no like @branch_no) {0}");



            // sale_sumamt is each branch's share of the #sale1 total, rounded to two places: 250
            // out of 1000 gives 0.25, and a zero total gives 0 instead of dividing. Left joins
            // with ISNULL keep branches with no activity at zero.
            moreSql.Append(@" select a.branch_no,a.branch_name,isnull(sale.sale_qty,0.00) as sale_qty,isnull(sale.sale_amt,0.00) as sale_amt,isnull(profit.profit_amt,0.00) as profit_amt
                       ,isnull(cz.amt,0.00) czcz_amt,isnull(charge.amt,0.00) xmcz_amt,isnull(qb.amt,0.00) qb_amt,isnull(jc.amt,0.00) jc_amt,
                      case  isnull(sale1.sale_sumamt,0)  when 0 then 0 else ROUND(isnull(sale.sale_amt,0.00)/ isnull(sale1.sale_sumamt,0.00),2) end  as sale_sumamt
                      from t_bd_branch_info a  with(nolock) left join #sale sale on a.branch_no=sale.branch_no ");

            moreSql.Append(@" left join #profit profit  on a.branch_no=profit.branch_no ");
            moreSql.Append(@" left join #cz cz on a.branch_no=cz.branch_no ");
            moreSql.Append(@" left join #charge charge on a.branch_no=charge.branch_no ");
            moreSql.Append(@" left join #qb qb on a.branch_no=qb.branch_no ");
            moreSql.Append(@" left join #jc jc on a.branch_no=jc.branch_no ");
            // Joined on 1=1 so every branch row sees the single total row.
            moreSql.Append(@" left join #sale1 sale1 on 1=1 ");
            // Only trade types '0','3','8','1' and branches not closed are listed. @branch_area
            // must match the start of branch_clsno, and {0} takes the role-based clause from
            // GrantByBranch.
            moreSql.Append(@" where a.trade_type in ('0','3','8','1') and (@branch_no is null or a.branch_no like @branch_no)  AND ISNULL(a.IsClose,0)=0 and (@branch_area is null or left(a.branch_clsno,len(@branch_area))=@branch_area) {0} ");
            //按角色数据权限
            string operWhere = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin,currentAreaNo);

            strWhere.Append(operWhere);

            DataRightType dataRight;
            string relate_value;
            bool use_price_data = this.UsePriceDataAuthorization();//是否配置专柜按品牌/类型过滤
            bool grant = CheckDataGrant(currentOperId, out dataRight, out relate_value);
            // With price-data authorization on, a granted operator is limited by brand or item
            // class using relate_value. relate_value is pasted into IN(...) as-is, so it must
            // already be SQL list text. A grant of any other kind adds no filter.
            if (use_price_data)
            {
                if (grant)
                {
                    if (dataRight == DataRightType.Brand)//品牌权限
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // With the brand_one_level_6bit setting at "1", brands are matched whole;
                        // otherwise the first one or two characters of item_brand are compared.
                        if (brand_one_level_6bit == "1")
                        {
                            strBrand.AppendFormat(" AND (i.item_brand IN({0})) ", relate_value);
                        }
                        else
                        {
                            strBrand.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", relate_value);
                        }
                    }
                    else if (dataRight == DataRightType.Type)//商品类型权限
                    {
                        strBrand.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", relate_value);
                    }
                }
                else
                {
                    // Without a grant, the three filtered temp tables come out empty, so branches
                    // are still listed but with zero sales, profit and share.
                    strBrand.Append(" AND 1=2");
                }
            }

            /*合并item,profit*/

            string str1 = string.Format(strSaleTemp.ToString(), strBrand.ToString(), strBrand.ToString());
            // moreSql contains only the {0} slot, so strWhere is what lands there.
            strSql = string.Format(moreSql.ToString(), strWhere, strBrand.ToString(), strBrand.ToString()) ;

            if (conditions.ContainsKey("pageIndex") && conditions.ContainsKey("pageSize"))
            {
                int pageIndex = conditions["pageIndex"].ToObject<int>();
                int pageSize = conditions["pageSize"].ToObject<int>();
                // Rows are numbered from 1: pageIndex 3 with pageSize 20 keeps rn 41 through 60.
                int startNum = (pageIndex - 1) * pageSize + 1;
                int endNum = pageIndex * pageSize;
                string order = conditions.ContainsKey("order") ? conditions["order"].ToObject<string>() : "";
                string sort = conditions.ContainsKey("sort") ? conditions["sort"].ToObject<string>() : "";
                // order is accepted only as comma-separated names of word characters and dots,
                // each with an optional asc or desc. Anything else falls back to GetDefaultSort,
                // keeping arbitrary text out of ORDER BY.
                bool validOrder = !string.IsNullOrWhiteSpace(order) && Regex.IsMatch(order, @"^\s*[\w\.]+(\s+(asc|desc))?(\s*,\s*[\w\.]+(\s+(asc|desc))?)*\s*$", RegexOptions.IgnoreCase);
                string orders = !validOrder ? GetDefaultSort() : order;
                string direction = !string.IsNullOrWhiteSpace(sort) ? sort.Trim().ToUpper() : "";
                // sort is used only if it is ASC or DESC and orders does not already end with a
                // direction, so no doubled keyword is produced.
                if ((direction != "ASC" && direction != "DESC") || Regex.IsMatch(orders, @"\s(asc|desc)\s*$", RegexOptions.IgnoreCase))
                {
                    direction = "";
                }
                strSql = string.Format("set ARITHABORT ON;  WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det ) SELECT * FROM ret WHERE 1=1 {3} {4} ; set ARITHABORT OFF ",
                    strSql.ToString(), orders, direction, string.Format(" AND rn >= {0}", startNum), string.Format(" AND rn <= {0}", endNum));
            }
            // The temp-table statements come first so the tables exist when the final query, paged
            // or not, reads them.
            string SQL = str1 + strSql;
            return SQL;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            DateTime? nowDate = DateTime.Now;

            List<SqlParameter> paras = new List<SqlParameter>();

            // The window is today. @begin_date is today's date, and adding a day minus a second
            // before formatting gives the next day's date, which the strict oper_date < @end_date
            // tests exclude.
            paras.Add(new SqlParameter("@begin_date", nowDate.Value.ToString("yyyy-MM-dd")) { SqlDbType = SqlDbType.VarChar, Size = 10 });
            paras.Add(new SqlParameter("@end_date", nowDate.Value.AddDays(1).AddSeconds(-1).ToString("yyyy-MM-dd")) { SqlDbType = SqlDbType.VarChar, Size = 10 });
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing '%' makes branch_no a prefix for LIKE. DBNull makes the '@branch_no
                // is null' tests pass, so all branches are kept.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            else
            {
                paras.Add(new SqlParameter("@branch_no", DBNull.Value) { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 16 });
            }
            else
            {
                paras.Add(new SqlParameter("@branch_area", DBNull.Value) { SqlDbType = SqlDbType.VarChar, Size = 16 });
            }
            // Defaults to "1", which keeps so_qty and so_amt in #sale.
            if (conditions.ContainsKey("inwholeseale"))
            {
                paras.Add(new SqlParameter("@inwholeseale", conditions["inwholeseale"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            else
            {
                paras.Add(new SqlParameter("@inwholeseale", "1") { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            return paras;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no desc";
        }

        /// <summary>
        /// Runs this report directly: conditions from the JSON object feed GetSqlString and
        /// GetParams. An empty SQL string throws ArgumentNullException before any query runs.
        /// </summary>
        public List<MRptTodaySalesDTO> SalesQuery(JObject data, string CurrentOperId, string CurrentBranchNo, string CurrentBranchTradeType, bool IsAreaLogin, string CurrentAreaNo)
        {
            List<MRptTodaySalesDTO> list = new List<MRptTodaySalesDTO>();
            Dictionary<string, JToken> conditions = this.CreateDic(data);
            string SQL = this.GetSqlString(conditions, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin,CurrentAreaNo);
            List<SqlParameter> param = this.GetParams(conditions);

            if (string.IsNullOrEmpty(SQL))
            {
                throw new ArgumentNullException("sql查询语句", "为空");
            }
            string strSql = SQL;

            // ToList runs inside the read-uncommitted transaction, so the whole batch, temp tables
            // included, executes there. On failure it rolls back and rethrows.
            using (var trans = this.Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var q = this.Repository.Database.SqlQuery<MRptTodaySalesDTO>(strSql, param.ToArray());
                    list = q.ToList();
                    trans.Commit();
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    throw e;
                }
            }


            return list;
        }
        /// <summary>
        /// A null object gives an empty dictionary. JObject property names are unique, so Add
        /// cannot hit a duplicate key.
        /// </summary>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            Dictionary<string, JToken> dic = new Dictionary<string, JToken>();
            if (data == null)
            {
                return dic;
            }
            var d = data.Properties().ToList();
            foreach (JProperty jp in d)
            {
                dic.Add(jp.Name, jp.Value);
            }
            return dic;
        }

    }
}
