/*
 * Builds the grid column definitions for a goods-distribution detail grid and appends them to a
 * caller-supplied list, using the operator's stock rights from OperGrantService to decide which
 * stock columns appear. The first overload adds one overall stock column, and only when the
 * operator has the own-store stock right. The conditions overload turns request conditions into
 * SQL parameters through GetParams, then runs either the pr_create_divisionofgoods procedure or,
 * in force mode, a branch cross-join query. From the result it emits one distribution-branch stock
 * column, plus stock, requested and delivery quantity columns for each distinct target branch. The
 * DataTable overload derives columns from an already loaded table's column names, titles them from
 * the branch list and drops stock columns the operator may not see; none of the methods clear
 * cols, so columns accumulate across calls on the same list.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Validation;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    ///  商品分货-本页面表格配色器具，主要根据相对 权限  设定 本门店库存 其他门店库存 列的 显示状态
    /// </summary>
    public class DivisionOfGoodsDetailTextAlignByBranchGridColumnCtrl : IGridColumnCtrl
    {
        #region 常规/自定义方法   
        /// <summary>
        ///  筛选不具有权限的 列 呢
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            #region 库存数量-根据权限设定-本门店库存
            // Fixed column for field dy_stock_qty at orderIndex 5; it is built unconditionally but
            // only reaches cols when the operator holds the stock right, so without that right the
            // grid lacks the column rather than showing it hidden.
            t_sys_grid_column_setting sys_exectue_pickListDetail_text_column = new t_sys_grid_column_setting()
            {
                flag = "DivisionOfGoodsDetailTextAlignByBranch",
                field = "dy_stock_qty",
                title = "库存数量",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };
            OperGrantService operGrantService_Auth = new OperGrantService();
            var result = operGrantService_Auth.HasStockRight(operId);
            if (result)
            {
                cols.Add(sys_exectue_pickListDetail_text_column);
            }
            #endregion
        }
        /// <summary>
        ///  筛选不具有权限的 列 呢
        /// </summary>
        public void DealColumnsWithOperRights(string operId, Dictionary<string, JToken> conditions, List<t_sys_grid_column_setting> cols)
        {
            // Both rights are read once up front and only decide the hidden flag of the stock
            // columns below; unlike the DataTable overload, columns are always added here, just
            // hidden when the right is missing.
            OperGrantService operGrantService_Auth = new OperGrantService();
            //判断本门店权限
            var isBranchStockResult = operGrantService_Auth.HasStockRight(operId);
            //判断其他门店库存权限
            var isOtherBranchStockResult = operGrantService_Auth.HasOtherStockRight(operId);

            // The default query runs the procedure with the ten parameters GetParams builds, named
            // as its placeholders; GetParams gets null for time here, so an end date is always
            // widened to the last second of that day.
            var spName = GetSPSqlString();
            var list = GetParams(conditions, null, operId);
            //构造 SP请求语句
            string sp = string.Format("{0}; ", spName);
            // Only the force branch uses this value, and it resets it to empty there before
            // filling it with parameter names.
            var split_d_Branch = ",";
            var repository = new EvmetorRepository();
            // Read-uncommitted isolation lets the read go ahead without waiting on other sessions'
            // write locks, at the cost of possibly seeing uncommitted rows; the transaction wraps
            // only this one query.
            var transaction = repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            //定义返回值
            try
            {
                // Requires conditions to contain isForce; a missing key throws inside the try and
                // so goes through the rollback path.
                if (Convert.ToBoolean(conditions["isForce"]))
                {
                    // Each pipe-separated branch becomes its own parameter so the IN list stays
                    // parameterised: "01|02" yields @force_branch_no0 and @force_branch_no1, and
                    // split_d_Branch becomes "@force_branch_no0,@force_branch_no1" once the
                    // trailing comma is trimmed.
                    string[] branchList = (conditions["branch_no"] ?? "").ToString().Split('|');
                    split_d_Branch = "";
                    var branchIndex = 0;
                    foreach (var branch in branchList)
                    {
                        var branchParamName = "@force_branch_no" + branchIndex++;
                        list.Add(new SqlParameter(branchParamName, branch));
                        split_d_Branch += branchParamName + ",";
                    }
                    split_d_Branch = split_d_Branch.TrimEnd(',');
                    list.Add(new SqlParameter("@force_d_branch_no", (conditions["d_branch_no"] ?? "").ToString()));
                    // The two derived tables are joined with no condition, giving one row per pair
                    // of the single distribution branch a and each listed branch b other than it;
                    // a distribution branch that is also in the list is excluded, and if nothing
                    // matches no rows come back.
                    sp = "select * from (select branch_no as d_branch_no,branch_name as d_branch_name from t_bd_branch_info where branch_no=@force_d_branch_no) a,(" +
                        "select branch_no,branch_name from t_bd_branch_info where branch_no in(" + split_d_Branch + ") and branch_no<>@force_d_branch_no) b";
                }
                // SqlQuery is deferred; the ToList below runs it inside the transaction, which is
                // why Commit comes after materialisation rather than straight after this call.
                var result = repository.Database.SqlQuery<DivisionOfGoodsDetailOrderDTO>(sp, list.ToArray());

                List<DivisionOfGoodsDetailOrderDTO> dic = result.ToList();
                transaction.Commit();
                // With no rows, no columns at all are added, whatever the operator's rights.
                if (dic.Any())
                {
                    #region 配送门店-本页面表格配色器具，主要根据相对 权限  设定 库存 列的 显示状态
                    // The first row supplies the distribution branch, and in force mode every row
                    // carries the same one: d_branch_no "0001" named "Main" gives field
                    // "0001-stock_qty" and title "Main库存".
                    string fieldStr = dic.FirstOrDefault().d_branch_no + "-stock_qty";
                    string titleStr = dic.FirstOrDefault().d_branch_name + "库存";
                    t_sys_grid_column_setting sys_exectue_pickListDetail_text_column = new t_sys_grid_column_setting()
                    {
                        flag = "DivisionOfGoodsDetailTextAlignByBranch",
                        field = fieldStr,
                        title = titleStr,
                        width = 150,
                        align = "right",
                        halign = "center",
                        formatter = "qty",
                        editor = "",
                        sortable = "1",
                        hidden = isBranchStockResult ? "0" : "1",
                        checkbox = "0",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 5,
                        operId = ""
                    };
                    cols.Add(sys_exectue_pickListDetail_text_column);
                    #endregion
                    // Distinct on the anonymous type compares branch_no and branch_name by value,
                    // so each target branch appears once however many rows it has; ordering is by
                    // branch_no as a string, so "10" sorts before "9".
                    var distbranch = dic.Select(x => new { x.branch_no, x.branch_name }).Distinct().Select(g => new { g.branch_no, g.branch_name }).ToList().OrderBy(t => t.branch_no);
                    foreach (var itembranch in distbranch)
                    {
                        #region 各个门店
                        #region 库存数量-根据权限设定-其他门店库存

                        // Per-branch field names are branch_no plus a suffix; the DataTable
                        // overload parses these same suffixes back into titles and rights checks,
                        // so both methods must keep the same suffixes.
                        var stock_Fieldstr = itembranch.branch_no + "-dy_stock_qty";
                        var stock_Titlestr = itembranch.branch_name + "库存数量";

                        // Other-branch stock columns are hidden, not removed, when the operator
                        // lacks the other-store stock right.
                        t_sys_grid_column_setting sys_exectue_pickListDetail_stock_column = new t_sys_grid_column_setting()
                        {
                            flag = "DivisionOfGoodsDetailTextAlignByBranch",
                            field = stock_Fieldstr,
                            title = stock_Titlestr,
                            width = 150,
                            align = "right",
                            halign = "center",
                            formatter = "qty",
                            editor = "",
                            sortable = "1",
                            hidden = isOtherBranchStockResult ? "0" : "1",
                            checkbox = "0",
                            isPrint = "1",
                            styler = "",
                            orderIndex = 5,
                            operId = ""
                        };
                        cols.Add(sys_exectue_pickListDetail_stock_column);
                        #endregion
                        #region 指定门店_要货单数量
                        // The requested quantity column is always visible; it has no rights check.
                        var dy_value_Fieldstr = itembranch.branch_no + "-dy_qty";
                        var dy_value_Titlestr = itembranch.branch_name + "要货数量";
                        t_sys_grid_column_setting sys_exectue_pickListDetail_dy_value_column = new t_sys_grid_column_setting()
                        {
                            flag = "DivisionOfGoodsDetailTextAlignByBranch",
                            field = dy_value_Fieldstr,
                            title = dy_value_Titlestr,
                            width = 150,
                            align = "right",
                            halign = "center",
                            formatter = "qty",
                            editor = "",
                            sortable = "1",
                            hidden = "0",
                            checkbox = "0",
                            isPrint = "1",
                            styler = "",
                            orderIndex = 5,
                            operId = ""
                        };
                        cols.Add(sys_exectue_pickListDetail_dy_value_column);
                        #endregion
                        #region 指定门店_配送数量
                        var bt_Fieldstr = itembranch.branch_no + "-bt_qty";
                        var bt_Titlestr = itembranch.branch_name + "配送数量";

                        // Of the columns built in this method, only the delivery quantity column
                        // carries an editor value, edBtQtyNumber.
                        t_sys_grid_column_setting sys_exectue_pickListDetail_bt_column = new t_sys_grid_column_setting()
                        {
                            flag = "DivisionOfGoodsDetailTextAlignByBranch",
                            field = bt_Fieldstr,
                            title = bt_Titlestr,
                            width = 150,
                            align = "right",
                            halign = "center",
                            formatter = "qty",
                            editor = "edBtQtyNumber",
                            sortable = "1",
                            hidden = "0",
                            checkbox = "0",
                            isPrint = "1",
                            styler = "",
                            orderIndex = 5,
                            operId = ""
                        };
                        cols.Add(sys_exectue_pickListDetail_bt_column);
                        #endregion

                        #endregion


                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one raised while the query is materialised, rolls the
                // transaction back before the exception is passed on.
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                // Disposal runs on both paths, after Commit or after Rollback.
                transaction.Dispose();
            }
        }
        /// <summary>
        /// 构造操作SP语句
        /// </summary>
        /// <returns></returns>
        protected string GetSPSqlString()
        {
            //构造 SP请求语句
            var sp = " Exec pr_create_divisionofgoods @d_branch_no,@branch_no,@beginDate,@endDate,@isValid,@item_no,@item_clsno,@isCommit,@isBT,@isCondition  ";

            // Placeholders are bound by name from GetParams' list, so their order here need not
            // match the order in which the list is built.
            return sp;
        }

        /// <summary>
        /// 获取请求参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId)
        {
            //参数数织
            var list = new List<SqlParameter>();
            //查询条件校验设置
            DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
            // Without a usable beginDate or endDate, the range falls back to these wide bounds, so
            // the date filter covers every date.
            DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);

            // A key whose value is blank or whitespace is treated as absent and keeps the default
            // bound.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var sTime = conditions["beginDate"].ToObject<DateTime?>();
                if (sTime.HasValue)
                    beginTime = sTime.Value;
            }
            list.Add(new SqlParameter("@beginDate", beginTime));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var eTime = conditions["endDate"].ToObject<DateTime?>();
                if (eTime.HasValue)
                {
                    var cTime = DateTime.Now;
                    // When the end date is today or later and a time was given, that exact time is
                    // the upper bound; otherwise the date is widened to its last second, so an end
                    // date at midnight becomes 23:59:59 of the same day and that whole day is
                    // included.
                    if (DateTime.Compare(eTime.Value, cTime.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = eTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

            }
            list.Add(new SqlParameter("@endDate", endTime));

            // String conditions are trimmed, and missing or blank ones are sent as empty strings
            // rather than null, so every placeholder always gets a parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            else
            {
                list.Add(new SqlParameter("@branch_no", ""));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim()));
            }
            else
            {
                list.Add(new SqlParameter("@d_branch_no", ""));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()));
            }
            else
            {
                list.Add(new SqlParameter("@item_no", ""));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
            }
            else
            {
                list.Add(new SqlParameter("@item_clsno", ""));
            }

            // isValid is sent as "1" or "0" from the token's boolean value, and as "0" when it is
            // absent or blank.
            if (conditions.ContainsKey("isValid") && !string.IsNullOrEmpty(conditions["isValid"].ToObject<string>().Trim()))
            {
                var valid = "1";
                if (conditions["isValid"].ToObject<bool>())
                    valid = "1";
                else
                    valid = "0";
                list.Add(new SqlParameter("@isValid", valid));
            }
            else
            {
                list.Add(new SqlParameter("@isValid", "0"));
            }

            // Unlike isValid, isCommit passes its trimmed text through unchanged instead of
            // converting it to "1" or "0".
            if (conditions.ContainsKey("isCommit") && !string.IsNullOrEmpty(conditions["isCommit"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@isCommit", conditions["isCommit"].ToObject<string>().Trim()));
            }
            else
            {
                list.Add(new SqlParameter("@isCommit", ""));
            }
            // isBT is fixed at "1" whatever the conditions contain.
            list.Add(new SqlParameter("@isBT", "1"));
            if (conditions.ContainsKey("isCondition") && !string.IsNullOrEmpty(conditions["isCondition"].ToObject<string>().Trim()))
            {
                // isCondition is sent as "1" or "0" from its boolean value, and "0" when absent.
                list.Add(new SqlParameter("@isCondition", conditions["isCondition"].ToObject<bool>() ? "1" : "0"));
            }
            else
            {
                list.Add(new SqlParameter("@isCondition", "0"));
            }
            return list;
        }

        #endregion
        #region 自动生成列    重写方法-设置columns列可见状态
        /// <summary>
        /// 生成列表数据
        /// </summary>
        /// <param name="operId">登录操作员</param>
        /// <param name="dt"></param>
        /// <param name="cols">生成的数据</param>
        public void DealColumnsWithOperRights(string operId, DataTable dt, List<t_sys_grid_column_setting> cols)
        {
            // Unlike the conditions overload, columns here come from whatever columns the loaded
            // table has, and stock columns the operator may not see are left out of cols entirely
            // rather than added hidden.
            OperGrantService operGrantService_Auth = new OperGrantService();
            //判断本门店权限
            var isBranchStockResult = operGrantService_Auth.HasStockRight(operId);
            //判断其他门店库存权限
            var isOtherBranchStockResult = operGrantService_Auth.HasOtherStockRight(operId);

            //门店缓存对象
            DivisionOfGoodsGuideAppService _divisionOfGoodsGuideAppService = new DivisionOfGoodsGuideAppService();
            // The branch list is fetched once and then searched per column to turn the branch_no
            // prefix of a field name into a display name.
            var branchAllList = _divisionOfGoodsGuideAppService.GetBranchList();
            #region  数据结果 按照Code顺序排序
            // An empty table produces no columns, even when it defines columns.
            if (dt.Rows.Count > 0)
            {
                string formatter = "";
                string halign = "left";
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    var isTerminalStockCol = false;
                    var isBranchStockCol = false;
                    // 列名
                    var field = dt.Columns[i].ColumnName;
                    // 标题
                    string title = String.Empty;

                    // Any name containing qty gets the qty formatter and right alignment; other
                    // names get no formatter.
                    if (field.Contains("qty"))
                    {
                        formatter = "qty";
                        halign = "right";
                    }
                    else
                    {
                        formatter = "";
                    }
                    // Titles are set by substring match, and a later match overwrites an earlier
                    // one; a name matching none of the checks gets an empty title.
                    if (field.Contains("item_no"))
                    {
                        title = "货号";
                    }
                    if (field.Contains("item_name"))
                    {
                        title = "商品名称";
                    }
                    // "-stock_qty" and "-dy_stock_qty" never match the same name, since the latter
                    // has dy between the hyphen and stock: "0001-stock_qty" is flagged as terminal
                    // stock, "0001-dy_stock_qty" as branch stock.
                    if (field.Contains("-stock_qty"))
                    {
                        string[] branch_no_Str = field.Split('-');
                        // Split always returns at least one element, so the first part is taken as
                        // the branch_no; when no branch matches, FirstOrDefault gives null and the
                        // title is just the suffix text.
                        if (branch_no_Str.Length > 0)
                        {
                            var branch_name_str = branchAllList.Where(t => t.branch_no == branch_no_Str[0]).Select(t => t.branch_name).FirstOrDefault();
                            title = branch_name_str + "库存数量";
                            isTerminalStockCol = true;
                        }
                    }
                    if (field.Contains("-dy_stock_qty"))
                    {
                        string[] branch_no_Str = field.Split('-');
                        if (branch_no_Str.Length > 0)
                        {
                            var branch_name_str = branchAllList.Where(t => t.branch_no == branch_no_Str[0]).Select(t => t.branch_name).FirstOrDefault();
                            title = branch_name_str + "库存数量";
                            isBranchStockCol = true;
                        }
                    }

                    if (field.Contains("-dy_qty"))
                    {
                        string[] branch_no_Str = field.Split('-');
                        if (branch_no_Str.Length > 0)
                        {
                            var branch_name_str = branchAllList.Where(t => t.branch_no == branch_no_Str[0]).Select(t => t.branch_name).FirstOrDefault();
                            title = branch_name_str + "要货数量";
                        }
                    }
                    if (field.Contains("-bt_qty"))
                    {
                        string[] branch_no_Str = field.Split('-');
                        if (branch_no_Str.Length > 0)
                        {
                            var branch_name_str = branchAllList.Where(t => t.branch_no == branch_no_Str[0]).Select(t => t.branch_name).FirstOrDefault();
                            title = branch_name_str + "配送数量";
                        }
                    }
                    // orderIndex is the column's position in the table, so the grid keeps the
                    // table's column order; width is 100 here against 150 for the generated branch
                    // columns.
                    t_sys_grid_column_setting sys_column = new t_sys_grid_column_setting()
                    {
                        flag = "DivisionOfGoodsDetailTextAlignByBranch",
                        field = field,
                        title = title,
                        width = 100,
                        align = halign,
                        halign = "center",
                        formatter = formatter,
                        editor = "",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "0",
                        isPrint = "1",
                        styler = "",
                        orderIndex = i,
                        operId = ""
                    };
                    // Stock columns need the matching right, as in the conditions overload:
                    // -stock_qty columns need the own-store right and -dy_stock_qty columns the
                    // other-store right; every other column is always added.
                    if (isTerminalStockCol || isBranchStockCol)
                    {
                        if (isTerminalStockCol && isBranchStockResult)
                            cols.Add(sys_column);
                        else if (isBranchStockCol && isOtherBranchStockResult)
                            cols.Add(sys_column);
                    }
                    else
                        cols.Add(sys_column);

                }
            }
            #endregion
        }

        #endregion
    }
}
