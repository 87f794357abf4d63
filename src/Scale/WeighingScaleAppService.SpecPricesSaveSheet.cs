/*
 * Looks up the branch that a weighing scale belongs to, works out an item's special price, pages
 * through barcode stock, and saves scale sheets and scale item data. The price methods combine a
 * value from GetPSPrice with a value from GetDMPrice, or with a caller-supplied DMPriceModel list.
 * They keep the lower of the two when both are positive, otherwise whichever one is positive,
 * otherwise 0. LoadBarcodeStock stacks the filters built by CreateLoadBarcodeStockWhereExpr onto a
 * branch filter before counting and paging. The two save methods build a model first and then
 * persist it inside one database transaction, reporting failure as 0 plus a message in err.
 */
#region

using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using Quartz.Impl.AdoJobStore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using System.Linq.Expressions;

#endregion

namespace EVMETOR.ESHOP5.Application.Scale
{
    public partial class WeighingScaleAppService
    {
        /// <summary>
        /// Matches code and name exactly. A missing key becomes "", so it only matches rows whose
        /// stored value is "". Returns the first match's branch_no, or "" when nothing matches.
        /// There is no ordering, so if several rows match, the database decides which one comes
        /// first.
        /// </summary>
        public string GetScaleByBrachNo(Dictionary<string, dynamic> param)
        {
            // Values are dynamic, so the conversion to string happens at runtime. A non-string
            // value makes the assignment throw instead of falling back to "".
            string scale_code = param.ContainsKey("scale_code") ? param["scale_code"] : "";
            string scale_name = param.ContainsKey("scale_name") ? param["scale_name"] : "";

            var queryScaleInfo = Repository.t_bd_scale_info
                .Where(a => a.scale_code == scale_code && a.scale_name == scale_name)
                .Select(a => new WeighingScaleDTO { branch_no = a.branch_no });

            var resList = queryScaleInfo.ToList();

            if (resList.Count > 0)
            {
                return resList.First().branch_no;
            }
            return "";
        }
        public decimal GetSpecPrice(string curBranchNo, Dictionary<string, dynamic> param)
        {
            string item_no = param.ContainsKey("item_no") ? param["item_no"] : "";

            decimal result = GetPSPrice(curBranchNo, item_no);
            return result;
        }

        public decimal GetDMSpecPrice(string curBranchNo, Dictionary<string, dynamic> param)
        {
            string item_no = param.ContainsKey("item_no") ? param["item_no"] : "";

            decimal result = GetDMPrice(curBranchNo, item_no);
            return result;
        }

