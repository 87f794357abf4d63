/*
 * Supplies the delivery-outbound sheet service with paged detail lines for a sheet, the logistics
 * (express) records attached to a sheet, and the item picker used when building a sheet.
 * GetDetails validates its arguments, fetches rows through the Inner helpers, converts them to
 * DTOs for the given branch, and the sorted overload first checks the master's approve flag. The
 * express methods validate input and report failures through the err reference. Each write through
 * Repository is saved at once. LoadSelectItems builds raw SQL by query type, binds the item number
 * with wildcard rules, filters and sorts in memory, then optionally fills batch dates from barcode
 * stock rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 配送出库
    /// </summary>
    public partial class UOAppService
    {
        #region iuapi
        /// <summary>
        /// 根据订货单号获取单据明细
        /// </summary>
        /// <param name="sheetNo">订货单号</param>
        /// <returns>响应参数列表</returns>
        public List<SODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // Null pageIndex and pageSize pass validation; only an explicit negative index or a
            // size of zero or less is rejected.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");

            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<SODetailDTO> returnList = new List<SODetailDTO>();
            // total is set by GetInnerDetails, not counted from the converted list.
            var query_details = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);

            var list = GetDetailDTO(query_details, branchNo);

            // An empty or null conversion result still yields an empty list, never null.
            if (list != null && list.Any())
            {
                returnList.AddRange(list);
            }
            return returnList;
        }

        /// <summary>
        /// 根据条件获取单据多个明细信息
        /// </summary>
        /// <param name="sheetNo">订货单号</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <returns></returns>
        public List<SODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");

            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<SODetailDTO> returnList = new List<SODetailDTO>();

            // When the master's approve_flag is "1", lines come from the origin details with an
            // empty sort and ascending order. The caller's sort and asc are then ignored and no
            // in-memory reordering is applied on this branch.
            if (GetMaster(sheetNo).approve_flag == "1")
            {
                var query_originDetails = GetInnerOriginDetails(sheetNo, pageIndex, pageSize, "", true, out total);

                var list1 = GetOriginDetailDTO(query_originDetails, branchNo);

                if (list1 != null && list1.Any())
                {
                    returnList.AddRange(list1);
                }

                return returnList;
            }
            var query_details = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);

            var list = GetDetailDTO(query_details, branchNo);

            if (list != null && list.Any())
            {
                returnList.AddRange(list);
            }
            // The current-page DTOs are reordered in memory through a curried function that takes
            // sort first and then asc, on top of the sort already passed to GetInnerDetails.
            returnList = OrderByDetailDTOList(returnList).Invoke(sort).Invoke(asc);

            return returnList;
        }
        #endregion

        #region 物流公司单据关联方法

        /// <summary>
        /// 获取订货单关联物流公司信息
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public SOExpressDTO GetSheetExpress(string sheetNo)
        {
            // Returns only the first express record matching the sheet, or null when there is
            // none; QuerySheetExpress lists all of them.
            var mExpress = Repository.t_wm_express.FirstOrDefault(p => p.sheet_no == sheetNo);
            if (mExpress == null)
            {
                return null;
            }
            return ConvertWmExpress(mExpress);
        }

        /// <summary>
        /// 保存物流公司单据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public SOExpressDTO SaveSheetExpress(SOExpressDTO entity, ref string err)
        {
            // Checks run in order and the first failure sets err and returns null. On success the
            // same input entity is returned and err is left unchanged.
            if (string.IsNullOrWhiteSpace(entity.SheetNo))
            {
                err = "单据不存在";
                return null;
            }

            if (string.IsNullOrWhiteSpace(entity.ExpressName))
            {
                err = "物流公司必填";
                return null;
            }
            if (string.IsNullOrWhiteSpace(entity.ExpressNo))
            {
                err = "物流单号必填";
                return null;
            }
            var model = ConvertSOExpressDTO(entity);

            // The sheet must exist in t_wm_sheet_master; the lookup uses the converted model's
            // sheet_no.
            if (!Repository.t_wm_sheet_master.Any(p => p.sheet_no == model.sheet_no))
            {
                err = "单据无效";
                return null;
            }

            // Add followed by Save persists the new row immediately.
            Repository.Add(model);
            Repository.Save();

            return entity;
        }

        /// <summary>
        /// 修改物流公司单据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public SOExpressDTO EditSheetExpress(SOExpressDTO entity, ref string err)
        {
            // Only the Id is checked for existence here; the sheet number is not validated on
            // edit.
            if (entity.Id < 1)
            {
                err = "信息不存在";
                return null;
            }
            if (string.IsNullOrWhiteSpace(entity.ExpressName))
            {
                err = "物流公司必填";
                return null;
            }
            if (string.IsNullOrWhiteSpace(entity.ExpressNo))
            {
                err = "物流单号必填";
                return null;
            }

            var model = ConvertSOExpressDTO(entity);

            // Only express_name, express_no and memo are written back, so other fields of the
            // converted model, such as sheet_no, keep their stored values.
            var properties = new List<System.Linq.Expressions.Expression<Func<t_wm_express, object>>>();
            properties.Add(e => e.express_name);
            properties.Add(e => e.express_no);
            properties.Add(e => e.memo);

            Repository.UpdateProperties(model, properties);
            Repository.Save();

            return entity;
        }

        /// <summary>
        /// Deletes one express record by Id, returning false with err set when the Id is below 1 or
        /// no row matches.
        /// </summary>
        public bool DeleteSheetExpress(long id, ref string err)
        {
            if (id < 1)
            {
                err = "Id不能为空";
                return false;
            }
            var model = Repository.t_wm_express.FirstOrDefault(p => p.Id == id);
            if (model == null)
            {
                err = "数据不存在";
                return false;
            }
            Repository.Remove(model);
            Repository.Save();
            return true;
        }


        /// <summary>
        /// 查询物流公司列表
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public List<SOExpressGridDTO> QuerySheetExpress(string sheetNo, string keyword)
        {
            // The keyword, when given, matches a substring of either the express number or the
            // express name.
            var query = Repository.t_wm_express.Where(p => p.sheet_no == sheetNo);
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                query = query.Where(p => p.express_no.Contains(keyword) || p.express_name.Contains(keyword));
            }
            // Newest operation date comes first.
            var list = query.OrderByDescending(p => p.oper_date).ToList();
            // No matching records returns null rather than an empty list, so callers must check
            // for null.
            if (list == null || list.Count <= 0)
            {
                return null;
            }
            var listDto = new List<SOExpressGridDTO>();
            foreach (var entity in list)
            {
                var dto = ConvertToSOExpressGridDTO(entity);
                if (dto != null)
                    listDto.Add(dto);
            }
            return listDto;
        }


        /// <summary>
        /// A null entity yields null, which the loop in QuerySheetExpress skips.
        /// </summary>
        private SOExpressGridDTO ConvertToSOExpressGridDTO(t_wm_express entity)
        {
            if (entity == null)
            {
                return null;
            }
            return new SOExpressGridDTO()
            {
                Id = entity.Id,
                express_name = entity.express_name,
                express_no = entity.express_no,
                memo = entity.memo,
                Oper_date = entity.oper_date
            };
        }



        /// <summary>
        /// Memo is not copied into this DTO, unlike the grid DTO.
        /// </summary>
        private SOExpressDTO ConvertWmExpress(t_wm_express entity)
        {
            return new SOExpressDTO
            {
                Id = entity.Id,
                SheetNo = entity.sheet_no,
                ExpressName = entity.express_name,
                ExpressNo = entity.express_no
            };
        }
        #endregion


        /// <summary>
        /// 选择商品
        /// </summary>
        /// <param name="type">查询类型： 小类(cls)|品牌(brand)|供应商(supply)</param>
        /// <param name="id">查询类型的编号</param>
        /// <param name="stockNo">门店编号</param>
        /// <param name="dicQueryParams">
        /// 查询参数key:value
        /// goodsContaining:包含发货商品,1为包含发货商品,0为不包含
        /// isParent:是否关联查询父商品信息,1是0否
        /// itemNos:商品列表,itemNo:商品条码
        /// cls1:大类，brand1:品牌,startSale:开始售卖时间,endSale:结束售卖时间,saleFlag:售卖状态,minCost:最低成本价,maxCost:最高成本价,minStock:最小库存数,maxStock:最大库存数,barcode:条码,sceneItemNo:商品货号
        /// submitOrder:配送开始时间,reachDate:配送到货日,dueDate:档案建档日期，与submitOrder和reachD一起入参，表示档案建档日期小于入参的日期
        /// OtherFlags:标记备用字段Other_Flag根据标记(,)拆分后为"XS","长期","短期"三个值的任意组合
        /// return:List<Accounting.Wholesale.Models.SOItemDTO>，总数,业务类型(订货|出库|自采出库|配送出库|内购订货|竞价订货)参见SalesOrderType
        /// </param>
        /// <returns>List<Accounting.Wholesale.Models.SOItemDTO>，总数</returns>
        public override List<SOItemDTO> LoadSelectItems(string type, string id, string stockNo,
            Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            #region 获取查询商品数据
            List<SOItemDTO> listReturn = new List<SOItemDTO>();
            //声明返回总页数

            total = 0;

            string sql = string.Empty;

            // type picks the SQL builder; any other value leaves sql as an empty string.
            switch (type)
            {
                case "cls":
                    sql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    sql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    sql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                default:
                    break;
            }
            // sortItemNo keeps the raw item number before any wildcards are added, for the
            // exact-match ordering.
            string itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            string sortItemNo = itemNo;
            if (itemNo != "")
            {
                // Rows whose item_no equals the raw input sort first, because the empty string
                // orders before any other value. This relies on the built SQL exposing the item
                // table as alias ii.
                sql += " order by case when ii.item_no = @sortitemno then '' else ii.item_no END ";
            }

            //判断是否精确查询
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;

            //如果是13位的数字则进行精确匹配
            if (!string.IsNullOrEmpty(itemNo) && (!SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13))
            { }
            else
            {
                // A 13-character non-Chinese item number is bound unchanged. Otherwise, unless
                // exact match is requested, a non-Chinese value of 10 or more characters gets a
                // trailing %, for example "1234567890" becomes "1234567890%", and anything else is
                // wrapped, for example "abc" becomes "%abc%" and empty becomes "%%". Trim is used
                // only for the length test; the bound value is not trimmed.
                if (!isItemExactMatch)
                {
                    if (!string.IsNullOrEmpty(itemNo) && (itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo)))
                    {
                        itemNo += "%";
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }

            // All three parameters are always bound. @sortitemno is referenced by the order clause
            // appended above.
            List<SqlParameter> param_list = new List<SqlParameter>() 
            {
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", itemNo),
                new SqlParameter("@sortitemno", sortItemNo)
            };
            // Entity Framework maps result columns to SOItemDTO properties by name.
            List<SOItemDTO> listItems = Repository.Database.SqlQuery<SOItemDTO>(sql, param_list.ToArray()).ToList();
            // Filtering happens after loading, dropping combine_sta "8" and keeping only
            // SeasonalGoods "1". Only survivors are counted in total.
            listItems = listItems.FindAll(x => x.combine_sta != "8");
            listItems = listItems.FindAll(x => x.SeasonalGoods == "1");
            // Sorting by the query parameters runs before the DTO conversion.
            listItems = SortList(listItems, dicQueryParams);

            listItems = Convert2ItemDTO_New(listItems);

            #endregion
            #region 取商品其他信息
            // Barcode stock is loaded once for all listed items whose branch_no starts with
            // currentBranchNo, then reused inside the loop.
            List<string> listItemNo = listItems.Select(t => t.item_no).ToList<string>();            
            //螺纹钢的查询
            var list = Repository.t_im_barcode_stock.Where(t => t.branch_no.Substring(0, 4) == currentBranchNo && listItemNo.Contains(t.item_no)).ToList();
            #endregion
            //是否开启波次管理
            if (sysSetSrv.GetSystemValByVarId("item_batch_date", "0", true) == "1")
            {
                //取光鲜库存值


                foreach (var item in listItems)
                {
                    //如果是光鲜商品
                    if (item.stock_type == "P")
                    {
                        //取光鲜商品的生产日期和有效期
                        //商品条码
                        //生产日期
                        //有效期
                        List<t_im_barcode_stock> listPerStock = list.Where(t => t.branch_no == currentBranchNo && t.item_no == item.item_no).OrderByDescending(t => t.valid_date).ToList();
                        // For stock type "P", the row with the latest valid_date supplies the
                        // barcode and both dates, formatted as yyyy-MM-dd. This happens only when
                        // the item_batch_date setting is "1", and rows must also match
                        // currentBranchNo exactly. Items without such rows keep their queried
                        // values.
                        if (listPerStock.Count > 0)
                        {
                            item.item_barcode = listPerStock[0].item_barcode;
                            item.produce_date = Convert.ToDateTime(listPerStock[0].produce_date).ToString("yyyy-MM-dd");
                            item.valid_date = Convert.ToDateTime(listPerStock[0].valid_date).ToString("yyyy-MM-dd");
                        }
                    }
                }
            }
            if (listItems != null && listItems.Count > 0)
            {
                // total is the number of items actually returned, not a count from a larger result
                // set.
                total = listItems.Count;
                listReturn.AddRange(listItems);
            }
            return listReturn;
        }

    }
}
