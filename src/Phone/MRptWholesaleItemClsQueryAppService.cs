/*
 * Reports approved wholesale sales ('SO') net of returns ('RI') from sheet master and detail rows,
 * with optional date, text, customer and branch filters. GetSqlString builds one of two queries
 * chosen by the querytype condition: per-item totals ('rank_sum') or the list of matching sheet
 * numbers ('rank_item'). QueryWsmDetail runs a per-sheet version of the same inner query with an
 * optional list of numbers and returns the rows itself. All three queries share the
 * branch-permission block and the parameters from GetParams. In every detail row, split items are
 * first mapped to their combined item with quantity and price rescaled.
 */
namespace EVMETOR.ESHOP5.Application.Phone
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using System.Text;
    using Core;

    using Domain.Admin.Contract;
    using Domain.Admin.Implement;


    /// <summary>
    /// 批发商品分类汇总查询AppService
    /// </summary>
    public class MRptWholesaleItemClsQueryAppService : BasePhoneReportAppService<MRptWholesaleItemClsQueryDTO>
    {
        /// <summary>
        /// 获取查询语句
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <returns>查询语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sbSql = new StringBuilder();
            // In 'rank_sum' mode each item gets net quantity SUM(sum_number-ret_number) and net
            // amount SUM(sum_amount-ret_amount), because the CASE columns put a sale's figures in
            // sum_* and a return's in ret_*, zeroing the other pair.
            if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_sum")//批发商品查询
            {
                sbSql.Append("SELECT item_subno,item_no,item_name,SUM(sum_number-ret_number) AS item_number,SUM(sum_amount-ret_amount) as item_amount ");
                sbSql.Append("FROM (SELECT Info.item_subno,Detail.item_no,Info.item_name,CASE Mast.trans_no when 'SO' THEN Detail.real_qty else 0 end as sum_number,");
                sbSql.Append("CASE Mast.trans_no when 'SO' THEN Detail.real_qty*Detail.valid_price else 0 end as sum_amount, ");
                sbSql.Append("CASE Mast.trans_no when 'RI' THEN Detail.real_qty else 0 end as ret_number,");
                sbSql.Append("CASE Mast.trans_no when 'RI' THEN Detail.real_qty*Detail.valid_price else 0 end as ret_amount ");
                sbSql.Append("FROM   t_wm_sheet_master Mast with(nolock) inner join ");
                sbSql.Append(" (select  w.come_num,w.cost_price,w.flow_id,w.large_qty,w.memo,w.num1,w.order_qty,w.orgi_price,");
                // When a detail item is a split of a combined item (combine_sta '4'), quantity is
                // divided and price multiplied by item_qty, so the amount is unchanged: 12 units
                // at 2 with item_qty 6 become 2 units at 12, still 24. ISNULL(...,1) leaves other
                // items as they are.
                sbSql.Append("w.real_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty, w.sale_price,");
                sbSql.Append("w.send_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as send_qty,w.sheet_no,w.sub_amt,w.tax,");
                sbSql.Append(" w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,");
                // The detail's item_no is replaced by the combined item's number when such a split
                // exists, so the join to item info and the grouping use the combined item.
                sbSql.Append("  isnull( ( select top 1 t.comb_item_no from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no ");
                sbSql.Append("where t.item_no=w.item_no and i.combine_sta='4'),w.item_no) as item_no from t_wm_sheet_detail_origin w with(nolock) ) Detail ");
                sbSql.Append("on Mast.sheet_no=Detail.sheet_no inner join t_bd_item_info Info with(nolock) ");
                sbSql.Append("on Detail.item_no=Info.item_no ");
                // Only approved sheets of the two counted types enter either query.
                sbSql.Append("where (Mast.trans_no='SO' OR Mast.trans_no='RI') AND Mast.approve_flag='1' ");
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    // The @endDate value compared below is the adjusted DateTime that GetParams
                    // builds, not the raw input.
                    sbSql.Append(" AND Mast.oper_date >= @beginDate ");
                }

                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sbSql.Append(" AND Mast.oper_date <= @endDate ");
                }
                if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
                {
                    sbSql.Append(" AND (Mast.sheet_no like @query  or Info.item_no like @query or Info.item_subno like @query  or Info.item_rem like @query or Info.item_name like @query )");
                }
                if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                {
                    // ISNULL makes a NULL customer on the sheet compare as an empty string.
                    sbSql.Append(" AND isnull(Mast.supcust_no,'') = @supcust_no");
                }
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {//前台传进来的
                    // Exact branch match, but passing 'ALL' makes the second test true and
                    // disables the filter.
                    sbSql.Append(" AND (Mast.branch_no=@branch_no or @branch_no='ALL' ) ");
                }

            }

            else if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_item")
            {
                // In 'rank_item' mode the inner query aliases Mast.sheet_no as item_no, so the
                // outer SELECT returns the distinct sheet numbers that pass the filters once GROUP
                // BY item_no is added.
                sbSql.Append("SELECT  item_no ");
                sbSql.Append(" FROM (SELECT Info.item_subno,Mast.sheet_no as item_no,Info.item_name as item_name, ");
                sbSql.Append("CASE Mast.trans_no when 'SO' THEN Detail.real_qty else 0 end as sum_number,");
                sbSql.Append("CASE Mast.trans_no when 'SO' THEN Detail.real_qty*Detail.valid_price else 0 end as sum_amount,");
                sbSql.Append("CASE Mast.trans_no when 'RI' THEN Detail.real_qty else 0 end as ret_number,");
                sbSql.Append("CASE Mast.trans_no when 'RI' THEN Detail.real_qty*Detail.valid_price else 0 end as ret_amount,");
                sbSql.Append("Detail.valid_price as item_price ");
                sbSql.Append("FROM   t_wm_sheet_master Mast with(nolock) inner join  ");
                sbSql.Append(" (select w.come_num,w.cost_price,w.flow_id,w.large_qty,w.memo,w.num1,w.order_qty,w.orgi_price,");
                sbSql.Append("w.real_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty, w.sale_price,");
                sbSql.Append("w.send_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as send_qty,w.sheet_no,w.sub_amt,w.tax,");
                sbSql.Append(" w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,");
                sbSql.Append("  isnull( ( select top 1 t.comb_item_no from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no ");
                sbSql.Append("where t.item_no=w.item_no and i.combine_sta='4'),w.item_no) as item_no from t_wm_sheet_detail_origin w with(nolock) ) Detail ");
                sbSql.Append("on Mast.sheet_no=Detail.sheet_no inner join t_bd_item_info Info with(nolock) ");
                sbSql.Append("on  Detail.item_no=Info.item_no  ");
                sbSql.Append("where (Mast.trans_no='SO' OR Mast.trans_no='RI') AND Mast.approve_flag='1'  ");

                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sbSql.Append(" AND Mast.oper_date >= @beginDate ");
                }

                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sbSql.Append(" AND Mast.oper_date <= @endDate ");
                }
                if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
                {
                    sbSql.Append(" AND (Mast.sheet_no like @query or Info.item_no like @query or Info.item_subno like @query  or Info.item_rem like @query or Info.item_name like @query )");
                }
                if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                {
                    sbSql.Append(" AND isnull(Mast.supcust_no,'') = @supcust_no");
                }
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {//pos-3.3.4.17.7.6.18
                    sbSql.Append(" AND (Mast.branch_no=@branch_no or @branch_no='ALL' ) ");
                }
            }

            // Permission fragments are appended straight into the inner WHERE, so this block must
            // run after the query text is built and before the subquery is closed.
            var branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator '1001' gets no branch restriction; an empty grant in any other case adds
            // AND 1=2 and yields no rows.
            if (currentOperId != "1001")//若登录ID非管理员，则需考虑权限方面的过滤
            {
                if (currentBranchNo != "0000")
                {
                    //若为非总部登录，则根据电商里定义的特殊功能的纪录表，把特权单位写入权限范围；
                    //如果是非总部登录，可能是门店登录，或是门店特权单位登录
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        //pos-3.3.4.17.8.30.10 当前登陆门店是特殊门店 需要门店和特殊门店都包含的权限 
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A login branch accepted by IsBranchHeader sees sheets from branches
                            // headed by the granted value, or from that value itself when its
                            // trade_type is '1'.
                            sbSql.Append(" AND left(Mast.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") )");
                        }
                        else
                        {

                            // Other branch logins see only sheets whose first four branch
                            // characters equal the granted value.
                            sbSql.Append(" AND left(Mast.branch_no,4)=" + branchNo);
                        }
                    }
                    else
                        sbSql.Append(" AND 1=2");
                }
                else//总部登录，需要再区分：1. 没有区域权限的登录，直接不需要过滤；2. 有区域权限的登录，需要考虑权限范围，把全部的特权单位写入权限范围
                    if (currentBranchNo == "0000" && isAreaLogin)//有区域权限
                    {
                        if (!string.IsNullOrEmpty(branchNo))
                        {
                            //表示有门店授权所以带入门店条件
                            sbSql.Append(" AND left(Mast.branch_no,4) IN(" + branchNo + ")");
                            // Area logins at '0000' keep the granted list minus every trade_type
                            // '1' branch.
                            sbSql.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                        }
                        else
                            sbSql.Append(" AND 1=2");
                    }
                    else
                        if (currentBranchNo == "0000")//非区域权限登录
                        {
                            if (!string.IsNullOrEmpty(branchNo))
                            {
                                // For a '0000' login without area rights, the exclusion is added
                                // only when SuperGrant_flag returns false; when it returns true,
                                // no branch filter applies.
                                var operService = new OperGrantService();

                                var grant_flag = operService.SuperGrant_flag(currentOperId);

                                if (!grant_flag)
                                {
                                    sbSql.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                                }
                            }
                            else
                                sbSql.Append(" AND 1=2");
                        }
            }
            // Closes the derived table T opened by "FROM (" in both query texts; the outer GROUP
            // BY works on its columns.
            sbSql.Append(") T ");
            if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_sum")//批发商品查询
            {
                // Grouping columns match the non-aggregated columns of the 'rank_sum' SELECT.
                sbSql.Append(" GROUP BY\t" +
                             " item_no,item_name,item_subno ");

            }
            else if (conditions.ContainsKey("querytype") && conditions["querytype"].ToObject<string>().Trim() == "rank_item")//批发商品查询
            {
                // Grouping by item_no alone turns the 'rank_item' rows into one row per sheet
                // number.
                sbSql.Append(" GROUP BY\t" +
                             " item_no ");

            }


            var sql = sbSql.ToString();
            return sql;
        }

        /// <summary>
        /// 根据data生成一个字典
        /// </summary>
        /// <param name="data">jobject对象</param>
        /// <returns>条件字典</returns>
        public Dictionary<string, JToken> CreateDic(JObject data)
        {
            // A null object gives an empty dictionary; otherwise each top-level property maps its
            // name to its token, ready for the ToObject calls used by the other methods.
            var dic = new Dictionary<string, JToken>();
            if (data == null) return dic;
            foreach (JProperty jp in data.Properties())
            {
                dic.Add(jp.Name, jp.Value);
            }
            return dic;
        }
        /// <summary>
        /// 根据条件查询
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        public List<MRptWholesaleItemClsQueryDTO> QueryWsmDetail(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            // Runs the 'rank_item' inner query but returns, per sheet number, name, price and
            // article number, the net quantity and net amount; rows of the same sheet with
            // different prices stay separate.
            var sbSql = new StringBuilder();
            sbSql.Append("SELECT item_subno, item_no,item_name,SUM(sum_number-ret_number) AS item_number,SUM(sum_amount-ret_amount) as item_amount ,");
            sbSql.Append("item_price FROM (SELECT Info.item_subno,Mast.sheet_no as item_no,Info.item_name as item_name, ");
            sbSql.Append("CASE Mast.trans_no when 'SO' THEN Detail.real_qty else 0 end as sum_number,");
            sbSql.Append("CASE Mast.trans_no when 'SO' THEN Detail.real_qty*Detail.valid_price else 0 end as sum_amount,");
            sbSql.Append("CASE Mast.trans_no when 'RI' THEN Detail.real_qty else 0 end as ret_number,");
            sbSql.Append("CASE Mast.trans_no when 'RI' THEN Detail.real_qty*Detail.valid_price else 0 end as ret_amount,");
            sbSql.Append("Detail.valid_price as item_price ");
            sbSql.Append("FROM   t_wm_sheet_master Mast with(nolock) inner join  ");
            sbSql.Append(" (select w.come_num,w.cost_price,w.flow_id,w.large_qty,w.memo,w.num1,w.order_qty,w.orgi_price,");
            sbSql.Append("w.real_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as real_qty, w.sale_price,");
            sbSql.Append("w.send_qty/ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as send_qty,w.sheet_no,w.sub_amt,w.tax,");
            sbSql.Append(" w.valid_price*ISNULL(( select top 1 t.item_qty from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no where t.item_no=w.item_no and i.combine_sta='4'),1) as valid_price,");
            sbSql.Append("  isnull( ( select top 1 t.comb_item_no from t_bd_item_combsplit t with(nolock) left join t_bd_item_info i with(nolock) on t.comb_item_no = i.item_no ");
            sbSql.Append("where t.item_no=w.item_no and i.combine_sta='4'),w.item_no) as item_no from t_wm_sheet_detail_origin w with(nolock) ) Detail ");
            sbSql.Append("on Mast.sheet_no=Detail.sheet_no inner join t_bd_item_info Info with(nolock) ");
            sbSql.Append("on  Detail.item_no=Info.item_no  ");
            sbSql.Append("where (Mast.trans_no='SO' OR Mast.trans_no='RI') AND Mast.approve_flag='1'  ");

            // These filters repeat GetSqlString's, so GetParams supplies their parameters
            // unchanged.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND Mast.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND Mast.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND (Mast.sheet_no like @query or Info.item_no like @query or Info.item_subno like @query  or Info.item_rem like @query or Info.item_name like @query )");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbSql.Append(" AND isnull(Mast.supcust_no,'') = @supcust_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {//pos-3.3.4.17.7.6.18
                sbSql.Append(" AND (Mast.branch_no=@branch_no or @branch_no='ALL' ) ");
            }

            // Same permission block as GetSqlString, applied to the inner WHERE before the
            // subquery closes.
            var branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            if (currentOperId != "1001")//若登录ID非管理员，则需考虑权限方面的过滤
            {
                if (currentBranchNo != "0000")
                {
                    //若为非总部登录，则根据电商里定义的特殊功能的纪录表，把特权单位写入权限范围；
                    //如果是非总部登录，可能是门店登录，或是门店特权单位登录
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        //pos-3.3.4.17.8.30.10 当前登陆门店是特殊门店 需要门店和特殊门店都包含的权限 
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbSql.Append(" AND left(Mast.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") )");
                        }
                        else
                        {

                            sbSql.Append(" AND left(Mast.branch_no,4)=" + branchNo);
                        }
                    }
                    else
                        sbSql.Append(" AND 1=2");
                }
                else//总部登录，需要再区分：1. 没有区域权限的登录，直接不需要过滤；2. 有区域权限的登录，需要考虑权限范围，把全部的特权单位写入权限范围
                    if (currentBranchNo == "0000" && isAreaLogin)//有区域权限
                    {
                        if (!string.IsNullOrEmpty(branchNo))
                        {
                            //表示有门店授权所以带入门店条件
                            sbSql.Append(" AND left(Mast.branch_no,4) IN(" + branchNo + ")");
                            sbSql.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                        }
                        else
                            sbSql.Append(" AND 1=2");
                    }
                    else
                        if (currentBranchNo == "0000")//非区域权限登录
                        {
                            if (!string.IsNullOrEmpty(branchNo))
                            {
                                var operService = new OperGrantService();

                                var grant_flag = operService.SuperGrant_flag(currentOperId);

                                if (!grant_flag)
                                {
                                    sbSql.Append(" AND left(Mast.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                                }
                            }
                            else
                                sbSql.Append(" AND 1=2");
                        }
            }
            sbSql.Append(") T ");
            var itemParams = new List<SqlParameter>();
            // "itemnos" is a comma list; each piece is trimmed of spaces and single quotes and
            // bound as its own parameter: "a,'b'" gives @itemno0='a', @itemno1='b' and "item_no in
            // (@itemno0,@itemno1)".
            if (conditions.ContainsKey("itemnos") && conditions["itemnos"].ToObject<string>().Trim() != "")//批发商品查询
            {
                string itemno = conditions["itemnos"].ToObject<string>();
                var itemNames = new List<string>();
                foreach (var part in itemno.Split(','))
                {
                    // The name is taken from the list count before Add, so it runs 0, 1, 2 and
                    // never collides with the names GetParams uses.
                    var name = "@itemno" + itemParams.Count;
                    itemParams.Add(new SqlParameter(name, part.Trim().Trim('\'')));
                    itemNames.Add(name);
                }
                // The WHERE goes on T, where item_no holds sheet numbers, so the list filters by
                // sheet.
                sbSql.Append(" where  item_no in (" + string.Join(",", itemNames) + ")");

            }
            sbSql.Append(" GROUP BY\t" +
                         " item_no,item_name,item_price,item_subno ");
            // GetParams covers every placeholder added by the condition checks above; the itemno
            // parameters are appended after them.
            var parameters = GetParams(conditions);
            parameters.AddRange(itemParams);

            // The query is run through Repository.Database.SqlQuery and the results are turned
            // into a list by ToList before returning.
            var queryFromSql = Repository.Database.SqlQuery<MRptWholesaleItemClsQueryDTO>(sbSql.ToString(), parameters.ToArray());
            var qd = queryFromSql.ToList<MRptWholesaleItemClsQueryDTO>();
            return qd;
        }



        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <returns>参数</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            var parameters = new List<SqlParameter>();
            // The start date is bound as the trimmed string and compared with oper_date in SQL.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The end date is rebuilt as a DateTime: value starts at a far-future fallback and
                // is kept only if the conversion gives null.
                DateTime? now = DateTime.Now;
                DateTime? EndTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime value = new DateTime(9999, 1, 1, 0, 0, 0);

                if (EndTime != null)
                {
                    // An end at or after the current moment is clamped to now.
                    if (DateTime.Compare((DateTime)EndTime, DateTime.Now) >= 0 && now != null)
                    {
                        value = (DateTime)now;
                    }
                    else
                    {
                        // An earlier end that carries a time of day, such as 15:30, is used as
                        // given.
                        if (((DateTime)EndTime).TimeOfDay.Ticks > 0)
                        {
                            value = (DateTime)EndTime;
                        }
                        else
                        {
                            // An earlier end at exactly midnight is moved to 23:59:59 of that day,
                            // so the whole last day is included.
                            value = ((DateTime)EndTime).AddHours(23);
                            value = value.AddMinutes(59);
                            value = value.AddSeconds(59);
                        }
                    }
                }
                parameters.Add(new SqlParameter("@endDate", value) { SqlDbType = System.Data.SqlDbType.DateTime });

            }

            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                // The search text becomes "%text%", a substring match against sheet number, item
                // number, article number, item_rem and name.
                parameters.Add(new SqlParameter("@query", "%" + conditions["query"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Bound as given, so 'ALL' reaches the SQL test that switches the branch filter
                // off.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }

            return parameters;
        }
        /// <summary>
        /// 获取默认排序类别
        /// </summary>
        /// <returns>SortBy</returns>
        protected override string GetDefaultSort()
        {
            // Both query types return an item_no column, so it can serve as the default sort.
            return "item_no";
        }

    }
}