        /// <summary>
        /// Example: a=12.5 and b=10 gives 10; a=0 and b=8 gives 8; a=-3 and b=0 gives 0. Negative
        /// prices are treated like missing ones. On a tie, b is returned, which has the same value.
        /// </summary>
        public decimal GetSpecPrices(string curBranchNo, Dictionary<string, dynamic> param)
        {
            string item_no = param.ContainsKey("item_no") ? param["item_no"] : "";

            decimal a = GetPSPrice(curBranchNo, item_no);
            decimal b = GetDMPrice(curBranchNo, item_no);

            if (a > 0)
            {
                if (b > 0)
                {
                    if (a >= b)
                    {
                        return b;
                    }
                    else
                    {
                        return a;
                    }
                }
                else
                {
                    return a;
                }
            }
            else
            {
                if (b > 0)
                {
                    return b;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Takes the second price from listDM instead of calling GetDMPrice. The selection rule
        /// matches GetSpecPrices, and despite the nullable return type, every path returns a
        /// number.
        /// </summary>
        public decimal? GetSpecPrice(string curBranchNo, string item_no, List<DMPriceModel> listDM)
        {
            List<string> ItemArray = new List<string>();
            List<DMPriceModel> DMList = new List<DMPriceModel>();
            // Keeps only the first entry per item_no. For example, entries for item A priced 5 and
            // then 4 leave only the 5.
            foreach (DMPriceModel cur in listDM)
            {
                if (!ItemArray.Contains(cur.item_no))
                {
                    ItemArray.Add(cur.item_no);
                    DMList.Add(cur);
                }
            }

            decimal ps = 0;
            decimal dm = 0;

            ps = GetPSPrice(curBranchNo, item_no);
            // An item_no absent from the list counts as a price of 0, which lets ps win if it is
            // positive.
            dm = DMList.Where(i => i.item_no == item_no).FirstOrDefault() == null
                ? 0
                : DMList.Where(i => i.item_no == item_no).FirstOrDefault().spec_saleprice;

            if (ps > 0)
            {
                if (dm > 0)
                {
                    if (ps >= dm)
                    {
                        return dm;
                    }
                    else
                    {
                        return ps;
                    }
                }
                else
                {
                    return ps;
                }
            }
            else
            {
                if (dm > 0)
                {
                    return dm;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// A null param is treated as valid. Otherwise the check is delegated to the overload that
        /// reads branchNo from the dictionary.
        /// </summary>
        public virtual bool ValidateBeforeBatchInputDetails(Dictionary<string, object> param, string operId, string branchNo, ref string msg)
        {
            if (param != null)
            {
                if (!ValidateBeforeBatchInputDetails(param, ref msg))
                {
                    return false;
                }
            }
            return true;
        }

        public bool ValidateBeforeBatchInputDetails(Dictionary<string, dynamic> param, ref string err)
        {
            // A missing "branchNo" key yields "", which fails the check below.
            string branchNo = param.ContainsKey("branchNo") ? param["branchNo"] : "";

            if (!checkBranchStock(branchNo, true, ref err))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Only emptiness is tested. On failure, msg is set to a message saying the scale's
        /// warehouse is empty.
        /// </summary>
        private bool checkBranchStock(string branchNo, bool isBranchNo, ref string msg)
        {
            if (string.IsNullOrEmpty(branchNo))
            {
                msg = "电子秤所属仓库为空!";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every row is restricted to branchNo, and the extra filters are ANDed on top of that.
        /// total is counted after filtering but before paging, so it reflects all matches rather
        /// than just the page.
        /// </summary>
        public virtual IQueryable<t_im_barcode_stock> LoadBarcodeStock(string branchNo, Dictionary<string, object>
            dicQueryParams, int?
            pageIndex, int? pageSize, out int total)
        {
            var query = Repository.t_im_barcode_stock.Where(p => p.branch_no == branchNo);

            var whereExprs = CreateLoadBarcodeStockWhereExpr(dicQueryParams);

            if (whereExprs != null && whereExprs.Count > 0)
            {
                foreach (var expr in whereExprs)
                {
                    query = query.Where(expr);
                }
            }

            total = query.Count();

            IQueryable<t_im_barcode_stock> items;

            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based. For example, pageIndex 3 with pageSize 20 skips 40 rows
                // and takes 20, in barcode order.
                items = query.OrderBy(i => i.item_barcode).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            else
            {
                // Without both paging values, the whole filtered set is returned, sorted by the
                // date columns in descending order.
                query = query.OrderByDescending(e => e.produce_date).OrderByDescending(e => e.valid_date);
                items = query;
            }

            return items;
        }

        protected virtual List<Expression<Func<t_im_barcode_stock, bool>>> CreateLoadBarcodeStockWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            var exprList = new List<Expression<Func<t_im_barcode_stock, bool>>>();
            // ToObject<string>() is resolved at runtime, so the "query" and "branchNo" values must
            // be objects that offer it, such as Newtonsoft JTokens. "itemNo" goes through
            // Convert.ToString and accepts any value. A null dictionary throws at ContainsKey.
            string query = dicQueryParams.ContainsKey("query") ? dicQueryParams["query"].ToObject<string>() : "";
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"].ToObject<string>() : "";
            string item_no = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";

            if (!string.IsNullOrEmpty(query))
        {
                // Substring match on the barcode, so "123" also matches "A1234".
                exprList.Add(e => e.item_barcode.Contains(query));
            }
            if (!string.IsNullOrEmpty(branchNo))
        {
				// This is combined with the branch filter already applied in LoadBarcodeStock. If
				// the two branch numbers differ, no rows can match.
				exprList.Add(e => e.branch_no == branchNo);
			}

            if (!string.IsNullOrEmpty(item_no))
            {
                exprList.Add(e => e.item_no == item_no);
            }
			
			return exprList;
		}



        public virtual int SaveSheet(List<ScaleDTO> mstDTO, List<ScaleDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName,
            ref string err, FocusHelper focus = null)
        {
            // These checks run outside the try, so they reach the caller as exceptions instead of
            // being turned into err. Empty lists are not rejected.
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");
            
            try
            {
                // The model is built before the transaction opens. An exception here is caught by
                // the outer handlers and reported through err.
                var model = CreateNewMaster(mstDTO,detDTOs, branchNo);
                using (DbContextTransaction dbTran = this.Repository.Database.BeginTransaction())
                {
                    //保存新表数据
                    try
                    {
                        // When SaveNew fails, returning disposes the uncommitted transaction,
                        // which rolls it back in EF6. err keeps whatever SaveNew set.
                        if (!SaveNew(model, ref err))
                            return 0;

                        dbTran.Commit();
                    }
                    catch (Exception e)
                    {
                        dbTran.Rollback();//暂时都报错
                        // The rethrow lands in the outer catches below, which turn it into a 0
                        // return and a message.
                        throw e;
                    }
                    
                }
                return 1;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                // This fixed message asks the user to reopen the sheet because another user
                // changed it. It is returned instead of the exception text.
                err = "此单据已被其它用户修改，请重新打开！";
                return 0;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return 0;
            }
          
        }

        /// <summary>
        /// Saves only detail rows, with no master. Unlike SaveSheet, it rolls back explicitly when
        /// SaveNewBalanceInfo reports failure.
        /// </summary>
        public virtual int SaveItemInfo(List<ScaleDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName,
           ref string err, FocusHelper focus = null)
        {
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");

            try
            {
                // Built outside the transaction. A failure here is reported through err with a
                // return value of 0.
                var model = CreateNewBalanceInfo(detDTOs);
                using (DbContextTransaction dbTran = this.Repository.Database.BeginTransaction())
                {
                    //保存新表数据
                    try
                    {
                        if (!SaveNewBalanceInfo(model, ref err))
                        {
                            dbTran.Rollback();
                            return 0;
                        }
                        dbTran.Commit();     
                                           
                    }
                    catch (Exception e)
                    {
                        dbTran.Rollback();//暂时都报错
                        throw e;
                    }

                }
                return 1;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                // Same handling as SaveSheet: a concurrency conflict becomes a fixed message, and
                // any other exception surfaces its Message.
                err = "此单据已被其它用户修改，请重新打开！";
                return 0;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return 0;
            }

        }
    }
}
