/*
 * Builds the SQL for the picking report and, separately, lists sheet numbers that can still be
 * picked. The overrides give BaseReportAppService the query text, its parameters, the summary
 * columns and the default sort; GetSqlString and GetParams must agree on parameter names, since
 * the first emits placeholders such as @sheet_no_0 and the second adds values under the same names
 * by splitting the same '|' lists the same way. The report unions DY, DO and SS/SO sheets that no
 * t_jh_sheet_master voucher_list yet mentions, then joins branch, item, category and storage
 * place. QueryFruitPickingSheetNoList builds its own union by sheet type and approval status, adds
 * branch and area filters and runs it directly through Repository.Database.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 拣货单据查询 应用程序查询层（AppLication Service）
    /// </summary>
    public class RptPickingQueryAppService : BaseReportAppService<RptPickingDTO>
    {
        /// <summary>
        /// 获取查询语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The flag only picks which stock_target join the template uses, so it decides where
            // place_no and place_name come from.
            bool isNoSendToBranchNo = _sysSetSrv.GetSystemValByVarId("send_open_branch", "0", true).Equals("1");//true发货方下一级第一级门店，false 下二级第一级

            // Placeholder {0} receives filters on the inner union y before any join, and {1}
            // receives filters placed after the joins, because only they can see branch and place
            // aliases; the template must be passed to string.Format, since braces are its
            // placeholders.
            string sqlStrTemplate = @"
                             select
	                                a.branch_no,
	                                branch.branch_name,

	                                a.item_no AS item_no,
	                                item.item_subno AS item_subno,
	                                item.item_name AS item_name,
	                                item.item_size AS item_size,

	                                a.real_qty AS real_qty,
                                    a.large_qty AS large_qty,
                                    item.unit_no AS unit_no,
                                    cls.item_clsname AS item_clsname,
                                    cls.item_clsno AS item_clsno,

                                    a.sheet_no AS voucher_no,

                                    place.place_name AS place_name,
                                    place.place_no AS place_no,

                                    a.memo,a.order_memo
                                from
                                (
	                                select * from
	                                (
		                                --要货单
		                                SELECT
				                                --要货仓库
                                                branch_no,
                                                --发货仓库
                                                d_branch_no,

                                                oper_date,
				                                large_qty,
				                                produce_date,
				                                t_pm_sheet_detail.valid_date,
				                                item_barcode,
				                                item_no,
				                                real_qty,
				                                t_pm_sheet_detail.sheet_no,
				                                t_pm_sheet_detail.memo as memo,
                                                t_pm_sheet_master.memo as order_memo

		                                FROM  t_pm_sheet_master
		                                INNER JOIN t_pm_sheet_detail ON t_pm_sheet_master.sheet_no = t_pm_sheet_detail.sheet_no

		                                where t_pm_sheet_master.trans_no='DY'
				                                and not exists(select 1 from t_jh_sheet_master
					                                where voucher_list like '%'+LTRIM(RTRIM(t_pm_sheet_master.sheet_no))+'%')

		                                union all

		                                --直调出库单
		                                SELECT
				                                --要货仓库
                                                d_branch_no as 'branch_no',
				                                --发货仓库
                                                branch_no as 'd_branch_no',

                                                oper_date,
				                                large_qty,
				                                produce_date,
				                                t_im_sheet_detail.valid_date,
				                                item_barcode,
				                                item_no,
				                                real_qty,
				                                t_im_sheet_master.sheet_no,
				                                t_im_sheet_detail.memo as memo,
                                                t_im_sheet_master.memo as order_memo

		                                FROM  t_im_sheet_master
		                                INNER JOIN t_im_sheet_detail ON t_im_sheet_master.sheet_no = t_im_sheet_detail.sheet_no

		                                where t_im_sheet_master.trans_no='DO'
				                                and not exists(select 1 from t_jh_sheet_master
					                                where voucher_list like '%'+LTRIM(RTRIM(t_im_sheet_master.sheet_no))+'%')

		                                union all

		                                -- 批发单、批发销售单
		                                SELECT
				                                branch_no,
                                                branch_no as d_branch_no,

                                                oper_date,
				                                large_qty,
				                                produce_date,
				                                t_wm_sheet_detail.valid_date,
				                                item_barcode,
				                                item_no,
				                                real_qty,
				                                t_wm_sheet_master.sheet_no,
				                                t_wm_sheet_detail.memo as memo,
                                                t_wm_sheet_master.memo as order_memo

		                                FROM  t_wm_sheet_master
		                                INNER JOIN t_wm_sheet_detail ON t_wm_sheet_master.sheet_no = t_wm_sheet_detail.sheet_no

		                                where t_wm_sheet_master.trans_no in('SS','SO')
				                                and not exists(select 1 from t_jh_sheet_master
					                                where voucher_list like '%'+LTRIM(RTRIM(t_wm_sheet_master.sheet_no))+'%')

	                                ) as y
                                    {0}
                                )as a

                                LEFT OUTER JOIN dbo.t_bd_branch_info AS branch ON a.branch_no = branch.branch_no
                                LEFT OUTER JOIN dbo.t_bd_item_info AS item ON a.item_no = item.item_no
                                LEFT OUTER JOIN dbo.t_bd_item_cls AS cls ON item.item_clsno = cls.item_clsno
                                " + (isNoSendToBranchNo ? " LEFT OUTER JOIN dbo.t_im_stock_target AS stock_target ON a.item_no = stock_target.item_no  and a.d_branch_no = stock_target.branch_no" : " LEFT OUTER JOIN dbo.t_im_stock_target AS stock_target ON a.item_no = stock_target.item_no  and (a.d_branch_no+'01') = stock_target.branch_no ") +
                                @"

                                LEFT OUTER JOIN dbo.t_bd_item_place AS place ON stock_target.place_no = place.place_no  {1} 
                                  ";



            //参数处理
            StringBuilder commonWhereCode = new StringBuilder();
            // commonWhereCode fills {0} and tests y columns; limitWhereCode fills {1} and tests
            // joined place and branch columns.
            StringBuilder limitWhereCode = new StringBuilder();

            // A key that is present but blank adds no filter; GetParams uses the same test, so
            // @beginDate is added exactly when this fragment is.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                commonWhereCode.Append(" AND y.oper_date >= @beginDate ");
            };
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                commonWhereCode.Append(" AND y.oper_date <= @endDate ");
            }

            // Builds one placeholder per '|' item: "A|B|C" becomes
            // @sheet_no_0,@sheet_no_1,@sheet_no_2, matching what AddListParams adds for the same
            // key. Empty items such as in "A||B" still get a placeholder, bound to an empty
            // string.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                string sheetNo = conditions["sheet_no"].ToObject<string>().Trim();
                string[] sheetList = sheetNo.Split('|');
                string tmpsheetNo = string.Empty;
                for (int index = 0; index < sheetList.Length; index++)
                {
                    tmpsheetNo = tmpsheetNo + "@sheet_no_" + index + ",";
                }

                // The list is never empty here because Split returns at least one element;
                // len(y.sheet_no)<>0 also drops rows with an empty sheet number.
                if (!string.IsNullOrEmpty(tmpsheetNo))
                    commonWhereCode.Append(" AND y.sheet_no in (" + tmpsheetNo.TrimEnd(',') + ") and len(y.sheet_no)<>0 ");

            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Compares the first four characters of the requesting branch, so any branch whose
                // number starts with the given code matches.
                commonWhereCode.Append(" AND left(y.branch_no,4) = @branch_no ");
            };



            // Place filters go into limitWhereCode because place is joined only outside y.
            if (conditions.ContainsKey("place_no") && !string.IsNullOrEmpty(conditions["place_no"].ToObject<string>().Trim()))
            {
                string place_no = conditions["place_no"].ToObject<string>().Trim();
                string[] placeList = place_no.Split('|');
                string tmpplace_no = string.Empty;
                for (int index = 0; index < placeList.Length; index++)
                {
                    tmpplace_no = tmpplace_no + "@place_no_" + index + ",";
                }

                if (!string.IsNullOrEmpty(tmpplace_no))
                    limitWhereCode.Append(" AND place.place_no in (" + tmpplace_no.TrimEnd(',') + ") ");
            }

            if (conditions.ContainsKey("place_name") && !string.IsNullOrEmpty(conditions["place_name"].ToObject<string>().Trim()))
            {
                string place_name = conditions["place_name"].ToObject<string>().Trim();
                string[] placeList = place_name.Split('|');
                string tmpplace_name = string.Empty;
                for (int index = 0; index < placeList.Length; index++)
                {
                    tmpplace_name = tmpplace_name + "@place_name_" + index + ",";
                }
                if (!string.IsNullOrEmpty(tmpplace_name))
                    limitWhereCode.Append(" AND place.place_name in (" + tmpplace_name.TrimEnd(',') + ") ");
            }


            // branchNoStr is concatenated straight into the IN list, so it must already be a valid
            // SQL list of branch codes.
            string branchNoStr = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator id "1001" skips every branch limit below; all others get exactly one of the
            // three restrictions.
            if (currentOperId != "1001")
            {
                if (isAreaLogin) //游离区域工号
                {
                    // For area logins the allowed list comes from GetGrantBranch, matched on the
                    // four-character branch prefix.
                    limitWhereCode.Append(" AND ( left(branch.branch_no,4) IN(" + branchNoStr + ")) ");
                }
                else
                {
                    // 总部(权限都是看到4位的总部) 总部当30位 非总部当4位
                    if (currentBranchNo == "0000")
                    {
                        // For branch "0000", rows are kept unless their prefix is a branch whose
                        // branch_header is something other than '0000'. Rows whose branch join
                        // found nothing have a null branch_no and fail this test too.
                        limitWhereCode.Append("  and (( left(branch.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')) )");
                    }
                    else
                    {
                        // IsBranchHeader decides between the header scope and the single-branch
                        // scope.
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // A header sees branches listed under it, plus its own number when
                            // that row has trade_type '1'.
                            limitWhereCode.Append(" and ((  left(branch.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo + "' or ( trade_type='1' and branch_no='" + currentBranchNo + "')))  )");
                        }
                        else
                        {
                            // An ordinary branch sees only rows whose four-character prefix equals
                            // its own number.
                            limitWhereCode.Append(" and (( left(branch.branch_no,4) = '" + currentBranchNo + "') ) ");
                        }
                    }
                }
            }

            // WHERE 1=1 lets every fragment start with AND; an empty builder leaves its
            // placeholder blank, so no WHERE is emitted.
            string commonWhere = commonWhereCode.Length > 0 ? string.Format(" WHERE 1=1  {0}", commonWhereCode.ToString()) : "";
            string limitWhere = limitWhereCode.Length > 0 ? string.Format(" WHERE 1=1  {0}", limitWhereCode.ToString()) : "";

            string sql = string.Format(sqlStrTemplate, commonWhere, limitWhere);

            return sql;
        }

        /// <summary>
        /// 获取汇总统计语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Column names match the aliases in GetSqlString's outer select, so these sums apply
            // to the report's own rows.
            return string.Format("SUM(real_qty) AS real_qty,SUM(large_qty) AS large_qty ");
        }

        /// <summary>
        /// sqlMaster默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // voucher_no is the alias of the source sheet number, the only sheet identifier the
            // report selects.
            return "voucher_no";
        }

        /// <summary>
        /// Adds only the parameters whose fragments GetSqlString emitted, under identical names and
        /// conditions.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token converts to null, 1900-01-01 stands in so the lower bound still
                // admits every row.
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime date2 = new DateTime(1900, 1, 1, 0, 0, 0); ;
                if (date.HasValue) date2 = date.Value;
                ps.Add(new SqlParameter("@beginDate", date2));
            };
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                // If the token converts to null, 9999-01-01 is used as an open upper bound.
                DateTime date2 = new DateTime(9999, 1, 1, 0, 0, 0); ;
                if (date.HasValue)
                {
                    DateTime tmp = date.Value;
                    DateTime currenttime = DateTime.Now;
                    //判断日期是不是当天
                    if (DateTime.Compare(tmp, currenttime.Date) >= 0 && time.HasValue)
                    {
                        // When the end day is today or later and a time is supplied, that time
                        // caps the range instead of the end of the day.
                        date2 = time.Value;
                    }
                    else
                    {
                        // A past end date, which arrives at midnight, is widened to 23:59:59 of
                        // that day, so the whole day is included.
                        date2 = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                ps.Add(new SqlParameter("@endDate", date2));
            };
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            };

            // Each call mirrors the placeholder loop for the same key in GetSqlString, so counts
            // and numbering line up.
            AddListParams(ps, conditions, "sheet_no", "@sheet_no_");
            AddListParams(ps, conditions, "place_no", "@place_no_");
            AddListParams(ps, conditions, "place_name", "@place_name_");

            return ps;
        }

        /// <summary>
        /// 按“|”分隔的条件值逐项添加参数
        /// </summary>
        private static void AddListParams(List<SqlParameter> ps, Dictionary<string, JToken> conditions, string key, string prefix)
        {
            // Same presence-and-blank test as GetSqlString; if the two drift apart, the query
            // refers to parameters that were never added or gets extras.
            if (conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim()))
            {
                string[] list = conditions[key].ToObject<string>().Trim().Split('|');
                for (int index = 0; index < list.Length; index++)
                {
                    // Values keep their spacing: only the whole string was trimmed, so "A| B"
                    // binds "A" and " B".
                    ps.Add(new SqlParameter(prefix + index, list[index]));
                }
            }
        }

        /// <summary>
        /// 拣货单查询
        /// </summary>
        /// <param name="data"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<FruitPickingSheetNoDTO> QueryFruitPickingSheetNoList(Dictionary<string, JToken> data, int? pageIndex, int? pageSize, out int total)
        {
            // pageIndex and pageSize are not read here, and the result is the full list.
            total = 1;
            string query = "";
            string sheetType = "";
            String strBranch = "";
            String strArea = "";
            DateTime startDate, endDate;

            // Missing keys fall back to defaults: no text filter, sheet type "ALL", a range from
            // three months ago up to now, and no branch or area filter.
            query = !data.ContainsKey("query") ? "" : data["query"].ToObject<string>();
            sheetType = !data.ContainsKey("sheetType") ? "ALL" : data["sheetType"].ToObject<string>();
            startDate = !data.ContainsKey("startDate") ? DateTime.Now.AddMonths(-3) : data["startDate"].ToObject<DateTime>();
            endDate = !data.ContainsKey("endDate") ? DateTime.Now : data["endDate"].ToObject<DateTime>();
            strBranch = !data.ContainsKey("branches") ? "" : data["branches"].ToObject<string>();
            strArea = !data.ContainsKey("areas") ? "" : data["areas"].ToObject<string>();

            string status = !data.ContainsKey("status") ? "" : data["status"].ToObject<string>();

            // "ALL" in any letter case means no area filter.
            if ("ALL".Equals(strArea.ToUpper()))
            {
                strArea = "";
            }


            string sql = "";
            List<string> tmplist = new List<string>();
            // "ALL" lists only approved sheets of every type, whatever status holds.
            if (sheetType == "ALL")
            {
                // DY requisitions that any t_im_sheet_master row names in voucher_no are left out.
                tmplist.Add(" SELECT sheet_no,branch_no AS branch_no,oper_date as approve_date,confirm_man as approve_man FROM t_pm_sheet_master WHERE trans_no='DY' AND approve_flag='1' and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no  and  not exists (select top 1 * from t_im_sheet_master where t_im_sheet_master.voucher_no= t_pm_sheet_master.sheet_no)  ");
                tmplist.Add(" SELECT sheet_no,branch_no AS branch_no,oper_date as approve_date,confirm_man as approve_man FROM t_im_sheet_master WHERE trans_no='DO' AND approve_flag='1' and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no ");
                tmplist.Add(" SELECT sheet_no,branch_no AS branch_no,oper_date as approve_date,confirm_man as approve_man FROM t_wm_sheet_master WHERE (trans_no='SO' OR trans_no='SS') AND approve_flag='1' and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no ");
            }
            else
            {
                // sheetType is matched by substring, so a value such as "DO|SO" turns on both
                // parts; any type may add nothing if its status branch does not match.
                if (sheetType.IndexOf("DY") != -1)
                {
                    tmplist.Add(" SELECT sheet_no,branch_no AS branch_no,oper_date as approve_date,confirm_man as approve_man FROM t_pm_sheet_master WHERE trans_no='DY' AND approve_flag='1' and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no  and  not exists (select top 1 * from t_im_sheet_master where t_im_sheet_master.voucher_no= t_pm_sheet_master.sheet_no)  ");
                }
                if (sheetType.IndexOf("DO") != -1)
                {

                    // For DO, status "1" lists approved sheets, "0" unapproved ones with a null
                    // approve_date, and "3" both; any other status, including the default empty
                    // string, adds no DO query.
                    if (status == "1")
                    {
                        tmplist.Add(" SELECT sheet_no,branch_no AS branch_no,oper_date as approve_date,confirm_man as approve_man FROM t_im_sheet_master WHERE trans_no='DO' AND approve_flag='1' and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no ");
                    }
                    else if (status == "0")
                    {
                        tmplist.Add(" SELECT sheet_no,branch_no AS branch_no, null as approve_date,confirm_man as approve_man FROM t_im_sheet_master WHERE trans_no='DO'  AND approve_flag='0'   and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no");
                    }
                    else if (status == "3")
                    {
                        tmplist.Add(" SELECT sheet_no,branch_no AS branch_no,case approve_flag when '0' then null else oper_date end as approve_date,confirm_man as approve_man FROM t_im_sheet_master WHERE trans_no='DO'  AND approve_flag in('0','1')   and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no");
                    }
                }
                if (sheetType.IndexOf("SO") != -1)
                {
                    if (status == "1")
                    {
                        // Same status rules as DO; the extra approve_flag=@status test holds
                        // whenever approve_flag='1' and status is "1".
                        tmplist.Add(" SELECT sheet_no,branch_no AS branch_no,oper_date as approve_date,confirm_man as approve_man FROM t_wm_sheet_master WHERE trans_no='SO' AND approve_flag='1' and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no and (approve_flag=@status or @status='')");
                    }
                    else if (status == "0")
                    {
                        tmplist.Add(" SELECT sheet_no,branch_no AS branch_no,null as approve_date,confirm_man as approve_man FROM t_wm_sheet_master WHERE trans_no='SO'  AND approve_flag='0'  and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no ");
                    }
                    else if (status == "3")
                    {
                        tmplist.Add(" SELECT sheet_no,branch_no AS branch_no,case approve_flag when '0' then null else oper_date end as approve_date,confirm_man as approve_man FROM t_wm_sheet_master WHERE trans_no='SO'  AND approve_flag in('0','1')  and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no ");
                    }
                }
                // SS sheets are always limited to approved ones, whatever status holds.
                if (sheetType.IndexOf("SS") != -1) //有 批发销售
                {
                    tmplist.Add(" SELECT sheet_no,branch_no AS branch_no,oper_date as approve_date,confirm_man as approve_man FROM t_wm_sheet_master WHERE trans_no='SS' AND approve_flag='1' and oper_date>@dateStart and oper_date<=@dateEnd and sheet_no like @sheet_no ");
                }
            }


            string strArea_sql = "";
            string strBranch_sql = "";
            StringBuilder branch_left = new StringBuilder();
            StringBuilder area_left = new StringBuilder();
            List<SqlParameter> branchParams = new List<SqlParameter>();

            // If no sheet type was selected, sql stays empty and an empty list is returned
            // without running a query.
            if (tmplist.Count > 0)
            {
                // {1} sits after the joins and receives the area join; {0} sits after the WHERE
                // and receives the branch filter. DISTINCT removes rows repeated by the union or
                // by the area join, and the NOT EXISTS drops sheets already mentioned in a
                // t_jh_sheet_master voucher_list.
                sql = "Set ARITHABORT ON  select distinct m.*,b.branch_name,o.oper_name from (" + String.Join(" union all ", tmplist) + " ) as m  left join t_bd_branch_info as b on b.branch_no=m.branch_no  left join t_sys_operator o on m.approve_man=o.oper_id {1}  where 1=1 and not exists(select 1 from t_jh_sheet_master where voucher_list like '%'+LTRIM(RTRIM(m.sheet_no))+'%') {0}";
                if (!string.IsNullOrEmpty(strBranch))
                {
                    // Each '|' item becomes its own parameter: "0001|0002" binds @branch_0 and
                    // @branch_1, matched against the first four characters of the branch number.
                    List<string> bannchids = strBranch.Split('|').ToList<string>();
                    List<string> branchParamNames = new List<string>();
                    for (int index = 0; index < bannchids.Count; index++)
                    {
                        branchParamNames.Add("@branch_" + index);
                        branchParams.Add(new SqlParameter("@branch_" + index, bannchids[index]));
                    }
                    strBranch_sql = string.Join(",", branchParamNames);
                    if (!string.IsNullOrEmpty(strBranch_sql))
                    {
                        branch_left.AppendLine(" and left(b.branch_no,4) in (" + strBranch_sql + ") ");
                    }
                }
                if (!string.IsNullOrEmpty(strArea))
                {
                    // '|' items are rejoined with commas into @areas; the SQL splits on commas
                    // into values and keeps branches whose branch_clsno starts with one of them.
                    // For "01|0203", a class "0203x" matches "0203".
                    List<string> areaids = strArea.Split('|').ToList<string>();
                    strArea_sql = string.Join(",", areaids);
                    if (!string.IsNullOrEmpty(strArea_sql))
                    {
                        // This is an INNER JOIN on the branch class prefix, so it keeps only
                        // sheets in the given areas and can multiply rows. The "distinct" in the
                        // outer select takes out the duplicates.
                        area_left.AppendLine(" inner join ( select v from (select DISTINCT b.v from (select v=cast('<v>'+replace(@areas,',','</v><v>')+'</v>' as xml)) a outer apply (select v=T.C.value('.','varchar(20)') from a.v.nodes('/v') as T(C)) b) as tt) as cc");
                        area_left.AppendLine(" ON left(b.branch_clsno,len(cc.v))=cc.v");
                    }
                }
            }


            // @sheet_no wraps the query text in %, so it matches anywhere in the sheet number;
            // with no text, '%' matches any non-null number. @dateStart is exclusive and @dateEnd
            // inclusive in every part.
            var allparams = new List<SqlParameter>{
                  new SqlParameter("@sheet_no",string.IsNullOrEmpty(query)?"%":"%"+query.Trim()+"%"),
                  new SqlParameter("@dateStart",  startDate ),
                  new SqlParameter("@dateEnd",  endDate ),
                  new SqlParameter("@areas", strArea_sql ),
                  new SqlParameter("@status", status )

              };
            // Branch parameters are added only when the branch filter was built, so the list
            // matches the placeholders in branch_left.
            allparams.AddRange(branchParams);

            if (tmplist.Count == 0)
            {
                return new List<FruitPickingSheetNoDTO>();
            }

            // Must follow the builders above, since it fills the placeholders with their final
            // text.
            sql = string.Format(sql, branch_left.ToString(), area_left.ToString());

            // Entity Framework maps result columns to FruitPickingSheetNoDTO properties by name,
            // and ToList runs the query.
            DbRawSqlQuery<FruitPickingSheetNoDTO> dbrawsqlquery = Repository.Database.SqlQuery<FruitPickingSheetNoDTO>(sql, allparams.ToArray());

            return dbrawsqlquery.ToList();
        }
    }
}
