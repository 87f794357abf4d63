/*
 * Looks up a scanned item for a stock check and saves a new check sheet with its detail rows.
 * GetScanDetail turns a fresh-produce barcode into its item number and queries the stock's items,
 * narrowed by extra filters. It rejects a single match whose feature holds a forbidden type, loads
 * barcodes for the distinct matches, picks one item, fills in its prices and returns it as a
 * detail DTO carrying the scanned count. SaveNew stores the master, marks a quoted check record
 * and saves. It then writes the details through a table-valued stored procedure or, when that
 * procedure does not exist, as batched parameterized INSERT statements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Data;

using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

using EVMETOR.ESHOP5.PublicComponent;
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService
    {

        //获取当前输入的商品详情
        //stockNo即如‘0001’
        public int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out DCDetailDTO detailDTO, ref string msg)
        {
            detailDTO = null;
            // The fresh-barcode prefix comes from system settings, with "22" as the fallback; an
            // empty setting skips fresh parsing altogether.
            var fresh_prefix = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            var freshItemNo = "";
            var hasFreshItemNo = false; // 生鲜条码
            var hasBarcodePrice = false;// 条码单价
            decimal barcodePrice = 0;   // 条码单价
            decimal numAmount = 0;      //生鲜数量
            if (!string.IsNullOrEmpty(fresh_prefix) && itemNo.StartsWith(fresh_prefix))
            {
                FreshItemParse(fresh_prefix, itemNo.Trim(), out freshItemNo, out hasFreshItemNo, out hasBarcodePrice, out barcodePrice, out numAmount);
                // Only when parsing yields an item number does it replace the scanned code, so the
                // lookup and both error messages below use the extracted number.
                if (hasFreshItemNo)
                {
                    itemNo = freshItemNo;
                }
            }
            var itemNoList = new List<string>() { itemNo };

            //根据传入库存编号（如“0001”）获取对应分店库存数据
            var checkNo = Convert.ToString(dicQueryParams.ContainsKey("checkNo") ? dicQueryParams["checkNo"] : "");
            // A non-empty checkNo is appended after a '|', e.g. '0001' with checkNo 'C9' becomes
            // '0001|C9'; CompletePriceInfo later receives this combined value too.
            if (!string.IsNullOrEmpty(checkNo))
                stockNo += "|" + checkNo;
            var items = this.GetInQueryableItems(stockNo, curOperId, itemNoList);

            //要过滤的商品编码类型
            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");

            //通常情况下最多返回一条记录表示只返回一条匹配记录
            var extraWhereList = CreateScanWhereExpr(dicQueryParams);
            // Each expression built from the query parameters narrows the query in turn, so all
            // must hold; a null or empty list leaves the query unchanged.
            if (extraWhereList != null && extraWhereList.Count > 0)
            {
                foreach (var extraWhere in extraWhereList)
                {
                    items = items.Where(extraWhere);
                }
            }

            // The query runs here, once, and everything below works on the in-memory list.
            var tempList = items.ToList();
            //当匹配到一个商品后，需要验证商品是否可以继续业务
            if (tempList.Count() == 1)
            {
                //匹配到单品业务要过滤商品类型，如不允许盘点单商品调拨，及不允许“单品”调拨
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // The feature check runs only when exactly one item matched, and a null
                    // item_feature counts as empty, so that item passes. With filterItemNoType 'X'
                    // and feature 'AX' the item is dropped and the call fails with a message.
                    tempList = tempList.Where(e => !(e.item_feature ?? "").Contains(filterItemNoType)).ToList();
                    if (tempList.Count == 0)
                    {
                        var filterItemClassDesc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + filterItemClassDesc + "】,不允许" + filterItemClassDesc + "发生业务！";
                        return 0;
                    }
                }
            }

            List<InnerItemInfo> distincts;
            var re = ValidateItems(tempList, itemNo, out distincts, ref msg);
            var lstBarcode = new List<t_bd_item_barcode>();
            if (distincts != null && distincts.Count > 0)
            {
                StringBuilder strTemp = new StringBuilder();
                var para3 = new List<SqlParameter>();
                // Builds one named parameter per distinct item, e.g. two items give '@item_no_0,
                // @item_no_1 ', so item numbers never appear in the SQL text itself.
                for (int i = 0; i < distincts.Count; i++)
                {
                    var itemNoTemp = ((DistinctInnerItemInfo)distincts[i]).item_no;
                    var paramName = "@item_no_" + i;
                    if (i == 0)
                    {
                        strTemp.Append(paramName);
                    }
                    else
                    {
                        strTemp.Append(", " + paramName + " ");
                    }
                    // A null item_no is bound as DBNull.Value, because a SqlParameter whose Value
                    // is null is treated as not supplied.
                    para3.Add(new SqlParameter(paramName, (object)itemNoTemp ?? DBNull.Value));
                }

                var sql = string.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ", strTemp.ToString());
                // Barcodes are read with read-uncommitted isolation and passed to GetFirstItem,
                // which picks the match for the scanned code.
                lstBarcode = Repository.QueryReadUncommitted<t_bd_item_barcode>(sql, para3.ToArray());
            }

            // When there were no distinct items, GetFirstItem gets an empty barcode list.
            var first = GetFirstItem(itemNo, distincts, lstBarcode);
            if (first != null)
            {
                CompletePriceInfo((DistinctInnerItemInfo)first, stockNo, dicQueryParams, curOperId, curBranchNo);

                detailDTO = Convert2TDetailDTO((DistinctInnerItemInfo)first);
                // The scanned count, which may be null, overrides whatever quantity the conversion
                // set, and RefreshScanDetailDTO then works on the filled DTO.
                detailDTO.real_qty = count;
                RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            else
            {
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }
        }

        /// <summary>
        /// flag is never changed, so a completed call always returns true and err is never written.
        /// </summary>
        protected override bool SaveNew(t_im_check_master master, List<t_im_check_detail> details, string operId, string branchNo, ref string err)
        {
            Repository.Add<t_im_check_master>(master);

            if (!string.IsNullOrEmpty(master.voucher_no))
            {
                // When the master quotes a voucher, the check record sheet with that number is
                // flagged is_quote = '1' in the same save as the master.
                var checkrecord_master = this.Repository.t_im_checkrecord_master.FirstOrDefault(p => p.sheet_no == master.voucher_no);
                checkrecord_master.is_quote = "1";
                this.Repository.Update(checkrecord_master);
            }

            // The master and the quote flag are saved here, before any detail row is written.
            Repository.Save();


            var flag = true;
            if (details != null && details.Count > 0)
            {
                // The procedure's presence decides the write path: table-valued parameter if it
                // exists, batched INSERTs otherwise.
                var boolExistProc = GetExistProc("pr_insert_im_check_detail");
                if (!boolExistProc)
                {
                    var listListCmd = new List<List<string>>();
                    var listListParam = new List<List<SqlParameter>>();
                    var listCmd = new List<string>();
                    var param = new List<SqlParameter>();
                    for (int i = 0; i < details.Count; i++)
                    {
                        var detail = details[i];
                        // The row index suffixes both the statement and its parameters, so
                        // GetInsertSQL(i) must use the same names; they stay unique across all
                        // batches.
                        var cmd = GetInsertSQL(i);
                        listCmd.Add(cmd);
                        param.Add(new SqlParameter("@sheet_no_" + i, detail.sheet_no));
                        param.Add(new SqlParameter("@item_no_" + i, detail.item_no));
                        param.Add(new SqlParameter("@check_date_" + i, detail.check_date));
                        param.Add(new SqlParameter("@in_price_" + i, detail.in_price));
                        param.Add(new SqlParameter("@sale_price_" + i, detail.sale_price));
                        param.Add(new SqlParameter("@real_qty_" + i, detail.real_qty));
                        param.Add(new SqlParameter("@stock_qty_" + i, detail.stock_qty));
                        param.Add(new SqlParameter("@memo_" + i, detail.memo));
                        param.Add(new SqlParameter("@item_barcode_" + i, detail.item_barcode));
                        param.Add(new SqlParameter("@row_id_" + i, detail.row_id));
                        param.Add(new SqlParameter("@produce_date_" + i, detail.produce_date));
                        param.Add(new SqlParameter("@valid_date_" + i, detail.valid_date));
                        // recheck_qty is bound to stock_qty, not real_qty.
                        param.Add(new SqlParameter("@recheck_qty_" + i, detail.stock_qty)); //复盘数量 只更新复盘数量

                        //sql server对于批量提交的限制
                        if (param.Count >= 2000)
                        {
                            // A batch is cut once it holds 2000 or more parameters, below SQL
                            // Server's limit of 2100 per request: at 13 parameters per row the cut
                            // comes after 154 rows (2002). Nulls become DBNull.Value so those
                            // parameters are not treated as missing.
                            param.Where(e => e.Value == null).ToList().ForEach(e => e.Value = DBNull.Value);
                            // Copies are taken because listCmd and param are cleared and reused
                            // for the next batch.
                            var newCmd = new List<string>();
                            var newParam = new List<SqlParameter>();
                            newCmd.AddRange(listCmd);
                            newParam.AddRange(param);
                            listListCmd.Add(newCmd);
                            listListParam.Add(newParam);
                            listCmd.Clear();
                            param.Clear();
                        }
                    }

                    // Flushes the last partial batch; when the row count is a multiple of 154 the
                    // lists are already empty and nothing is added.
                    if (listCmd.Count > 0)
                    {
                        param.Where(e => e.Value == null).ToList().ForEach(e => e.Value = DBNull.Value);
                        var newCmd = new List<string>();
                        var newParam = new List<SqlParameter>();
                        newCmd.AddRange(listCmd);
                        newParam.AddRange(param);
                        listListCmd.Add(newCmd);
                        listListParam.Add(newParam);
                    }

                    for (int i = 0; i < listListCmd.Count; i++)
                    {
                        var listCmdTemp = listListCmd[i];
                        var paramTemp = listListParam[i];
                        // Each batch runs as one command whose INSERT statements are joined by
                        // ';', in the order they were built.
                        Repository.Database.ExecuteSqlCommand(String.Join(";", listCmdTemp), paramTemp.ToArray());
                    }
                }
                else
                {
                    // With the procedure present, all rows go in one call as a table-valued
                    // parameter of type im_check_detail, so no batching is needed; the table from
                    // GetNewDetailTable must have every column set below.
                    var detailTable = GetNewDetailTable();
                    foreach (var info in details)
                    {
                        var row = detailTable.NewRow();
                        row["sheet_no"] = info.sheet_no;
                        row["item_no"] = info.item_no;
                        row["check_date"] = info.check_date;
                        row["in_price"] = info.in_price;
                        row["sale_price"] = info.sale_price;
                        row["real_qty"] = info.real_qty;
                        // Both recheck_qty and stock_qty take the detail's stock_qty, the same as
                        // in the INSERT path.
                        row["recheck_qty"] = info.stock_qty;
                        row["memo"] = info.memo;
                        row["item_barcode"] = info.item_barcode;
                        row["row_id"] = info.row_id;
                        row["produce_date"] = info.produce_date;
                        row["valid_date"] = info.valid_date;
                        row["stock_qty"] = info.stock_qty;  //复盘数量需要更新
                        detailTable.Rows.Add(row);
                    }
                    SqlParameter[] parasss = new SqlParameter[]
                    {
                        new SqlParameter("@detail", SqlDbType.Structured){
                                Value=detailTable, TypeName = "im_check_detail"
                        }
                    };
                    // The procedure gets the table as its single @detail parameter; null fields
                    // are left as DataRow values rather than converted to DBNull here.
                    Repository.Database.ExecuteSqlCommand("pr_insert_im_check_detail @detail", parasss);
                }
            }
            return flag;
        }
    }
}
