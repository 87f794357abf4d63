/*
 * Reads and writes sheets kept in t_rm_vip_plusmaster, whose t_rm_vip_plusdetail rows each pair an
 * item_no with a plus_price, by overriding the hooks of BaseBusinessAppService. The base drives
 * the flow, and this class supplies the master entity for new, edited, approved and stopped
 * sheets, the detail entity, and the DTO fields written back after each action. Reads go straight
 * to Repository tables, and t_sys_operator is joined or queried to fill operator names. Import
 * maps only the price column, and export builds DataTables from the stored details. Approval and
 * stopping both finish by running pr_vip_plus_iteminfo_update, with the sheet number and an update
 * type taken from PlusItemUpdateType.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain.Core;
    using EVMETOR.ESHOP5.Domain.Vip.Implement;
    using EVMETOR.ESHOP5.Entity;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using EVMETOR.ESHOP5.Application.eShopAPI;

    /// <summary>
    /// The generic arguments tie the base workflow to PL master, detail, order and item DTOs and to
    /// the two plus tables. The item-lookup, scan and footer hooks below are mostly left empty or
    /// handed to the base.
    /// </summary>
    public class PLAppService : BaseBusinessAppService<PLMasterDTO, PLDetailDTO, PLOrderDTO, PLItemDTO, t_rm_vip_plusmaster, t_rm_vip_plusdetail>
    {
        /// <summary>
        /// Validation of saved sheets is handed to the base through a PLValidator instance.
        /// </summary>
        public PLAppService()
            : base(new PLValidator())
        {
        }

        /// <summary>
        /// Matches sheet_no exactly, with no trimming, so callers such as the item-number export
        /// trim the sheet number before calling.
        /// </summary>
        public override List<t_rm_vip_plusdetail> GetDetailBySheetNo(string sheetNo)
        {
            return this.Repository.t_rm_vip_plusdetail
                .Where(p => p.sheet_no == sheetNo)
                .ToList();
        }

        /// <summary>
        /// Builds the filtered query without running it and passes it to the base GetDetailDTO
        /// overload, which does the DTO projection. The detail export reads through this method.
        /// </summary>
        public List<PLDetailDTO> GetDetailDTO(string sheetNo)
        {
            var details = this.Repository.t_rm_vip_plusdetail
                .Where(p => p.sheet_no == sheetNo);

            return base.GetDetailDTO(details);
        }

        /// <summary>
        /// The matching masters are loaded with ToList first, so the joins below run as LINQ to
        /// Objects over the operator set rather than as one SQL query.
        /// </summary>
        public override List<PLMasterDTO> GetMasterDTOBySheetNo(string sheetNo)
        {
            var sheets = this.Repository.t_rm_vip_plusmaster
                .Where(t => t.sheet_no == sheetNo)
                .ToList();

            // The creator join is an inner join and the approver join is a left join. A sheet is
            // returned only when oper_id matches a t_sys_operator row; otherwise the result is empty.
            var q = sheets.Join(this.Repository.t_sys_operator,
                                s => s.oper_id,
                                o1 => o1.oper_id,
                                (s, o1) => new { s = s, o1 = o1 })
                          .GroupJoin(this.Repository.t_sys_operator,
                                a => a.s.confirm_man,
                                o2 => o2.oper_id,
                                (a, o2) => new PLMasterDTO
                                {
                                    isApproved = a.s.approve_flag == "1" ? true : false,
                                    approve_flag = a.s.approve_flag,
                                    sheet_no = a.s.sheet_no,
                                    oper_id = a.s.oper_id,
                                    oper_name = a.o1.oper_name,
                                    oper_date = a.s.oper_date,

                                    confirm_man = a.s.confirm_man,
                                    confirm_manName = o2.Select(o => o.oper_name).FirstOrDefault(),
                                    work_date = a.s.work_date,
                                    memo = a.s.memo ?? "",
                                    time_stamp = a.s.time_stamp,
                                    sheet_amt = a.s.sheet_amt,
                                    print_num = a.s.print_num
                                });

            // isApproved is true only when approve_flag is the string "1", and null or any other
            // value gives false. confirm_manName is null when no operator matches confirm_man, and
            // a null memo comes back as an empty string.
            return q.ToList();
        }

        /// <summary>
        /// Adds nothing to the base behaviour and is kept as an explicit override.
        /// </summary>
        public override List<PLDetailDTO> GetDetailDTOBySheetNo(string sheetNo)
        {
            return base.GetDetailDTOBySheetNo(sheetNo);
        }

        #region 导入

        /// <summary>
        /// Imported details need no extra refresh in this overload, so it is left empty.
        /// </summary>
        protected override void RefreshImportDetailDTO(PLDetailDTO detDTO)
        { }

        /// <summary>
        /// Only a map whose dest is "plus_price" has any effect, and every other destination column
        /// is skipped. Its value is read from the row by the map's source name and converted with
        /// TryDec.
        /// </summary>
        protected override void RefreshImportDetailDTO(PLDetailDTO detDTO, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (ImportColumnMap map in columnMaps)
            {
                switch (map.dest)
                {
                    case "plus_price": detDTO.plus_price = importData[map.source].TryDec(); break;
                }
            }
        }
        #endregion

        #region 扫描 on_enter

        /// <summary>
        /// Scanned details get no extra refresh.
        /// </summary>
        protected override void RefreshScanDetailDTO(PLDetailDTO d)
        {
        }

        /// <summary>
        /// Per-item price completion does nothing here, so on-enter items keep the prices already
        /// carried on DistinctInnerItemInfo.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId,
            string curBranchNo)
        {
            
        }

        /// <summary>
        /// List price completion is left entirely to the base.
        /// </summary>
        public override void CompletePriceInfo(List<PLDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            base.CompletePriceInfo(items, stockNo, queryParams, curOperId, curBranchNo);
        }
        #endregion

        #region on_enter 继承重写

        /// <summary>
        /// This builder and the three after it each return a new empty list, so this service adds
        /// no where-expressions to on-enter, select, scan or import item lookups.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            var w = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();

            return w;
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            var w = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();
            return w;
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            var w = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();
            return w;
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            var w = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();
            return w;
        }
        #endregion

        #region 货号的那种明细赞不支持

        /// <summary>
        /// Item DTOs get no extra refresh after conversion.
        /// </summary>
        protected override void RefreshItemDTO(PLItemDTO d) { }


        /// <summary>
        /// Runs one lookup each for class and brand, and writes the names back onto the passed
        /// item, using an empty string when no row matches. It then copies the item fields into a
        /// PLItemDTO, with purchase_spec becoming spec, purchase_tax becoming tax and avg_cost
        /// becoming cost_price.
        /// </summary>
        protected override PLItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            t_bd_item_cls cls = this.Repository.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            t_bd_item_brand brand = this.Repository.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            item.item_clsname = cls != null ? cls.item_clsname : "";
            item.item_brandname = brand != null ? brand.item_brandname : "";

            var dto = new PLItemDTO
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
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,

                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,

                stock_qty = item.stock_qty
            };

            return dto;
        }

        #endregion

        #region 多货号明细赞不支持

        /// <summary>
        /// The projection runs inside the query provider when ToList executes. Quantities and
        /// amounts start at zero and memo starts empty. This overload does no class or brand lookup
        /// and sets no stock_type, combine_sta or name fields.
        /// </summary>
        protected override List<PLDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var dtos = items.Select(item => new PLDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,

                spec = item.purchase_spec,
                tax = item.purchase_tax,

                unit_no = item.unit_no,

                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,

                large_qty = 0,
                real_qty = 0,

                sale_price = item.sale_price,
                price = item.price,

                cost_price = item.avg_cost,

                sub_amt = 0,
                tax_amt = 0,

                memo = ""
            }).ToList();

            return dtos;
        }

        /// <summary>
        /// Single-item form of the detail conversion. It uses the same class and brand lookup as
        /// Convert2ItemDTO and then carries combine_sta and the two looked-up names into the DTO,
        /// with quantities and amounts zeroed.
        /// </summary>
        protected override PLDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            t_bd_item_cls cls = this.Repository.t_bd_item_cls.FirstOrDefault(t => t.item_clsno == item.item_clsno);
            t_bd_item_brand brand = this.Repository.t_bd_item_brand.FirstOrDefault(t => t.item_brand == item.item_brand);
            item.item_clsname = cls != null ? cls.item_clsname : "";
            item.item_brandname = brand != null ? brand.item_brandname : "";

            var dto = new PLDetailDTO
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
                item_price = item.item_price,

                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,

                stock_type = item.stock_type,

                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,

                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo = "",
                combine_sta = item.combine_sta,
                item_brandname = item.item_brandname,
                item_clsname = item.item_clsname
            };

            return dto;
        }

        #endregion

        /// <summary>
        /// Treats a null print_num as 0, so the first print stores 1 and each later call adds one.
        /// The change is saved at once.
        /// </summary>
        public void SetPrintNumber(string sheetNo)
        {
            var mstDto = base.Repository.t_rm_vip_plusmaster.FirstOrDefault(x => x.sheet_no == sheetNo);
            mstDto.print_num = (mstDto.print_num ?? 0) + 1;
            base.Repository.SaveChanges();
        }

        /// <summary>
        /// Returns a new PLMasterDTO with no fields copied from the entity. Display data for a
        /// sheet comes from GetMasterDTOBySheetNo.
        /// </summary>
        protected override PLMasterDTO GetMasterDTO(t_rm_vip_plusmaster master)
        {
            return new PLMasterDTO();
        }

        #region 获取表尾
        /// <summary>
        /// Returns an empty list, so these sheets have no footer or summary rows.
        /// </summary>
        public override List<PLDetailDTO> GetFooterDTO(List<PLDetailDTO> details)
        {
            var lstDetailDTOs = new List<PLDetailDTO>();
            return lstDetailDTOs;
        }

        #endregion

        /// <summary>
        /// The master and its details are staged for removal and committed in a single SaveChanges
        /// call. The result is true when that call affects at least one row.
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            sheetNo = sheetNo.Trim();

            this.Repository.t_rm_vip_plusmaster.Remove(this.Repository.t_rm_vip_plusmaster.FirstOrDefault(x => x.sheet_no == sheetNo));

            // Details are filtered in memory after ToList, comparing trimmed sheet_no to the
            // trimmed argument, so a stored number with trailing padding still matches.
            var ds =
                this.Repository.t_rm_vip_plusdetail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            this.Repository.t_rm_vip_plusdetail.RemoveRange(ds);

            return this.Repository.SaveChanges() > 0;
        }

        #region 保存新增

        /// <summary>
        /// Returns null for a null dto. Otherwise it stamps the given branch and operator and the
        /// current time, starts the sheet as not approved, and draws a new sheet number from
        /// SheetNoService with "PL" and the branch.
        /// </summary>
        protected override t_rm_vip_plusmaster CreateNewMaster(PLMasterDTO dto, string operId,
          string branchNo)
        {
            if (dto == null) return null;

            // When an end date is given it is moved to 23:59:59 on that same day, by taking Date,
            // adding one day and subtracting one second, so the plan covers all of its last day. A
            // null end date stays null.
            var newMst = new t_rm_vip_plusmaster()
            {
                plan_name = dto.plan_name,

                branch_no = branchNo,
                memo = dto.memo,
                approve_flag = ApproveFlag.NotApproved,

                oper_date = DateTime.Now,
                oper_id = operId,
                sheet_no = new Domain.Common.Implement.SheetNoService().GetSheetNo("PL", branchNo),
                trans_no = "PL",
                branch_flag = branchNo,
                start_date = dto.start_date,
                end_date = dto.end_date.HasValue ? dto.end_date.Value.Date.AddDays(1).AddSeconds(-1) : dto.end_date,
            };

            return newMst;
        }

        /// <summary>
        /// Copies the generated sheet_no, the operator and print_num back to the caller's DTO.
        /// oper_name comes from the operName argument, not from a lookup.
        /// </summary>
        protected override void DealNewReturnMasterDTO(PLMasterDTO mstDTO, t_rm_vip_plusmaster master, string operId, string operName,
            string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = master.oper_id;
            mstDTO.oper_name = operName;
            mstDTO.print_num = master.print_num;
        }
        #endregion
        #region 保存编辑
        /// <summary>
        /// Unlike the new-sheet path, the operator name is looked up from the operator stored on
        /// the master. If no t_sys_operator row matches, oper_name takes the default of a newly
        /// constructed t_sys_operator.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(PLMasterDTO mstDTO, t_rm_vip_plusmaster master, string operId,
           string operName, string branchNo, string branchName)
        {
            t_sys_operator oper = new t_sys_operator();
            var q_oper = from a in this.Repository.t_sys_operator
                         where a.oper_id == master.oper_id
                         select a;
            if (q_oper.Any())
            {
                oper = q_oper.First();
            }
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = master.oper_id;
            mstDTO.oper_name = oper.oper_name;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Returns null for a null dto. It loads the master by dto.sheet_no, or starts a new entity
        /// when none is found, then overwrites the editable fields.
        /// </summary>
        protected override t_rm_vip_plusmaster CreateUpdateMaster(PLMasterDTO dto, string operId,
            string branchNo)
        {
            if (dto == null) return null;

            var editMst = this.Repository.t_rm_vip_plusmaster.FirstOrDefault(t => t.sheet_no == dto.sheet_no);
            editMst = editMst ?? new t_rm_vip_plusmaster();

            editMst.plan_name = dto.plan_name;
            editMst.memo = dto.memo;
            editMst.start_date = dto.start_date;
            // Uses the same end-of-day rule as CreateNewMaster: the date is moved to 23:59:59 of
            // its day, and null stays null.
            editMst.end_date = dto.end_date.HasValue ? dto.end_date.Value.Date.AddDays(1).AddSeconds(-1) : (DateTime?)null;
            editMst.branch_no = branchNo;
            editMst.branch_flag = branchNo;
            // Each edit resets the sheet to not approved. The operator is taken from dto.oper_id,
            // not from the operId argument, and the operation time is refreshed.
            editMst.approve_flag = ApproveFlag.NotApproved;

            editMst.oper_id = dto.oper_id;
            editMst.oper_date = DateTime.Now;

            return editMst;
        }

        /// <summary>
        /// The detail is bound to the sheetNo argument rather than to any sheet number on the DTO.
        /// Its flow_id and row_id come unchanged from the DTO.
        /// </summary>
        protected override t_rm_vip_plusdetail CreateDetail(string sheetNo, PLDetailDTO dto)
        {
            var det = new t_rm_vip_plusdetail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                item_no = dto.item_no,
                plus_price = dto.plus_price,
                memo = dto.memo
            };
            return det;

        }
        #endregion

        #region 导出
        /// <summary>
        /// Puts a fixed Chinese label in front of whatever file name the base produces.
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            var fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "优惠方案" + fileName;
            return fileName;
        }

        /// <summary>
        /// Uses the same prefix rule for the item-number export file.
        /// </summary>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            var fileName = base.GenerateItemNoExportFileName(sheetNo);
            fileName = "优惠方案" + fileName;
            return fileName;
        }
        /// <summary>
        /// Returns false with a message when the trimmed sheet number is empty, when no details
        /// exist, or when the merged table has no rows. Otherwise it returns true.
        /// </summary>
        public override bool Convert2ItemNoExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            var items = this.GetDetailBySheetNo(sheetNo.Trim());
            if (items.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            // plus_price travels in the real_qty column of ExportItemNoDTO. Merge adds these rows
            // to the caller's dt, so rows already there are kept and count toward the empty check.
            dt.Merge(items.Select(d => new ExportItemNoDTO { item_no = d.item_no, real_qty = d.plus_price }).ToDataTable());
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            // Captions are set only for columns that exist after the merge, so a caller-supplied
            // schema without them is left as it is.
            if (dt.Columns.Contains("item_no")) { dt.Columns["item_no"].Caption = "货号"; }
            if (dt.Columns.Contains("real_qty")) { dt.Columns["real_qty"].Caption = "PLUS价格"; }


            return true;
        }

        /// <summary>
        /// Uses the same empty checks as the item-number export, but the rows come from
        /// GetDetailDTO, so every DTO property becomes a column and no captions are set.
        /// </summary>
        public override bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            var items = this.GetDetailDTO(sheetNo.Trim());
            if (items.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            dt.Merge(items.ToDataTable());
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }


            return true;
        }
        #endregion

        #region Plus价格的审核操作

        #region 审核单据

        /// <summary>
        /// Returns null for a null dto. It loads the master or starts a new one, then records the
        /// approving operId as confirm_man, the current time as work_date, and the approved flag.
        /// </summary>
        protected override t_rm_vip_plusmaster CreateApproveMaster(PLMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var master = this.Repository.t_rm_vip_plusmaster.FirstOrDefault(t => t.sheet_no == dto.sheet_no);
            master = master ?? new t_rm_vip_plusmaster();
            master.sheet_no = dto.sheet_no;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }

        /// <summary>
        /// Mirrors the approval onto the DTO, using the caller's operName as confirm_manName and
        /// the master's work_date.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(PLMasterDTO mstDTO, t_rm_vip_plusmaster master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.work_date = master.work_date;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Runs the stored procedure with flow_id 0 and update_type set to PlanApprove formatted
        /// with "d", which is the enum's integer value as a string. Any exception turns into a
        /// false return with a message. base.AfterApprove is reached only when the procedure
        /// succeeds.
        /// </summary>
        protected override bool AfterApprove(t_rm_vip_plusmaster master, List<t_rm_vip_plusdetail> details, string operId, string branchNo, ref string err)
        {
            var para = new List<SqlParameter>();

            para.Add(new SqlParameter("@sheet_no", SqlDbType.VarChar) { Value = master.sheet_no });
            para.Add(new SqlParameter("@flow_id", DbType.Decimal) { Value = 0 });
            para.Add(new SqlParameter("@update_type", SqlDbType.Char) { Value = PlusItemUpdateType.PlanApprove.ToString("d") });

            try
            {
                Repository.Database.ExecuteSqlCommand(@" exec pr_vip_plus_iteminfo_update @sheet_no, @flow_id, @update_type "
                    , para.ToArray());
            }
            catch (Exception)
            {
                err = "更新商品优惠表失败";
                return false;
            }

            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion

        #region 停用

        /// <summary>
        /// Returns null for a null dto. It loads the master or starts a new one and sets stop_date
        /// to now and stop_flag to "1". approve_flag is left unchanged.
        /// </summary>
        protected override t_rm_vip_plusmaster CreateStopMaster(PLMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var master = this.Repository.t_rm_vip_plusmaster.FirstOrDefault(t => t.sheet_no == dto.sheet_no);
            master = master ?? new t_rm_vip_plusmaster();
            master.sheet_no = dto.sheet_no;
            master.stop_date = DateTime.Now;
            master.stop_flag = "1";
            return master;
        }

        /// <summary>
        /// Copies only the stop date and flag back to the DTO.
        /// </summary>
        protected override void DealStopReturnMasterDTO(PLMasterDTO mstDTO, t_rm_vip_plusmaster master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.stop_date = master.stop_date;
            mstDTO.stop_flag = master.stop_flag;
        }

        /// <summary>
        /// Calls the same procedure with the PlanStop update type. Unlike AfterApprove, a failure
        /// is raised as a new Exception with a fixed message rather than reported through err, and
        /// base.AfterStop is not called.
        /// </summary>
        protected override void AfterStop(t_rm_vip_plusmaster master, List<t_rm_vip_plusdetail> details, string operId, string branchNo)
        {
            var para = new List<SqlParameter>();

            para.Add(new SqlParameter("@sheet_no", SqlDbType.VarChar) { Value = master.sheet_no });
            para.Add(new SqlParameter("@flow_id", SqlDbType.Decimal) { Value = 0 });
            para.Add(new SqlParameter("@update_type", SqlDbType.Char) { Value = PlusItemUpdateType.PlanStop.ToString("d") });

            try
            {
                Repository.Database.ExecuteSqlCommand(@" exec pr_vip_plus_iteminfo_update @sheet_no, @flow_id, @update_type "
                    , para.ToArray());
            }
            catch (Exception)
            {
                throw new Exception("更新商品优惠表失败");
            }
        }
        #endregion
        #endregion
    }
}
