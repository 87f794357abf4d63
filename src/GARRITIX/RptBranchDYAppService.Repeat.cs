/*
 * Supplies the pieces of the branch order report that sit around its pivoted query. GetParams
 * turns the filter dictionary into SqlParameter values. GetGridColumnsDynamic builds grid columns
 * for each branch that QueryBranch returns, and GetDynamicSumSqlString builds the SUM list for the
 * totals row. Grid fields and summed aliases both follow the dynamic{id} and dynamic_box{id}
 * pattern, so they match the pivot columns only while every call gets the same branch list for the
 * same login and branch class. GetParams must declare a parameter exactly when the query text
 * refers to it, so its key checks mirror the filter checks in GetSqlString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using AutoMapper;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;


namespace EVMETOR.ESHOP5.Application.GARRITIX
{

    public class RptBranchDYAppService : BaseReportAppService<BaseReportDTO>
    {
        /// <summary>
        /// Returns null, so no separate summary query is supplied; the totals row for the branch
        /// columns is described by GetDynamicSumSqlString.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return null;
        }

        /// <summary>
        /// item_no is one of the columns the outer query groups and selects, so it is always there
        /// to sort on.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> res = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {

                // When the conversion yields no value, the fixed early floor below is bound
                // instead, so the begin filter still has its parameter.
                DateTime? fmBDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime realBDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (fmBDate.HasValue) realBDate = fmBDate.Value;
                res.Add(new SqlParameter("@beginDate", realBDate));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? fmEDate = conditions["endDate"].ToObject<DateTime?>();
                // A far-future ceiling is bound when the end date converts to no value, which
                // leaves the range open at the top.
                DateTime realEDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (fmEDate.HasValue)
                {
                    realEDate = fmEDate.Value;
                }
                res.Add(new SqlParameter("@endDate", realEDate));
            }
            // Text filters are trimmed and given a trailing % for prefix LIKE matching. An entry
            // of " 01 " binds "01%", which matches 01, 0102 and 01A but not 101.
            if (conditions.ContainsKey("branch_no_to") && !String.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@branch_no_to", conditions["branch_no_to"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !String.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // GetSqlString matches this against sup.supcust_no, which is the supplier resolved
            // from the branch mapping or from the item's main supplier.
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                res.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            
            return res;
        }

        /// <summary>
        /// 获取网格列表
        /// </summary>
        /// <param name="dic">数据源</param>
        public List<GridColumnDTO> GetGridColumnsDynamic(Dictionary<string, Object> dic,int num, string branch_clsNo = "")
        {
            // A missing or empty dictionary returns null, but no qualifying branch returns an
            // empty list, so callers must handle both results.
            if (dic == null || dic.Count <= 0) return null;
            // Absent or null entries become null (isArea becomes false) and are passed to
            // QueryBranch in that form.
            string loginBranchNo = (!dic.ContainsKey("loginBranchNo") || dic["loginBranchNo"] == null) ? null : dic["loginBranchNo"].ToString();
            string loginTradeType = (!dic.ContainsKey("loginTradeType") || dic["loginTradeType"] == null) ? null : dic["loginTradeType"].ToString();
            bool isArea = dic.ContainsKey("isArea") && dic["isArea"] != null ? SIConverter.TryBool(dic["isArea"].ToString()) : false;
            string areaNo = (!dic.ContainsKey("areaNo") || dic["areaNo"] == null) ? null : dic["areaNo"].ToString();
            string currentOperId = (!dic.ContainsKey("currentOperId") || dic["currentOperId"] == null) ? null : dic["currentOperId"].ToString();
            List<BranchDTO> lstBranch = QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, currentOperId,branch_clsNo);
            if (lstBranch == null || lstBranch.Count <= 0) return new List<GridColumnDTO>();
            List<GridColumnDTO> cols = new List<GridColumnDTO>();
            
            // A dy_stop_box value of "1" hides box counts and gives one quantity column per
            // branch, titled with the bare branch name. Any other value gives a quantity column
            // and a box column per branch.
            bool isyyd = _sysSetSrv.GetSystemValByVarId("dy_stop_box", "0", true) == "1";

            if (isyyd)
            {
                lstBranch.ForEach(p =>
                {
                    // num is incremented before each column is added, so orderIndex starts one
                    // past the caller's value. num is passed by value, so the caller's variable is
                    // unchanged. With num 5 and three branches, the columns get 6, 7 and 8.
                    num++;
                    // The field name dynamic{id} must equal the pivot column alias built in
                    // GetSqlString, or the column shows no data.
                    cols.Add(new GridColumnDTO
                    {
                        flag = "RptBranchDY",
                        field = "dynamic" + p.id,
                        title = p.name,
                        width = 130,
                        align = "left",
                        halign = "center",
                        formatter = "qty",
                        editor = "",
                        sortable = true,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        styler = "",
                        orderIndex = num,
                        branch_clsNo = p.branch_clsno,
                        isbranch = "1",
                    });
                });
            }
            else
            {
                lstBranch.ForEach(p =>
                {
                    num++;
                    cols.Add(new GridColumnDTO
                    {
                        flag = "RptBranchDY",
                        field = "dynamic" + p.id,
                        title = p.name + "要货数量",
                        width = 130,
                        align = "left",
                        halign = "center",
                        formatter = "qty",
                        editor = "",
                        sortable = true,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        styler = "",
                        orderIndex = num,
                        branch_clsNo = p.branch_clsno,
                        isbranch = "1",
                    });
                    // The second increment puts each box column right after its quantity column.
                    // With num 5 and two branches, the order is quantity 6, box 7, quantity 8, box
                    // 9.
                    num++;
                    cols.Add(new GridColumnDTO
                    {
                        flag = "RptBranchDY",
                        field = "dynamic_box" + p.id,
                        title = p.name + "要货箱数",
                        width = 130,
                        align = "left",
                        halign = "center",
                        formatter = "qty",
                        editor = "",
                        sortable = true,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        styler = "",
                        orderIndex = num,
                        branch_clsNo = p.branch_clsno,
                        isbranch = "1",
                    });
                });
            }
            return cols;
        }

        /// <summary>
        /// 处理系统参数设置的网格
        /// </summary>
        /// <param name="gridFlag">网格key</param>
        /// <param name="cols">列集合</param>
        private void DealSystemSetting(string gridFlag, List<GridColumnDTO> cols)
        {
            // Only the SelectItemGrid grid is adjusted; for any other flag the list is left as it
            // is.
            if (gridFlag != "SelectItemGrid") return;
            // All four columns are looked up before anything is removed, so one removal cannot
            // affect finding the others.
            int itemNo = SysSettingSrv.ItemNoSetting();
            GridColumnDTO colItemNo = cols.FirstOrDefault(p => p.field == "item_no");
            int itemName = SysSettingSrv.ItemNameSetting();
            GridColumnDTO colItemName = cols.FirstOrDefault(p => p.field == "item_name");
            int itemSize = SysSettingSrv.ItemSizeSetting();
            GridColumnDTO colItemSize = cols.FirstOrDefault(p => p.field == "item_size");
            int itemSubNo = SysSettingSrv.ItemSubnoSetting();
            GridColumnDTO colItemSubNo = cols.FirstOrDefault(p => p.field == "item_subno");
            if (colItemNo != null)
            {
                // The same rule applies to all four columns. A setting of 0 removes the column, a
                // value above 1 becomes its width (120 gives width 120), and 1 keeps the current
                // width.
                if (itemNo == 0) cols.Remove(colItemNo);
                else if (itemNo > 1) colItemNo.width = itemNo;
            }
            if (colItemSize != null)
            {
                if (itemSize == 0) cols.Remove(colItemSize);
                else if (itemSize > 1) colItemSize.width = itemSize;
            }
            if (colItemSubNo != null)
            {
                if (itemSubNo == 0) cols.Remove(colItemSubNo);
                else if (itemSubNo > 1) colItemSubNo.width = itemSubNo;
            }
            /*商品*/
            if (colItemName != null)
            {
                if (itemName == 0) cols.Remove(colItemName);
                else if (itemName > 1) colItemName.width = itemName;
            }
        }

        /// <summary>
        /// 汇总动态列
        /// </summary>
        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, Object> whereCondition)
        {
            // Missing or null entries leave empty strings and isArea false, not the nulls
            // GetGridColumnsDynamic passes.
            string loginOperID = string.Empty;
            string loginBranchNo = string.Empty;
            string loginTradeType = string.Empty;
            bool isArea = false;
            string areaNo = string.Empty;
            if (whereCondition != null && whereCondition.Count > 0)
            {
                /*当前登陆操作员编号*/
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null) loginBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null) loginTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null) isArea = SIConverter.TryBool(whereCondition["isArea"]);
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null) areaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null) loginOperID = whereCondition["currentOperId"].ToString();
            }
            // The branch class narrows QueryBranch the same way as in GetSqlString, so the SUM
            // aliases name the same branches as the pivot columns.
            string branch_clsNo = "";
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                branch_clsNo = conditions["branch_clsno"] + "";
            }
            List<BranchDTO> lstBranch = QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, loginOperID, branch_clsNo);
            // With no branches the result is an empty string rather than a list of totals.
            if (lstBranch == null || lstBranch.Count <= 0) return String.Empty;
            // For branches 0001 and 0002 the result is SUM(dynamic_total) AS
            // dynamic_total,SUM(dynamic_box_total) AS dynamic_box_total,SUM(dynamic0001) AS
            // dynamic0001,SUM(dynamic_box0001) AS dynamic_box0001, followed by the same pair for
            // 0002, with the final comma trimmed. Box sums are included even when dy_stop_box
            // hides the box columns.
            string dynamicSum = "SUM(dynamic_total) AS dynamic_total,SUM(dynamic_box_total) AS dynamic_box_total,";
            foreach (var p in lstBranch)
            {
                dynamicSum += "SUM(dynamic" + p.id + ") AS dynamic" + p.id + ",SUM(dynamic_box" + p.id + ") AS dynamic_box" + p.id + ",";
            }
            dynamicSum = dynamicSum.TrimEnd(',');
            return dynamicSum;
        }

        /// <summary>
        /// Copies each top-level property into a dictionary keyed by name, and a null object gives
        /// an empty dictionary. The values are the same JToken instances, not copies. JObject keeps
        /// property names unique, so Add never meets a duplicate key.
        /// </summary>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            Dictionary<string, JToken> res = new Dictionary<string, JToken>();
            if (data == null) return res;
            foreach (JProperty p in data.Properties())
                res.Add(p.Name, p.Value);

            return res;
        }
    }
}
