/*
 * Turns item lookups into DTOs for the DM sheet, and turns DTOs into DM sheet master and detail
 * entities, by overriding hooks of the generic business base service. Lookup results go through
 * ValidateItems. They are then converted with Convert2ItemDTO or Convert2TDetailDTO, and
 * CompletePriceInfo prices a detail list in one batch. Each sheet operation builds its own partial
 * master entity: new, update, approve or stop. All four copy the DTO's time_stamp, and new, update
 * and approve stretch end_date to the last second of its day. SaveNew writes the details before
 * the master, and the two export methods merge a sheet's details into a caller-supplied DataTable.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Prc.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.SqlServer.Server;
namespace EVMETOR.ESHOP5.Application.Prc
{
    public partial class DMAppService : BaseBusinessAppService<DMMasterDTO, DMDetailDTO, DMOrderDTO, DMItemDTO, t_dm_sheet_master, t_dm_sheet_detail>
    {
        /// <summary>
        /// Used by CreateNewMaster to issue the sheet number from the "DM" prefix and the
        /// operator's branch number.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private ISysSettingService _sysSrv;
        private IOperGrantService _grantSrv;
        private IPOSetting _poSetSrv;


        #region DM促销单独有接口实现


        /// <summary>
        /// 完整价格信息
        /// </summary>
        /// <param name="item">要填充的item</param>
        /// <param name="stockNo">单据门店编号</param>
        /// <param name="queryParams">查询条件参数</param>
        /// <param name="curOperId">当前操作员编号</param>
        /// <param name="curBranchNo">当前操作员门店编号</param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
        }



        /// <summary>
        /// 完整价格信息
        /// </summary>
        /// <param name="items">要填充的items</param>
        /// <param name="stockNo">单据门店编号</param>
        /// <param name="queryParams">查询条件参数</param>
        /// <param name="curOperId">当前操作员编号</param>
        /// <param name="curBranchNo">当前操作员门店编号</param>
        public override void CompletePriceInfo(List<DMDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            //完善价格信息
            var itemNos = items.Select(p => p.item_no).ToList();
            // An absent "supplyNo" key gives an empty string, and a null value also gives an empty
            // string through Convert.ToString(object).
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            // GetValidPrice is called once for every item number in the list; the dynamic result
            // is converted to List<PriceDTO> at runtime by the assignment on the next line.
            dynamic result = this.GetValidPrice(stockNo, supplyNo, itemNos);
            List<PriceDTO> priceLst = result;
            //填充到 list
            items.ForEach(
                p =>
                {
                    // First throws InvalidOperationException when no price row has this item_no;
                    // when several rows match, the first one wins, and repeated item_nos in items
                    // all get that same price.
                    p.price = priceLst.First(s => s.item_no == p.item_no).price;
                }
                );
        }

        /// <summary>
        /// 验证数据
        /// </summary>
        /// <param name="items">满足条件的数据集</param>
        /// <param name="itemNo">商品搜索条件</param>
        /// <param name="validItems">有效的商品数据集</param>
        /// <param name="msg">错误消息</param>
        /// <returns>
        /// 如果没有找到有效商品数据返回0，
        /// 否则返回有效数据的总数
        /// </returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // The out parameter is set before any branch, so every early return still hands back a
            // list, which is empty on failure.
            validItems = new List<InnerItemInfo>();

            // A null candidate list is treated like an empty one, so it takes the "not found"
            // branch instead of throwing.
            List<InnerItemInfo> itemInfoLst = items ?? new List<InnerItemInfo>();
            if (itemInfoLst.Count == 0)
            {
                // The message embeds the caller's search text, not a resolved item_no, because
                // nothing was found.
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (itemInfoLst.Count == 1)
            {
                //1、不允许采购，提示该货号不允许采购
                //2、已淘汰，提示该商品已淘汰
                //3、已停购，提示该商品已停购
                InnerItemInfo theItem = itemInfoLst.First();
                // The strict checks run only when exactly one item matched. Each cast assumes the
                // element is a DistinctInnerItemInfo and throws InvalidCastException otherwise.
                // The status test comes first, so an item failing both status and sale_flag
                // reports "不允许采购".
                if (((DistinctInnerItemInfo)theItem).status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                // sale_flag "3" is tested before "2", so each value gets its own message and
                // returns 0 with validItems still empty.
                if (((DistinctInnerItemInfo)theItem).sale_flag == "3")
                {
                    msg = string.Format("商品【{0}】已停购！", itemNo);
                    return 0;
                }
                if (((DistinctInnerItemInfo)theItem).sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰！", itemNo);
                    return 0;
                }
            }

            //去掉无效商品
            validItems = itemInfoLst.Where(e => ((DistinctInnerItemInfo)e).sale_flag != "2" && ((DistinctInnerItemInfo)e).sale_flag != "3").ToList();
            // With several matches, status is never checked and entries whose sale_flag is "2" or
            // "3" are dropped without a message. For example, three matches with flags "1", "2"
            // and "3" leave one valid item, and the method returns 1.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            // The return value always equals validItems.Count, so callers may use either.
            return validItems.Count;
        }

        /// <summary>
        /// 创建基础的条件表达式列表
        /// </summary>
        /// <param name="dicQueryParams">界面传递的查询参数字典</param>
        /// <returns>条件表达式列表</returns>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // No conditions are added, so an import through CreateImportDataWhereExpr is not
            // narrowed by anything in this class.
            List<Expression<Func<InnerItemInfo, bool>>> whereExprs = new List<Expression<Func<InnerItemInfo, bool>>>();
            return whereExprs;
        }

        protected override void RefreshScanDetailDTO(DMDetailDTO d)
        {
        }

        protected override void RefreshItemDTO(DMItemDTO d)
        {
        }

        /// <summary>
        /// 创建导入数据的条件表达式列表
        /// </summary>
        /// <param name="dicQueryParams">界面传递的查询参数字典</param>
        /// <returns>条件表达式列表</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Import filtering reuses the base list unchanged; the query parameters are passed
            // along but not read.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void RefreshImportDetailDTO(DMDetailDTO detDTO)
        {
        }


        protected override DMItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Both price and in_price come from item.price, old_price comes from sale_price, and
            // cost_price comes from avg_cost. Only item_price is defaulted to 0 when null.
            DMItemDTO dto = new DMItemDTO();
            dto.item_no = item.item_no;
            dto.item_name = item.item_name;
            dto.item_rem = item.item_rem;
            dto.item_supcust = item.item_supcust;
            dto.item_subno = item.item_subno;
            dto.item_size = item.item_size;
            dto.item_price = item.item_price ?? 0;
            dto.spec = item.purchase_spec;
            dto.tax = item.purchase_tax;
            dto.unit_no = item.unit_no;
            dto.valid_days = item.valid_days;
            dto.pro_code1 = item.pro_code1;
            dto.pro_code2 = item.pro_code2;
            dto.pro_code3 = item.pro_code3;
            dto.pro_code4 = item.pro_code4;
            dto.pro_code5 = item.pro_code5;
            dto.pro_code6 = item.pro_code6;
            dto.stock_type = item.stock_type;
            dto.price = item.price;
            dto.cost_price = item.avg_cost;
            dto.stock_qty = item.stock_qty;
            dto.place_no = item.place_no;
            dto.place_name = item.place_name;
            dto.old_price = item.sale_price;
            dto.in_price = item.price;
            return dto;
        }

        protected override List<DMDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Returns an empty list whatever the input, and the queryable is never enumerated.
            return new List<DMDetailDTO>();
        }


        protected override DMDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // Quantities and amounts start at zero. The nullable price and avg_cost fall back to
            // 0, unlike item_price, which is copied as is.
            DMDetailDTO dto = new DMDetailDTO();
            dto.item_no = item.item_no;
            dto.item_name = item.item_name;
            dto.item_subno = item.item_subno;
            dto.item_supcust = item.item_supcust;
            dto.item_rem = item.item_rem;
            dto.item_size = item.item_size;
            dto.spec = item.purchase_spec;
            dto.tax = item.purchase_tax;
            dto.unit_no = item.unit_no;
            dto.item_price = item.item_price;
            dto.pro_code1 = item.pro_code1;
            dto.pro_code2 = item.pro_code2;
            dto.pro_code3 = item.pro_code3;
            dto.pro_code4 = item.pro_code4;
            dto.pro_code5 = item.pro_code5;
            dto.pro_code6 = item.pro_code6;
            dto.large_qty = 0;
            dto.real_qty = 0;
            dto.price = item.price ?? 0;
            dto.cost_price = item.avg_cost ?? 0;
            dto.sub_amt = 0;
            dto.tax_amt = 0;
            dto.in_price = item.price ?? 0;
            dto.old_price = item.sale_price;
            return dto;
        }

        protected override DMMasterDTO GetMasterDTO(t_dm_sheet_master master)
        {
            // The returned DTO is empty; no field of the master entity is copied into it.
            return new DMMasterDTO();
        }


        /// <summary>
        /// 创建新增的单据主表
        /// </summary>
        protected override t_dm_sheet_master CreateNewMaster(DMMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO produces a null master, and no sheet number is drawn for it.
            if (dto == null)
                return null;
            t_dm_sheet_master master = new t_dm_sheet_master();
            master.branch_no = branchNo;
            master.start_date = dto.start_date;
            // Adds 23:59:59 to the given value. An end_date of 00:00 becomes 23:59:59 of the same
            // day, so that day counts as inside the period. A value that already has a time part
            // is pushed further, so 08:00 becomes 07:59:59 of the next day.
            master.end_date = dto.end_date.AddHours(23).AddMinutes(59).AddSeconds(59);
            master.memo = dto.memo;
            master.oper_date = DateTime.Now;
            master.oper_man = operId;
            master.time_stamp = dto.time_stamp;
            // The sheet number is created only here; update, approve and stop reuse dto.sheet_no.
            master.sheet_no = _sheetNoSrv.GetSheetNo("DM", branchNo);
            master.vip_type = dto.vip_type;
            // A new sheet starts unapproved, with audit_status "0", and branch_flag takes the same
            // value as branch_no.
            master.approve_flag = ApproveFlag.NotApproved;
            master.trans_no = "DM";
            master.audit_status = "0";
            master.oper_id = operId;
            master.branch_flag = branchNo;
            return master;
        }

        /// <summary>
        /// 创建修改的单据主表
        /// </summary>
        protected override t_dm_sheet_master CreateUpdateMaster(DMMasterDTO dto, string operId, string branchNo)
        {
            // Only the fields set below are carried, and approve_flag is set back to NotApproved
            // whenever the sheet is updated.
            t_dm_sheet_master master = new t_dm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.memo = dto.memo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.vip_type = dto.vip_type;
            master.start_date = dto.start_date;
            master.end_date = dto.end_date.AddHours(23).AddMinutes(59).AddSeconds(59);
            master.branch_no = branchNo;
            master.time_stamp = dto.time_stamp;
            return master;
        }

        /// <summary>
        /// 创建审核的单据主表
        /// </summary>
        protected override t_dm_sheet_master CreateApproveMaster(DMMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            t_dm_sheet_master master = new t_dm_sheet_master();
            master.sheet_no = dto.sheet_no;
            // Approval records who confirmed the sheet and the server time of confirmation, and it
            // applies the same end-of-day extension to end_date.
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            master.end_date = dto.end_date.AddHours(23).AddMinutes(59).AddSeconds(59);
            master.time_stamp = dto.time_stamp;
            return master;
        }

        /// <summary>
        /// 导出货号
        /// </summary>
        public override bool Convert2ItemNoExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            // A whitespace-only sheet number counts as empty; the trimmed value is also the one
            // used for the lookup.
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            List<DMDetailDTO> details = GetDetailsBySheetNo(sheetNo.Trim());
            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            // Only item_no is projected. Merge adds the rows to the caller's table and keeps any
            // rows already in it, so the count check below also counts those earlier rows.
            dt.Merge(EVMETOR.ESHOP5.Common.DataTableExtensions.ToDataTable(details.Select(d => new ExportItemNoDTO() { item_no = d.item_no })));
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 导出明细
        /// </summary>
        public override bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            List<DMDetailDTO> details = GetDetailsBySheetNo(sheetNo.Trim());
            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            dt.Merge(EnumerableExtension.ToDataTable(details));
            // item_no is moved to the front without a check. Each later column is moved only if it
            // exists. SetOrdinal shifts the other columns along, so the named ones end up first in
            // the listed order.
            dt.Columns["item_no"].SetOrdinal(0);
            if (dt.Columns.Contains("item_subno")) dt.Columns["item_subno"].SetOrdinal(1);
            if (dt.Columns.Contains("item_name")) dt.Columns["item_name"].SetOrdinal(2);
            if (dt.Columns.Contains("unit_no")) dt.Columns["unit_no"].SetOrdinal(3);
            if (dt.Columns.Contains("item_size")) dt.Columns["item_size"].SetOrdinal(4);
            if (dt.Columns.Contains("old_price")) dt.Columns["old_price"].SetOrdinal(5);
            if (dt.Columns.Contains("spec_saleprice")) dt.Columns["spec_saleprice"].SetOrdinal(6);
            if (dt.Columns.Contains("limit_qty")) dt.Columns["limit_qty"].SetOrdinal(7);
            if (dt.Columns.Contains("rate_flag")) dt.Columns["rate_flag"].SetOrdinal(8);
            if (dt.Columns.Contains("sup_rate")) dt.Columns["sup_rate"].SetOrdinal(9);
            if (dt.Columns.Contains("pre_saleqty")) dt.Columns["pre_saleqty"].SetOrdinal(10);
            if (dt.Columns.Contains("in_price")) dt.Columns["in_price"].SetOrdinal(11);
            // The columns are reordered before the row check, so the table's layout is changed
            // even when the method then returns false.
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 创建单据明细
        /// </summary>
        protected override t_dm_sheet_detail CreateDetail(string sheetNo, DMDetailDTO dto)
        {
            t_dm_sheet_detail detail = new t_dm_sheet_detail();
            detail.flow_id = dto.flow_id;
            detail.spec_saleprice = dto.spec_saleprice;
            detail.item_no = dto.item_no;
            detail.limit_qty = dto.limit_qty;
            // The text "不启用" maps to "0". Any other value, including null or an empty string, maps
            // to "1".
            detail.rate_flag = dto.rate_flag == "不启用" ? "0" : "1";
            detail.sheet_no = sheetNo;
            detail.sup_rate = dto.sup_rate;
            detail.pre_saleqty = dto.pre_saleqty;
            // A missing old price is stored as 0 rather than null.
            detail.old_saleprice = dto.old_price ?? 0;
            return detail;
        }


        /// <summary>
        /// 保存新单据
        /// </summary>
        protected bool SaveNew(t_dm_sheet_master master, List<t_dm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // A null or empty detail list skips the first Save, so only the master is written.
                // Otherwise the details are added and saved before the master, each with its own
                // Save call.
                if (details != null && details.Count > 0)
                {
                    this.Repository.Add<t_dm_sheet_detail>(details);
                    this.Repository.Save();
                }
                this.Repository.Add<t_dm_sheet_master>(master);
                this.Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from either save is caught, its message goes into err, and false
                // is returned instead of the exception being rethrown.
                err = ex.Message;
                return false;
            }
        }


        protected void BeforeUpdateSave(t_dm_sheet_master master, List<t_dm_sheet_detail> details, List<t_dm_sheet_detail> addedDetails, List<t_dm_sheet_detail> deletedDetails, List<t_dm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
        }




        /// <summary>
        /// 创建终止的单据主表
        /// </summary>
        protected override t_dm_sheet_master CreateStopMaster(DMMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            // A stopped sheet records the stop time and operator and sets approve_flag to "2".
            // Unlike approval, end_date is not set here.
            t_dm_sheet_master master = new t_dm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.stop_date = DateTime.Now;
            master.stop_man = operId;
            master.approve_flag = "2";
            master.time_stamp = dto.time_stamp;
            return master;
        }

        /// <summary>
        /// Virtual and empty, so a subclass can run follow-up work on a stopped sheet's master and
        /// details.
        /// </summary>
        protected virtual void AfterStop(t_dm_sheet_master master, List<t_dm_sheet_detail> details, string operId, string branchNo)
        {
        }


        private static string HtmlText(string value)
        {
            // WebUtility.HtmlEncode turns the text into HTML entities, for example < becomes &lt;.
            // Every text field from the sheet goes through this before it is written into the
            // receipt.
            return System.Net.WebUtility.HtmlEncode(value);
        }

        #endregion DM促销单独有接口实现
    }
}
