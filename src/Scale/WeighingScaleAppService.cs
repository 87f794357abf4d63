/*
 * Maintains rows of t_bd_scale_transfer_flow and prepares item data from price flow records, with
 * all database work going through the base class's Repository. CreateEntity turns a
 * WeighingScaleDTO into a new flow row. The delete methods remove one flow row, every flow row, or
 * one t_rm_balance_info row. QuerySheetNoList lists approved t_pc_price_flow_master sheets, and
 * ImportVoucherOrderDetails pages a voucher's detail lines and joins them to t_bd_item_info to
 * build item DTOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data;

using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.Scale
{
    public partial class WeighingScaleAppService : BaseInfoAppService<WeighingScaleListDTO, WeighingScaleDTO, t_bd_scale_transfer_flow>
    {


        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        /// <summary>
        /// Only branch_no, scale_code and item_no come from the DTO; oper_date is the local current
        /// time, down_date starts null and the other string fields start empty.
        /// </summary>
        protected override t_bd_scale_transfer_flow CreateEntity(WeighingScaleDTO dto, string operId)
        {
            var item = new t_bd_scale_transfer_flow
            {

                branch_no = dto.branch_no,
                scale_code = dto.scale_code,
                scale_type = "",
                item_no = dto.item_no,
                oper_date = DateTime.Now,
                down_date = null,
                down_flag = "",
                department_no = ""

            };

            return item;
        }
        public WeighingScaleAppService()
            : base()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }


        #region "称重称"

        public bool DeleteSheet(decimal sheetNo, string operId, string branchNo, ref string err)
        {
            // sheetNo must match an existing id; otherwise err is set and false is returned.
            var sheet = this.Repository.t_bd_scale_transfer_flow.FirstOrDefault(x => x.id == sheetNo);
            // err is written only on this path; when the sheet exists, the caller's value is left
            // as it was.
            if (sheet == null)
            {
                err = "单据不存在";
                return false;
            }
            this.Repository.t_bd_scale_transfer_flow.Remove(sheet);


            // Returns true only when SaveChanges reports at least one affected row.
            return this.Repository.SaveChanges() > 0;

        }
        public bool DeleteSheetAll()
        {
            // Runs as one raw SQL statement that removes every row, without loading any entities.
            var sql = "Delete from t_bd_scale_transfer_flow";
            this.Repository.Database.ExecuteSqlCommand(sql);
            // Returns true whatever the row count, including when the table is already empty.
            return true;
        }

        public bool DeleteItemInfo(string itemNo, string operId, string branchNo, ref string err)
        {
            var item = this.Repository.t_rm_balance_info.FirstOrDefault(x => x.item_no == itemNo);
            // A missing item is treated as success: true is returned without calling SaveChanges.
            if (item != null)
            {
                this.Repository.t_rm_balance_info.Remove(item);


                return this.Repository.SaveChanges() > 0;
            }
            else
                return true;

        }

        public List<object> QuerySheetNoList(string sheetType, string loginBranchNo,
            string tradeType, string query
            , int? pageIndex, int? pageSize, out int total,
            bool isArea = false, string areaNo = null)
        {
            // Each filter is kept as a separate expression, and the whole list is passed to
            // Repository.Query.
            var exps = new List<Expression<Func<t_pc_price_flow_master, bool>>>();

            exps.Add(m => m.trans_no == sheetType);


            #region "get查询"
            // A null, blank or whitespace-only value adds no sheet number filter.
            if (!string.IsNullOrWhiteSpace(query))
            {
                // The lambda captures query, so Trim is part of the filter expression rather than
                // being applied beforehand.
                exps.Add(m => m.sheet_no.Contains(query.Trim()));
            }

            #endregion

            #region "加载数据"
            // A login branch of "0000" adds no branch filter, so sheets from every branch_list
            // value are returned.
            if (loginBranchNo != "0000")
            {
                exps.Add(m => m.branch_list == loginBranchNo);

            }
            #endregion

            // Only sheets with approve_flag "1" are listed.
            exps.Add(m => m.approve_flag == "1");

            // total is set by Repository.Query, and the returned rows are then ordered by
            // oper_date descending before conversion.
            var items = this.Repository.Query(exps, m => m.oper_date, false,
                pageIndex, pageSize, out total)
                      .OrderByDescending(t => t.oper_date);
            var re = Convert2SheetNoDTO(items, loginBranchNo);

            return re;
        }
        #endregion

        #region 导出Excel时显示

        public virtual List<ItemInfoDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType,
            string curOperId, string curBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");
            // A null pageIndex or pageSize skips these checks; otherwise pageIndex must be 0 or
            // more and pageSize 1 or more.
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<ItemInfoDTO> itemDtos = new List<ItemInfoDTO>();
            List<ItemInfoDTO> itemDtos1 = new List<ItemInfoDTO>();
            // Trimming happens after the empty check, so a whitespace-only voucherNo passes that
            // check and is trimmed to an empty string.
            voucherNo = voucherNo.Trim();

            var details = GetInnerDetails(voucherNo, pageIndex, pageSize, out total);

            itemDtos1 = ConvertVoucher2DetailDTO(details);

            itemDtos.AddRange(itemDtos1);

            return itemDtos;
        }

        public List<ItemInfoDTO> ConvertVoucher2DetailDTO(IQueryable<t_pc_price_flow_detail> details)
        {
            // This is an inner join on item_no: detail lines with no matching item are dropped,
            // and an item with several detail lines yields one DTO per line. sale_price comes from
            // the detail's new_price1, and depart_no is always "22".
            var query = this.Repository.t_bd_item_info
                .Join(details, a => a.item_no, p => p.item_no, (a, p) => new ItemInfoDTO
                {
                    item_no = a.item_no,
                    item_name = a.item_name,
                    sale_price = p.new_price1,
                    measure_flag = a.measure_flag,
                    depart_no="22",
                    id=a.item_no,
                    item_subno=a.item_subno,
                    item_size=a.item_size,
                    item_rem=a.item_rem,
                    item_supcust=a.item_supcust,
                    product_area=a.product_area,
                    unit_no=a.unit_no
                    
                   });
           
            // The measure_flag filter runs on the projected query before ToList, so only items
            // flagged "1" or "2" are returned.
            var itemDtos = query.Where(a => a.measure_flag=="1" ||a.measure_flag=="2").ToList();
            
            return itemDtos;
        }
       

        #endregion
    }
}
