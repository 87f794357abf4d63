/*
 * Builds LINQ filter predicates for barcode stock queries from a parameter dictionary, and runs
 * two checks: batch stocktake detail input, which is passed to Validator, and whether an item code
 * is a fresh-goods barcode. Each predicate is added only when its parameter is present and
 * non-empty, so an empty dictionary yields an empty list. The fresh-goods check reads its prefix
 * from system settings and relies on FreshItemParse to split the code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Lantelin;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain;
using Gma.QrCodeNet;


namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService
    {
        protected virtual List<Expression<Func<t_im_barcode_stock, bool>>> CreateLoadBarcodeStockWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            //初始化where条件表达式集合
            List<Expression<Func<t_im_barcode_stock, bool>>> listWhereExpr = new List<Expression<Func<t_im_barcode_stock, bool>>>();
            //商品条码
            string query = dicQueryParams.ContainsKey("query") ? ((dynamic)dicQueryParams["query"]).ToObject<string>() : "";
            if (!string.IsNullOrEmpty(query))
            {
                // Substring match, so a query of "690" matches a barcode of "6901234".
                listWhereExpr.Add(e => e.item_barcode.Contains(query));
            }
            
            //机构
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? ((dynamic)dicQueryParams["branchNo"]).ToObject<string>() : "";

            if (!string.IsNullOrEmpty(branchNo))
            {
                listWhereExpr.Add(e => e.branch_no == branchNo);
            }

            //根据商品编码查询
            string item_no = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            if (!string.IsNullOrEmpty(item_no))
            {
                listWhereExpr.Add(e => e.item_no == item_no);
            }




            //是否盘点
            bool _checked = dicQueryParams.ContainsKey("checked") ? SIConverter.TryBool((dynamic)dicQueryParams["checked"], false) : false;
            // When "checked" is missing, the flag stays false and no stock filter is added.
            if (_checked)
            {
                //查询存货大于0的进行盘点操作
                listWhereExpr.Add(e => e.stock_qty > 0);
            }
            // Holds at most four predicates, one per recognised parameter.
            return listWhereExpr;
        }
        /// <summary>
        /// 盘点批量新增明细的验证
        /// </summary>
        public virtual bool ValidateBeforeBatchInputDetails(Dictionary<string, object> param, string operId, string branchNo,  ref string msg)
        {
            // A null param skips validation and counts as valid.
            if (param != null)
            {
                //输入的参数验证
                if (!Validator.ValidateBeforeBatchInputDetails(param,  ref msg))
                {
                    return false;
                }
               
            }
            return true;
        }

        /// <summary>
        /// 验证传入的商品是否是或者部分有新鲜项目
        /// </summary>
        public virtual bool ValidateItemNoIsOrNotFreshNo(Dictionary<string, object> queryParams, ref string msg)
        {
            bool result = false;
            //商品编号
            string item_no = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            string out_msg = "";
            bool isPrice = false, isActRma = false;
            decimal out_num = 0, out_fresh_price = 0;
            //生鲜商品编码前缀
            string FreshItemPrefix = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            // The prefix is tested against the untrimmed code, while length and parsing below use
            // the trimmed code.
            if (!string.IsNullOrEmpty(FreshItemPrefix) && item_no.StartsWith(FreshItemPrefix))
            {
                // Length is taken before item_no is overwritten by the parsed value.
                int len = item_no.Trim().Length;
                FreshItemParse(FreshItemPrefix, item_no.Trim(), out out_msg, out isPrice, out isActRma, out out_num, out out_fresh_price);
                if (isPrice)
                {
                    item_no = out_msg;
                    result = true;
                    // On success msg becomes "length|parsed code"; a 13-character code parsed to
                    // "12345" gives "13|12345".
                    msg = len + "|" + item_no;
                }
                else
                {
                    msg = "不是生鲜条码";
                }

            }
            else
            {
                // Codes that lack the prefix get the same message as codes that fail parsing.
                msg = "不是生鲜条码";
            }
            return result;
        }
    }
}
