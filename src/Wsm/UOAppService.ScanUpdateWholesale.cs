/*
 * Builds the wholesale-document version of three steps: scan-detail amount calculation, saving an
 * edited sheet, and loading selectable items. GetScanDetailAfter derives a scanned line's amounts
 * from its prices, quantities and tax rate, then hands off to the base implementation. SaveUpdate
 * applies deleted, added and updated detail rows and then the master. Updated rows go through
 * either property-level updates or, when the stored procedure pr_update_wm_sheet_detail exists, a
 * table-valued parameter built by GetUpdateDetailTable. LoadSelectItemsByWholesale picks a
 * category, brand or supplier SQL builder, adds ordering and an item-number filter, then runs the
 * query and post-processes the rows.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using System;
using System.Data;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发单据 应用类
    /// </summary>
    public partial class UOAppService
    {
        /// <summary>
        /// Fills the derived amount fields on the scanned line, then returns whatever the base
        /// implementation returns for the same input.
        /// </summary>
        protected override bool GetScanDetailAfter(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, SODetailDTO inDto, out SODetailDTO outDto, out string msg)
        {
            var itemNos = new List<string>();
            itemNos.Add(inDto.item_no);
            // curMaster refers to the same object as inDto, so every assignment below changes the
            // DTO passed to the base call.
            var curMaster = inDto;
            string branchNo = Convert.ToString(dicQueryParams.ContainsKey("branchNo") ? Convert.ToString(dicQueryParams["branchNo"]) : "");
            string supplyNo = Convert.ToString(dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "");

            // 零售价，税额，不含税额，原价额，账面金额，配送额，合计数量，结算价
            curMaster.sale_amt = (curMaster.sale_price ?? 0) * ((curMaster.real_qty ?? 0) + (curMaster.send_qty ?? 0));
            // Treats sub_amt as tax-inclusive and extracts the tax part; for example, sub_amt 113
            // and tax 0.13 give 113 × 0.13 / 1.13 = 13.
            curMaster.tax_amt = (curMaster.sub_amt ?? 0) * (curMaster.tax ?? 0) / (1 + (curMaster.tax ?? 0));
            // This is the tax-exclusive part of the same amount; with the numbers above it is 113
            // / 1.13 = 100, so tax_amt + not_tax_amt equals sub_amt.
            curMaster.not_tax_amt = (curMaster.sub_amt ?? 0) / (1 + (curMaster.tax ?? 0));
            curMaster.orgi_amt = (curMaster.orgi_price ?? 0) * ((curMaster.real_qty ?? 0) + (curMaster.send_qty ?? 0));
            // Only send_qty is priced here, while sale_amt and orgi_amt above use real_qty plus
            // send_qty.
            curMaster.send_amt = ((curMaster.valid_price ?? 0) * (curMaster.send_qty ?? 0));
            curMaster.total_qty = ((curMaster.real_qty ?? 0) + (curMaster.send_qty ?? 0));
            // A missing spec counts as 1, so com_price falls back to valid_price; valid_price 2.5
            // with spec 12 gives 30.
            curMaster.com_price = ((curMaster.valid_price ?? 0) * (curMaster.spec ?? 1));
            // Ratio of valid price to sale price, guarded so a null or zero sale_price yields 0
            // rather than a division by zero; valid 8 and sale 10 give 0.8.
            curMaster.retail_price = (curMaster.sale_price ?? 0) == 0 ? 0 : ((curMaster.valid_price ?? 0) / (curMaster.sale_price ?? 0));

            outDto = inDto;
            // The base call assigns outDto and msg as out parameters, so its values are the ones
            // the caller receives.
            return base.GetScanDetailAfter(dicQueryParams, curOperId, curBranchNo, inDto, out outDto, out msg);
        }

        /// <summary>
        /// Persists the edited sheet in a fixed order: pre-processing, deletions, additions,
        /// updates, then the master row. Each non-empty step calls Save on its own, and a null or
        /// empty list skips its step. The method returns true whenever no exception escapes.
        /// </summary>
        protected override bool SaveUpdate(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // 更新前的预操作
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            // 删除的Rows
            if (deletedDetails != null && deletedDetails.Count > 0)
            {
                // Deletions are saved before additions.
                Repository.Remove<t_wm_sheet_detail>(deletedDetails);
                Repository.Save();
            }
            // 增加的Rows
            if (addedDetails != null && addedDetails.Count > 0)
            {
                Repository.Add<t_wm_sheet_detail>(addedDetails);
                Repository.Save();
            }
            // 修改的Rows
            if (updatedDetails != null && updatedDetails.Count > 0)
            {
                // The presence of the stored procedure decides the update path, so the database
                // schema switches the behaviour without a code change.
                var existProc = GetExistProc("pr_update_wm_sheet_detail");
                if (!existProc)
                {
                    // Without the procedure, only the properties listed by
                    // GetDetailUpdateProperties are written for each entry in updatedDetails.
                    List<Expression<Func<t_wm_sheet_detail, object>>> detailUpdateProperties = GetDetailUpdateProperties();
                    Repository.UpdateProperties<t_wm_sheet_detail>(updatedDetails, detailUpdateProperties);
                    Repository.Save();
                }
                else
                {
                    // With the procedure, the table-valued rows are built from every entry in
                    // details rather than from updatedDetails alone.
                    var tdetail = GetUpdateDetailTable();
                    // 修改详细
                    foreach (var detail in details)
                    {
                        DataRow detailRow = tdetail.NewRow();
                        detailRow["flow_id"] = detail.flow_id;
                        detailRow["sheet_no"] = detail.sheet_no;
                        detailRow["item_no"] = detail.item_no;
                        detailRow["orgi_price"] = detail.orgi_price;
                        detailRow["valid_price"] = detail.valid_price;
                        detailRow["order_qty"] = detail.order_qty;
                        detailRow["real_qty"] = detail.real_qty;
                        detailRow["large_qty"] = detail.large_qty;
                        detailRow["sub_amt"] = detail.sub_amt;
                        detailRow["tax"] = detail.tax;
                        detailRow["cost_price"] = detail.cost_price;
                        detailRow["send_qty"] = detail.send_qty;
                        detailRow["sale_price"] = detail.sale_price;
                        detailRow["memo"] = detail.memo;
                        detailRow["num1"] = detail.num1;
                        detailRow["come_num"] = detail.come_num;
                        detailRow["memo1"] = detail.memo1;
                        detailRow["memo2"] = detail.memo2;
                        detailRow["row_id"] = detail.row_id;
                        detailRow["item_barcode"] = detail.item_barcode;
                        detailRow["produce_date"] = detail.produce_date;
                        detailRow["valid_date"] = detail.valid_date;
                        tdetail.Rows.Add(detailRow);
                    }

                    // The DataTable is sent as a structured parameter of SQL Server table type
                    // wm_sheet_detail, so its columns have to line up with that type.
                    SqlParameter[] spas_detail = new SqlParameter[] 
                        { 
                            new SqlParameter("@detail", SqlDbType.Structured){Value=tdetail,TypeName="wm_sheet_detail"}
                        };
                    // This path has no Repository.Save call; the command runs directly against the
                    // database.
                    Repository.Database.ExecuteSqlCommand("pr_update_wm_sheet_detail @detail", spas_detail);
                }
            }
            // The master row is updated last, after all detail changes, using the property list
            // from GetMasterUpdateProperties.
            List<Expression<Func<t_wm_sheet_master, object>>> masterUpdateProperties = GetMasterUpdateProperties();
            Repository.UpdateProperties(master, masterUpdateProperties);
            Repository.Save();
            return true;
        }

        /// <summary>
        /// 获取要修改的明细表
        /// </summary>
        /// <returns>要修改的明细表</returns>
        private DataTable GetUpdateDetailTable()
        {
            // The collection initializer adds each name through Columns.Add(string), which creates
            // string-typed columns in this exact order; the row-filling loop in SaveUpdate writes
            // these same names.
            var tableDetail = new DataTable
            {
                Columns = 
                        {
                            "flow_id",
                            "sheet_no",
                            "item_no",
                            "orgi_price",
                            "valid_price",
                            "order_qty",
                            "real_qty",
                            "large_qty",
                            "sub_amt",
                            "tax",
                            "cost_price",
                            "send_qty",
                            "sale_price",
                            "memo",
                            "num1",
                            "come_num",
                            "memo1",
                            "memo2",
                            "row_id",
                            "item_barcode",
                            "produce_date",
                            "valid_date",
                        }
            };
            return tableDetail;
        }

        /// <summary>
        /// 载入选择商品信息
        /// </summary>
        /// <param name="type">类型(cls,brand,supply)</param>
        /// <param name="id">编码</param>
        /// <param name="stockNo">机构</param>
        /// <param name="dicQueryParams">参数</param>
        /// <param name="currentOperId">当前工号</param>
        /// <param name="currentBranchNo">当前机构</param>
        /// <param name="pageIndex">跳过条数</param>
        /// <param name="pageSize">获取条数</param>
        /// <param name="total">总条数</param>
        /// <returns></returns>
        public List<SOItemExDTO> LoadSelectItemsByWholesale(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            // result starts empty and total starts at 0, so a query that returns nothing yields an
            // empty list and 0.
            var result = new List<SOItemExDTO>();
            total = 0;
            string lastSQL = string.Empty;
            // Only "cls", "brand" and "supply" select a SQL builder; any other type leaves lastSQL
            // as the empty string before the ordering clause is appended.
            switch (type)
            {
                case "cls":
                    lastSQL = GetItemsByClsNoSQLByWholesale(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    lastSQL = GetItemsByBrandNoSQLByWholesale(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    lastSQL = GetItemsBySupplyNoSQLByWholesale(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                default:
                    break;
            }

            string itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "");
            // Rows are ordered by so_amt descending, which relies on the builders' SQL exposing
            // the wsm_da alias.
            lastSQL = lastSQL + " order by wsm_da.so_amt desc ";
            var isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;
            // For a fuzzy match the item number is wrapped as a contains pattern, so "A01" becomes
            // "%A01%"; an absent itemNo becomes "%%".
            if (!isItemExactMatch)
                itemNo = "%" + itemNo + "%";
            List<SOItemExDTO> dtoList = null;
            if (dtoList == null)
            {
                // stockNo and the item pattern are passed as parameters rather than concatenated
                // into the SQL text.
                List<SqlParameter> paraList = new List<SqlParameter>() { 

                    new SqlParameter("@branchno",stockNo),
                    new SqlParameter("@itemno",itemNo)
                };
                dtoList = Repository.Database.SqlQuery<SOItemExDTO>(lastSQL, paraList.ToArray()).ToList();
            }
            // Sorting happens before conversion, and both receive the complete query result.
            dtoList = SortListByWholesale(dtoList, dicQueryParams);
            dtoList = Convert2ItemDTO_NewByWholesale(dtoList);
            if (dtoList != null && dtoList.Count > 0)
            {
                // total is the number of rows after conversion, which is also the number of rows
                // returned.
                total = dtoList.Count;
                result.AddRange(dtoList);
            }
            return result;
        }
        /// <summary>
        /// Adds a category prefix filter to the shared base query; id "01" appends "and
        /// ii.item_clsno like '01%'". id must not be null because Trim is called on it. Single
        /// quotes are doubled before concatenation.
        /// </summary>
        protected virtual string GetItemsByClsNoSQLByWholesale(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            string sql = GetItemsByBaseWhereSQLByWholesale(stockNo, dicQueryParams, curOperId, curBranchNo);
            // A blank or whitespace-only id adds no category filter.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                sql = sql + " and ii.item_clsno like '" + id.Trim().Replace("'", "''") + "%'";
            }
            return sql;
        }
        /// <summary>
        /// Adds a brand filter whose form depends on a system setting. id must not be null, and
        /// blank ids add nothing.
        /// </summary>
        protected virtual string GetItemsByBrandNoSQLByWholesale(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            string sql = GetItemsByBaseWhereSQLByWholesale(stockNo, dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // The setting defaults to "0"; only the value "1" switches the filter from prefix
                // matching to exact equality on item_brand.
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if ("1".Equals(brand_one_level_6bit))
                    sql = sql + " and ii.item_brand = '" + id.Trim().Replace("'", "''") + "'";
                else
                    sql = sql + " and ii.item_brand like '" + id.Trim().Replace("'", "''") + "%'";
            }
            return sql;
        }
        /// <summary>
        /// Adds an exact supplier filter on bp.supcust_no unless the query is for a branch league.
        /// </summary>
        protected virtual string GetItemsBySupplyNoSQLByWholesale(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            string sql = GetItemsByBaseWhereSQLByWholesale(stockNo, dicQueryParams, curOperId, curBranchNo);
            // A missing IsBranchLeague key means false; a present value goes through
            // Boolean.Parse, so text other than "true" or "false" (case-insensitive) throws.
            var isBranchLeague = (dicQueryParams.ContainsKey("IsBranchLeague") ? Boolean.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false);
            if (!isBranchLeague)
            {
                // id is trimmed only in the non-league case, so a null id causes no error when
                // IsBranchLeague is true.
                if (!string.IsNullOrEmpty(id.Trim()))
                {
                    sql = sql + " and bp.supcust_no = '" + id.Trim().Replace("'", "''") + "'";
                }
            }
            return sql;
        }


    }
}
