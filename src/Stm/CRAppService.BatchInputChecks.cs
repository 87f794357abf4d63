/*
 * Supplies the barcode-stock query filters and the validation checks used for batch input of
 * stock-count details. CreateLoadBarcodeStockWhereExpr reads optional entries from a parameter
 * dictionary and adds one predicate per non-empty value, so an empty dictionary yields no filters.
 * The validation methods report through a bool result plus a ref message. The fresh-code check
 * reads a configured prefix and relies on FreshItemParse to extract the item number.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain.Stm.Contract;
    using EVMETOR.ESHOP5.Entity;

    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq.Expressions;
    using System;
    using System.Transactions;
    using System.Linq;
    using System.Web.Configuration;



    public partial class CRAppService

    {

        #region 重写父类方法



        protected virtual List<Expression<Func<t_im_barcode_stock, bool>>> CreateLoadBarcodeStockWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<t_im_barcode_stock, bool>>> r_exprs = new List<Expression<Func<t_im_barcode_stock, bool>>>();


            // The query value is read through dynamic ToObject<string>(), so at run time it must
            // offer that method, as a JSON token does.
            string QueryText = dicQueryParams.ContainsKey("query") ? ((dynamic)dicQueryParams["query"]).ToObject<string>() : "";
            if (!string.IsNullOrEmpty(QueryText))
            {
                r_exprs.Add(e => e.item_barcode.Contains(QueryText));
            }

            string branchNo = dicQueryParams.ContainsKey("branchNo") ? ((dynamic)dicQueryParams["branchNo"]).ToObject<string>() : "";
            if (!string.IsNullOrEmpty(branchNo))
            {
                r_exprs.Add(e => e.branch_no == branchNo);
            }

            // Convert.ToString accepts a value of any type here, unlike the dynamic reads above.
            string item_no = (dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "").ToString();
            if (!string.IsNullOrEmpty(item_no))
            {
                r_exprs.Add(e => e.item_no == item_no);
            }

            bool checkedOrNot = false;

            //是否只盘点有库存的商品
            if (dicQueryParams.ContainsKey("checked"))
            {
                // A value that cannot be read as a bool falls back to false, so no stock filter is
                // added.
                checkedOrNot = SIConverter.TryBool((dynamic)dicQueryParams["checked"], false);


                if (checkedOrNot)
                {
                    r_exprs.Add(e => e.stock_qty > 0);
                }
            }

            return r_exprs;

        }

        public virtual bool ValidateBeforeBatchInputDetails(Dictionary<string, object> param, string operId, string branchNo, ref string msg)
        {
            // A null dictionary skips the Validator and counts as valid.
            if (param != null)
            {

                if (!Validator.ValidateBeforeBatchInputDetails(param, ref msg))
                    return false;
            }
            return true;
        }

        //盘点增补：重写该方法
        public virtual bool ValidateItemNoIsOrNotFreshNo(Dictionary<string, object> queryParams, ref string msg)
        {
            bool is_FreshNo = false;
            string item_barcode = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            // The fresh-code prefix comes from the "pos_plu_freshno" setting, with "22" given as
            // the default argument.
            string freshHead = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string item_No = "";
            bool isPluFlag = false;
            bool isFreshFlag = false;
            decimal quantity = 0;
            decimal Price = 0;
            // An empty prefix or a code without it counts as not fresh.
            if (!string.IsNullOrEmpty(freshHead) && item_barcode.StartsWith(freshHead))
            {
                // The length is taken from the trimmed scanned code before item_barcode is
                // replaced by the parsed item number.
                int lgth = item_barcode.Trim().Length;
                FreshItemParse(freshHead, item_barcode.Trim(), out item_No, out isPluFlag, out isFreshFlag, out quantity, out Price);
                if (isPluFlag)
                {
                    item_barcode = item_No;
                    is_FreshNo = true;
                    // For example, a 13-character code parsed to item 123456 gives msg
                    // "13|123456".
                    msg = lgth + "|" + item_barcode;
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

          
            return is_FreshNo;

        }

        #endregion


    }




}
