/*
 * Derives amount fields for a scanned detail row, saves edits to a sheet's master and detail rows,
 * and builds the item list offered for selection in wholesale. GetScanDetailAfter computes amounts
 * from price, quantity and tax, then hands off to the base implementation. SaveUpdate runs a
 * pre-save hook, then deletes, adds and updates details in that order, then updates the master.
 * Detail updates go through the pr_update_wm_sheet_detail procedure when it exists, and otherwise
 * through repository property updates. LoadSelectItemsByWholesale picks one of three SQL builders
 * by type; each extends the shared base WHERE clause. It then appends ordering, runs the query
 * with three parameters, and sorts and converts the rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 配送出库(门店批发企业)应用层类
    /// </summary>
    public partial class SOAppService
    {

        /// <summary>
        /// 获取明细后操作
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="inDto"></param>
        /// <param name="outDto"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override bool GetScanDetailAfter(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo,
            SODetailDTO inDto, out SODetailDTO outDto, out string msg)
        {
            var itemNoList = new List<string>();
            itemNoList.Add(inDto.item_no);

            SODetailDTO curDetail = inDto;
            string branchNo = Convert.ToString(dicQueryParams.ContainsKey("branchNo") ? Convert.ToString(dicQueryParams["branchNo"]) : "");

            string supplyNo = Convert.ToString(dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "");

            // Null prices and quantities count as 0, and gift quantity is included. For example,
            // sale_price 5, real_qty 10 and send_qty 2 give 60.
            curDetail.sale_amt = curDetail.sale_price.GetValueOrDefault(0) * (curDetail.real_qty.GetValueOrDefault(0) + curDetail.send_qty.GetValueOrDefault(0));//零售额
            // sub_amt is treated as tax-inclusive and tax as a rate. For example, sub_amt 113 with
            // tax 0.13 gives 13 tax and, on the next line, 100 net. A null tax gives 0 tax and a
            // net amount equal to sub_amt.
            curDetail.tax_amt = curDetail.sub_amt.GetValueOrDefault(0) * curDetail.tax.GetValueOrDefault(0) / (curDetail.tax.GetValueOrDefault(0) + 1);//税额
            curDetail.not_tax_amt = curDetail.sub_amt.GetValueOrDefault(0) / (curDetail.tax.GetValueOrDefault(0) + 1);//不含税金额
            curDetail.orgi_amt = curDetail.orgi_price.GetValueOrDefault(0) * (curDetail.real_qty.GetValueOrDefault(0) + curDetail.send_qty.GetValueOrDefault(0));//原价额
            // Gift quantity is valued at valid_price only. For example, valid_price 4 and send_qty
            // 2 give 8.
            curDetail.send_amt = curDetail.valid_price.GetValueOrDefault(0) * curDetail.send_qty.GetValueOrDefault(0);//赠送金额
            curDetail.total_qty = curDetail.real_qty.GetValueOrDefault(0) + curDetail.send_qty.GetValueOrDefault(0);//销售数量
            // A null spec defaults to 1, so com_price then equals valid_price. For example,
            // valid_price 2.5 with spec 12 gives 30.
            curDetail.com_price = curDetail.valid_price.GetValueOrDefault(0) * curDetail.spec.GetValueOrDefault(1);//整件价格


            //计算零售价
            if (curDetail.sale_price.GetValueOrDefault(0) == 0)// 标准销价为0时，零售价也为0
            {
                curDetail.retail_price = 0;
            }
            else
            {
                // The ratio of the effective price to the standard sale price. For example, 8 / 10
                // gives 0.8. The zero branch above avoids dividing by zero.
                curDetail.retail_price = curDetail.valid_price.GetValueOrDefault(0) / curDetail.sale_price.GetValueOrDefault(0);
            }

            outDto = curDetail;

            // The base call's out parameter overwrites outDto, so the caller gets whatever the
            // base produces from inDto.
            return base.GetScanDetailAfter(dicQueryParams, curOperId, curBranchNo, inDto, out outDto, out msg);
        }

        /// <summary>
        /// 审核保存详情操作
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool SaveUpdate(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails,
                                          List<t_wm_sheet_detail> updatedDetails, string operId,
                                           string branchNo, ref string err)
        {
            // The hook runs before any repository change, so it can still adjust master or detail
            // rows before they are written.
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            //明细
            //删除
            if (deletedDetails != null && deletedDetails.Count > 0)
            {
                // Deletions are saved before additions, and each group is saved on its own. Rows
                // removed and re-added under the same key are therefore not both pending at once.
                this.Repository.Remove(deletedDetails);
                this.Repository.Save();
            }

            //新增
            if (addedDetails != null && addedDetails.Count > 0)
            {
                this.Repository.Add(addedDetails);
                this.Repository.Save();
            }

            //更新
            if (updatedDetails != null && updatedDetails.Count > 0)
            {
                // The procedure path is used only when this procedure exists in the database.
                // Otherwise the properties listed by GetDetailUpdateProperties are updated through
                // the repository.
                var hasProcUpdateRemark = GetExistProc("pr_update_wm_sheet_detail");
                if (!hasProcUpdateRemark)
                {
                    var dUpProperties = GetDetailUpdateProperties();
                    this.Repository.UpdateProperties(updatedDetails, dUpProperties);
                    this.Repository.Save();
                }
                else
                {
                    var dt = GetUpdateDetailTable();
                    // This path sends every row in details to the procedure, not only the rows in
                    // updatedDetails.
                    foreach (t_wm_sheet_detail item in details)
                    {
                        DataRow row = dt.NewRow();
                        row["flow_id"] = item.flow_id;
                        row["sheet_no"] = item.sheet_no;
                        row["item_no"] = item.item_no;
                        row["orgi_price"] = item.orgi_price;
                        row["valid_price"] = item.valid_price;
                        row["order_qty"] = item.order_qty;
                        row["real_qty"] = item.real_qty;
                        row["large_qty"] = item.large_qty;
                        row["sub_amt"] = item.sub_amt;
                        row["tax"] = item.tax;
                        row["cost_price"] = item.cost_price;
                        row["send_qty"] = item.send_qty;
                        row["sale_price"] = item.sale_price;
                        row["memo"] = item.memo;
                        row["num1"] = item.num1;
                        row["come_num"] = item.come_num;
                        row["memo1"] = item.memo1;
                        row["memo2"] = item.memo2;
                        row["row_id"] = item.row_id;
                        row["item_barcode"] = item.item_barcode;
                        row["produce_date"] = item.produce_date;
                        row["valid_date"] = item.valid_date;
                        dt.Rows.Add(row);
                    }
                    // The table-valued parameter is typed as the database table type
                    // wm_sheet_detail. SQL Server maps table-valued parameter columns by position,
                    // so the column order in GetUpdateDetailTable must match that type.
                    var pram = new SqlParameter("@detail", SqlDbType.Structured) { Value = dt, TypeName = "wm_sheet_detail" };
                    // This call runs the procedure directly, with no Repository.Save afterwards.
                    Repository.Database.ExecuteSqlCommand("pr_update_wm_sheet_detail @detail", pram);
                }
            }

            //修改主信息
            var mUpProperties = GetMasterUpdateProperties();
            // The master is updated and saved on every call, even when all three detail lists are
            // null or empty. The method returns true and leaves err unchanged.
            this.Repository.UpdateProperties(master, mUpProperties);
            this.Repository.Save();

            return true;
        }

        /// <summary>
        /// Columns added by name only get the string type. Their order must match the row filling
        /// in SaveUpdate and the wm_sheet_detail table type.
        /// </summary>
        private DataTable GetUpdateDetailTable()
        {
            var dt = new DataTable
            {
                Columns = { "flow_id", 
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
                             "produce_date" ,
                             "valid_date" 
                }
            };
            return dt;
        }

        /// <summary>
        /// 新增时，获取可选商品
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="stockNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<SOItemExDTO> LoadSelectItemsByWholesale(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            var items = new List<SOItemExDTO>();
            total = 0;
            var strSql = string.Empty;

            // type picks the filter: class prefix, brand, or supplier. Each builder starts from
            // the same base WHERE clause and adds only a condition on @filterid.
            switch (type)
            {
                case "cls":
                    strSql = GetItemsByClsNoSQLByWholesale(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    strSql = GetItemsByBrandNoSQLByWholesale(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    strSql = GetItemsBySupplyNoSQLByWholesale(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }
            // A missing itemNo key gives an empty string. The base SQL receives it through
            // @itemno.
            var itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "");

            // The ORDER BY uses the wsm_da alias, so it depends on the base SQL defining that
            // alias.
            strSql += " order by wsm_da.so_amt desc ";
            // Without exact matching, the value is wrapped for LIKE. For example, "123" becomes
            // "%123%", and an empty value becomes "%%", which places no limit on item numbers.
            bool IsItemExactMatch = SIConverter.TryBool(dicQueryParams.ContainsKey("isItemExactMatch") ? dicQueryParams["isItemExactMatch"] : false);
            if (!IsItemExactMatch)
                itemNo = "%" + itemNo + "%";

            // lst starts as null, so the query below always runs.
            var lst = (List<SOItemExDTO>)null;

            if (lst == null)
            {
                // A null id is passed as an empty string, and any id is trimmed. The builders test
                // the same trimmed value to decide whether a filter is added.
                List<SqlParameter> sParams = new List<SqlParameter>{
                                new SqlParameter("@branchno", stockNo), new SqlParameter("@itemno", itemNo),
                                new SqlParameter("@filterid", (id ?? string.Empty).Trim())

                };
                lst = Repository.Database.SqlQuery<SOItemExDTO>(strSql, sParams.ToArray()).ToList();
            }

            // Sorting happens after the SQL ORDER BY, so SortListByWholesale decides the final
            // order.
            lst = SortListByWholesale(lst, dicQueryParams);

            lst = Convert2ItemDTO_NewByWholesale(lst);
            if (lst != null && lst.Count > 0)
            {
                // total is the count of the whole converted list. pageIndex and pageSize are not
                // used here.
                total = lst.Count;
                items.AddRange(lst);
            }

            return items;
        }

        /// <summary>
        /// 查询分类商品
        /// </summary>
        /// <param name="id"></param>
        /// <param name="stockNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <returns></returns>
        protected virtual string GetItemsByClsNoSQLByWholesale(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // The shared base SQL supplies the FROM and WHERE clauses that the extra condition is
            // appended to.
            var strSql = GetItemsByBaseWhereSQLByWholesale(stockNo, dicQueryParams, curOperId, curBranchNo);

            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Class codes match by prefix. For example, id "01" matches class "0101".
                strSql += " and ii.item_clsno like @filterid + '%'";
            }
            return strSql;
        }
        /// <summary>
        /// 查询品牌商品
        /// </summary>
        /// <param name="id"></param>
        /// <param name="stockNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <returns></returns>
        protected virtual string GetItemsByBrandNoSQLByWholesale(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            var strSql = GetItemsByBaseWhereSQLByWholesale(stockNo, dicQueryParams, curOperId, curBranchNo);

            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // The system option brand_one_level_6bit is read with default "0". Only the value
                // "1" selects an exact brand match; any other value uses a prefix match.
                string f_brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);//系统选项
                if ("1".Equals(f_brand_one_level_6bit))
                {
                    strSql += " and ii.item_brand = @filterid";  //普通总部品牌截取方式
                }
                else
                {
                    strSql += " and ii.item_brand like @filterid + '%'";
                }
            }
            return strSql;
        }


        /// <summary>
        /// 查询供应商商品的sql
        /// </summary>
        /// <param name="id"></param>
        /// <param name="stockNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <returns></returns>
        protected virtual string GetItemsBySupplyNoSQLByWholesale(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            var strSql = GetItemsByBaseWhereSQLByWholesale(stockNo, dicQueryParams, curOperId, curBranchNo);


            // When IsBranchLeague is true, no supplier filter is added. A missing key counts as
            // false. A value that is not "true" or "false" makes bool.Parse throw.
            if (!(dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(EVMETOR.ESHOP5.Common.SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false))
            {
                if (!string.IsNullOrEmpty(id.Trim()))
                {
                    // Supplier codes match exactly against bp.supcust_no, unlike the class and
                    // brand prefix matches.
                    strSql += " and bp.supcust_no = @filterid";
                }
            }
            return strSql;
        }


    }
}
