/*
 * Reconciles a goods-movement sheet against the voucher sheet it points to, and supplies the item,
 * price, stock and approval hooks that the generic `BaseBusinessAppService` pipeline calls for
 * these sheets. The three `ContrastSheet` overloads each run one multi-statement T-SQL batch
 * inside a `ReadUncommitted` transaction. The batch builds temp tables for the item keys, the
 * voucher lines, the sheet's own lines and the display places, then returns one row per item,
 * barcode, date and place with the voucher quantity and the sheet quantity side by side. One
 * overload returns those rows with the master. The other two reduce them to a single true/false.
 * The remaining overrides map item records to DTOs, compute line amounts and fill price and stock
 * figures on reference info.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using OptimisticConcurrencyException = System.Data.Entity.Core.OptimisticConcurrencyException;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using System.Web;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;

#endregion

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class CHAppService :
        BaseBusinessAppService<CHMasterDTO, CHDetailDTO, CHOrderDTO, CHItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        private readonly ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Plain data carrier: a sheet number with its status, the source and destination branch
        /// numbers and names, and the order man's id and name. It has no behaviour of its own.
        /// </summary>
        public class CHVoucherNoDTO
        {
            public string sheet_no { get; set; }
            public string order_status { get; set; }
            public string branch_no { get; set; }
            public string branch_name { get; set; }
            public string d_branch_no { get; set; }
            public string d_branch_name { get; set; }
            public string order_man { get; set; }
            public string order_manName { get; set; }
        }

        #region ops






        /// <summary>
        /// Treats two detail DTOs as the same line when their `flow_id` values match, whatever
        /// their other fields hold. `Distinct`, `Except` and similar calls therefore collapse lines
        /// by `flow_id` alone.
        /// </summary>
        public class CHDetailsDTOComparer : IEqualityComparer<CHDetailDTO>
        {
            #region Implementation of IEqualityComparer<CHDetailDTO>

            public bool Equals(CHDetailDTO x, CHDetailDTO y)
            {
                return x.flow_id == y.flow_id;
            }

            /// <summary>
            /// The hash must agree with `Equals`, so it is built from `flow_id` only. Two lines
            /// that differ in quantity or price but share a `flow_id` land in the same bucket and
            /// compare equal.
            /// </summary>
            public int GetHashCode(CHDetailDTO obj)
            {
                return obj.flow_id.GetHashCode();
            }
            #endregion
        }









        /// <summary>
        /// Copies an inner item record into the item DTO field by field. Most names match, but
        /// `spec` comes from `purchase_spec`, `tax` from `purchase_tax` and `cost_price` from
        /// `avg_cost`. Any field not listed here keeps its default in the DTO.
        /// </summary>
        protected override CHItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            var itemDTO = new CHItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                box_conn_qty = item.box_conn_qty
            };
            return itemDTO;
        }










        /// <summary>
        /// Builds the minimal master entity used when a sheet is approved. It carries only the key
        /// and branch fields, the voucher, the order man and the time stamp from the DTO, plus the
        /// approval data. A null DTO yields null rather than an exception.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(CHMasterDTO dto, string operId, string branchNo)
        {
            if (null == dto)
                return null;

            var master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            master.order_man = dto.order_man;
            // The DTO's `time_stamp` is carried over unchanged, so the entity reflects the version
            // the caller read.
            master.time_stamp = dto.time_stamp;
            // The approving operator and the current server time become the confirm man and work
            // date. This happens regardless of what the DTO held for those fields.
            master.confirm_man = operId; //审核人
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved; //审核
            return master;
        }




        #endregion

        #region 盘点对比

        /// <summary>
        /// 对单
        /// </summary>
        public CHContrastResponseDTO ContrastSheet(string sheetNo, string voucherNo, string operId, string operName,
            string branchNo, string branchName, ref string err,
            FocusHelper focus = null)
        {
            // Returns the full comparison: one row per item key from the SQL batch, plus the sheet
            // master from `GetMaster`. On a caught exception it returns null and puts a message in
            // `err`, so callers must check for null before reading `rows`.
            var result = new CHContrastResponseDTO();
            // These argument checks sit outside the try block, so an `ArgumentNullException`
            // reaches the caller instead of being turned into an `err` message.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException(nameof(sheetNo));
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException(nameof(voucherNo));
            if (string.IsNullOrEmpty(operId))
                throw new ArgumentNullException(nameof(operId));
            if (string.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException(nameof(branchNo));
            try
            {
                // Both `@voucher_no` and `@sheet_no` are bound, but the batch text below refers to
                // `@sheet_no`.
                var parms = new List<SqlParameter>();

                //本单
                parms.Add(new SqlParameter("@voucher_no", voucherNo));
                parms.Add(new SqlParameter("@sheet_no", sheetNo));

                var item_sql = string.Empty;
                // The first two characters of `voucherNo` choose where the voucher lines are read
                // from. A value shorter than two characters makes `Substring` throw; the outer
                // catch turns that into `err` and a null result.
                if (voucherNo.Substring(0, 2) == "SO")
                {
                    // For an "SO" voucher, `#mt_do` is filled from the `t_wm_sheet` tables.
                    // `#item` and `#mt_ch` still come from the `t_im_sheet` tables. `#item` is the
                    // UNION of the sheet's own lines and the lines of the voucher sheet its
                    // `voucher_no` names; null barcodes become `''` so both sides join on the same
                    // key.
                    item_sql = @"
select branch_no,item_no,isnull(item_barcode,'') as item_barcode into #item
from
(
	select mt_do.branch_no, item_no,isnull(item_barcode,'') as item_barcode
	from t_im_sheet_master as mt_do
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_do.sheet_no = @sheet_no
	union
	select mt_ch.branch_no, item_no,isnull(item_barcode,'') as item_barcode
	from t_im_sheet_master as mt_ch
	inner join t_im_sheet_master as mt_do on mt_do.sheet_no = mt_ch.voucher_no
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_ch.sheet_no = @sheet_no
) as a;
select mt_do.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,dt_do.produce_date,dt_do.valid_date into #mt_do
from t_wm_sheet_master as mt_do
inner join t_wm_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
where exists(select 1 from t_im_sheet_master as mt_ch where mt_ch.voucher_no =  mt_do.sheet_no and mt_ch.sheet_no = @sheet_no);
select mt_ch.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,produce_date,valid_date into #mt_ch
		from t_im_sheet_master as mt_ch
		inner join t_im_sheet_detail as dt_ch on dt_ch.sheet_no = mt_ch.sheet_no
		where mt_ch.sheet_no = @sheet_no;
select a.place_no,b.place_name,a.branch_no,a.item_no into #stock
from t_im_stock_target as a
inner join t_bd_item_place as b on b.place_no = a.place_no and b.branch_no = a.branch_no
where exists(select 1 from #item as item where item.item_no = a.item_no) and (b.status = '0' and a.display_flag ='1')
;with base as (
	select item.item_no,bditem.item_subno,bditem.item_name,item.item_barcode,orgi_qty=isnull(sum(mt_do.real_qty),0),isnull(sum(mt_ch.real_qty),0)real_qty,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
	from #item as item
	left join #mt_do as mt_do on mt_do.item_no = item.item_no and mt_do.item_barcode = item.item_barcode
	left join #mt_ch as mt_ch on mt_ch.item_no = item.item_no and mt_ch.item_barcode = item.item_barcode
	left join #stock as stock on stock.branch_no = item.branch_no and stock.item_no = item.item_no
	left join t_bd_item_info as bditem on item.item_no = bditem.item_no
	group by item.item_no, bditem.item_subno, bditem.item_name, item.item_barcode,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
)
select item_no,item_subno,item_name,item_barcode,orgi_qty,real_qty,qty_err=(case when orgi_qty != real_qty then 1 else 0 end),produce_date,valid_date,unit_no,item_size,place_no,place_name
from base;
                        ";
                }
                else
                {
                    // Same batch as the "SO" case, except that `#mt_do` reads the voucher lines
                    // from `t_im_sheet_master` and `t_im_sheet_detail`. A change to the shared
                    // parts must be made in every copy of this batch in this class.
                    item_sql = @"
select branch_no,item_no,isnull(item_barcode,'') as item_barcode into #item
from
(
	select mt_do.branch_no, item_no,isnull(item_barcode,'') as item_barcode
	from t_im_sheet_master as mt_do
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_do.sheet_no = @sheet_no
	union
	select mt_ch.branch_no, item_no,isnull(item_barcode,'') as item_barcode
	from t_im_sheet_master as mt_ch
	inner join t_im_sheet_master as mt_do on mt_do.sheet_no = mt_ch.voucher_no
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_ch.sheet_no = @sheet_no
) as a;
select mt_do.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,produce_date,valid_date into #mt_do
from t_im_sheet_master as mt_do
inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
where exists(select 1 from t_im_sheet_master as mt_ch where mt_ch.voucher_no =  mt_do.sheet_no and mt_ch.sheet_no = @sheet_no);
select mt_ch.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,produce_date,valid_date into #mt_ch
		from t_im_sheet_master as mt_ch
		inner join t_im_sheet_detail as dt_ch on dt_ch.sheet_no = mt_ch.sheet_no
		where mt_ch.sheet_no = @sheet_no;
select a.place_no,b.place_name,a.branch_no,a.item_no into #stock
from t_im_stock_target as a
inner join t_bd_item_place as b on b.place_no = a.place_no and b.branch_no = a.branch_no
where exists(select 1 from #item as item where item.item_no = a.item_no) and (b.status = '0' and a.display_flag ='1')
;with base as (
	select item.item_no,bditem.item_subno,bditem.item_name,item.item_barcode,orgi_qty=isnull(sum(mt_do.real_qty),0),isnull(sum(mt_ch.real_qty),0)real_qty,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
	from #item as item
	left join #mt_do as mt_do on mt_do.item_no = item.item_no and mt_do.item_barcode = item.item_barcode
	left join #mt_ch as mt_ch on mt_ch.item_no = item.item_no and mt_ch.item_barcode = item.item_barcode
	left join #stock as stock on stock.branch_no = item.branch_no and stock.item_no = item.item_no
	left join t_bd_item_info as bditem on item.item_no = bditem.item_no
	group by item.item_no, bditem.item_subno, bditem.item_name, item.item_barcode,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
)
select item_no,item_subno,item_name,item_barcode,orgi_qty,real_qty,qty_err=(case when orgi_qty != real_qty then 1 else 0 end),produce_date,valid_date,unit_no,item_size,place_no,place_name
from base;
                        ";
                }

                var rows = new List<CHContrastDetailDTO>();

                // The whole batch, including its temp tables, runs on one connection inside a
                // `ReadUncommitted` transaction. The read therefore does not wait on locks held by
                // other writers and can see their uncommitted rows.
                using (var dbContextTransaction =
                    Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        // `SqlQuery` maps result columns to `CHContrastDetailDTO` properties by
                        // name. Renaming a column alias in the final SELECT silently leaves that
                        // property at its default.
                        var rawSql = Repository.Database.SqlQuery<CHContrastDetailDTO>(
                            item_sql,
                            parms.ToArray());

                        // `ToList` forces the query to run here, inside the transaction; the
                        // enumerable alone would not execute until enumerated.
                        rows = rawSql.ToList();

                        // Commit only ends the transaction. The batch only reads and creates temp
                        // tables, so no table data is persisted by it.
                        dbContextTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        dbContextTransaction.Rollback();
                        throw ex;
                    }
                }

                // Example: voucher lines give item A 10 units and this sheet gives it 8. The row
                // has `orgi_qty` 10, `real_qty` 8 and `qty_err` 1. An item present on only one
                // side gets 0 for the other sum, because of `isnull`.
                result.rows = rows;
                result.master = GetMaster(sheetNo);
                return result;
            }
            catch (OptimisticConcurrencyException)
            {
                // A concurrency conflict is reported through `err` with a fixed message and a null
                // result, not rethrown.
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                // Every other failure, including the rethrown query errors, is reduced to its
                // message. The stack trace is not kept.
                err = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Answers only whether the sheet matches its voucher. It always reads voucher lines from
        /// the `t_im_sheet` tables, since there is no voucher number here to select the
        /// `t_wm_sheet` source. Exceptions other than the null-argument check come back as false
        /// with `err` set, so false can mean either a mismatch or a failure.
        /// </summary>
        public bool ContrastSheet(string sheet_no, ref string err)
        {
            if (string.IsNullOrEmpty(sheet_no))
                throw new ArgumentNullException("sheetNo");
            try
            {
                var parms = new List<SqlParameter>();

                //本单
                parms.Add(new SqlParameter("@sheet_no", sheet_no));

                // Identical to the non-"SO" batch of the first overload, with only `@sheet_no`
                // bound.
                var item_sql = @"
select branch_no,item_no,isnull(item_barcode,'') as item_barcode into #item
from
(
	select mt_do.branch_no, item_no,isnull(item_barcode,'') as item_barcode
	from t_im_sheet_master as mt_do
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_do.sheet_no = @sheet_no
	union
	select mt_ch.branch_no, item_no,isnull(item_barcode,'') as item_barcode
	from t_im_sheet_master as mt_ch
	inner join t_im_sheet_master as mt_do on mt_do.sheet_no = mt_ch.voucher_no
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_ch.sheet_no = @sheet_no
) as a;
select mt_do.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,produce_date,valid_date into #mt_do
from t_im_sheet_master as mt_do
inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
where exists(select 1 from t_im_sheet_master as mt_ch where mt_ch.voucher_no =  mt_do.sheet_no and mt_ch.sheet_no = @sheet_no);
select mt_ch.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,produce_date,valid_date into #mt_ch
		from t_im_sheet_master as mt_ch
		inner join t_im_sheet_detail as dt_ch on dt_ch.sheet_no = mt_ch.sheet_no
		where mt_ch.sheet_no = @sheet_no;
select a.place_no,b.place_name,a.branch_no,a.item_no into #stock
from t_im_stock_target as a
inner join t_bd_item_place as b on b.place_no = a.place_no and b.branch_no = a.branch_no
where exists(select 1 from #item as item where item.item_no = a.item_no) and (b.status = '0' and a.display_flag ='1')
;with base as (
	select item.item_no,bditem.item_subno,bditem.item_name,item.item_barcode,orgi_qty=isnull(sum(mt_do.real_qty),0),isnull(sum(mt_ch.real_qty),0)real_qty,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
	from #item as item
	left join #mt_do as mt_do on mt_do.item_no = item.item_no and mt_do.item_barcode = item.item_barcode
	left join #mt_ch as mt_ch on mt_ch.item_no = item.item_no and mt_ch.item_barcode = item.item_barcode
	left join #stock as stock on stock.branch_no = item.branch_no and stock.item_no = item.item_no
	left join t_bd_item_info as bditem on item.item_no = bditem.item_no
	group by item.item_no, bditem.item_subno, bditem.item_name, item.item_barcode,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
)
select item_no,item_subno,item_name,item_barcode,orgi_qty,real_qty,qty_err=(case when orgi_qty != real_qty then 1 else 0 end),produce_date,valid_date,unit_no,item_size,place_no,place_name
from base;
                        ";

                var rows = new List<CHContrastDetailDTO>();

                using (var dbContextTransaction =
                    Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        var rawSql = Repository.Database.SqlQuery<CHContrastDetailDTO>(
                            item_sql,
                            parms.ToArray());

                        rows = rawSql.ToList();

                        dbContextTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        dbContextTransaction.Rollback();
                        throw ex;
                    }
                }

                // True only when no row has differing quantities. Nullable comparison makes null
                // versus a value count as different. Example: rows (10, 10) and (5, 5) give true;
                // adding (3, 0) gives false. An empty result, meaning neither sheet has lines,
                // gives true.
                return rows != null && rows.Where(a =>
                                               a.orgi_qty != a.real_qty ||
                                               (!a.orgi_qty.HasValue && a.real_qty.HasValue) ||
                                               (a.orgi_qty.HasValue && !a.real_qty.HasValue)
                                       ).Count() == 0;
            }
            catch (OptimisticConcurrencyException)
            {
                err = "此单据已被其它用户修改，请重新打开！";
                return false;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Like the previous overload, but `voucherNo` picks the voucher-line source as in the
        /// first overload. `voucherNo` is not checked up front; a null or one-character value
        /// throws inside the try and returns false with `err` set.
        /// </summary>
        public bool ContrastSheet(string sheet_no, string voucherNo, ref string err)
        {
            if (string.IsNullOrEmpty(sheet_no))
                throw new ArgumentNullException("sheetNo");
            try
            {
                var parms = new List<SqlParameter>();

                //本单
                parms.Add(new SqlParameter("@sheet_no", sheet_no));

                var item_sql = string.Empty;
                // "SO" selects the `t_wm_sheet` tables for `#mt_do`; any other prefix selects the
                // `t_im_sheet` tables.
                if (voucherNo.Substring(0, 2) == "SO")
                {
                    item_sql = @"
select branch_no,item_no,isnull(item_barcode,'') as item_barcode into #item
from
(
	select mt_do.branch_no, item_no,isnull(item_barcode,'') as item_barcode
	from t_im_sheet_master as mt_do
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_do.sheet_no = @sheet_no
	union
	select mt_ch.branch_no, item_no,isnull(item_barcode,'') as item_barcode
	from t_im_sheet_master as mt_ch
	inner join t_im_sheet_master as mt_do on mt_do.sheet_no = mt_ch.voucher_no
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_ch.sheet_no = @sheet_no
) as a;
select mt_do.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,dt_do.produce_date,dt_do.valid_date into #mt_do
from t_wm_sheet_master as mt_do
inner join t_wm_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
where exists(select 1 from t_im_sheet_master as mt_ch where mt_ch.voucher_no =  mt_do.sheet_no and mt_ch.sheet_no = @sheet_no);
select mt_ch.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,produce_date,valid_date into #mt_ch
		from t_im_sheet_master as mt_ch
		inner join t_im_sheet_detail as dt_ch on dt_ch.sheet_no = mt_ch.sheet_no
		where mt_ch.sheet_no = @sheet_no;
select a.place_no,b.place_name,a.branch_no,a.item_no into #stock
from t_im_stock_target as a
inner join t_bd_item_place as b on b.place_no = a.place_no and b.branch_no = a.branch_no
where exists(select 1 from #item as item where item.item_no = a.item_no) and (b.status = '0' and a.display_flag ='1')
;with base as (
	select item.item_no,bditem.item_subno,bditem.item_name,item.item_barcode,orgi_qty=isnull(sum(mt_do.real_qty),0),isnull(sum(mt_ch.real_qty),0)real_qty,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
	from #item as item
	left join #mt_do as mt_do on mt_do.item_no = item.item_no and mt_do.item_barcode = item.item_barcode
	left join #mt_ch as mt_ch on mt_ch.item_no = item.item_no and mt_ch.item_barcode = item.item_barcode
	left join #stock as stock on stock.branch_no = item.branch_no and stock.item_no = item.item_no
	left join t_bd_item_info as bditem on item.item_no = bditem.item_no
	group by item.item_no, bditem.item_subno, bditem.item_name, item.item_barcode,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
)
select item_no,item_subno,item_name,item_barcode,orgi_qty,real_qty,qty_err=(case when orgi_qty != real_qty then 1 else 0 end),produce_date,valid_date,unit_no,item_size,place_no,place_name
from base;
                        ";
                }
                else
                {
                    item_sql = @"
select branch_no,item_no,isnull(item_barcode,'') as item_barcode into #item
from
(
	select mt_do.branch_no, item_no,isnull(item_barcode,'') as item_barcode
	from t_im_sheet_master as mt_do
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_do.sheet_no = @sheet_no
	union
	select mt_ch.branch_no, item_no,isnull(item_barcode,'') as item_barcode
	from t_im_sheet_master as mt_ch
	inner join t_im_sheet_master as mt_do on mt_do.sheet_no = mt_ch.voucher_no
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_ch.sheet_no = @sheet_no
) as a;
select mt_do.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,produce_date,valid_date into #mt_do
from t_im_sheet_master as mt_do
inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
where exists(select 1 from t_im_sheet_master as mt_ch where mt_ch.voucher_no =  mt_do.sheet_no and mt_ch.sheet_no = @sheet_no);
select mt_ch.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,produce_date,valid_date into #mt_ch
		from t_im_sheet_master as mt_ch
		inner join t_im_sheet_detail as dt_ch on dt_ch.sheet_no = mt_ch.sheet_no
		where mt_ch.sheet_no = @sheet_no;
select a.place_no,b.place_name,a.branch_no,a.item_no into #stock
from t_im_stock_target as a
inner join t_bd_item_place as b on b.place_no = a.place_no and b.branch_no = a.branch_no
where exists(select 1 from #item as item where item.item_no = a.item_no) and (b.status = '0' and a.display_flag ='1')
;with base as (
	select item.item_no,bditem.item_subno,bditem.item_name,item.item_barcode,orgi_qty=isnull(sum(mt_do.real_qty),0),isnull(sum(mt_ch.real_qty),0)real_qty,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
	from #item as item
	left join #mt_do as mt_do on mt_do.item_no = item.item_no and mt_do.item_barcode = item.item_barcode
	left join #mt_ch as mt_ch on mt_ch.item_no = item.item_no and mt_ch.item_barcode = item.item_barcode
	left join #stock as stock on stock.branch_no = item.branch_no and stock.item_no = item.item_no
	left join t_bd_item_info as bditem on item.item_no = bditem.item_no
	group by item.item_no, bditem.item_subno, bditem.item_name, item.item_barcode,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
)
select item_no,item_subno,item_name,item_barcode,orgi_qty,real_qty,qty_err=(case when orgi_qty != real_qty then 1 else 0 end),produce_date,valid_date,unit_no,item_size,place_no,place_name
from base;
                        ";
                }

                var rows = new List<CHContrastDetailDTO>();

                using (var dbContextTransaction =
                    Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        var rawSql = Repository.Database.SqlQuery<CHContrastDetailDTO>(
                            item_sql,
                            parms.ToArray());

                        rows = rawSql.ToList();

                        dbContextTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        dbContextTransaction.Rollback();
                        throw ex;
                    }
                }

                // Same rule as the other boolean overload: every returned row must have equal
                // voucher and sheet quantities. Zero rows counts as a match.
                return rows != null && rows.Where(a =>
                                               a.orgi_qty != a.real_qty ||
                                               (!a.orgi_qty.HasValue && a.real_qty.HasValue) ||
                                               (a.orgi_qty.HasValue && !a.real_qty.HasValue)
                                       ).Count() == 0;
            }
            catch (OptimisticConcurrencyException)
            {
                err = "此单据已被其它用户修改，请重新打开！";
                return false;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        #endregion

        #region 商品查询

        /// <summary>
        /// Completes one item for display, in a fixed order. It fills prices and pro-code names on
        /// the raw record first, then converts it, then computes the amount on the DTO and
        /// refreshes it. The incoming `itemDTO` argument is replaced by the converted object.
        /// </summary>
        private CHItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId,
            string curBranchNo, CHItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt,
            decimal decFreshAmt, DistinctInnerItemInfo item)
        {
            // These calls change `item` in place and must run before `Convert2ItemDTO`, which
            // copies whatever price and code fields are set at that moment.
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName(item);

            // A non-empty discount is parsed with `Convert.ToDecimal` under the current culture.
            // Non-numeric text throws a `FormatException` out of this method.
            if (!string.IsNullOrEmpty(discount))
                item.num1 = Convert.ToDecimal(discount);

            itemDTO = Convert2ItemDTO(item);
            // The amount is computed before `RefreshItemDTO`, so the refresh sees the new
            // `sub_amt`.
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
            return itemDTO;
        }

        #endregion

        #region 刷新重量价格

        /// <summary>
        /// The line amount is price times real quantity, with a missing value read as 0. Example:
        /// price 2.5 and quantity 4 give 10; a null price gives 0. The fresh-item flags and amount
        /// do not change the result.
        /// </summary>
        protected override void FreshDeatil(CHDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = (d.price ?? 0)*(d.real_qty ?? 0);
        }

        /// <summary>
        /// Same rule as for detail lines, applied to the item DTO: `sub_amt` = (`price` ?? 0) ×
        /// (`real_qty` ?? 0).
        /// </summary>
        protected override void FreshItem(CHItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = (d.price ?? 0)*(d.real_qty ?? 0);
        }
        #endregion

        #region 修改订单相关的商品信息

        /// <summary>
        /// Fills the scheme price and the sale price for the single item in `obj`. A missing
        /// `branchNo` or `dBranchNo` key becomes an empty string, and a null `queryParams` throws.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo,
            Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";

            // Argument order matters: the destination branch is passed before the source branch,
            // then the login branch.
            var schemePrices = GetSchemePrice(new List<string> {obj.item_no}, dBranchNo, branchNo, loginBranchNo);
            // The sale price comes from `getItemPriceBase` for the login branch, using the mode
            // argument "2".
            var prices = getItemPriceBase(new List<string> {obj.item_no}, loginBranchNo, "2");
            // Only the first returned entry is used. When a lookup returns nothing, the existing
            // value on `obj` is left unchanged rather than cleared.
            if (schemePrices.Any())
                obj.scheme_price = schemePrices.First().price;
            if (prices.Any())
                obj.sale_price = prices.First().price;
        }

        /// <summary>
        /// Sets `stock_qty` from the source branch and `other_stock` from the destination branch,
        /// each looked up for the same item. It can also trim the per-store stock list.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo,
            Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, dBranchNo);

            // Trimming happens only when a destination branch is given and the object is flagged
            // as other-store.
            if (!string.IsNullOrWhiteSpace(dBranchNo) && obj.isOtherStore)
            {
                // The match is a prefix test, not an equality test. With `dBranchNo` "01", entries
                // for "01", "0101" and "012" are all removed and "02" stays.
                obj.StoreStock = obj.StoreStock.Where(p => !p.branch_no.StartsWith(dBranchNo)).ToList();
            }
        }
        #endregion
    }
}
