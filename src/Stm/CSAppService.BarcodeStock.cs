/*
 * Builds filtered, ordered queries over the barcode stock table for one branch.
 * GetLikeQueryableBarcodes returns barcode rows for one item in one branch, optionally matching
 * part of a barcode, as DTOs. LoadBarcodeStock starts from the branch, adds the filters that
 * CreateLoadBarcodeStockWhereExpr derives from the request parameters, counts the matches and then
 * pages or sorts them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService
    {
        protected virtual IQueryable<ItemBarcodeDTO> GetLikeQueryableBarcodes(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curStockNo)
        {
            // Parameter values are read through a dynamic ToObject<string>() call, so each stored
            // value must expose that method; a missing key yields an empty string.
            string query = queryParams.ContainsKey("query") ? ((dynamic)queryParams["query"]).ToObject<string>() : "";
            string itemNo = queryParams.ContainsKey("itemNo") ? ((dynamic)queryParams["itemNo"]).ToObject<string>() : "";
            // The branch comes from the stockNo argument, not from queryParams.
            string branchNo = stockNo;
            List<Expression<Func<t_im_barcode_stock, bool>>> whereLambdaList = new List<Expression<Func<t_im_barcode_stock, bool>>>();
            // The text filter uses the trimmed query, and it is skipped when the query is blank or
            // only spaces.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                whereLambdaList.Add(e => e.item_barcode.Contains(query.Trim()));
            }
            // The item and branch filters are always added, so an empty itemNo matches only rows
            // whose item_no equals the empty string.
            whereLambdaList.Add(e => e.item_no == itemNo);
            whereLambdaList.Add(e => e.branch_no == branchNo);
            var queryAble = Repository.Query<t_im_barcode_stock,string>(whereLambdaList,e=>e.item_barcode , true);
            var rbDtoLst = queryAble.Select(e => new ItemBarcodeDTO
            {
                item_no = e.item_no,
                item_barcode = e.item_barcode,
                produce_date = e.produce_date,
                valid_date = e.valid_date,
                branch_no = e.branch_no,
            });
            return rbDtoLst;
        }

        public virtual IQueryable<t_im_barcode_stock> LoadBarcodeStock(string branchNo, Dictionary<string, object> dicQueryParams, int? pageIndex, int? pageSize, out int total)
        {          
            IQueryable<t_im_barcode_stock> query = Repository.t_im_barcode_stock.Where(p => p.branch_no == branchNo);
            List <Expression<Func<t_im_barcode_stock, bool>>> whereLambList = CreateLoadBarcodeStockWhereExpr(dicQueryParams); 
            if (whereLambList != null && whereLambList.Count> 0)
            {
                foreach (Expression<Func<t_im_barcode_stock, bool>> whereLamb in whereLambList)
                {
                    query = query.Where(whereLamb); 
                }
            }
            // The total is counted after all filters but before paging, so it is the full match
            // count rather than the page size.
            total = query.Count();
            IQueryable < t_im_barcode_stock > ret;
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                  // pageIndex is 1-based: for example, pageIndex 3 with pageSize 20 skips 40 rows
                  // and takes the next 20.
                  ret=  query
                   .OrderBy(i => i.item_barcode)
                   .Skip(pageSize.Value * (pageIndex.Value-1))
                   .Take(pageSize.Value);
            }
            else
            {
                  query = query.OrderByDescending(e => e.produce_date).OrderByDescending(e => e.valid_date);
                ret =query; 
            }
            return ret;
        }
        protected virtual List<Expression<Func<t_im_barcode_stock, bool>>> CreateLoadBarcodeStockWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            string query = dicQueryParams.ContainsKey("query") ? ((dynamic)dicQueryParams["query"]).ToObject<string>() : "";
            // A non-empty branchNo here is ANDed with the branchNo argument of LoadBarcodeStock,
            // so the two must agree or no rows match.
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? ((dynamic)dicQueryParams["branchNo"]).ToObject<string>() : "";
            // itemNo goes through Convert.ToString, so a value without ToObject is still accepted.
            string itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString((dynamic)dicQueryParams["itemNo"]) : "";
            List<Expression<Func<t_im_barcode_stock, bool>>> whereLamList = new List<Expression<Func<t_im_barcode_stock, bool>>>();
            // Each empty value adds no filter, so an empty dictionary returns an empty list.
            if (!string.IsNullOrEmpty(query))
            {
                whereLamList.Add(e => e.item_barcode.Contains(query));
            }
            if (!string.IsNullOrEmpty(branchNo))
            {
                whereLamList.Add(e => e.branch_no == branchNo);
            }
            if (!string.IsNullOrEmpty(itemNo))
            {
                whereLamList.Add(e => e.item_no == itemNo);
            }
            return whereLamList;
        }
    }
}
