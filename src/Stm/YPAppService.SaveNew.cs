/*
 * Detects fresh-product barcodes, builds filters for barcode stock queries, and saves a
 * stock-check record made of a master and its details. ValidateItemNoIsOrNotFreshNo compares an
 * item number with a configured prefix and rewrites it through FreshItemParse. SaveNew writes the
 * master first, then writes the details either through the repository or through a stored
 * procedure. When it uses the procedure, it sends the details as a table-valued parameter whose
 * layout comes from GetNewDetailTable.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService
    {








        public virtual bool ValidateItemNoIsOrNotFreshNo(Dictionary<string, dynamic> queryParams, ref string msg)
        {
            
            bool isFresh = false;

            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";

            // The prefix comes from system setting pos_plu_freshno, with "22" as the default
            // value.
            string freshNo = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);

            string replaceItemNo = "";
            bool isok = false; bool isweight = false;
            decimal parseweightqty = 0; decimal parseamount = 0;
            // If the prefix is empty, no item counts as fresh. The prefix test runs on the
            // untrimmed itemNo.
            if (!string.IsNullOrEmpty(freshNo) && itemNo.StartsWith(freshNo))
            {
                // The length is taken before parsing, so msg reports the length of the scanned
                // code and not of the replacement. For example, a 13-character code gives "13|"
                // followed by the parsed item number.
                int itemlen = itemNo.Trim().Length;
                // Only the replacement item number and the isok flag are used here. The parsed
                // weight and amount are discarded.
                FreshItemParse(freshNo, itemNo.Trim(), out replaceItemNo, out isok, out isweight, out parseweightqty, out parseamount);
                if (isok)
                {
                    itemNo = replaceItemNo;
                    isFresh = true;
                    msg = itemlen + "|" + itemNo;
                }
                else
                {
                    msg = "不是生鲜条码";
                }
            }
            else
            {
                msg = "不是生鲜条码";
            }
            return isFresh;
        }


        /// <summary>
        /// 创建货码库存过滤条件
        /// </summary>
        protected virtual List<Expression<Func<t_im_barcode_stock, bool>>> CreateLoadBarcodeStockWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            // Each condition is added only when its parameter is present and non-empty. With no
            // parameters, the list is empty.
            List<Expression<Func<t_im_barcode_stock, bool>>> lstWhere = new List<Expression<Func<t_im_barcode_stock, bool>>>();
            string query = dicQueryParams.ContainsKey("query") ? dicQueryParams["query"].ToObject<string>() : "";

            if (!string.IsNullOrEmpty(query))
            {
                // The query text is a substring match on the barcode. Branch and item use exact
                // equality.
                lstWhere.Add(e => e.item_barcode.Contains(query));
            }

            string branchNo = dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"].ToObject<string>() : "";

            if (!string.IsNullOrEmpty(branchNo))
            {

                lstWhere.Add(e => e.branch_no == branchNo);
            }

            string item_no = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            if (!string.IsNullOrEmpty(item_no))
            {
                lstWhere.Add(e => e.item_no == item_no);
            }

            if (dicQueryParams.ContainsKey("checked"))
            {
                // If "checked" is missing or false, zero-stock barcodes stay in the results.
                if (SIConverter.TryBool(dicQueryParams["checked"], false))
                {
                    //过滤掉库存为0的货码
                    lstWhere.Add(e => e.stock_qty > 0);
                }
            }

            return lstWhere;
        }


        protected override bool SaveNew(t_im_checkrecord_master master, List<t_im_checkrecord_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // The master is added and saved in its own Save call before any detail is written.
                Repository.Add<t_im_checkrecord_master>(master);
                Repository.Save();


                if (details != null && details.Count > 0)
                {

                    // If the procedure does not exist in the database, the details are inserted
                    // through the repository instead.
                    var existProc = GetExistProc("pr_insert_im_checkrecord_detail");

                    if (!existProc)
                    {

                        Repository.Add<t_im_checkrecord_detail>(details);
                        Repository.Save();
                    }
                    else
                    {


                        DataTable detailDt = GetNewDetailTable();

                        foreach (var d in details)
                        {
                            var dr = detailDt.NewRow();
                            dr["sheet_no"] = d.sheet_no;
                            dr["item_no"] = d.item_no;
                            dr["c_qty"] = d.c_qty;
                            dr["f_qty"] = d.f_qty;
                            dr["m_qty"] = d.m_qty;
                            dr["item_barcode"] = d.item_barcode;
                            dr["row_id"] = d.row_id;
                            detailDt.Rows.Add(dr);
                        }

                        // SQL Server matches table-valued parameter columns by position. The
                        // column order from GetNewDetailTable must therefore follow the
                        // im_checkrecord_detail table type.
                        SqlParameter[] paras = new SqlParameter[] {
                        new SqlParameter("@detail", System.Data.SqlDbType.Structured) { Value = detailDt, TypeName = "im_checkrecord_detail" }
                    };

                        Repository.Database.ExecuteSqlCommand("pr_insert_im_checkrecord_detail @detail", paras);
                    }

                }

                return true;

            }
            catch (Exception ex)
            {
                // Any exception is reported only through err and the false return value. It is not
                // rethrown.
                err = ex.Message;
                return false;
            }
        }

        private DataTable GetNewDetailTable()
        {
            // Each column is added by name only, which makes it a string column. The row values
            // assigned in SaveNew are stored in that form.
            DataTable detailDt = new DataTable()
            {
                Columns = { "sheet_no", "item_no", "c_qty", "f_qty", "m_qty", "item_barcode", "row_id" }
            };
            return detailDt;
        }

        /// <summary>
        /// Each read calls the settings service again. The value is not cached.
        /// </summary>
        public bool ItemBatch { get { return base.SysSettingSrv.ItemBatch(); } }


    }
}
