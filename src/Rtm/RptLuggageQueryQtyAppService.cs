/*
 * Builds the SQL and parameters for a report of stored goods that still have an undelivered
 * quantity, by overriding BaseReportAppService members. GetSqlString assembles a grouped SELECT
 * with a {0} slot and fills that slot with a WHERE fragment. The fragment is made from the request
 * conditions, then from the branch, class and brand permission filters. GetParams supplies the @
 * parameters that the fragment names, using the same key and non-empty tests so that each
 * placeholder gets a value. GrantByBranch chooses the branch restriction from the operator, the
 * operator's branch and system settings. GetSumSqlString and GetDefaultSort give the totals
 * expression and the sort column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 寄存货品查询应用服务
    /// </summary>
    public class RptLuggageQueryQtyAppService : BaseReportAppService<RptLuggageQueryQtyDTO>
    {
        /// <summary>
        /// This instance is only read by GrantByBranch for the nlimit_get_luggege setting. The
        /// other setting lookups go through _sysSetSrv.
        /// </summary>
        ISysSettingService sysSetSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
        /// <summary>
        /// 重写获取完整Sql查询脚本
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <param name="currentBranchNo">当前机构号</param>
        /// <param name="currentBranchTradeType">当前机构经营类型</param>
        /// <returns>完整Sql查询脚本</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {         
            // sbSql is later used as a string.Format pattern whose {0} receives the WHERE
            // fragment. Any literal brace added to this SQL must be doubled, or the format call
            // throws.
            StringBuilder sbSql = new StringBuilder();
            // limit_qty here is the remaining quantity, summed limit_qty minus summed real_qty,
            // with a null real_qty sum read as 0. For example, 5 stored and nothing taken gives 5.
            // last_pick_date is the newest oper_date of rows whose other2 equals this flow_no for
            // the same item, and it falls back to this row's own oper_date.
            sbSql.Append(@" 
					SELECT  
					t_rm_tend_luggage_info.flow_no,   
                         t_rm_tend_luggage_info.branch_no, 
                         t_bd_branch_info.branch_name as branch_name,
                         t_rm_tend_luggage_info.item_no,       
                         (sum(limit_qty) - isnull(sum(real_qty), 0) ) as limit_qty,   
                         --(case  t_rm_tend_luggage_info.sell_way  when 'A' then (sum(limit_qty) - isnull(sum(real_qty), 0) )  when 'B' then -(sum(limit_qty) - isnull(sum(real_qty), 0) ) else  (sum(limit_qty) - isnull(sum(real_qty), 0) ) end ) as  limit_qty,     
                         t_rm_tend_luggage_info.oper_id,   
                         t_sys_operator.oper_name as oper_name,
                         t_rm_tend_luggage_info.oper_date, 
                         isnull((SELECT TOP 1 ISNULL(oper_date,t_rm_tend_luggage_info.oper_date) 
                         FROM t_rm_tend_luggage_info b 
                         WHERE b.other2=t_rm_tend_luggage_info.flow_no AND b.item_no=t_rm_tend_luggage_info.item_no
                         ORDER BY b.oper_date desc ),t_rm_tend_luggage_info.oper_date) last_pick_date,

                         t_rm_tend_luggage_info.card_no,   
                         t_rm_tend_luggage_info.cust_name,   
                         t_rm_tend_luggage_info.cust_tel,   
                         t_rm_tend_luggage_info.memo,
                         t_rm_tend_luggage_info.other2,
                         (case  t_rm_tend_luggage_info.sell_way  when 'A' then '寄存'  when 'B' then '提货' else  '完结' end ) as  sell_way, 
                         t_bd_item_info.item_name,  
                         t_bd_item_info.item_subno, 
                         t_bd_item_info.item_clsno,
                         t_bd_item_cls.item_clsname  as item_clsname,
                         t_bd_item_info.item_brand,
                         t_bd_item_brand.item_brandname  as item_brandname,
                         t_bd_item_info.unit_no,
                         t_rm_tend_luggage_info.sale_man,
                         t_rm_saleman.sale_name,
                         t_rm_tend_luggage_info.item_barcode,
						");
            // Reading the same setting again when the GROUP BY is built keeps item_sn in both
            // lists or in neither. A selected column missing from GROUP BY would make the query
            // invalid.
            if (_sysSetSrv.GetSystemValByVarId("is_must_item_sn", "0", true) == "1")
            {
                sbSql.Append("t_rm_tend_luggage_info.item_sn,");
            }
            // When item_barcode is non-empty, each date comes from a barcode stock row at the same
            // branch and barcode. That row's item is the combination item (combine_sta '4') linked
            // through t_bd_item_combsplit, or the item itself if there is none. Otherwise the date
            // comes from the joined stock row. Style 121 cut to varchar(10) leaves only the
            // yyyy-mm-dd part.
            sbSql.Append(@"
                         case when isnull(t_rm_tend_luggage_info.item_barcode,'')<>'' 
						 then 
						 convert(varchar(10),
						 (
						    select top 1 produce_date from t_im_barcode_stock m
							where  t_rm_tend_luggage_info.branch_no=m.branch_no
							and m.item_barcode = t_rm_tend_luggage_info.item_barcode
							and 
							m.item_no = 
						    isnull(
						       (select top 1 c.comb_item_no
								from t_bd_item_combsplit c inner join t_bd_item_info b 
								on c.comb_item_no = b.item_no and b.combine_sta = '4'
								where c.item_no = t_rm_tend_luggage_info.item_no
							    ),t_rm_tend_luggage_info.item_no)
					       ),121)
							
                         else
						   convert(varchar(10),t_im_barcode_stock.produce_date,121)
						 end as produce_date,
						 
						 
						 case when isnull(t_rm_tend_luggage_info.item_barcode,'')<>'' 
						 then 

						  convert(varchar(10),
						 (
						    select top 1 valid_date from t_im_barcode_stock m
							where  t_rm_tend_luggage_info.branch_no=m.branch_no
							and m.item_barcode = t_rm_tend_luggage_info.item_barcode
							and 
							m.item_no = 
						    isnull(
						       (select top 1 c.comb_item_no
								from t_bd_item_combsplit c inner join t_bd_item_info b 
								on c.comb_item_no = b.item_no and b.combine_sta = '4'
								where c.item_no = t_rm_tend_luggage_info.item_no
							    ),t_rm_tend_luggage_info.item_no)
					       ),121)

                         else
						   convert(varchar(10),t_im_barcode_stock.valid_date,121)
						 end as valid_date

            FROM t_rm_tend_luggage_info  
            left join t_bd_item_info  on (t_rm_tend_luggage_info.item_no = t_bd_item_info.item_no)
            left join t_rm_saleman on t_rm_tend_luggage_info.sale_man = t_rm_saleman.sale_id
            left join t_im_barcode_stock on t_rm_tend_luggage_info.item_no=t_im_barcode_stock.item_no and t_rm_tend_luggage_info.branch_no=t_im_barcode_stock.branch_no and t_rm_tend_luggage_info.item_barcode=t_im_barcode_stock.item_barcode
            LEFT JOIN t_bd_branch_info ON t_rm_tend_luggage_info.branch_no = t_bd_branch_info.branch_no
            LEFT JOIN t_sys_operator ON t_rm_tend_luggage_info.oper_id = t_sys_operator.oper_id
            LEFT JOIN t_bd_item_cls ON t_bd_item_info.item_clsno = t_bd_item_cls.item_clsno
            LEFT JOIN t_bd_item_brand ON t_bd_item_info.item_brand = t_bd_item_brand.item_brand
            where 1=1 {0}  
                 group by  t_rm_tend_luggage_info.branch_no,     
						   t_bd_branch_info.branch_name,
                           t_rm_tend_luggage_info.limit_qty,   
                           t_rm_tend_luggage_info.oper_id, 
                           t_sys_operator.oper_name, 
                           t_rm_tend_luggage_info.oper_date, 
                           t_rm_tend_luggage_info.card_no,   
						   t_rm_tend_luggage_info.cust_name,   
                           t_rm_tend_luggage_info.cust_tel,   
                           t_rm_tend_luggage_info.memo,
                           t_rm_tend_luggage_info.other2, 
                           t_rm_tend_luggage_info.sell_way,
                           t_rm_tend_luggage_info.flow_no,
                           t_bd_item_info.item_no,
                           t_bd_item_info.item_name,  
                           t_bd_item_info.item_subno, 
                           t_bd_item_info.item_clsno, 
                           t_bd_item_cls.item_clsname,
                           t_rm_tend_luggage_info.item_no,     
                           t_bd_item_info.item_brand, 
                           t_bd_item_brand.item_brandname,
                           t_bd_item_info.unit_no,
                           t_rm_tend_luggage_info.sale_man,
                           t_rm_saleman.sale_name,
                           t_rm_tend_luggage_info.item_barcode,
                           t_im_barcode_stock.produce_date,
                           t_im_barcode_stock.valid_date     
			");
            // Must mirror the earlier item_sn check so the column list and the GROUP BY stay in
            // step.
            if (_sysSetSrv.GetSystemValByVarId("is_must_item_sn", "0", true) == "1")
            {
                sbSql.Append(",t_rm_tend_luggage_info.item_sn ");
            }
            // HAVING drops groups with nothing left. Stored 5 and taken 5 gives 0 and the group is
            // removed, while stored 5 and taken 2 gives 3 and the group stays.
            sbSql.Append(@"         
            having (sum(limit_qty) - isnull(sum(real_qty), 0) )>0 ");
            // Each clause starts with AND so that it follows the fixed "where 1=1" in the
            // template.
            StringBuilder sbWhere = new StringBuilder();
            // Always applied, so only rows with sell_way 'A' reach the grouping. The CASE in the
            // SELECT therefore yields the label for 'A'.
            sbWhere.Append(" AND t_rm_tend_luggage_info.sell_way ='A' ");
            // Each clause below is added only when its key is present and not blank after
            // trimming. GetParams repeats exactly these tests, so a clause never names a parameter
            // that is not supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The bounds compare the full oper_date. GetParams moves @endDate to the end of
                // the chosen day or to the given time.
                sbWhere.Append(" AND t_rm_tend_luggage_info.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_tend_luggage_info.oper_date <= @endDate ");
            }
            // The LIKE clauses do prefix matching, because GetParams appends % to each value.
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_tend_luggage_info.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_tend_luggage_info.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_tend_luggage_info.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("other2") && !string.IsNullOrEmpty(conditions["other2"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_tend_luggage_info.other2 LIKE @other2");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_tend_luggage_info.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("cust_tel") && !string.IsNullOrEmpty(conditions["cust_tel"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_tend_luggage_info.cust_tel LIKE @cust_tel");
            }
            // This narrows further on top of the fixed sell_way = 'A'. It can only keep rows whose
            // 'A' also matches the given prefix.
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_tend_luggage_info.sell_way LIKE @sell_way");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_tend_luggage_info.item_barcode LIKE @item_barcode");
            }

            // The permission fragments go after the user filters but still inside WHERE. They
            // therefore remove raw rows before the grouping and the HAVING test.
            string grantByBranch = GrantByBranch("t_rm_tend_luggage_info", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(grantByBranch);

            string grantByClass = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(grantByClass);

            string grantByBrand = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(grantByBrand);

            // 返回完整的Sql查询脚本
            string returnString = string.Format(sbSql.ToString(), sbWhere.ToString());
            return returnString;
        }
        #region GetSumSqlString
        /// <summary>
        /// 重写获取用于统计总数的Sql脚本，
        /// 用于界面输入条件后按【统计】按钮获取查询结果
        /// </summary>
        /// <returns>用于统计总数的Sql查询脚本</returns>
        protected override string GetSumSqlString()
        {
            // 返回用于统计的Sql脚本部分
            return @"SUM(limit_qty) AS limit_qty";
        }
        #endregion

        #region GetDefaultSort
        /// <summary>
        /// 重写：如果查询结果集中其中的记录不能唯一标识，
        ///       那么在实现抽象方法 GetSqlString 和 GetSumSqlString 中，
        ///       通常应使用子查询语句作为最外层的Sql的FROM子句的查询依据，
        ///       并且在子查询语句中添加一个用于排序的列以唯一标识每一条记录，
        ///       然后在重写该方法时使用该特殊的列进行排序。
        /// </summary>
        /// <returns>默认的排序列</returns>
        protected override string GetDefaultSort()
        {
            // Sorts by the flow_no alias that GetSqlString selects.
            return "flow_no";
        }
        #endregion

        #region GetParams
        /// <summary>
        /// 获取查询语句的参数数组
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>查询语句的参数数组</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // The keys and tests here must match the clauses in GetSqlString one for one. A clause
            // without its parameter, or a parameter added for an absent clause, breaks the
            // pairing.
            List<SqlParameter> list = new List<SqlParameter>();
            #region 添加查询条件参数
            DateTime? beginDatetime;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value cannot become a date and ToObject returns null, the far-past
                // default below is used, so the lower bound does not filter anything.
                beginDatetime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDatetime.HasValue) beginDate = beginDatetime.Value;
                list.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // beginDatetime is reused here to hold the parsed end date.
                beginDatetime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (beginDatetime.HasValue)
                {
                    // An end date of today or later uses the caller's time, if one is given, as
                    // the exact upper bound. Any other end date at midnight is widened to 23:59:59
                    // of that day, so the whole day is included.
                    if (beginDatetime.Value >= DateTime.Now.Date && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = beginDatetime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                // If the date could not be read, the far-future default set above is used, and the
                // upper bound does not filter anything.
                list.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing %, so "12" becomes "12%" and matches any
                // flow_no that starts with 12.
                list.Add(new SqlParameter("@flow_no", string.Format("{0}%", conditions["flow_no"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", string.Format("{0}%", conditions["branch_no"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@oper_id", string.Format("{0}%", conditions["oper_id"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", string.Format("{0}%", conditions["item_no"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", string.Format("{0}%", conditions["item_clsno"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", string.Format("{0}%", conditions["item_brand"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("other2") && !string.IsNullOrEmpty(conditions["other2"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@other2", string.Format("{0}%", conditions["other2"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@card_no", string.Format("{0}%", conditions["card_no"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("cust_tel") && !string.IsNullOrEmpty(conditions["cust_tel"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@cust_tel", string.Format("{0}%", conditions["cust_tel"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // The prefix here is matched together with the fixed sell_way = 'A' clause.
                list.Add(new SqlParameter("@sell_way", string.Format("{0}%", conditions["sell_way"].ToObject<string>().Trim())));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_barcode", string.Format("{0}%", conditions["item_barcode"].ToObject<string>().Trim())));
            }
            #endregion
            // 返回参数列表数组
            return list;
        }
        #endregion

        #region GrantByBranch
        /// <summary>
        /// 重写根据当前登录操作员所属机构的权限过滤机构列
        /// </summary>
        /// <param name="tableAlias">表别名</param>
        /// <param name="columnAlias">机构编码</param>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员编码</param>
        /// <param name="currentBranchNo">当前机构编码</param>
        /// <param name="currentBranchTradeType">当前机构经营类型编码</param>
        /// <returns>权限控制后的Sql脚本</returns>
        protected override string GrantByBranch(string tableAlias, string columnAlias, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Returns an AND fragment that limits the first four characters of
            // tableAlias.columnAlias to the branches the operator may see. It returns an empty
            // string when no limit applies.
            var operGrantService = new Domain.Admin.Implement.OperGrantService();
            bool SuperGrant = operGrantService.SuperGrant_flag(currentOperId);
            // 指定过滤的列
            string queryColumn = string.Format("{0}.{1}", tableAlias, columnAlias);
            StringBuilder sbGrant = new StringBuilder();
            // branchNo is placed into the SQL text as it is, not as a parameter and not quoted
            // here, so its value must already be valid SQL in each position below.
            string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator 1001 and operators with the super-grant flag skip every branch filter.
            if (currentOperId != "1001" && !SuperGrant)
            {//判断数据机构授权参数是否开启，并且是机构授权的操作员
                // Explicit per-operator branch grants take priority over the branch-based rules
                // below. This applies only when the branch_data_grant setting is "1" and the
                // operator carries the grant flag.
                if (_sysSetSrv.GetSystemValByVarId("branch_data_grant", "0", true) == "1" && operGrantService.BranchDataGrantFlag(currentOperId))
                {
                    // Quotes in the operator id are doubled so the id stays inside the SQL
                    // literal. isnull turns a null column into '', which matches no granted
                    // branch.
                    sbGrant.AppendFormat(@" AND left(isnull({0},'')" + 
                                                ",4) IN( select branch_no from t_sys_oper_branch_data_grant where oper_id = '" + (currentOperId ?? string.Empty).Replace("'", "''") + "')", queryColumn);
                }
                else
                {
                    // An empty branchNo in any of the branches below produces " AND 1=2", which
                    // returns no rows.
                    if (currentBranchNo != "0000" )
                    {
                        if (!string.IsNullOrEmpty(branchNo))
                        {
                            // A header branch sees the branches whose branch_header equals
                            // branchNo, plus branchNo itself when its trade_type is '1'.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                sbGrant.AppendFormat(@" AND left({0},4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" +
                                    branchNo + ") )", queryColumn);
                            }
                            else
                            {
                                // Read through the sysSetSrv field declared on this class.
                                string nlimit_get_luggege = sysSetSrv.GetSystemValByVarId("nlimit_get_luggege", "0", true);
                                if (nlimit_get_luggege == "1")
                                {
                                    // With the setting at "1", a non-header branch is limited to
                                    // branches that have branch_header '0000' and a trade_type
                                    // other than '1', instead of only its own branch.
                                    sbGrant.AppendFormat(@" AND left({0},4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )", queryColumn);

                                }
                                else
                                {
                                    // Exact match, so a column value whose first four characters
                                    // are "1234" passes only when branchNo is 1234.
                                    sbGrant.AppendFormat(@" AND left({0},4)=" + branchNo, queryColumn);
                                }
                            }

                        }
                        else
                            sbGrant.Append(" AND 1=2");
                    }
                    else if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        // In an area login from branch 0000, the allowed branches are branchNo,
                        // and trade_type '1' branches are removed from that set.
                        if (!string.IsNullOrEmpty(branchNo))
                        {
                            sbGrant.AppendFormat(@" AND left({0},4) IN(" +branchNo + ")", queryColumn);//查看区域公司
                            sbGrant.AppendFormat(@" AND left({0},4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )", queryColumn);
                        }
                        else
                            sbGrant.Append(" AND 1=2");
                    }
                    else if (currentBranchNo == "0000")
                    {
                        // Without an area login, branch 0000 sees only the branches that have
                        // branch_header '0000' and a trade_type other than '1'.
                        if (!string.IsNullOrEmpty(branchNo))
                        {
                            sbGrant.AppendFormat(@" AND left({0},4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )", queryColumn);
                        }
                        else
                            sbGrant.Append(" AND 1=2");
                    }
                }
            }

            // The result is empty when the operator bypass applies, or when none of the branch
            // cases added a clause.
            return sbGrant.ToString();
        }
        #endregion
    }
}
