/*
 * Serves sales outbound sheets: it reads a sheet's detail rows, manages the courier (express)
 * records linked to a sheet, and builds the item list shown when picking goods. Detail reads check
 * the master's approve_flag first. Approved sheets page through the origin details, and other
 * sheets page through the current details. Both paths map rows through the DTO converters with the
 * caller's branch number. Item picking builds SQL for the chosen source type, runs it with
 * parameters, filters and sorts the rows in memory, and can fill batch barcode dates from
 * t_im_barcode_stock.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 销售出库单
    /// </summary>
    public partial class SOAppService
    {
        #region 销售通知单查询

        /// <summary>
        /// 获取销售通知单子表
        /// </summary>
        /// <param name="sheetNo">单号</param>
        /// <param name="branchNo"></param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页数量</param>
        /// <param name="total">合计</param>
        /// <returns></returns>
        public List<SODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // sheetNo is required, and a given pageIndex must be at least 0 and a given pageSize
            // at least 1; a null value skips its check.
            if (String.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            if (pageIndex != null && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">0"));

            List<SODetailDTO> outputDetailDTO = new List<SODetailDTO>();
            // total is set by the inner query, so it reflects the stored rows even if mapping
            // later drops some.
            var details= GetInnerDetails(sheetNo, pageIndex, pageSize, out total);

            var sodetails = GetDetailDTO(details, branchNo);
            // The guard means callers always receive a list, empty when the mapper returns null or
            // nothing.
            if (sodetails != null && sodetails.Any())
            {
                outputDetailDTO.AddRange(sodetails);
            }

            return outputDetailDTO;
        }

        /// <summary>
        /// 获取销售出库子表--根据创建的时间倒序排序
        /// </summary>
        /// <param name="sheetNo">单号</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页数量</param>
        /// <param name="total">合计</param>
        /// <returns></returns>
        public List<SODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (String.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            if (pageIndex != null && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">0"));
            List<SODetailDTO> outputDetailDTO = new List<SODetailDTO>();
            // Choose the source by approval state: approve_flag "1" reads origin details, any
            // other value reads the current details with the caller's sort.
            if (GetMaster(sheetNo).approve_flag == "1")
            {
                // The origin query gets an empty sort and true, so sort and asc from the caller
                // are not applied on this path.
                var origindetails = base.GetInnerOriginDetails(sheetNo, pageIndex, pageSize, "", true, out total);
                var origindetailDTO = GetOriginDetailDTO(origindetails, branchNo);
                if (origindetailDTO != null && origindetailDTO.Any())
                {
                    outputDetailDTO.AddRange(origindetailDTO);
                }
                return outputDetailDTO;
            }
            else
            {
                var details = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);

                var sodetails = GetDetailDTO(details, branchNo);
                if (sodetails != null && sodetails.Any())
                {
                    outputDetailDTO.AddRange(sodetails);
                }

                // OrderByDetailDTOList is curried: it takes the list, then the sort key, then the
                // direction, and orders the mapped DTOs in memory.
                outputDetailDTO = this.OrderByDetailDTOList(outputDetailDTO)(sort)(asc);
                return outputDetailDTO;
            }
        }

        #endregion

        #region 快递信息

        /// <summary>
        /// 获取快递信息
        /// </summary>
        /// <param name="sheetNo">单号</param>
        /// <returns></returns>
        public SOExpressDTO GetSheetExpress(string sheetNo)
        {
            // Returns the first express record for the sheet, or null when there is none.
            var key = Repository.t_wm_express.FirstOrDefault(p => p.sheet_no == sheetNo);
            if (key == null)
                return null;
            return ConvertWmExpress(key);
        }

        /// <summary>
        /// Each check that fails writes its message to err and returns null, so callers must test
        /// for null before using the result. The checks run in order: sheet number, courier name,
        /// courier number, then whether the sheet exists.
        /// </summary>
        public SOExpressDTO SaveSheetExpress(SOExpressDTO entity, ref string err)
        {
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
            // The sheet number must match an existing row in t_wm_sheet_master, not just be
            // non-blank.
            if (!Repository.t_wm_sheet_master.Any(p => p.sheet_no == model.sheet_no))
            {
                err = "单据无效";
                return null;
            }

            // The converted row is always added as a new entity, and the method returns the input
            // DTO rather than the stored row.
            Repository.Add(model);
            Repository.Save();
            return entity;
        }


        /// <summary>
        /// Ids below 1 are rejected before any lookup. A missing row sets err and returns false,
        /// and true means the row was removed and saved.
        /// </summary>
        public bool DeleteSheetExpress(long id, ref string err)
        {
            if (id < 1)
            { err = "Id不能为空"; return false; }
            var obj = Repository.t_wm_express.FirstOrDefault(p => p.Id == id);
            if (obj == null)
            {
                err = "数据不存在";
                return false;
            }
            Repository.Remove(obj);
            Repository.Save();
            return true;
        }

        /// <summary>
        /// Limits results to one sheet. A non-blank keyword also matches as a substring of either
        /// the courier number or the courier name.
        /// </summary>
        public List<SOExpressGridDTO> QuerySheetExpress(string sheetNo, string keyword)
        {
            var q = Repository.t_wm_express.Where(p => p.sheet_no == sheetNo);
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                q = q.Where(p => p.express_no.Contains(keyword) || p.express_name.Contains(keyword));
            }
            // Newest first by oper_date; an empty result returns null, not an empty list.
            var data = q.OrderByDescending(p => p.oper_date).ToList();
            if (data == null || data.Count <= 0)
                return null;

            List<SOExpressGridDTO> list = new List<SOExpressGridDTO>();
            foreach (var item in data)
            {
                var dto = ConvertToSOExpressGridDTO(item);
                if (dto != null)
                    list.Add(dto);
            }
            return list;
        }


        /// <summary>
        /// oper_date is stamped with local time when the DTO is converted, so every saved record
        /// carries its save time.
        /// </summary>
        private t_wm_express ConvertSOExpressDTO(SOExpressDTO entity)
        {
            return new t_wm_express()
            {
                Id = entity.Id,
                sheet_no = entity.SheetNo,
                express_name = entity.ExpressName,
                express_no = entity.ExpressNo,
                memo = entity.Memo,
                oper_date = DateTime.Now,
            };
        }


        /// <summary>
        /// Copies only the id, sheet number, courier name and courier number.
        /// </summary>
        private SOExpressDTO ConvertWmExpress(t_wm_express entity)
        {
            return new SOExpressDTO()
            {
                Id = entity.Id,
                SheetNo = entity.sheet_no,
                ExpressName = entity.express_name,
                ExpressNo = entity.express_no
            };
        }
        #endregion

        #region 现象到批发商品sql
        /// <summary>
        /// Returns the candidate items for one source type. total is the number of rows that
        /// survive the filters, or 0 when none do.
        /// </summary>
        public override List<SOItemDTO> LoadSelectItems(string type, string id, string stockNo,
                                               Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo
                                               , int? pageIndex, int? pageSize, out int total)
        {
            var result = new List<SOItemDTO>();
            total = 0;
            #region 货源类别
            string sqlStr = string.Empty;
            // type picks the SQL builder: "cls" for category, "brand" for brand, "supply" for
            // supplier.
            switch (type)
            {
                case "cls":
                    sqlStr = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    sqlStr = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    sqlStr = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            };
            string itemNoStr = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            string orderItemNo = itemNoStr;
            if (itemNoStr != "")
            {
                // The exact match of the typed item number gets an empty sort key, and an empty
                // string sorts before any non-empty item_no. For input 1001, the row 1001 comes
                // first, followed by 10010, 10011 and the rest in item_no order.
                sqlStr = sqlStr + " order by case when ii.item_no = @orderitemno then '' else ii.item_no END ";
            }
            //追加精准搜索
            bool isExactmatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;
            // Input of exactly 13 characters with no Chinese is kept unchanged as a barcode.
            // Otherwise, unless exact match is requested, input of 10 or more non-Chinese
            // characters gets a trailing % (ABCDEFGHIJ becomes ABCDEFGHIJ%). Anything else is
            // wrapped in % on both sides (milk becomes %milk%).
            if (!string.IsNullOrEmpty(itemNoStr) && !SIConverter.IsHasChinese(itemNoStr) && itemNoStr.Trim().Length == 13) // 过滤条形码 
            {
            }
            else
            {
                if (!isExactmatch)
                {
                    if (!string.IsNullOrEmpty(itemNoStr) && itemNoStr.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNoStr))
                    {
                        itemNoStr = itemNoStr + "%";
                    }
                    else
                    {
                        //不能是条码或包含中文
                        itemNoStr = "%" + itemNoStr + "%";
                    }
                }
            }

            #endregion
            // list starts as null, so the query below always runs.
            List<SOItemDTO> list = null;
            if (list == null)
            {
                var paras = new List<SqlParameter>
                     {
                         new System.Data.SqlClient.SqlParameter { ParameterName = "@branchno", Value = stockNo },
                         new System.Data.SqlClient.SqlParameter { ParameterName = "@itemno", Value = itemNoStr },

                     };
                // @orderitemno is added only when the order-by clause that uses it was appended.
                // It carries the raw input without wildcards.
                if (orderItemNo != "")
                {
                    paras.Add(new System.Data.SqlClient.SqlParameter { ParameterName = "@orderitemno", Value = orderItemNo });
                }
                list = Repository.Database.SqlQuery<SOItemDTO>(sqlStr, paras.ToArray()).ToList();
            }
            // Combination type "8" is dropped, and the next filter keeps only SeasonalGoods "0".
            list = list.FindAll(x => (x.combine_sta != "8")); //组合类型不能为整件
            list = list.FindAll(x=>x.SeasonalGoods == "0"); //非季节品类显示
            list = SortList(list, dicQueryParams);
            #region 换货出库 有批次的商品--》日结期情况
            // 旧版是每行一个，汇总的批次集合，最后获取第一个
            list = Convert2ItemDTO_New(list);
            var itemNos = list.Select(t =>t.item_no).ToList();
            // Loads barcode stock for all listed items in one query, matching the first four
            // characters of branch_no to the current branch.
            var barcodeRecords = Repository.t_im_barcode_stock.Where(t=>t.branch_no.Substring(0,4)==currentBranchNo && itemNos.Contains(t.item_no)).ToList();
            //追加系统设置
            if (sysSetSrv.GetSystemValByVarId("item_batch_date", "0", true) == "1")
            {
                // This runs only when the system value item_batch_date, read with default "0",
                // equals "1".
                foreach (var item in list)
                {
                    if (item.stock_type == "P") //商品库存类型 如果商品是批次商品的话
                    {
                        // For batch-stocked items (stock_type "P"), the record with the latest
                        // valid_date wins. Its barcode, production date and validity date are
                        // copied as yyyy-MM-dd strings.
                        var barcodeRecord = barcodeRecords.Where(t => t.branch_no.Substring(0, 4) == currentBranchNo && t.item_no == item.item_no).OrderByDescending(t => t.valid_date).ToList();
                        if (barcodeRecord.Count > 0)
                        {
                            item.item_barcode = barcodeRecord[0].item_barcode;
                            item.produce_date = Convert.ToDateTime(barcodeRecord[0].produce_date).ToString("yyyy-MM-dd");
                            item.valid_date = Convert.ToDateTime(barcodeRecord[0].valid_date).ToString("yyyy-MM-dd");
                        }
                    }
                }
            }
            #endregion

            #region 总数及分页额外处理

            // result stays empty and total stays 0 when nothing survives the filters.
            if (list != null && list.Count > 0)
            {
                total = list.Count; //总数
                result.AddRange(list);
            }

            #endregion
            return result;
        }
        #endregion

        #region 追加额外where 条件
        #endregion
    }
}
