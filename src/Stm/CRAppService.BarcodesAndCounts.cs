/*
 * Looks up barcode-stock rows for one item in one branch, optionally narrowed by a barcode
 * substring. It also turns a string of item type codes into a comma-joined list of Chinese labels,
 * counts the check-detail rows of a sheet, and reports whether a check-init sheet exists. Each
 * lookup reads through Repository on its own, and no state passes between the methods.
 */
using System.Text;
using EVMETOR.ESHOP5.Application.Stm;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using System;
using System.Linq;
using System.Data.Entity.Core.EntityClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Infrastructure;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService
    {

        /// <summary>
        /// Filters on stockNo as the branch; curOperId and curStockNo are not read here.
        /// </summary>
        protected virtual IQueryable<ItemBarcodeDTO> GetLikeQueryableBarcodes(string stockNo, Dictionary<string, dynamic> queryParams, string curOperId, string curStockNo)
        {
            // A missing key yields "", so a missing itemNo filters for rows whose item_no equals
            // "".
            string query = queryParams.ContainsKey("query") ? queryParams["query"].ToObject<string>() : "";
            string itemNo = queryParams.ContainsKey("itemNo") ? queryParams["itemNo"].ToObject<string>() : "";
            string branchNo = stockNo;
            var where = new List<System.Linq.Expressions.Expression<Func<t_im_barcode_stock, bool>>>();
            // A query that is empty or only whitespace adds no barcode filter, so every barcode of
            // the item in that branch is returned.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                where.Add(e => e.item_barcode.Contains(query.Trim()));

            }
            where.Add(e => e.item_no == itemNo);
            where.Add(e => e.branch_no == branchNo);
            // The result stays an IQueryable sorted by item_barcode, so callers can still page or
            // filter it before it runs.
            var queryResult = Repository.Query<t_im_barcode_stock, string>(where, e => e.item_barcode, true).Select(e => new ItemBarcodeDTO
            {
                item_no = e.item_no,
                item_barcode = e.item_barcode,
                produce_date = e.produce_date,
                valid_date = e.valid_date,
                branch_no = e.branch_no
            });
            return queryResult;
        }

        #region 取子表、执行保存、取条码等，并实现接口：IPandianDetailService



        /// <summary>
        /// 转商品类别汉字显示。用于APP
        /// </summary>
        /// <param name="itemNoTypes">商品类别，用,分隔 </param>
        /// <returns></returns>
        protected string GetItemNoTypeDesc(string itemNoTypes)
        {
            StringBuilder sbTypes = new StringBuilder();
            if (!string.IsNullOrEmpty(itemNoTypes))
            {
                // Each check tests for the character anywhere in the string, not per token, so
                // "3,0" and "0,3" both give "普通商品,制单组合". The labels follow this check order, and
                // repeated codes appear only once.
                if (itemNoTypes.Contains("0"))
                    sbTypes.Append("普通商品,");
                if (itemNoTypes.Contains("1"))
                    sbTypes.Append("捆绑商品,");
                if (itemNoTypes.Contains("2"))
                    sbTypes.Append("制单拆分,");
                if (itemNoTypes.Contains("3"))
                    sbTypes.Append("制单组合,");
                if (itemNoTypes.Contains("4"))
                    sbTypes.Append("自动转货,");
                if (itemNoTypes.Contains("A"))
                    sbTypes.Append("混售商品,");
                if (itemNoTypes.Contains("P"))
                    sbTypes.Append("自动加工,");
            }
            // Removes the trailing comma; empty or null input returns "".
            if (sbTypes.Length > 0)
                return sbTypes.ToString().TrimEnd(',');
            else
                return sbTypes.ToString();

        }

        #endregion

        public int QueryCrDetailCount(string sheet_no)
        {
            // sheet_no must not be null; it is trimmed before matching.
            sheet_no = sheet_no.Trim();
            var query = Repository.t_im_check_detail.Where(tb => tb.sheet_no.Equals(sheet_no));
            // All matching rows are loaded and counted in memory.
            var outItem = query.ToList().Count();
            return outItem;
        }

        public bool CheckPdOrder(string piciNo)
        {
            // piciNo is matched as given, without trimming.
            var query = Repository.t_im_check_init.Where(tb => tb.sheet_no.Equals(piciNo));
            var outItem = query.ToList().Count();
            if (outItem == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
