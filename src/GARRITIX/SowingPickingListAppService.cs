/*
 * Serves the sowing-style picking sheet (JH): it builds JH master and detail rows for the generic
 * sheet base class, reads details with raw SQL, handles approval and deletion, and exports detail
 * rows to Excel. The base class drives the sequence: CreateNewMaster or CreateUpdateMaster plus
 * CreateDetail build the entities, BeforeNewSave or BeforeUpdateSave recount the distinct vouchers
 * before saving, and the property lists choose which columns an update or approval writes. After
 * approval, AfterApprove copies each DO voucher's package numbers back onto that voucher's
 * t_im_sheet_master row. For export, Convert2ItemDetailExportDataTable shapes a DataTable,
 * CreateExcel writes it under the ExportFiles folder, and the caller gets back a relative path.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using System.Data;
using System.Security.AccessControl;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Plugs JH-specific mapping, SQL and hooks into BaseSheetAppService, which owns the repository
    /// and the save, update and approve flow that calls these overrides.
    /// </summary>
    public class SowingPickingListAppService : BaseSheetAppService<FruitPickingListMasterDTO, FruitPickingListDetailDTO, FruitPickingListOrderDTO, t_jh_sheet_master, t_jh_sheet_detail>
    {
        /// <summary>
        /// Hands out new sheet numbers; CreateNewMaster uses it with the "JH" prefix and the
        /// operator's branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv = new SheetNoService();
        private ISaleSettingService _saleSet = new SaleSettingService();
        public SowingPickingListAppService()
            : base(new FruitPickingListValidator())
        {

        }
        /// <summary>
        /// Returns a list holding either one master or nothing, so a missing sheet gives an empty
        /// list rather than null; a null or empty number throws ArgumentNullException before any
        /// lookup.
        /// </summary>
        public List<FruitPickingListMasterDTO> GetMasterDTOBySheetNo(string sheetNo)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            List<FruitPickingListMasterDTO> list = new List<FruitPickingListMasterDTO>();
            // Reads through the inherited GetMaster; a null result is left out of the list.
            FruitPickingListMasterDTO t = this.GetMaster(sheetNo);
            if (null != t)
            {
                list.Add(t);
            }

            return list;
        }
        #region IBaseSheetAppService 成员
        protected override FruitPickingListMasterDTO GetMasterDTO(t_jh_sheet_master master)
        {
            var dto = new FruitPickingListMasterDTO
            {

            };
            return dto;
        }

        /// <summary>
        /// Loads detail rows for several sheets in one query. Each SO, SS, DO or DY voucher row
        /// gets its source quantity and branch, and item, class and destination-branch names are
        /// joined in. An empty list adds no sheet filter, so the query then returns detail rows for
        /// every sheet.
        /// </summary>
        public override List<FruitPickingListDetailDTO> GetDetails(List<string> sheetNo)
        {
            List<FruitPickingListDetailDTO> list = new List<FruitPickingListDetailDTO>();

            // org_real_qty is worked out from the first two characters of voucher_no: SO and SS
            // sum t_wm_sheet_detail, DO sums t_im_sheet_detail and DY sums t_pm_sheet_detail for
            // the same item and voucher, and any other prefix gives 0. customerNo and main_supcust
            // are filled only for SO and SS, box_conn_qty is reduced to '0' or '1', and
            // d_branch_no_ws holds the first four characters of the destination branch.
            string strSql = @"SELECT * FROM (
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
            List<SqlParameter> parameterList = new List<SqlParameter>();
            // The filter is added only when there are sheet numbers, because an empty "in ()"
            // would be invalid SQL.
            if (sheetNo.Any())
            {
                List<string> parameterNames = new List<string>();
                for (int i = 0; i < sheetNo.Count; i++)
                {
                    // Each sheet number gets its own numbered parameter, so three numbers give
                    // @sheet_no0,@sheet_no1,@sheet_no2 and no value is pasted into the SQL text. A
                    // null entry is sent as an empty string.
                    string parameterName = "@sheet_no" + i;
                    parameterNames.Add(parameterName);
                    parameterList.Add(new SqlParameter(parameterName, sheetNo[i] ?? string.Empty));
                }
                // Filters on the outer alias t, whose sheet_no column comes from d.sheet_no in the
                // inner select.
                strSql += " and sheet_no in (" + string.Join(",", parameterNames) + ")";
            }

            SqlParameter[] parameters = parameterList.ToArray();
            // SqlQuery maps result columns to FruitPickingListDetailDTO properties by name, so
            // renaming an alias in the SQL changes which property gets filled.
            List<FruitPickingListDetailDTO> details = this.Repository.Database.SqlQuery<FruitPickingListDetailDTO>(strSql, parameters).ToList();
            if (details.Any())
            {

                list.AddRange(details);
            }
            return list;
        }
        /// <summary>
        /// Loads one sheet's details with the same derived columns as the list overload, plus spec
        /// and stock location, sorted on the server and paged in memory. total holds the full row
        /// count before paging. sheetNo must be non-empty, pageIndex must be at least 0 and
        /// pageSize above 0 when they are given.
        /// </summary>
        public override List<FruitPickingListDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new System.ArgumentNullException("sheetNo");
            }
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new System.ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new System.ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            List<FruitPickingListDetailDTO> list = new List<FruitPickingListDetailDTO>();
            // total starts at 0, so an empty result still sets the out parameter.
            total = 0;
            // Unlike the list overload, a stored d.org_real_qty is used first, and the
            // voucher-based sum is only the fallback when it is NULL. Stock location comes from
            // t_im_stock_target on item and the detail's own branch_no, then t_bd_item_place, so a
            // missing target leaves place_no and place_name NULL.
            string strSql = @"SELECT * FROM (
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
                       info.branch_name as d_branch_name,i.item_name,i.item_clsno,i.item_size,i.item_subno,i.unit_no,i.purchase_spec as spec,cls.item_clsname,e.place_no,e.place_name
                        FROM dbo.t_jh_sheet_detail AS d
                       LEFT JOIN dbo.t_bd_item_info AS i ON d.item_no=i.item_no
                       left join t_im_stock_target as c on d.item_no = c.item_no and  d.branch_no = c.branch_no
					   left join t_bd_item_place as e on c.place_no= e.place_no
			           LEFT JOIN dbo.t_bd_item_cls AS cls ON i.item_clsno = cls.item_clsno
			           LEFT JOIN dbo.t_bd_branch_info AS info ON d.d_branch_no = info.branch_no
                       where d.sheet_no = @sheet_no
                       ) as t ";
            // A null sort falls back to row_id, and surrounding spaces are trimmed before the
            // check below.
            string sortColumn = (sort ?? "row_id").Trim();
            // The sort text is concatenated straight into ORDER BY, so only letters, digits,
            // underscores and dots may pass. Something like "row_id desc" contains a space, fails
            // the pattern and becomes row_id.
            if (!Regex.IsMatch(sortColumn, @"^[A-Za-z0-9_\.]+$"))
            {
                sortColumn = "row_id";
            }
            strSql = strSql + " order by " + sortColumn + (asc ? " asc" : " desc");
            SqlParameter[] paramers = new SqlParameter[]
            {
                new SqlParameter("@sheet_no",sheetNo)
            };
            // Every matching row is read into memory; paging is applied to this list afterwards,
            // not in SQL.
            List<FruitPickingListDetailDTO> details = this.Repository.Database.SqlQuery<FruitPickingListDetailDTO>(strSql, paramers).ToList();
            if (details.Any())
            {

                // total is the number of rows returned by the query, counted before paging.
                total = details.Count;
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    // Skips pageSize*(pageIndex-1) rows. With pageIndex 2 and pageSize 20 it skips
                    // 20 and takes rows 21 to 40. When either value is missing, the whole list is
                    // returned.
                    details = details.Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
                }
                list.AddRange(details);
            }
            return list;
        }

        /// <summary>
        /// Names the master columns the base class writes on approval; they match the values
        /// CreateApproveMaster sets for flag, approver, work date and time stamp.
        /// </summary>
        protected override List<Expression<Func<t_jh_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_jh_sheet_master, object>>> properties = new List<Expression<Func<t_jh_sheet_master, object>>>();
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.confirm_man);
            properties.Add(e => e.work_date);
            properties.Add(e => e.time_stamp);

            return properties;
        }

        /// <summary>
        /// Always returns exactly one footer row labelled as the total in item_no. When there are
        /// details, it carries the sums of large_qty, real_qty and org_real_qty, with NULL counted
        /// as 0: rows with real_qty 5, null and 3 give 8. For null or empty input, the row has only
        /// the label.
        /// </summary>
        public override List<FruitPickingListDetailDTO> GetFooterDTO(List<FruitPickingListDetailDTO> details)
        {
            List<FruitPickingListDetailDTO> dtos = new List<FruitPickingListDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal large_qty = 0;
                decimal real_qty = 0;
                decimal org_real_qty = 0;
                foreach (FruitPickingListDetailDTO d in details)
                {
                    large_qty += d.large_qty.GetValueOrDefault(0);
                    real_qty += d.real_qty.GetValueOrDefault(0);
                    org_real_qty += d.org_real_qty.GetValueOrDefault(0);
                }
                FruitPickingListDetailDTO dto = new FruitPickingListDetailDTO();
                dto.item_no = "合计";
                dto.large_qty = large_qty;
                dto.real_qty = real_qty;
                dto.org_real_qty = org_real_qty;
                dtos.Add(dto);
            }
            // Reached only when details was null or empty, so the grid still gets a total row.
            if (dtos.Count == 0)
            {
                FruitPickingListDetailDTO dto = new FruitPickingListDetailDTO();
                dto.item_no = "合计";
                dtos.Add(dto);
            }
            return dtos;
        }

        /// <summary>
        /// Deletes the master and all of its detail rows in one SaveChanges and returns true only
        /// if something was written. A missing master sets err and returns false without touching
        /// details. A null sheetNo throws at Trim.
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            sheetNo = sheetNo.Trim();
            var master = Repository.t_jh_sheet_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            if (master == null)
            {
                err = "单据【" + sheetNo + "】不存在！";
                return false;
            }
            Repository.t_jh_sheet_master.Remove(master);
            // Details are compared after trimming sheet_no, so rows stored with trailing spaces
            // are still matched; ToList loads the whole detail table first and filters in memory.
            IEnumerable<t_jh_sheet_detail> deleteDetails = Repository.t_jh_sheet_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_jh_sheet_detail.RemoveRange(deleteDetails);
            return Repository.SaveChanges() > 0;
        }

        /// <summary>
        /// After the base checks, sets sheet_num to the number of distinct voucher_no values among
        /// the details.
        /// </summary>
        protected override void BeforeNewSave(t_jh_sheet_master master, List<t_jh_sheet_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            List<string> packageNo = new List<string>();
            // Counts each voucher once, including null as one value: vouchers DO01, DO01 and SO02
            // give sheet_num 2.
            foreach (t_jh_sheet_detail detail in details)
            {
                if (!packageNo.Contains(detail.voucher_no))
                {
                    packageNo.Add(detail.voucher_no);
                }
            }
            master.sheet_num = packageNo.Count();
        }

        /// <summary>
        /// Builds a new, not-yet-approved JH master from the DTO. The sheet number is drawn here
        /// from the sheet number service for the operator's branch, and a null DTO returns null.
        /// </summary>
        protected override t_jh_sheet_master CreateNewMaster(FruitPickingListMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            // trans_no is always "JH", db_no and allocate_way are fixed values, and oper_id comes
            // from the logged-in operator, not from the DTO.
            t_jh_sheet_master master = new t_jh_sheet_master()
            {
                memo = dto.memo,
                approve_flag = ApproveFlag.NotApproved,
                oper_date = dto.oper_date,
                oper_id = operId,
                sheet_no = this._sheetNoSrv.GetSheetNo("JH",branchNo),
                trans_no = "JH",
                branch_no = dto.branch_no,
                db_no = "-",
                voucher_list = dto.voucher_list,
                order_man = dto.order_man,
                allocate_way = "2"
            };
            return master;
        }

        /// <summary>
        /// Copies back to the client the values that only exist after saving: the generated sheet
        /// number and the database time stamp.
        /// </summary>
        protected override void DealNewReturnMasterDTO(FruitPickingListMasterDTO mstDTO, t_jh_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Same as the new-sheet case, so the client keeps the refreshed time stamp it must send on
        /// its next update.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(FruitPickingListMasterDTO mstDTO, t_jh_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Builds a detached master for the update path; only the columns listed in
        /// GetMasterUpdateProperties are meant to be written from it. The approval flag is set back
        /// to not approved.
        /// </summary>
        protected override t_jh_sheet_master CreateUpdateMaster(FruitPickingListMasterDTO dto, string operId, string branchNo)
        {
            t_jh_sheet_master master = new t_jh_sheet_master
            {
                voucher_list = dto.voucher_list,
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                memo = dto.memo,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                order_man = dto.order_man,
                approve_flag = ApproveFlag.NotApproved,
                time_stamp = dto.time_stamp
            };
            return master;
        }


        /// <summary>
        /// Maps one DTO row onto a detail entity under the given sheet number. voucher_no is
        /// trimmed here, so AfterApprove's exact match against voucher_list segments works on the
        /// stored value. A null voucher_no throws.
        /// </summary>
        protected override t_jh_sheet_detail CreateDetail(string sheetNo, FruitPickingListDetailDTO dto)
        {
            t_jh_sheet_detail detail = new t_jh_sheet_detail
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
                valid_date = dto.valid_date,
                order_qty = dto.order_qty,
                real_qty = dto.real_qty,
                large_qty = dto.large_qty,
                memo = dto.memo,
                package_no = dto.package_no,
                org_real_qty = dto.org_real_qty
            };
            return detail;
        }

        /// <summary>
        /// Lists the detail columns written when an existing row is updated; sheet_no, voucher_no,
        /// item_no and the branches are left out, so changing them needs a delete and re-add.
        /// </summary>
        protected override List<Expression<Func<t_jh_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_jh_sheet_detail, object>>> properties = new List<Expression<Func<t_jh_sheet_detail, object>>>();
            properties.Add(e => e.row_id);
            properties.Add(e => e.item_barcode);
            properties.Add(e => e.produce_date);
            properties.Add(e => e.valid_date);
            properties.Add(e => e.order_qty);
            properties.Add(e => e.real_qty);
            properties.Add(e => e.large_qty);
            properties.Add(e => e.memo);
            properties.Add(e => e.package_no);
            properties.Add(e => e.org_real_qty);
            return properties;
        }

        /// <summary>
        /// Lists the master columns written on update. sheet_num is included so the recount made in
        /// BeforeUpdateSave is stored.
        /// </summary>
        protected override List<Expression<Func<t_jh_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_jh_sheet_master, object>>> properties = new List<Expression<Func<t_jh_sheet_master, object>>>();
            properties.Add(e => e.memo);
            properties.Add(e => e.oper_id);
            properties.Add(e => e.oper_date);
            properties.Add(e => e.branch_no);
            properties.Add(e => e.voucher_list);
            properties.Add(e => e.sheet_num);
            properties.Add(e => e.order_man);
            properties.Add(e => e.time_stamp);
            return properties;
        }

        /// <summary>
        /// Recounts distinct voucher_no values over the full detail list, not only the added or
        /// changed rows, so deleting a voucher's last row lowers sheet_num.
        /// </summary>
        protected override void BeforeUpdateSave(t_jh_sheet_master master, List<t_jh_sheet_detail> details, List<t_jh_sheet_detail> addedDetails, List<t_jh_sheet_detail> deletedDetails, List<t_jh_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            List<string> packageNo = new List<string>();
            foreach (t_jh_sheet_detail detail in details)
            {
                if (!packageNo.Contains(detail.voucher_no))
                {
                    packageNo.Add(detail.voucher_no);
                }
            }
            master.sheet_num = packageNo.Count();
        }

        /// <summary>
        /// No JH-specific checks block approval; returning true lets the base class go on.
        /// </summary>
        protected override bool BeforeApprove(t_jh_sheet_master master, List<t_jh_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }

        /// <summary>
        /// Builds the master values for approval: approver, current time as work date, approved
        /// flag and the client's time stamp. voucher_list is set too, so AfterApprove can read it
        /// from the master it is given.
        /// </summary>
        protected override t_jh_sheet_master CreateApproveMaster(FruitPickingListMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_jh_sheet_master entity = new t_jh_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                time_stamp = dto.time_stamp,
                voucher_list = dto.voucher_list
            };
            return entity;
        }

        /// <summary>
        /// Sends the approver and approval time back to the client.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(FruitPickingListMasterDTO mstDTO, t_jh_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
        }

        protected override List<FruitPickingListDetailDTO> GetDetailDTO(IQueryable<t_jh_sheet_detail> details)
        {
            List<FruitPickingListDetailDTO> dtos = new List<FruitPickingListDetailDTO>();
            return dtos;
        }

        /// <summary>
        /// After approval, updates each DO voucher's t_im_sheet_master.package_list with the
        /// package numbers this sheet assigned to it. All changes go out in one Save, and any
        /// exception is turned into err and a false result.
        /// </summary>
        protected override bool AfterApprove(t_jh_sheet_master master, List<t_jh_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // A sheet with no vouchers has nothing to update and counts as success.
                if (string.IsNullOrEmpty(master.voucher_list))
                {
                    return true;
                }
                // voucher_list is pipe-separated, as in "DO01|SO02"; only segments starting with
                // "DO" are handled, and the check is case-sensitive on the untrimmed segment.
                string[] voucher_lists = master.voucher_list.Split('|');
                foreach (string voucher_no in voucher_lists)
                {
                    if (!voucher_no.StartsWith("DO"))
                    {
                        continue;
                    }
                    // Matches by exact voucher_no, so this relies on detail rows holding the same
                    // text as the voucher_list segment.
                    List<t_jh_sheet_detail> detailsItem = details.Where(t => t.voucher_no == voucher_no).ToList();
                    // Distinct package numbers for this voucher, in first-seen order; nulls and
                    // empty strings are dropped in the loop below.
                    List<string> packages = detailsItem.AsEnumerable().Select(t => t.package_no).Distinct().ToList();
                    List<string> pakges1;
                    pakges1 = new List<string>();
                    foreach (string s in packages)
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            pakges1.Add(s);
                        }
                    }
                    // For packages P1, P1, "" and P2 this gives "P1,P2".
                    string package_list = string.Join(",", pakges1);
                    t_im_sheet_master doMaster = this.Repository.t_im_sheet_master.Where(t => t.sheet_no == voucher_no).FirstOrDefault();
                    // The row is marked for update only when the text differs, so an unchanged
                    // voucher adds nothing to the save.
                    if (package_list != doMaster.package_list)
                    {
                        doMaster.package_list = package_list;
                        this.Repository.Update(doMaster);
                    }
                }
                // A single save covers all DO vouchers, so a failure on one stores none of them.
                this.Repository.Save();
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Folder name under the web root used for export files; GetServerExportPath uses the same
        /// name as a literal.
        /// </summary>
        protected static readonly string _exportDirName = "ExportFiles";
        public virtual string GenerateExportDir()
        {
            // Needs a live HttpContext to map the path, so calls outside a web request fail here.
            string exportDir = HttpContext.Current.Server.MapPath("~/" + _exportDirName);
            if (!Directory.Exists(exportDir))
            {
                DirectoryInfo di = Directory.CreateDirectory(exportDir);

                // On first creation, grants the IIS_IUSRS group Modify with ContainerInherit and
                // InheritOnly flags; an existing folder's permissions are left as they are.
                DirectorySecurity ds = new DirectorySecurity();
                ds.AddAccessRule(new FileSystemAccessRule(@"IIS_IUSRS",
                                                        FileSystemRights.Modify,
                                                        InheritanceFlags.ContainerInherit,
                                                        PropagationFlags.InheritOnly,
                                                        AccessControlType.Allow));

                di.SetAccessControl(ds);
            }
            return exportDir;

        }

        /// <summary>
        /// Builds the .xls file name for a sheet's item details: the sheet label, the cleaned sheet
        /// number and "_", then "ItemDetails_" and a timestamp in yyyy-MM-dd_HHmmss form. A blank
        /// sheet number leaves out the first part; a null one throws at Trim.
        /// </summary>
        public virtual string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string fileName = string.Empty;
            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                fileName += "播种式拣货单" + ToFileNamePart(sheetNo.Trim()) + "_";
            }
            fileName += "ItemDetails_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
            return fileName;
        }

        /// <summary>
        /// Returns the raw detail entities for one sheet by exact sheet_no match, with no trimming
        /// and no joined columns.
        /// </summary>
        public List<t_jh_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            List<t_jh_sheet_detail> model = new List<t_jh_sheet_detail>();
            model = this.Repository.t_jh_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
            return model;
        }

        /// <summary>
        /// Fills dt from the detail DTOs for export and puts the key columns first. Location
        /// columns are dropped. It returns false with a message when the sheet number is blank, the
        /// list is empty, or the table ends up with no rows.
        /// </summary>
        public bool Convert2ItemDetailExportDataTable(string sheetNo, List<FruitPickingListDetailDTO> details, System.Data.DataTable dt, ref string error)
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
            // Merge adds the DTO columns and rows to whatever dt already holds.
            dt.Merge(details.ToDataTable());
            // place_no and place_name come from the paged query's stock location join and are
            // removed so they do not appear in the export.
            if (dt.Columns.Contains("place_no"))
            {
                dt.Columns.Remove("place_no");
            }
            if (dt.Columns.Contains("place_name"))
            {
                dt.Columns.Remove("place_name");
            }

            // Columns are moved in ascending positions, so each move keeps the earlier ones in
            // place. item_no is moved without a Contains check, so a table without it throws.
            dt.Columns["item_no"].SetOrdinal(0);
            if (dt.Columns.Contains("item_name"))
                dt.Columns["item_name"].SetOrdinal(1);
            if (dt.Columns.Contains("item_clsno"))
            {
                dt.Columns["item_clsno"].SetOrdinal(2);
            }
            if (dt.Columns.Contains("large_qty"))
                dt.Columns["large_qty"].SetOrdinal(3);
            if (dt.Columns.Contains("real_qty"))
                dt.Columns["real_qty"].SetOrdinal(4);
            if (dt.Columns.Contains("valid_price"))
                dt.Columns["valid_price"].SetOrdinal(5);
            if (dt.Columns.Contains("sub_amt"))
                dt.Columns["sub_amt"].SetOrdinal(6);
            if (dt.Columns.Contains("tax"))
                dt.Columns["tax"].SetOrdinal(7);
            if (dt.Columns.Contains("memo"))
                dt.Columns["memo"].SetOrdinal(8);

            // Checked again after the merge because dt is the table the caller will write out.
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes dt to an Excel file under the export folder and returns the path relative to the
        /// site, not the server path.
        /// </summary>
        public virtual string CreateExcel(DataTable dt, Dictionary<string, JToken> conditions)
        {
            // Legacy .xls holds at most 65,536 rows per sheet, header included, so from 65,535
            // data rows up the .xlsx writer is used: 70,000 rows give an .xlsx file.
            bool is2007 = dt.Rows.Count >= 65535;
            // The report name comes from the "queryGridName" condition when present, else a
            // default list label; it is cleaned for file names in CreateFileName.
            string reportName = conditions.ContainsKey("queryGridName") ? conditions["queryGridName"].ToObject<string>() : "单据列表";
            string fileName = CreateFileName(reportName, is2007);
            string path = this.GetServerExportPath();
            string fullpath = Path.Combine(path, fileName);
            if (is2007)
                ExcelHelper.GenerateExcelXLSX(dt, fullpath);
            else
                ExcelHelper.GenerateExcel(dt, fullpath);
            string clientPath = GetClientExportFilePath(fileName);
            return clientPath;
        }

        //生成客户端返回结果
        private string GetClientExportFilePath(string fileName)
        {
            var clientExportPath = "ExportFiles/" + fileName;
            return clientExportPath;//浏览器使用绝对路径于当前这个页面的URL合并得到最终的url地址
        }

        //生成服务器端导出地址
        private string GetServerExportPath()
        {
            // Same folder and first-time permission setup as GenerateExportDir, which keeps both
            // export paths pointing at one directory.
            string clientPath = "ExportFiles";
            var path = HttpContext.Current.Server.MapPath("~/" + clientPath);
            if (!Directory.Exists(path))
            {
                DirectoryInfo di = Directory.CreateDirectory(path);
                DirectorySecurity ds = new DirectorySecurity();
                ds.AddAccessRule(new FileSystemAccessRule(@"IIS_IUSRS",
                                                        FileSystemRights.Modify,
                                                        InheritanceFlags.ContainerInherit,
                                                        PropagationFlags.InheritOnly,
                                                        AccessControlType.Allow));
                di.SetAccessControl(ds);
            }
            return path;
        }

        //生成导出文件名
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            // Gives "<cleaned name>_<yyyy-MM-dd_HHmmss>.xls", or .xlsx for large tables. Two
            // exports of the same report within one second get the same name.
            var fileName = string.Empty;
            var fileExtesion = "xls";
            if (is2007)
            {
                fileExtesion = "xlsx";

            }
            fileName += string.Format("{0}_{1}." + fileExtesion, ToFileNamePart(reportName), DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
            return fileName;
        }

        //替换文件名中不允许的字符
        private static string ToFileNamePart(string name)
        {
            // Null or empty input is returned unchanged, so the caller's string concatenation
            // still works.
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            char[] invalidChars = Path.GetInvalidFileNameChars();
            // Each character that Windows does not allow in file names becomes "_", so "JH/01"
            // becomes "JH_01"; all other characters are kept.
            return new string(name.Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());
        }
        #endregion
    }
}
