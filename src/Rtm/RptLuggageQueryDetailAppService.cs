/*
 * Produces a detail report over t_rm_tend_luggage_info joined to item, class, brand, branch,
 * operator, salesperson and barcode-stock data. GetSqlString builds the select list, which changes
 * with the login branch and a system setting. It then adds a WHERE part combining optional user
 * filters with branch, class and brand permission clauses. GetParams must supply a parameter for
 * each filter, using the identical present-and-non-blank test. GrantByBranch is overridden to
 * decide which branches an operator may see, from operator grants, system settings and whether the
 * login branch is a header branch.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptLuggageQueryDetailAppService : BaseReportAppService<RptLuggageQueryDetailDTO>
    {
        #region sql
        /// <summary>
        /// This settings service is read only for nlimit_get_luggege in GrantByBranch; the other
        /// setting reads in this class go through _sysSetSrv.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// sql
        /// </summary>
        /// <param name="conditions">查询参数</param>
        /// <param name="currentOperId">登陆操作员</param>
        /// <param name="currentBranchNo">登陆门店</param>
        /// <param name="currentBranchTradeType">登陆门店交易类型</param>
        /// <param name="isAreaLogin">是否区域登陆</param>
        /// <param name="currentAreaNo">登陆区域</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The statement is built in three pieces: fixed columns, then columns that depend on
            // login and settings, then the date columns with FROM and WHERE. This is why every
            // piece before the last ends with a trailing comma.
            StringBuilder sbSql = new StringBuilder();
            // limit_qty is signed by sell_way: 'B' rows are negated and every other value stays
            // positive. SUM(limit_qty) therefore nets them: 5 under 'A' and 3 under 'B' total 2.
            // The sell_way output column is replaced by a text label, but the WHERE filter still
            // tests the raw table column.
            sbSql.Append(@" SELECT  t_rm_tend_luggage_info.flow_no,   
                             t_rm_tend_luggage_info.branch_no, 
                             t_bd_branch_info.branch_name as branch_name,
                             t_rm_tend_luggage_info.item_no,       
                             (case  t_rm_tend_luggage_info.sell_way  when 'A' then t_rm_tend_luggage_info.limit_qty  when 'B' then -(t_rm_tend_luggage_info.limit_qty) else  t_rm_tend_luggage_info.limit_qty end ) as  limit_qty, 
                             t_rm_tend_luggage_info.oper_id,   
                             t_sys_operator.oper_name as oper_name,
                             t_rm_tend_luggage_info.oper_date, 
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

            #region 条件
            //需及时获取系统参数
            if (currentBranchNo == "0000")
            {
                // Only a login at branch 0000 sees the item price; every other login gets a
                // constant 0.00. The price column exists either way.
                sbSql.Append("t_bd_item_info.price,");
            }
            else
            {
                sbSql.Append("0.00 as price,");
            }
            // item_sn is selected only when is_must_item_sn reads 1; otherwise the column is
            // absent from the result, so consumers must cope with it missing.
            if (_sysSetSrv.GetSystemValByVarId("is_must_item_sn", "0",true) == "1")
            {
                sbSql.Append("t_rm_tend_luggage_info.item_sn,");
            }
            #endregion

            // When a row has a barcode, produce_date and valid_date come from a correlated lookup
            // in t_im_barcode_stock for the same branch and barcode. The item matched is the
            // combination item found through t_bd_item_combsplit with combine_sta '4', or the
            // row's own item_no when none exists. TOP 1 keeps each lookup single-valued. Rows
            // without a barcode use the left-joined stock row instead. varchar(10) with style 121
            // keeps only the yyyy-mm-dd part.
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
                          ");

            // Each filter is added only when its key is present and non-blank after trimming;
            // GetParams repeats the exact test so that every @name used here has a value.
            StringBuilder sb = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_tend_luggage_info.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_tend_luggage_info.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_tend_luggage_info.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_tend_luggage_info.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_tend_luggage_info.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("other2") && !string.IsNullOrEmpty(conditions["other2"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_tend_luggage_info.other2 LIKE @other2");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_tend_luggage_info.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("cust_tel") && !string.IsNullOrEmpty(conditions["cust_tel"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_tend_luggage_info.cust_tel LIKE @cust_tel");
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // This compares the stored code, not the label the SELECT shows, so callers pass
                // the raw code.
                sb.Append(" AND t_rm_tend_luggage_info.sell_way LIKE @sell_way");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_tend_luggage_info.item_barcode LIKE @item_barcode");
            }
            // Branch, class and brand permission clauses follow the user filters; the branch
            // clause comes from the override in this class.
            string sGrantByBranch = GrantByBranch("t_rm_tend_luggage_info", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(sGrantByBranch);
            string sGrantByClass = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(sGrantByClass);
            string sGrantByBrand = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(sGrantByBrand);
            // The filter text fills the {0} after WHERE 1=1; any other brace in the SQL text would
            // make Format throw.
            string sqlString = string.Format(sbSql.ToString(), sb.ToString());

            return sqlString;
        }
        #endregion

        #region sum

        /// <summary>
        /// sum部分sql
        /// </summary>
        /// <returns>返回sum部分sql</returns>
        protected override string GetSumSqlString()
        {
            // This totals the signed limit_qty, so 'B' rows subtract from the sum.
            return "SUM(limit_qty) AS limit_qty";
        }

        /// <summary>
        /// 默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // The name must match an output column; flow_no is in the select list.
            return "flow_no";
        }
        #endregion

        #region Param

        /// <summary>
        /// sql参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameter = new List<SqlParameter>();

            // This uses the same key test as GetSqlString; a begin value that converts to nothing
            // falls back to the year-1900 floor.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) begin = beginDate.Value;
                parameter.Add(new SqlParameter("@beginDate", begin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    DateTime cEnd = endDate.Value;
                    // An end date from today onward, with time supplied, ends at that moment. An
                    // earlier end date ends at 23:59:59 of its own day, so the whole day's
                    // oper_date values qualify.
                    if (DateTime.Compare(cEnd, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end = time.Value;
                    }else
                    {
                        cEnd = endDate.Value;
                        cEnd = cEnd.AddHours(23);
                        cEnd = cEnd.AddMinutes(59);
                        end = cEnd.AddSeconds(59);
                    }
                }
                   
                parameter.Add(new SqlParameter("@endDate", end));
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                // Every text filter here, sell_way included, gets a trailing % so that LIKE
                // becomes a prefix match: flow_no ABC matches ABC001.
                parameter.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameter.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameter.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameter.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameter.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameter.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("other2") && !string.IsNullOrEmpty(conditions["other2"].ToObject<string>().Trim()))
            {
                parameter.Add(new SqlParameter("@other2", conditions["other2"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parameter.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("cust_tel") && !string.IsNullOrEmpty(conditions["cust_tel"].ToObject<string>().Trim()))
            {
                parameter.Add(new SqlParameter("@cust_tel", conditions["cust_tel"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                parameter.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                parameter.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            return parameter;
        }
        #endregion

        #region 仅门店可登陆
        /// <summary>
        /// 门店列控制
        /// </summary>
        /// <param name="tableAlias"></param>
        /// <param name="columnAlias"></param>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GrantByBranch(string tableAlias, string columnAlias, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Returns extra AND clauses that limit rows by branch, or an empty string when no
            // limit applies.
            IOperGrantService operSvr = new OperGrantService();
            bool isSuperOper = operSvr.SuperGrant_flag(currentOperId);
            // The clauses compare left(column,4), the first four characters, so a value of 000123
            // is tested as 0001.
            string column = string.Format("{0}.{1}", tableAlias, columnAlias);
            StringBuilder sb = new StringBuilder();
            string allBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator id 1001, and any operator for whom SuperGrant_flag returns true, skip every
            // restriction and get an empty string.
            if (currentOperId != "1001" && !isSuperOper)
            {
                // When the branch_data_grant setting is 1 and the operator has the data-grant
                // flag, the operator's rows in t_sys_oper_branch_data_grant decide, and the
                // login-branch rules below are skipped. Quotes in the id are doubled before it is
                // spliced in, and isnull turns a NULL branch into an empty string.
                if (_sysSetSrv.GetSystemValByVarId("branch_data_grant", "0", true) == "1" && operSvr.BranchDataGrantFlag(currentOperId))
                {
                    sb.AppendFormat(" AND left(isnull({0},''),4) IN( select branch_no from t_sys_oper_branch_data_grant where oper_id = '" + (currentOperId ?? "").Replace("'", "''") + "')", column);
                }
                else
                {
                    // This covers a login at any branch other than 0000; an empty allBranch yields
                    // AND 1=2, which returns no rows.
                    if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(allBranch))
                        {
                            // For a header branch, allowed rows belong to branches listing
                            // allBranch as branch_header, plus the branch equal to allBranch when
                            // its trade_type is '1'. allBranch is spliced in as written, so its
                            // text must already be valid SQL in that position.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                sb.AppendFormat(" AND left({0},4) IN( select branch_no from t_bd_branch_info where branch_header = " + allBranch + " or (trade_type = '1' and branch_no =" + allBranch + ") )", column);
                            }
                            else
                            {
                                // For other branches, a setting value of 1 drops the tie to
                                // allBranch. It instead excludes branches whose header is not 0000
                                // or whose trade_type is 1; otherwise only the branch equal to
                                // allBranch is kept.
                                string nlimitGetLuggage = sysSetSrv.GetSystemValByVarId("nlimit_get_luggege", "0", true);
                                if (nlimitGetLuggage == "1")
                                {
                                    sb.AppendFormat(" AND left({0},4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )", column);
                                }
                                else
                                {
                                    sb.AppendFormat(" AND left({0},4)=" + allBranch, column);
                                }
                            }
                        }
                        else
                            sb.Append(" AND 1=2");
                    }
                    else if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        // An area login at 0000 keeps rows whose branch is inside the allBranch
                        // list, minus trade_type 1 branches; allBranch goes inside IN(...)
                        // unchanged.
                        if (!string.IsNullOrEmpty(allBranch))
                        {
                            sb.AppendFormat(" AND left({0},4) IN(" + allBranch + ")", column);
                            sb.AppendFormat(" AND left({0},4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )", column);
                        }
                        else
                            sb.Append(" AND 1=2");

                    }
                    else if (currentBranchNo == "0000")
                    {
                        // A plain 0000 login only checks allBranch for emptiness, then excludes
                        // branches with a non-0000 header or trade_type 1.
                        if (!string.IsNullOrEmpty(allBranch))
                        {
                            sb.AppendFormat(" AND left({0},4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )", column);
                        }
                        else
                            sb.Append(" AND 1=2");
                    }
                }

            }
            return sb.ToString();
        }

        #endregion
    }
}
