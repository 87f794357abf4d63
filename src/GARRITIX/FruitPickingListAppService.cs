/*
 * Reads and writes JH sheets whose detail rows each point back to a source voucher, built on a
 * generic master/detail sheet service. Raw SQL queries load the detail rows joined with item,
 * class and branch data. For single-sheet reads they also join stock-place data, and they derive
 * each row's source quantity, branch and customer from the first two characters of its voucher
 * number. The protected overrides build the master and detail entities, name the columns written
 * on update and approval, and recount distinct vouchers into sheet_num before each save. After
 * approval, they copy package numbers onto matching DO transfer masters. The remaining public
 * methods turn detail rows into a DataTable and write Excel files under the site's ExportFiles
 * folder, returning a relative link.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Security.AccessControl;
using Newtonsoft.Json.Linq;
using System.Web;
using System.IO;
using System.Data.SqlClient;
using Gma.QrCodeNet.Encoding;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class FruitPickingListAppService : BaseSheetAppService<FruitPickingListMasterDTO, FruitPickingListDetailDTO, FruitPickingListOrderDTO, t_jh_sheet_master, t_jh_sheet_detail>
    {
        /// <summary>
        /// Used only by CreateNewMaster to issue the next JH sheet number for a branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private ISaleSettingService _saleSet;
        private ISupplyService _supSrv;
        private IPriceService _priceSrv;
        private IItemService _itemSevice;
        private IBranchService _branchSrv;

        /// <summary>
        /// Passes a FruitPickingListValidator to the base and creates each service directly, so
        /// every instance gets its own service objects and there is no injection point.
        /// </summary>
        public FruitPickingListAppService()
            : base(new FruitPickingListValidator()) 
        {
            _sheetNoSrv = new SheetNoService();
            _saleSet = new SaleSettingService();
            _branchSrv = new BranchService();
            _priceSrv = new PriceService();
            _itemSevice = new POItemService();
            _supSrv = new SupplyService();
        }

        /// <summary>
        /// Wraps the base GetMaster lookup in a list: one element when the sheet exists, an empty
        /// list when it does not. A null or empty sheetNo throws before any lookup.
        /// </summary>
        public List<FruitPickingListMasterDTO> GetMasterDTOBySheetNo(string sheetNo)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            List<FruitPickingListMasterDTO> dto = new List<FruitPickingListMasterDTO>();
            FruitPickingListMasterDTO mstDto = GetMaster(sheetNo);
            if (null != mstDto)
                dto.Add(mstDto);
            return dto;
        }

        /// <summary>
        /// 获取摘要DTO
        /// </summary>
        /// <param name="master">当前摘要实体对象</param>
        /// <returns>转换后的摘要DTO对象</returns>
        protected override FruitPickingListMasterDTO GetMasterDTO(t_jh_sheet_master master)
        {
            return new FruitPickingListMasterDTO();
        }

        /// <summary>
        /// Loads detail rows for several sheets at once. Unlike the single-sheet overload below, it
        /// has no stock-place or spec columns, is neither paged nor sorted, and always recomputes
        /// org_real_qty from the source voucher instead of preferring a stored value.
        /// </summary>
        public override List<FruitPickingListDetailDTO> GetDetails(List<string> sheetNo)
        {
            List<FruitPickingListDetailDTO> details = new List<FruitPickingListDetailDTO>();
            // Per-row values come from the first two characters of voucher_no: SO and SS read the
            // wm tables, DO the im tables and DY the pm tables. Any other prefix yields 0 for
            // org_real_qty and an empty string for branch_no. customerNo and main_supcust are
            // filled only for SO and SS. box_conn_qty becomes '0' only when the item's value is
            // '0', while NULL or anything else gives '1'. The trailing where 1=1 lets the optional
            // filter be appended with and.
            string sql = @"SELECT * FROM (
                       SELECT d.flow_id,d.row_id,d.sheet_no,d.memo,d.item_no,d.voucher_no,d.d_branch_no,left(d.d_branch_no,4) as d_branch_no_ws,d.real_qty,d.large_qty,d.produce_date,d.valid_date,d.order_qty,
                       (CASE LEFT(d.voucher_no,2) WHEN 'SO' THEN (SELECT SUM(d1.real_qty) FROM t_wm_sheet_detail d1 WHERE d1.item_no=d.item_no AND d1.sheet_no=d.voucher_no)
	                                              WHEN 'SS' THEN (SELECT SUM(d1.real_qty) FROM t_wm_sheet_detail d1 WHERE d1.item_no=d.item_no AND d1.sheet_no=d.voucher_no)
	                 							  WHEN 'DO' THEN (SELECT SUM(d2.real_qty) FROM dbo.t_im_sheet_detail d2 WHERE d2.item_no = d.item_no AND d2.sheet_no=d.voucher_no)
	                 							  WHEN 'DY' THEN (SELECT SUM(d3.real_qty) FROM t_pm_sheet_detail d3 WHERE d3.item_no=d.item_no AND d3.sheet_no=d.voucher_no)
	                 							  ELSE 0 END)
                       AS org_real_qty,
                       (case left(d.voucher_no,2) when 'SO' then (select branch_no from t_wm_sheet_master d1 where d1.sheet_no=d.voucher_no)
                                                  when 'SS' then (select branch_no from t_wm_sheet_master d1 where d1.sheet_no=d.voucher_no)
                                                  when 'DO' then (select d_branch_no from t_im_sheet_master d1 where d1.sheet_no=d.voucher_no)
                                                  when 'DY' then (select d_branch_no from t_pm_sheet_master d1 where d1.sheet_no=d.voucher_no)
                                                  else '' end
                       ) as branch_no,
                       (case left(d.voucher_no,2) when 'SO' then (select supcust_no from t_wm_sheet_master d1 where d1.sheet_no=d.voucher_no)
                                                  when 'SS' then (select supcust_no from t_wm_sheet_master d1 where d1.sheet_no=d.voucher_no)
                                                  else '' end
                       ) as customerNo,
                       (case left(d.voucher_no,2) when 'SO' then (i.main_supcust)
                                                  when 'SS' then (i.main_supcust)
                                                  else '' end
                       ) as main_supcust,
                       (case when i.box_conn_qty='0' then '0' else '1' end ) as box_conn_qty,
                        d.package_no,
                       info.branch_name as d_branch_name,i.item_name,i.item_clsno,i.item_size,i.item_subno,i.unit_no,cls.item_clsname FROM dbo.t_jh_sheet_detail AS d
                       LEFT JOIN dbo.t_bd_item_info AS i ON d.item_no=i.item_no
			           LEFT JOIN dbo.t_bd_item_cls AS cls ON i.item_clsno = cls.item_clsno
			           LEFT JOIN dbo.t_bd_branch_info AS info ON d.d_branch_no = info.branch_no
                       --where d.sheet_no = @sheet_no
                       ) as t where 1=1 ";
            var sqlParameters = new List<SqlParameter>();
            // An empty list adds no filter at all, so the query returns every detail row in the
            // table; a null list throws from Any().
            if (sheetNo.Any())
            {
                var parameterNames = new List<string>();
                // Each sheet number gets its own numbered parameter, so two entries give in
                // (@sheet_no0,@sheet_no1). Null entries are sent as DBNull, which an IN comparison
                // never matches.
                for (int i = 0; i < sheetNo.Count; i++)
                {
                    string parameterName = "@sheet_no" + i;
                    parameterNames.Add(parameterName);
                    sqlParameters.Add(new SqlParameter(parameterName, (object)sheetNo[i] ?? DBNull.Value));
                }
                sql += " and sheet_no in (" + String.Join(",", parameterNames) + ")";
            }
            // Result columns are matched to FruitPickingListDetailDTO properties by name, so the
            // SQL aliases must stay in step with the DTO.
            var ls = Repository.Database.SqlQuery<FruitPickingListDetailDTO>(sql, sqlParameters.ToArray()).ToList();
            if (ls.Any())
            {
                details.AddRange(ls);
            }
            return details;
        }

        /// <summary>
        /// 获取摘要明细DTO
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="sort">排序字段</param>
        /// <param name="asc">是否升序</param>
        /// <param name="total">明细总数</param>
        /// <returns>摘要明细DTO列表</returns>
        public override List<FruitPickingListDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            // A pageIndex of 0 passes this check and is treated like 1 during paging below.
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            List<FruitPickingListDetailDTO> details = new List<FruitPickingListDetailDTO>();
            total = 0;
            // sort is spliced into ORDER BY as text, so it must be a single plain identifier;
            // anything else falls back to row_id. For example, "item_no desc" contains a space,
            // fails the pattern and becomes row_id, and a null sort also gives row_id.
            string sortColumn = (sort ?? "row_id").Trim();
            if (!Regex.IsMatch(sortColumn, @"^[A-Za-z_][A-Za-z0-9_]*$"))
                sortColumn = "row_id";
            // Here org_real_qty keeps the row's stored value and is computed from the source
            // voucher only when that value is NULL. This query also adds purchase_spec as spec,
            // plus the place found through the stock target for the row's branch and item. Sorting
            // happens in SQL, while paging happens afterwards in memory.
            string sql = @"SELECT * FROM (
                       SELECT d.flow_id,d.row_id,d.sheet_no,d.memo,d.item_no,d.voucher_no,d.d_branch_no,left(d.d_branch_no,4) as d_branch_no_ws,d.real_qty,d.large_qty,d.produce_date,d.valid_date,d.order_qty,
                        isnull(org_real_qty, (CASE LEFT(d.voucher_no,2) WHEN 'SO' THEN (SELECT SUM(d1.real_qty) FROM t_wm_sheet_detail d1 WHERE d1.item_no=d.item_no AND d1.sheet_no=d.voucher_no)
	                                              WHEN 'SS' THEN (SELECT SUM(d1.real_qty) FROM t_wm_sheet_detail d1 WHERE d1.item_no=d.item_no AND d1.sheet_no=d.voucher_no)
	                 							  WHEN 'DO' THEN (SELECT SUM(d2.real_qty) FROM dbo.t_im_sheet_detail d2 WHERE d2.item_no = d.item_no AND d2.sheet_no=d.voucher_no)
	                 							  WHEN 'DY' THEN (SELECT SUM(d3.real_qty) FROM t_pm_sheet_detail d3 WHERE d3.item_no=d.item_no AND d3.sheet_no=d.voucher_no)
	                 							  ELSE 0 END) )
                       AS org_real_qty,
                       (case left(d.voucher_no,2) when 'SO' then (select branch_no from t_wm_sheet_master d1 where d1.sheet_no=d.voucher_no)
                                                  when 'SS' then (select branch_no from t_wm_sheet_master d1 where d1.sheet_no=d.voucher_no)
                                                  when 'DO' then (select d_branch_no from t_im_sheet_master d1 where d1.sheet_no=d.voucher_no)
                                                  when 'DY' then (select d_branch_no from t_pm_sheet_master d1 where d1.sheet_no=d.voucher_no)
                                                  else '' end
                       ) as branch_no,
                      (case left(d.voucher_no,2) when 'SO' then (select supcust_no from t_wm_sheet_master d1 where d1.sheet_no=d.voucher_no)
                                                  when 'SS' then (select supcust_no from t_wm_sheet_master d1 where d1.sheet_no=d.voucher_no)
                                                  else '' end
                       ) as customerNo,
                       (case left(d.voucher_no,2) when 'SO' then (i.main_supcust)
                                                  when 'SS' then (i.main_supcust)
                                                  else '' end
                       ) as main_supcust,
                       (case when i.box_conn_qty='0' then '0' else '1' end ) as box_conn_qty,
                        d.package_no,
                       info.branch_name as d_branch_name,i.item_name,i.item_clsno,i.item_size,i.item_subno,i.unit_no,i.purchase_spec as spec,cls.item_clsname,place.place_no,place.place_name FROM dbo.t_jh_sheet_detail AS d
                       LEFT JOIN dbo.t_bd_item_info AS i ON d.item_no=i.item_no
			           LEFT JOIN dbo.t_bd_item_cls AS cls ON i.item_clsno = cls.item_clsno
			           LEFT JOIN dbo.t_bd_branch_info AS info ON d.d_branch_no = info.branch_no
                       LEFT JOIN dbo.t_im_stock_target AS target ON d.branch_no = target.branch_no and d.item_no=target.item_no
                       LEFT JOIN dbo.t_bd_item_place AS place ON target.place_no = place.place_no
                       where d.sheet_no = @sheet_no
                       ) as t order by " + sortColumn + (asc ? " asc" : " desc");
            var sqlParameters = new SqlParameter[]
            {
                new SqlParameter("@sheet_no",sheetNo)
            };
            var ls = Repository.Database.SqlQuery<FruitPickingListDetailDTO>(sql, sqlParameters).ToList();
            if (ls.Any())
            {
                // total counts every row of the sheet before paging. Paging applies only when both
                // pageIndex and pageSize are given, and the index is one-based: pageIndex 3 with
                // pageSize 20 skips 40 rows and takes up to 20, while pageIndex 0 or 1 both start
                // at the first row.
                total = ls.Count;
                if (pageIndex.HasValue && pageSize.HasValue)
                    ls = ls.Skip(Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value).ToList();
                details.AddRange(ls);
            }
            return details;
        }

        /// <summary>
        /// Master columns written when a sheet is approved. CreateApproveMaster fills these values;
        /// the branch_no and voucher_list it also sets are not among them.
        /// </summary>
        protected override List<Expression<Func<t_jh_sheet_master, object>>> GetMasterApproveProperties()
        {
            var result = new List<Expression<Func<t_jh_sheet_master, object>>>();
            result.Add(e => e.approve_flag);
            result.Add(e => e.confirm_man);
            result.Add(e => e.work_date);
            result.Add(e => e.time_stamp);
            return result;
        }

        /// <summary>
        /// Builds the single totals row shown under the grid, with its label placed in item_no.
        /// Null quantities count as 0, so large_qty values 2, null and 3 total 5. With null or no
        /// details, the row carries only the label and its quantities stay at their defaults.
        /// </summary>
        public override List<FruitPickingListDetailDTO> GetFooterDTO(List<FruitPickingListDetailDTO> details)
        {
            List<FruitPickingListDetailDTO> footers = new List<FruitPickingListDetailDTO>();
            if (null != details && details.Count > 0)
            {
                decimal total_large_qty = 0;//箱数（大数量）
                decimal total_real_qty = 0;//实数量
                decimal total_org_real_qty = 0;//摘果式拣货明细中对应订单商品数量
                foreach (FruitPickingListDetailDTO detail in details)
                {
                    total_large_qty += detail.large_qty.GetValueOrDefault(0);
                    total_real_qty += detail.real_qty.GetValueOrDefault(0);
                    total_org_real_qty += detail.org_real_qty.GetValueOrDefault(0);
                }
                FruitPickingListDetailDTO footer = new FruitPickingListDetailDTO();
                footer.item_no = "合计";
                footer.large_qty = total_large_qty;
                footer.real_qty = total_real_qty;
                footer.org_real_qty = total_org_real_qty;
                footers.Add(footer);
            }
            else
            {
                FruitPickingListDetailDTO footer = new FruitPickingListDetailDTO();
                footer.item_no = "合计";
                footers.Add(footer);
            }
            return footers;
        }

        /// <summary>
        /// 删除摘果式拣货单及其明细
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            ///删除摘要
            sheetNo = sheetNo.Trim();
            // The lookup uses the trimmed sheet number. If no master matches, err names the sheet
            // and nothing is removed.
            var master = Repository.t_jh_sheet_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            if (master == null)
            {
                err = "单据【" + sheetNo + "】不存在！";
                return false;
            }
            // Master and detail removals are staged on the same context and committed by the
            // single SaveChanges below, so they are saved together.
            Repository.t_jh_sheet_master.Remove(master);
            //删除明细
            var deletedetails = Repository.t_jh_sheet_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_jh_sheet_detail.RemoveRange(deletedetails);
            // True when at least one row was affected, which includes the master removal.
            return (Repository.SaveChanges() > 0);
        }
        protected override void BeforeNewSave(t_jh_sheet_master master, List<t_jh_sheet_detail> details, string operId, string branchNo)
        {
            // Runs the base preparation first, then sets sheet_num to the number of distinct
            // voucher_no values among the details. Rows on vouchers A, A and B give 2, and a null
            // voucher_no counts as one more distinct value.
            base.BeforeNewSave(master, details, operId, branchNo);
            List<string> orders = new List<string>();
            foreach (var item in details)
            {
                if (orders.Contains(item.voucher_no) == false)
                {
                    orders.Add(item.voucher_no);
                }
            }
            master.sheet_num = orders.Count();
        }
        /// <summary>
        /// A null DTO yields null without taking a sheet number. The number is issued with prefix
        /// JH for the operator's branchNo, while the master's branch_no comes from the DTO, so the
        /// two branches can differ. New sheets always start as not approved.
        /// </summary>
        protected override t_jh_sheet_master CreateNewMaster(FruitPickingListMasterDTO dto, string operId, string branchNo)
        {
            if (null == dto)
                return null;
            t_jh_sheet_master st = new t_jh_sheet_master();
            st.memo = dto.memo;
            st.approve_flag = ApproveFlag.NotApproved;
            st.oper_date = dto.oper_date;
            st.oper_id = operId;
            st.sheet_no = _sheetNoSrv.GetSheetNo("JH", branchNo);
            st.trans_no = "JH";
            st.branch_no = dto.branch_no;
            st.db_no = "-";
            st.voucher_list = dto.voucher_list;
            st.order_man = dto.order_man;
            st.allocate_way = "1";
            st.memo = dto.memo;
            return st;
        }
        /// <summary>
        /// Copies the server-assigned sheet_no and time_stamp, plus the operator id and name, onto
        /// the DTO handed back to the caller; the update variant below does the same.
        /// </summary>
        protected override void DealNewReturnMasterDTO(FruitPickingListMasterDTO mstDTO, t_jh_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
        protected override void DealUpdateReturnMasterDTO(FruitPickingListMasterDTO mstDTO, t_jh_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
        /// <summary>
        /// Unlike CreateNewMaster, this keeps the DTO's own sheet_no, oper_id and time_stamp
        /// instead of issuing a number or using operId. It also resets the approval flag to not
        /// approved.
        /// </summary>
        protected override t_jh_sheet_master CreateUpdateMaster(FruitPickingListMasterDTO dto, string operId, string branchNo)
        {
            t_jh_sheet_master st = new t_jh_sheet_master();
            st.voucher_list = dto.voucher_list;
            st.sheet_no = dto.sheet_no;
            st.branch_no = dto.branch_no;
            st.memo = dto.memo;
            st.oper_date = dto.oper_date;
            st.oper_id = dto.oper_id;
            st.order_man = dto.order_man;
            st.approve_flag = ApproveFlag.NotApproved;
            st.time_stamp = dto.time_stamp;
            return st;
        }
        /// <summary>
        /// voucher_no is trimmed so the distinct-voucher count in the save hooks and the voucher
        /// matching in AfterApprove compare unpadded values; a null voucher_no throws here.
        /// org_real_qty is stored so the single-sheet query can prefer it over recomputing.
        /// </summary>
        protected override t_jh_sheet_detail CreateDetail(string sheetNo, FruitPickingListDetailDTO dto)
        {
            t_jh_sheet_detail d = new t_jh_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                voucher_no = dto.voucher_no.Trim(),
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                item_no = dto.item_no,
                item_barcode = dto.item_barcode,
                produce_date = dto.produce_date,
                valid_date=dto.valid_date,
                order_qty = dto.order_qty,
                real_qty = dto.real_qty,
                large_qty = dto.large_qty,
                memo = dto.memo,
                package_no = dto.package_no,
                org_real_qty = dto.org_real_qty

            };
            return d;
        }

        /// <summary>
        /// Detail columns written for changed rows. Identifying fields such as flow_id, sheet_no,
        /// voucher_no, item_no and the branch numbers are not in the list.
        /// </summary>
        protected override List<Expression<Func<t_jh_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            var result = new List<Expression<Func<t_jh_sheet_detail, object>>>();
            result.Add(e => e.row_id);
            result.Add(e => e.item_barcode);
            result.Add(e => e.produce_date);
            result.Add(e => e.valid_date); 
            result.Add(e => e.order_qty);
            result.Add(e => e.real_qty);
            result.Add(e => e.large_qty);
            result.Add(e => e.memo);
            result.Add(e => e.package_no);
            result.Add(e => e.org_real_qty);
            return result;
        }
        /// <summary>
        /// Master columns written on update. approve_flag and sheet_no are not in the list, and
        /// sheet_num here comes from BeforeUpdateSave rather than from the DTO.
        /// </summary>
        protected override List<Expression<Func<t_jh_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var result = new List<Expression<Func<t_jh_sheet_master, object>>>();
            result.Add(e => e.memo);
            result.Add(e => e.oper_id);
            result.Add(e => e.oper_date);
            result.Add(e => e.branch_no);
            result.Add(e => e.voucher_list);
            result.Add(e => e.sheet_num);
            result.Add(e => e.order_man);
            result.Add(e => e.time_stamp);
            return result;
        }

        /// <summary>
        /// Recounts sheet_num over the full detail list after the base step, the same way as
        /// BeforeNewSave, so adding or removing lines for a voucher changes the count.
        /// </summary>
        protected override void BeforeUpdateSave(t_jh_sheet_master master, List<t_jh_sheet_detail> details, List<t_jh_sheet_detail> addedDetails, List<t_jh_sheet_detail> deletedDetails, List<t_jh_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            List<string> orders = new List<string>();
            foreach (var item in details)
            {
                if (orders.Contains(item.voucher_no) == false)
                {
                    orders.Add(item.voucher_no);
                }
            }
            master.sheet_num = orders.Count();
        }
        /// <summary>
        /// Adds no checks of its own, so approval always proceeds past this hook.
        /// </summary>
        protected override bool BeforeApprove(t_jh_sheet_master master, List<t_jh_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }

        /// <summary>
        /// work_date is the server clock at approval and confirm_man is the approving operator;
        /// DealApproveReturnMasterDTO echoes both back to the caller.
        /// </summary>
        protected override t_jh_sheet_master CreateApproveMaster(FruitPickingListMasterDTO dto, string operId, string branchNo)
        {
            if (null == dto)
                return null;
            t_jh_sheet_master st = new t_jh_sheet_master();
            st.sheet_no = dto.sheet_no;
            st.branch_no = dto.branch_no;
            st.confirm_man = operId;
            st.work_date = DateTime.Now;
            st.approve_flag = ApproveFlag.Approved;
            st.time_stamp = dto.time_stamp;
            st.voucher_list = dto.voucher_list;
            return st;
        }
        protected override void DealApproveReturnMasterDTO(FruitPickingListMasterDTO mstDTO, t_jh_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
        }

        protected override List<FruitPickingListDetailDTO> GetDetailDTO(IQueryable<t_jh_sheet_detail> details)
        {
            return new List<FruitPickingListDetailDTO>();
        }
        /// <summary>
        /// For every DO voucher in the '|'-separated voucher_list, joins the distinct non-empty
        /// package numbers of that voucher's detail rows with commas and writes them into the
        /// matching t_im_sheet_master.package_list. Rows with P1, P2, P1 and an empty package give
        /// "P1,P2". Vouchers with other prefixes are skipped.
        /// </summary>
        protected override bool AfterApprove(t_jh_sheet_master master, List<t_jh_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                //更新调拨单据的package_list字段
                if (string.IsNullOrEmpty(master.voucher_list))
                    return true;
                string[] arrVouchers = master.voucher_list.Split('|');
                foreach (string voucher_no in arrVouchers)
                {
                    if (!voucher_no.StartsWith("DO"))
                        continue;
                    var singelOrders = details.Where(t => t.voucher_no == voucher_no).ToList();
                    var ls = singelOrders.AsEnumerable().Select(t => t.package_no).Distinct().ToList();
                    List<string> lst = new List<string>();
                    foreach (string l in ls)
                    {
                        if (!String.IsNullOrEmpty(l))
                        {
                            lst.Add(l);
                        }
                    }
                    string package_list = String.Join(",", lst);
                    var singelOrder = Repository.t_im_sheet_master.Where(t => t.sheet_no == voucher_no).FirstOrDefault();
                    // Only masters whose list changed are marked for update, and the single Save
                    // after the loop commits them all.
                    if (package_list != singelOrder.package_list)
                    {
                        singelOrder.package_list = package_list;
                        Repository.Update(singelOrder);
                    }
                }
                Repository.Save();
            }
            catch (Exception ex)
            {
                // Any exception, including one from the lookup or from Save, becomes the message
                // in err and a false result. Updates staged before the failure are not saved by
                // this method.
                err = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Folder name under the site root used by GenerateExportDir. GetServerExportPath and
        /// GetClientExportFilePath spell the same name as literals, so all three must change
        /// together.
        /// </summary>
        protected static readonly string _exportDirName = "ExportFiles";

        /// <summary>
        /// Maps the export folder to a physical path. On first use it creates the folder and adds a
        /// Modify rule for IIS_IUSRS that is inherited by subfolders. HttpContext.Current must be
        /// set, so this only works during a web request.
        /// </summary>
        public virtual string GenerateExportDir()
        {
            var uploadDir = HttpContext.Current.Server.MapPath("~/" + _exportDirName);
            //目录不存在则创建
            if (!Directory.Exists(uploadDir))
            {
                var dir = Directory.CreateDirectory(uploadDir);
                var dirSec = new DirectorySecurity();
                dirSec.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                dir.SetAccessControl(dirSec);
            }
            return uploadDir;
        }

        /// <summary>
        /// 生成配货数量明细导出文件名
        /// </summary>
        /// <returns>文件名</returns>
        public virtual string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string fileName = string.Empty;
            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                fileName += "摘果式拣货单" + ToFileNamePart(sheetNo.Trim()) + "_";
            }
            fileName += "ItemDetails_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
            return fileName;
        }

        /// <summary>
        /// 根据单据编号取得对应的拣货明细
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <returns></returns>
        public List<t_jh_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            List<t_jh_sheet_detail> detail = new List<t_jh_sheet_detail>();
            detail = Repository.t_jh_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
            return detail;
        }


        /// <summary>
        /// 明细数据转DataTable数据
        /// </summary>
        /// <param name="sheetNo">配货单编号</param>
        /// <param name="details">明细数据</param>
        /// <param name="dt">DataTable数据</param>
        /// <param name="error">错误消息</param>
        /// <returns></returns>
        public bool Convert2ItemDetailExportDataTable(string sheetNo, List<FruitPickingListDetailDTO> details, DataTable dt, ref string error)
        {
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            // Merge adds the converted rows to whatever dt already holds; the place columns are
            // then dropped from the export.
            dt.Merge(details.ToDataTable());
            if (dt.Columns.Contains("place_no"))
            {
                dt.Columns.Remove("place_no");
            }
            if (dt.Columns.Contains("place_name"))
            {
                dt.Columns.Remove("place_name");
            }
            // Columns move one after another to positions 0 through 8. item_no is assumed present,
            // while the rest move only when they exist, so a missing column leaves its slot to
            // whichever column already sat there.
            dt.Columns["item_no"].SetOrdinal(0);
            if (dt.Columns.Contains("item_name")) dt.Columns["item_name"].SetOrdinal(1);
            if (dt.Columns.Contains("item_clsno"))
            {
                dt.Columns["item_clsno"].SetOrdinal(2);
            }
            if (dt.Columns.Contains("large_qty")) dt.Columns["large_qty"].SetOrdinal(3);
            if (dt.Columns.Contains("real_qty")) dt.Columns["real_qty"].SetOrdinal(4);
            if (dt.Columns.Contains("valid_price")) dt.Columns["valid_price"].SetOrdinal(5);
            if (dt.Columns.Contains("sub_amt")) dt.Columns["sub_amt"].SetOrdinal(6);
            if (dt.Columns.Contains("tax")) dt.Columns["tax"].SetOrdinal(7);
            if (dt.Columns.Contains("memo")) dt.Columns["memo"].SetOrdinal(8);

            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 生成Excel文件并返回相对路径
        /// </summary>
        /// <returns></returns>
        public virtual string CreateExcel(DataTable dt, Dictionary<string, JToken> conditions)
        {
            // The format depends on row count: 65,535 rows or more go to .xlsx through
            // GenerateExcelXLSX and fewer go to .xls, so 70,000 rows give an .xlsx file and 500
            // rows an .xls one.
            var is2007 = (dt.Rows.Count >= 65535);

            #region 取得文件名
            // The report name comes from the queryGridName condition when present, otherwise a
            // default list name, and CreateFileName replaces invalid characters in it; conditions
            // must not be null.
            var reportName = conditions.ContainsKey("queryGridName") ? conditions["queryGridName"].ToObject<string>() : "单据列表";
            var fileName = CreateFileName(reportName, is2007);
            #endregion
            var filePath = GetServerExportPath();
            var fileFullPath = Path.Combine(filePath, fileName);
            if (is2007)
                ExcelHelper.GenerateExcelXLSX(dt, fileFullPath);
            else
                ExcelHelper.GenerateExcel(dt, fileFullPath);//转换Excel
            #region 导出成功
            // Returns the site-relative link ExportFiles/{file}, not the physical path the file
            // was written to.
            string fileUrl = GetClientExportFilePath(fileName);
            return fileUrl;
            #endregion
        }


        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }

        /// <summary>
        /// Same creation and access rule as GenerateExportDir; CreateExcel uses it for the physical
        /// target folder.
        /// </summary>
        private string GetServerExportPath()
        {
            var exportDir = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(exportDir))
            {
                var dir = Directory.CreateDirectory(exportDir);
                var dirSec = new DirectorySecurity();
                dirSec.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                dir.SetAccessControl(dirSec);
            }
            return exportDir;
        }

        /// <summary>
        /// 生成导出文件名
        /// </summary>
        /// <param name="reportName">报表名称</param>
        /// <returns>文件名</returns>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;
            var xlsExt = "xls";
            if (is2007)
            {
                xlsExt = "xlsx";
            }
            fileName += string.Format("{0}_{1}." + xlsExt, ToFileNamePart(reportName), DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
            return fileName;
        }

        /// <summary>
        /// Replaces every character not allowed in a file name with '_', so "a/b" becomes "a_b".
        /// Null or empty input comes back unchanged.
        /// </summary>
        private static string ToFileNamePart(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            var invalidChars = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());
        }


    }

}
