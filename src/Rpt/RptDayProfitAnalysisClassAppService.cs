/*
 * Builds the SQL for a sales gross-profit report grouped by branch, item class truncated to a
 * chosen length, branch area, supplier sale way and day, read from daily stock-movement sums.
 * GetSqlString reads that length from the rdoClsLen condition and formats it into the template
 * together with a WHERE clause. The clause combines request filters, the GrantByBranch string and
 * optional brand or class data rights. GetParams supplies the parameters that clause uses, always
 * including the date range. GetSumSqlString and GetDefaultSort describe totals and ordering over
 * the returned columns.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    ///销售毛利分析-按商品分类
    /// </summary>
    public class RptDayProfitAnalysisClassAppService : BaseReportAppService<RptDayProfitAnalysisClassDTO>
    {
        /// <summary>
        /// Overridden to return true for this report.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get { return true; }
        }

        /// <summary>
        /// Template placeholder {0} is the class-code length, used in both the select list and
        /// GROUP BY. Placeholder {1} is the WHERE clause built below.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows are grouped by a prefix of the class code. With length 2, classes '0101' and
            // '0102' fall into one row labelled '01', named by fn_get_cls_name. Net sales are
            // so_amt + pos_amt − pos_ret_amt. Under sale_way 'A', or none, cost and profit come
            // from the stored averages, with kb_amt2 added to profit. Under any other sale way
            // they split net sales by sup_rate: 500 at 0.1 gives cost 450 and profit 50.
            // avg_percent is that profit over net sales, 0.1 here, or 0 when net sales are 0.
            string strSql = @"select d.branch_no,i.branch_name,left(b.item_clsno,{0}) as  item_clsno, 
                            dbo.fn_get_cls_name(left(b.item_clsno,{0})) as item_clsname,
                            i.branch_clsno,
                            ( select top 1 branch_clsname from t_bd_branch_area where i.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
                            (case isnull(cc.sale_way,'A') when 'A' then '购销' when 'C' then '联营' when 'B' then '代销' else '扣率代销' end) as item_sup_flag, 
                            d.oper_date,
                        sum(isnull(d.so_qty,0)+isnull(d.pos_qty,0)+isnull(d.pos_send_qty,0)-isnull(d.pos_ret_qty,0)) as so_qty,
                        sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) as so_amt,
                     --   sum(d.avg_cost_amt) as avg_cost_amt,sum(d.avg_profit_amt) as avg_profit_amt,
                     --   (case sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) when 0 then 0 else sum(d.avg_profit_amt)/sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) end) as avg_percent
                      
                    sum((case isnull(cc.sale_way,'A') 
                    when 'A' then d.avg_cost_amt
                    else (isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*(1-isnull(b.sup_rate,0)) end )) as avg_cost_amt,---销售成本 
                    
                    sum((case isnull(cc.sale_way,'A') when 'A' then (isnull(d.avg_profit_amt,0)+isnull(d.kb_amt2,0)) 
                    else ( isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*isnull(b.sup_rate,0)  end ))  as avg_profit_amt,  ---毛利 

                    (case sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) when 0 then 0 else  
                    sum((case isnull(cc.sale_way,'A') when 'A' then (isnull(d.avg_profit_amt,0)+isnull(d.kb_amt2,0)) 
                    else ( isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*isnull(b.sup_rate,0)  end ))/sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) end) as avg_percent
                    ,sum(isnull(d.kb_amt2,0)) as kb_sale_amt
                    from t_da_jxc_daysum d 
                    left join t_bd_branch_info i on d.branch_no=i.branch_no
                    left join t_bd_item_info b on  b.item_no=d.item_no
                    LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no=LEFT(d.branch_no,4) AND bb.item_no=d.item_no
					INNER JOIN t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S'
                    {1} 
                     GROUP BY d.branch_no,
                                  i.branch_name,
                                  left(b.item_clsno,{0}),
                                 i.branch_clsno,
                                  isnull(cc.sale_way,'A'),d.oper_date";

            //条件
            StringBuilder sbWhere = new StringBuilder();
            // Inclusive range; GetParams always binds both ends.
            sbWhere.Append(" where d.oper_date between @beginDate and @endDate ");

            // Drops rows whose sales, delivery and return quantities and kb_amt2 are all zero.
            sbWhere.Append(" AND (d.so_qty<>0 or  d.pos_qty<>0 or d.pos_send_qty<>0 or d.pos_ret_qty<>0 or d.kb_amt2<>0)");

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match, because GetParams appends '%'.
                sbWhere.Append(@"AND d.branch_no like @branch_no");
            }


            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The class filter is also a prefix match on the full class code, independent of
                // the grouping length.
                sbWhere.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            //供应商经营方式
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                // Exact sale-way match.
                sbWhere.Append(" AND cc.sale_way = @sale_way");
            }

            // Appends the string GrantByBranch builds for alias d and column branch_no.
            string byBranch = GrantByBranch("d", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(byBranch);


            DataRightType type;
            string subTypeVals;
            bool IsOpenAuth = UsePriceDataAuthorization();
            // Restrictions are added only when price-data authorization is on. An operator without
            // a grant then gets ' AND 1=2' and sees nothing.
            bool IsGrant = this.CheckDataGrant(currentOperId, out type, out subTypeVals);
            if (IsOpenAuth)
            {
                if (IsGrant)
                {
                    if (type == DataRightType.GrantByItem)
                    {
                        // Setting brand_one_level_6bit equal to '1' matches whole brand codes.
                        // Otherwise the first two or first one characters of the brand are matched
                        // against the granted values, which are inserted as-is into IN(...).
                        string brand_length = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_length == "1")
                        {
                            ////品牌6位
                            sbWhere.AppendFormat(" AND (b.item_brand IN({0})) ", subTypeVals);
                        }
                        else
                        {
                            ////品牌3位
                            sbWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left( b.item_brand,1) IN({0})) ", subTypeVals);
                        }
                    }
                    else if (type == DataRightType.GrantByCls)
                    {
                        // Class rights test the first two and first one characters of the class
                        // code.
                        sbWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", subTypeVals);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }
            string strWhere = sbWhere.ToString();
            int clsLen;
            // rdoClsLen must be present, because the dictionary indexer throws for a missing key.
            // If the text does not parse, clsLen stays 0 and left(item_clsno,0) merges all classes
            // into one empty-coded group per branch, day, area and sale way.
            int.TryParse(conditions["rdoClsLen"].ToObject<string>().Trim(), out clsLen);
            // Argument order follows the placeholders: clsLen for {0}, the WHERE clause for {1}.
            strSql = string.Format(strSql, clsLen, strWhere);
            return strSql;
        }

        protected override string GetSumSqlString()
        {
            // The total avg_percent is summed profit divided by summed so_amt, or 0 when that sum
            // is 0.
            return "SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt\r\n"
                   + ",(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) AS avg_percent\r\n"
                   + ",SUM(kb_sale_amt) AS kb_sale_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no,oper_date";
        }

        /// <summary>
        /// Date bounds default to a range covering every row when blank, missing or null. The
        /// optional filters mirror the tests in GetSqlString exactly.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            var paras = new List<SqlParameter>();
            DateTime beginDate;
            DateTime endDate;

            //开始时间
            beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? defaultVal;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                defaultVal = conditions["beginDate"].ToObject<DateTime?>();
                if (defaultVal != null)
                    beginDate = defaultVal.Value;
            }
            paras.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                defaultVal = conditions["endDate"].ToObject<DateTime?>();
                if (defaultVal != null)
                {
                    DateTime tempDate = defaultVal.Value;
                    DateTime nowT = DateTime.Now;
                    // For today or a later day, a supplied time becomes the end of the range.
                    // Otherwise the range ends at 23:59:59 added to the given value.
                    if (DateTime.Compare(tempDate, nowT.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        nowT = defaultVal.Value;
                        endDate = nowT.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paras.Add(new SqlParameter("@endDate", endDate));

            //门店编码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Trimmed before '%' is appended, so a padded class code still works as a prefix.
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            //供应商经营方式
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            return paras;
        }
    }
}
