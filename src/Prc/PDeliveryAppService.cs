using EVMETOR.ESHOP5.PublicComponent;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;

using System.Transactions;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// 配送清单
    /// </summary>
    public class PDeliveryAppService : PDeliveryBusinessAppService<PDeliveryMasterDTO, PDeliveryDetailDTO, PDeliveryOrderDTO, t_pd_sheet_master, t_pd_sheet_detail>
    {
        private Domain.Common.Contract.ISheetNoService _sheetNoSrv;
        private Domain.Admin.Contract.ISysSettingService _sysSrv;
        private Domain.Admin.Contract.IOperGrantService _grantSrv;
        private Domain.Pur.Contract.IPOSetting _poSetSrv;
        private static bool _isItemExactMatch = false;

        public PDeliveryAppService()
            : base(new Domain.Prc.Implement.PDeliveryValidator())
        {
            _sheetNoSrv = new Domain.Common.Implement.SheetNoService();
            _sysSrv = new Domain.Admin.Implement.SysSettingService();
            _grantSrv = new Domain.Admin.Implement.OperGrantService();
            _poSetSrv = new Domain.Pur.Implement.POSetting();
        }

        #region 商品信息处理
        /// <summary>
        /// 商品回车选购方法WHERE表达式生成
        /// </summary>
        /// <param name="dicQueryParams">附加参数</param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 处理价格补充信息
        /// </summary>
        /// <param name="item"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            ////价格：取促销价；无促销取零售价
            List<Domain.Common.Contract.PriceDTO> schemePrice;
            // "X" selects the price kind used for the scheme price. An empty result leaves
            // scheme_price unchanged rather than clearing it.
            schemePrice = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "X");
            if (schemePrice.Any())
            {
                item.scheme_price = schemePrice.First().price;
            }
        }
        /// <summary>
        /// 商品扫描WHERE表达式生成
        /// </summary>
        /// <param name="dicQueryParams">附加参数</param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 商品列表选择方法WHERE表达式生成
        /// </summary>
        /// <param name="dicQueryParams">附加参数</param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 补充价格表紧急
        /// </summary>
        /// <param name="items"></param>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        public override void CompletePriceInfo(List<PDeliveryDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Duplicate item numbers are passed through as they are. Each duplicate row gets the
            // first matching price row.
            var itemNos = items.Select(p => p.item_no).ToList();    //商品编号s

            //促销、零售价格
            var schemePrice = this.getItemPriceBase(itemNos, stockNo, "X");

            items.ForEach(p =>
            {
                var itemNo = p.item_no;

                //促销@零售价格：取促销价；无促销取零售价
                p.scheme_price = schemePrice.First(s => s.item_no == p.item_no).price;
                p.plan_scheme_price = schemePrice.First(s => s.item_no == p.item_no).price;
            });
        }
        /// <summary>
        /// 商品合法性判定
        /// </summary>
        /// <param name="items"></param>
        /// <param name="itemNo"></param>
        /// <param name="validItems"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            var tmpItems = items ?? new List<InnerItemInfo>();
            // A null list is treated the same as an empty one, so the caller always gets back a
            // non-null validItems.
            if (tmpItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (tmpItems.Count == 1)
            {
                var item = tmpItems.First();
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                else
                {
                    if (item.sale_flag == "3")
                    {
                        msg = string.Format("商品【{0}】已停购！", itemNo);
                        return 0;
                    }
                    if (item.sale_flag == "2")
                    {
                        msg = string.Format("商品【{0}】已淘汰！", itemNo);
                        return 0;
                    }
                }
            }

            // For a single item this filter cannot remove anything, because flags 2 and 3 have
            // already returned above. It only narrows multi-match results.
            validItems = tmpItems.Where(e => e.sale_flag != "2" && e.sale_flag != "3").ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            // The return value is the count of usable items. 0 always comes with a message in msg.
            return validItems.Count;
        }
        #endregion

        #region SCAN处理
        protected override void RefreshScanDetailDTO(PDeliveryDetailDTO d)
        {
        }
        #endregion

        #region ItemNo处理
        protected override void RefreshItemDTO(PDeliveryItemDTO d)
        {

        }
        #endregion

        #region 批量导入
        /// <summary>
        /// 商品导入方法WHERE表达式生成
        /// </summary>
        /// <param name="dicQueryParams">附加参数</param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        protected override void RefreshImportDetailDTO(PDeliveryDetailDTO detDTO)
        {
        }
        protected override void RefreshImportDetailDTO(PDeliveryDetailDTO detDTO, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var item in columnMaps)
            {
                // Only the two price columns are mapped here. Any other destination column in the
                // map is ignored by this override.
                switch (item.dest)
                {
                    case "scheme_price":
                        // TryDec converts the cell. A missing source column throws from the
                        // DataRow indexer.
                        detDTO.scheme_price = importData[item.source].TryDec();
                        break;
                    case "plan_scheme_price":
                        detDTO.plan_scheme_price = importData[item.source].TryDec();
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        #region 引入商品、扫描条码
        protected override PDeliveryItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            return new PDeliveryItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price ?? 0,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                combine_sta = item.combine_sta,
                valid_days = item.valid_days,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type=item.stock_type,
                price = item.price,
                cost_price=item.avg_cost,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                scheme_price = item.scheme_price,
                plan_scheme_price = item.scheme_price,
                diff_price = 0
            };
        }
        protected override List<PDeliveryDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var details = new List<PDeliveryDetailDTO>();

            return details;
        }
        protected Expression<Func<t_pd_sheet_detail, object>> SortExpression(string order)
        {
            ParameterExpression pe = Expression.Parameter(typeof(t_pd_sheet_detail));
            var t = typeof(t_pd_sheet_detail);
            // An empty order or an unknown property name falls back to row_id. The name is checked
            // after Trim, but the untrimmed value is used below. For example, " row_id " passes
            // the check and then fails in Expression.Property.
            if (string.IsNullOrEmpty(order)) order = "row_id";
            var properties = t.GetProperties().AsEnumerable().Select(p => p.Name);
            if (!properties.Contains(order.Trim())) { order = "row_id"; }
            MemberExpression me = Expression.Property(pe, order);
            var pi = t.GetProperty(order);
            var ptype = pi.PropertyType;
            // Value-type properties need boxing to fit Func<..., object>. Primitive and Nullable
            // properties are therefore handed to CreateDetailOrderByExpression. Reference types
            // such as string are returned as a direct member lambda.
            if (ptype.IsPrimitive ||
                (ptype.IsGenericType && ptype.GetGenericTypeDefinition().Equals(typeof(Nullable<>))))
            {
                return CreateDetailOrderByExpression(order);
            }
            return Expression.Lambda<Func<t_pd_sheet_detail, object>>(me, pe);
        }
        protected override PDeliveryDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            return new PDeliveryDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                combine_sta = item.combine_sta,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                large_qty = 0,
                real_qty = 0,
                price = item.price ?? 0,
                cost_price = item.avg_cost ?? 0,
                sub_amt = 0,
                tax_amt = 0,
                scheme_price = item.scheme_price,
                plan_scheme_price = item.scheme_price,
                diff_price = 0
            };
        }
        #endregion

        #region 基础数据获取、格式化方法
        /// <summary>
        /// 获取（可按条件过滤）
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public override List<PDeliveryDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            #region 参数检测
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            // A null page index or page size skips the check, which lets the caller ask for an
            // unpaged result.
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            #endregion

            var details = new List<PDeliveryDetailDTO>();

            var innerDetails = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);

            var nsDetails = GetDetailDTO(innerDetails, true);
            if (nsDetails != null && nsDetails.Any())
            {
                details.AddRange(nsDetails);
            }

            // Sorting is applied again in memory after paging. It only reorders the current page;
            // it does not change which rows the page holds.
            details = this.OrderByDetailDTOList(details)(sort)(asc);

            return details;
        }
        protected override PDeliveryMasterDTO GetMasterDTO(t_pd_sheet_master master)
        {
            return new PDeliveryMasterDTO();
        }
        public override List<PDeliveryDetailDTO> GetDetails(List<string> sheetNo)
        {
            #region 参数检测
            // An empty list is allowed and yields an empty result. Only null is rejected.
            if (sheetNo == null) throw new ArgumentNullException("sheetNo");
            #endregion

            var details = new List<PDeliveryDetailDTO>();

            var innerDetails = GetInnerDetails(sheetNo);
            var nsDetails = GetDetailDTO(innerDetails, true);
            if (nsDetails != null && nsDetails.Any())
            {
                details.AddRange(nsDetails);
            }

            return details;
        }
        /// <summary>
        /// 格式化底部显示数据
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<PDeliveryDetailDTO> GetFooterDTO(List<PDeliveryDetailDTO> details)
        {
            var fooDTOs = new List<PDeliveryDetailDTO>();

            return fooDTOs;
        }
        #endregion

        #region 编辑处理
        protected override t_pd_sheet_master CreateNewMaster(PDeliveryMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var master = new t_pd_sheet_master
            {
                branch_no = branchNo,
                branch_list = dto.branch_list,
                start_date = dto.start_date,
                end_date = dto.end_date,
                memo = dto.memo,
                oper_date = DateTime.Now,
                oper_id = operId,
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("ZZ", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                trans_no = "ZZ",
                audit_status = "0",
            };

            return master;
        }
        protected override void DealNewReturnMasterDTO(PDeliveryMasterDTO mstDTO, t_pd_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            var bchLst = mstDTO.branch_list.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(x => x);
            // Aggregate without a seed throws InvalidOperationException when branch_list has no
            // entries after the split, so an empty or comma-only list fails here. A null
            // branch_list fails one step earlier, at Split. For "01,02,,03" the result is
            // "01;02;03".
            string bchLstsName = bchLst.Aggregate((x, y) => x + ";" + y);
            mstDTO.branch_list = bchLstsName;
        }
        protected override void DealUpdateReturnMasterDTO(PDeliveryMasterDTO mstDTO, t_pd_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.time_stamp = master.time_stamp;

            var bchLst = mstDTO.branch_list.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(x => x);
            // Same reformatting as after a new save. The comma list from the client comes back
            // joined with semicolons, and an empty list makes Aggregate throw.
            string bchLstsName = bchLst.Aggregate((x, y) => x + ";" + y);
            mstDTO.branch_list = bchLstsName;
        }
        #endregion

        #region 审核处理
        protected override t_pd_sheet_master CreateUpdateMaster(PDeliveryMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_pd_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_list = dto.branch_list,
                memo = dto.memo,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
                branch_flag = branchNo,
                start_date = dto.start_date,
                end_date = dto.end_date,
                branch_no = branchNo,
            };

            // oper_id and oper_date are not set on the update master, so the update path only
            // writes the fields listed here.
            return master;
        }
        protected override t_pd_sheet_master CreateApproveMaster(PDeliveryMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var master = new t_pd_sheet_master
            {
                sheet_no = dto.sheet_no,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                start_date = dto.start_date,
                end_date = dto.end_date,
                memo = dto.memo,
                branch_list = dto.branch_list
            };

            return master;
        }
        protected override void DealApproveReturnMasterDTO(PDeliveryMasterDTO mstDTO, t_pd_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;

            var bchLst = mstDTO.branch_list.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(x => x);
            // Same comma-to-semicolon reformatting as after save. It runs after the approve fields
            // are copied, so an empty branch_list throws only after those fields are already set
            // on the DTO.
            string bchLstsName = bchLst.Aggregate((x, y) => x + ";" + y);
            mstDTO.branch_list = bchLstsName;
        }
        #endregion

        #region 导出
        public override bool Convert2ItemNoExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            // A null sheetNo throws NullReferenceException at Trim rather than returning the error
            // message.
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            var details = GetDetailBySheetNo(sheetNo.Trim(), true);

            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            // Only item_no is projected, so the exported table has a single item-number column.
            dt.Merge(details.Select(d => new ExportItemNoDTO
            {
                item_no = d.item_no,

            }).ToDataTable());
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            return true;
        }
        public override bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            // Same null behaviour as the item-number export. A null sheetNo throws at Trim.
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            var details = GetDetailBySheetNo(sheetNo.Trim(), true);

            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            dt.Merge(details.ToDataTable());
            // item_no must exist in the merged table, because no Contains check guards this line.
            // The other columns are moved to positions 1 to 6 only when present. If one is
            // missing, later columns land one slot earlier than listed.
            dt.Columns["item_no"].SetOrdinal(0);
            if (dt.Columns.Contains("large_qty")) dt.Columns["large_qty"].SetOrdinal(1);
            if (dt.Columns.Contains("real_qty")) dt.Columns["real_qty"].SetOrdinal(2);
            if (dt.Columns.Contains("valid_price")) dt.Columns["valid_price"].SetOrdinal(3);
            if (dt.Columns.Contains("sub_amt")) dt.Columns["sub_amt"].SetOrdinal(4);
            if (dt.Columns.Contains("tax")) dt.Columns["tax"].SetOrdinal(5);
            if (dt.Columns.Contains("memo")) dt.Columns["memo"].SetOrdinal(6);
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            return true;
        }
        #endregion

        #region 保存处理
        #region new save
        protected override t_pd_sheet_detail CreateDetail(string sheetNo, PDeliveryDetailDTO dto, bool isSub = true)
        {
            var detail = new t_pd_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                scheme_price = dto.scheme_price,
                plan_scheme_price = dto.plan_scheme_price,
                diff_price = dto.diff_price,

                sheet_no = sheetNo,
            };

            return detail;
        }
        protected void BeforeNewSave(t_pd_sheet_master master, List<t_pd_sheet_detail> details, string operId, string branchNo)
        {
        }
        protected bool SaveNew(t_pd_sheet_master master, List<t_pd_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Details are added and saved before the master, each with its own Save call. A
                // failure on the master leaves the details already saved, and the error text is
                // returned in err.
                if (details != null && details.Count > 0)
                {
                    Repository.Add(details);
                    Repository.Save();
                }

                Repository.Add(master);
                Repository.Save();

                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        #endregion

        #region update save
        protected void BeforeUpdateSave(t_pd_sheet_master master, List<t_pd_sheet_detail> details, List<t_pd_sheet_detail> addedDetails, List<t_pd_sheet_detail> deletedDetails, List<t_pd_sheet_detail> updatedDetails, string operId, string branchNo)
        {
        }
        protected virtual bool AfterUpdateSave(t_pd_sheet_master master, List<t_pd_sheet_detail> details, List<t_pd_sheet_detail> addedDetails, List<t_pd_sheet_detail> deletedDetails, List<t_pd_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return true;
        }
        #endregion

        protected List<Expression<Func<t_pd_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // These are the only detail columns written when an existing row is updated. Other
            // detail fields keep their stored values.
            return new List<Expression<Func<t_pd_sheet_detail, object>>>() 
            { 
                 e => e.item_no ,
                 e => e.scheme_price ,
                 e => e.plan_scheme_price ,
                 e => e.diff_price ,
            };
        }
        #endregion

        #region 审核、弃审
        /// <summary>
        /// 审核前验查（主表、明细集合）Master、details
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected virtual bool BeforeApprove(t_pd_sheet_master master, List<t_pd_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }
        /// <summary>
        /// 审核后处理（主表、明细集合）Master、details
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected virtual bool AfterApprove(t_pd_sheet_master master, List<t_pd_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }
        #endregion

        #region 终止
        protected virtual void BeforeStop(t_pd_sheet_master master, List<t_pd_sheet_detail> details, string operId, string branchNo) { }
        protected override t_pd_sheet_master CreateStopMaster(PDeliveryMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var master = new t_pd_sheet_master
            {
                sheet_no = dto.sheet_no,
                time_stamp = dto.time_stamp,
                approve_flag = "3",
                order_status = OrderStatus.Stop
            };

            return master;
        }
        protected override void DealStopReturnMasterDTO(PDeliveryMasterDTO mstDTO, t_pd_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.time_stamp = master.time_stamp;
        }
        protected virtual void AfterStop(t_pd_sheet_master master, List<t_pd_sheet_detail> details, string operId, string branchNo) { }
        #endregion

        #region 生成订单文件
        /// <summary>
        /// 生成订单文件
        /// </summary>
        /// <param name="sheetQO"></param>
        /// <param name="ftpPath"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool SheetToNCPBFormatFile(PDeliveryQO sheetQO, string ftpPath, ref string info)
        {
            // FirstOrDefault takes one master even if several rows match. A missing sheet returns
            // an error message rather than throwing.
            var master = Repository.GetByExpression<t_pd_sheet_master>(m => m.sheet_no == sheetQO.sheet_no).FirstOrDefault();
            if (master == null)
            {
                info = "没有找到单据，导出失败！";
                return false;
            }
            // Only approved sheets may produce the order file. A stopped sheet, with approve_flag
            // "3", is also rejected here.
            if (master.approve_flag != Domain.Core.ApproveFlag.Approved)
            {
                info = "单据没有审核，不能导出！";
                return false;
            }

            var sheetNos = new List<string>();
            sheetNos.Add(sheetQO.sheet_no);
            // An approved sheet with no detail rows is rejected. On success, this method returns
            // true without using ftpPath.
            var details = this.GetDetails(sheetNos);
            if (details == null || details.Count == 0)
            {
                info = "导出明细不能为空！";
                return false;
            }

            return true;
        }
        #endregion
    }
}
