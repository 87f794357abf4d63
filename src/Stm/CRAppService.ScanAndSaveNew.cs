/*
 * Resolves a scanned stock-count code to one item detail, and saves a count sheet with its detail
 * rows. GetScanDetail runs these steps in order: it parses a fresh-produce code, queries items
 * narrowed by the query parameters, filters by item-number type, validates the matches, loads
 * their barcodes, picks one item, fills its prices and builds the DTO. SaveNew adds the master and
 * flags the referenced backup record as quoted, then saves. It then inserts the details either as
 * batched parameterized INSERT statements or, when the stored procedure exists, as one
 * table-valued parameter call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService
    {


        /// <summary>
        /// 盘点扫描
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="count"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="detailDTO"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public Int32 GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out CRDetailDTO detailDTO, ref string msg)
        {
            // The out parameter is assigned first, so every return path that yields 0 leaves it
            // null.
            detailDTO = null;
            //生鲜码处理
            var pos_plu_freshno = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            var item_plu_newcode = "";
            var isFreshCode = false;
            var isWeight = false;
            decimal item_qty = 0;
            decimal weight = 0;
            // Only codes beginning with the configured fresh-code prefix are parsed; any other
            // code is used as the item number unchanged.
            if (!string.IsNullOrEmpty(pos_plu_freshno) && itemNo.StartsWith(pos_plu_freshno))
            {
                FreshItemParse(pos_plu_freshno, itemNo.Trim(), out item_plu_newcode, out isFreshCode, out isWeight, out item_qty, out weight);
                if (isFreshCode)
                {
                    // From here on, the item number embedded in the fresh code replaces the
                    // scanned code, both for the lookup and in error messages.
                    itemNo = item_plu_newcode;
                }
            }
            //查询盘点的商品
            var itemNos = new List<string> { itemNo };
            // A non-empty checkNo marks a recheck, and the stock number becomes a composite, e.g.
            // "S001" with checkNo "C01" gives "S001|C01".
            var checkNo = dicQueryParams.ContainsKey("checkNo") ? Convert.ToString(dicQueryParams["checkNo"]) : "";
            if (!string.IsNullOrEmpty(checkNo))//如果是复盘
                stockNo += "|" + checkNo;
            //扫描商品
            var query = GetInQueryableItems(stockNo, curOperId, itemNos);
            InnerItemScanExtend scanExtend = new InnerItemScanExtend();
            // filterItemNoType names an item-number type that is barred from this business.
            scanExtend.filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            //添加查询条件
            var lstWhereExpr = CreateScanWhereExpr(dicQueryParams);
            // Each expression adds another Where (AND) to the deferred query; nothing executes
            // until ToList.
            if (lstWhereExpr != null && lstWhereExpr.Count > 0)
            {
                foreach (var expr in lstWhereExpr)
                {
                    query = query.Where(expr);
                }
            }

            var item0 = query.ToList();
            // The type filter only applies when exactly one item matched; multiple matches go to
            // ValidateItems unfiltered.
            if (item0.Count() == 1)
            {
                if (!string.IsNullOrEmpty(scanExtend.filterItemNoType))
                {
                    item0 = item0.Where(o => o.item_no_type != scanExtend.filterItemNoType).ToList();
                    if (item0.Count == 0)
                    {
                        // The rejection message uses the type's description, and returning 0
                        // leaves detailDTO null.
                        var filterItemNoType = GetItemNoTypeDesc(scanExtend.filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + filterItemNoType + "】,不允许" + filterItemNoType + "发生业务！";
                        return 0;
                    }
                }

            }

            List<InnerItemInfo> rptDistinctItems;
            // Only rptDistinctItems is used afterwards, for the barcode lookup and the final item
            // choice; ValidateItems may also write msg.
            var retFlag = ValidateItems(item0, itemNo, out rptDistinctItems, ref msg);
            var lstItemPluModel = new List<t_bd_item_barcode>();
            if (rptDistinctItems != null && rptDistinctItems.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                var pluParms = new List<SqlParameter>();
                // This builds one parameter per candidate for the IN list, e.g. two items give
                // "@item_no_0, @item_no_1 " with matching parameters; a null item number is sent
                // as DBNull.
                for (int i = 0; i < rptDistinctItems.Count; i++)
                {
                    var item_no = rptDistinctItems[i].item_no;
                    if (i == 0)
                    {
                        sb.Append(string.Format("@item_no_{0}", i));
                    }
                    else
                    {
                        sb.Append(string.Format(", @item_no_{0} ", i));
                    }
                    pluParms.Add(new SqlParameter("@item_no_" + i, (object)item_no ?? DBNull.Value));
                }
                var pluSql = string.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ", sb.ToString());
                // Barcodes of all candidates are read with read-uncommitted isolation, so they are
                // read without waiting on other writers.
                lstItemPluModel = Repository.QueryReadUncommitted<t_bd_item_barcode>(pluSql, pluParms.ToArray());
            }
            // A null result means no candidate matched the scanned code, which leads to the "does
            // not exist" message.
            var defaultItem = GetFirstItem(itemNo, rptDistinctItems, lstItemPluModel);
            if (defaultItem != null)
            {
                #region 计算销售价
                // Prices are completed on the item before conversion so that the DTO carries them.
                CompletePriceInfo(defaultItem, stockNo, dicQueryParams, curOperId, curBranchNo);
                #endregion
                detailDTO = Convert2TDetailDTO(defaultItem);
                // The scanned count becomes the counted quantity before RefreshScanDetailDTO runs,
                // so the refresh sees it.
                detailDTO.real_qty = count;
                RefreshScanDetailDTO(detailDTO);
                // Returns 1 on success with detailDTO filled; 0 means failure, with the reason in
                // msg.
                return 1;
            }
            else
            {
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }
        }

        /// <summary>
        /// Every shown path returns true, and err is not written here.
        /// </summary>
        protected override bool SaveNew(t_im_check_master master, List<t_im_check_detail> details, string operId, string branchNo, ref string err)
        {
            // The master is only staged here; it is written by the Save call below.
            Repository.Add(master);
            if (!string.IsNullOrEmpty(master.voucher_no))
            {
                //防止重复盘点, 备份表的is_quote字段写1
                var entity = Repository.t_im_checkrecord_master.FirstOrDefault(p => p.sheet_no == master.voucher_no);

                if (entity != null)
                {
                    entity.is_quote = "1";
                    Repository.Update(entity);
                }
            }
            
            // Details are inserted only after the master is saved, through raw SQL rather than the
            // tracked context.
            Repository.Save();

            //将盘点单的细条数据插入到数据库
            if (details != null && details.Count > 0)
            {
                //是否存在存储过程:pr_insert_im_check_detail
                bool IsExistProc = GetExistProc("pr_insert_im_check_detail");
                // Without the stored procedure, rows are inserted as individual parameterized
                // statements grouped into batches.
                if (!IsExistProc)
                {
                    List<List<string>> lstLstSQL = new List<List<string>>();
                    List<List<SqlParameter>> lstLstPars = new List<List<SqlParameter>>();
                    List<string> lstSQL = new List<string>();
                    List<SqlParameter> lstPars = new List<SqlParameter>();
                    for (int i = 0; i < details.Count; i++)
                    {
                        var detailItem = details[i];
                        #region detai信息 
                        // Each row's parameters carry the suffix _i, so names stay unique within a
                        // batch.
                        string sqlDetail = GetInsertSQL(i);
                        lstSQL.Add(sqlDetail);
                        lstPars.Add(new SqlParameter("@sheet_no_" + i, detailItem.sheet_no));
                        lstPars.Add(new SqlParameter("@item_no_" + i, detailItem.item_no));
                        lstPars.Add(new SqlParameter("@check_date_" + i, detailItem.check_date));
                        lstPars.Add(new SqlParameter("@in_price_" + i, detailItem.in_price));
                        lstPars.Add(new SqlParameter("@sale_price_" + i, detailItem.sale_price));
                        lstPars.Add(new SqlParameter("@real_qty_" + i, detailItem.real_qty));
                        lstPars.Add(new SqlParameter("@recheck_qty_" + i, detailItem.recheck_qty));
                        lstPars.Add(new SqlParameter("@memo_" + i, detailItem.memo));
                        lstPars.Add(new SqlParameter("@item_barcode_" + i, detailItem.item_barcode));
                        lstPars.Add(new SqlParameter("@row_id_" + i, detailItem.row_id));
                        lstPars.Add(new SqlParameter("@produce_date_" + i, detailItem.produce_date));
                        lstPars.Add(new SqlParameter("@valid_date_" + i, detailItem.valid_date));
                        lstPars.Add(new SqlParameter("@stock_qty_" + i, detailItem.stock_qty));
                        #endregion
                        //每次最大2000个参数,过多会报  The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Too many parameters were provided in this RPC request. The maximum is 2100.
                        if (lstPars.Count >= 2000)
                        {
                            // A SqlParameter whose Value is null counts as not supplied, so nulls
                            // are replaced with DBNull before sending.
                            lstPars.Where(e => e.Value == null).ToList().ForEach(e => e.Value = DBNull.Value);
                            var lstNewSQL = new List<string>();
                            var lstNewPars = new List<SqlParameter>();
                            // Copies are stored because lstSQL and lstPars are cleared and reused
                            // for the next batch.
                            lstNewSQL.AddRange(lstSQL);
                            lstNewPars.AddRange(lstPars);
                            lstLstSQL.Add(lstNewSQL);
                            lstLstPars.Add(lstNewPars);
                            lstSQL.Clear();
                            lstPars.Clear();
                        }
                    }
                    // This flushes the final partial batch, e.g. 200 rows give one full batch of
                    // 154 and this one of 46.
                    if (lstSQL.Count > 0)
                    {
                        lstPars.Where(e => e.Value == null).ToList().ForEach(e => e.Value = DBNull.Value);

                        var lstNewSQL = new List<string>();
                        var lstNewPars = new List<SqlParameter>();
                        lstNewSQL.AddRange(lstSQL);
                        lstNewPars.AddRange(lstPars);
                        lstLstSQL.Add(lstNewSQL);
                        lstLstPars.Add(lstNewPars);

                    }
                    for (int i = 0; i < lstLstSQL.Count; i++)
                    {
                        var lstTmpSQL = lstLstSQL[i];
                        var lstTmpPars = lstLstPars[i];
                        // Each batch runs as a single command, with its statements joined by
                        // semicolons.
                        Repository.Database.ExecuteSqlCommand(string.Join(";", lstTmpSQL), lstTmpPars.ToArray());
                    }
                }
                else
                {
                    // The rows fill a DataTable passed as the structured type im_check_detail; its
                    // columns must match the names set below.
                    var dtValues = GetNewDetailTable();
                    foreach (var detailItem in details)
                    {
                        #region detai信息
                        var r = dtValues.NewRow();
                        r["sheet_no"] = detailItem.sheet_no;
                        r["item_no"] = detailItem.item_no;
                        r["check_date"] = detailItem.check_date;
                        r["in_price"] = detailItem.in_price;
                        r["sale_price"] = detailItem.sale_price;
                        r["real_qty"] = detailItem.real_qty;
                        r["recheck_qty"] = detailItem.recheck_qty;
                        r["memo"] = detailItem.memo;
                        r["item_barcode"] = detailItem.item_barcode;
                        r["row_id"] = detailItem.row_id;
                        r["produce_date"] = detailItem.produce_date;
                        r["valid_date"] = detailItem.valid_date;
                        r["stock_qty"] = detailItem.stock_qty;
                        dtValues.Rows.Add(r);
                        #endregion   
                    }
                    var parametersDetail = new SqlParameter[]
                    {
                        new SqlParameter("@detail",SqlDbType.Structured)
                        {
                            Value=dtValues,
                            TypeName="im_check_detail"
                        }
                    };
                    // All detail rows go to the procedure in one call, so no parameter batching is
                    // needed on this path.
                    Repository.Database.ExecuteSqlCommand("pr_insert_im_check_detail @detail", parametersDetail);
                }
            }
            return true;
        }
    }
}
