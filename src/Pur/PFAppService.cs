/*
 * Handles the PF sheet, a master row with a branch list, supplier and date range, plus detail rows
 * that hold each item's old and new purchase price and its old and special sale price. It fills in
 * the hooks that the generic PFBusinessAppService base calls: item lookup filters, item-to-DTO
 * conversion, entity building for create, update and approve, and reshaping of the master DTO sent
 * back to the caller. Detail reads go through the base's GetInnerDetails and GetDetailDTO and are
 * then sorted in memory. Exports merge detail DTOs into a DataTable supplied by the caller.
 * BeforeApprove asks a stored procedure for the sheet's audit state and refuses approval on an
 * error or on an unfinished or rejected audit.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PFAppService : PFBusinessAppService<
        PFMasterDTO,
        PFDetailDTO,
        PFOrderDTO,
        t_pf_sheet_master,
        t_pf_sheet_detail>
    {
        #region 常量、字段
        /// <summary>
        /// CreateNewMaster uses this to draw a sheet number with the "PF" prefix for the operator's
        /// branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        private ISysSettingService _sysSrv;
        private IOperGrantService _grantSrv;
        private IPOSetting _poSetSrv;
        private static bool _isItemExactMatch = false;
        #endregion

        /// <summary>
        /// Hands a PFValidator to the base class and builds each service directly, so every
        /// instance of this class owns its own service objects.
        /// </summary>
        public PFAppService()
            : base(new PFValidator())
        {
            _sheetNoSrv = new SheetNoService();



            _sysSrv = new SysSettingService();
            _grantSrv = new OperGrantService();
            _poSetSrv = new POSetting();
        }

        #region 重写基类方法

        /// <summary>
        /// The enter, scan, select and import lookups all return CreateBaseWhereExpr unchanged, so
        /// a change to that base filter affects all four entry paths.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Fills purchase and sale prices into existing detail DTOs in place. It makes two batched
        /// lookups keyed by item number and matches each row by item_no. If an item is missing from
        /// either result, First throws InvalidOperationException. If an item appears more than
        /// once, the first entry wins.
        /// </summary>
        public override void CompletePriceInfo(List<PFDetailDTO> items,
         string stockNo, Dictionary<string, object> queryParams,
            string curOperId,
            string curBranchNo)
        {
            var itemNoLst = items.Select(p => p.item_no).ToList();
            // When the query has no "supplyNo" key, an empty supplier number goes to
            // GetValidPrice.
            var supId = (queryParams.ContainsKey("supplyNo")) ? (queryParams["supplyNo"]) : "";
            var priceLst = GetValidPrice(stockNo, Convert.ToString(supId), itemNoLst);

            //-------包含供应商商品中的定价方式获取售价
            var salePrice = getItemPriceBase(itemNoLst, stockNo, "2");

            items.ForEach(p =>
            {
                // The purchase price comes from GetValidPrice and the old sale price from
                // getItemPriceBase, so the two fields can come from different price sources.
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
                p.old_saleprice = salePrice.First(s => s.item_no == p.item_no).price;
            });
        }


        protected override void RefreshScanDetailDTO(PFDetailDTO d)
        {
            //非必要处理
        }

        /// <summary>
        /// Item DTOs need no post-processing because Convert2ItemDTO fills them in directly.
        /// </summary>
        protected override void RefreshItemDTO(PFItemDTO d)
        {
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void RefreshImportDetailDTO(PFDetailDTO detDTO)
        {
        }


        /// <summary>
        /// Maps purchase_spec to spec, purchase_tax to tax, avg_cost to cost_price and sale_price
        /// to old_saleprice. A null item_price becomes 0, but price and cost_price keep whatever
        /// the source holds.
        /// </summary>
        protected override PFItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            var dto = new PFItemDTO()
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
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                old_saleprice = item.sale_price
            };
            return dto;
        }

        /// <summary>
        /// Returns a new empty list whatever the query contains; row conversion goes through the
        /// single-item overload below.
        /// </summary>
        protected override List<PFDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            //不调此方法
            return new List<PFDetailDTO>();
        }

        /// <summary>
        /// 排序表达式
        /// </summary>
        /// <param name="order">排序字段</param>
        protected System.Linq.Expressions.Expression<Func<t_pf_sheet_detail, object>> SortExpression(string order)
        {
            // This one parameter expression is shared by the property access and the final lambda.
            // Both must use the same instance, or the lambda would not bind to it.
            ParameterExpression pe_getProNo = System.Linq.Expressions.Expression.Parameter(typeof(t_pf_sheet_detail));
            Type type = typeof(t_pf_sheet_detail);
            // The property name is matched by exact, case-sensitive comparison against the
            // entity's public properties. An empty name or an unknown name both fall back to
            // "row_id". For example, "foo" sorts by row_id.
            if (string.IsNullOrEmpty(order)) order = "row_id";
            IEnumerable<System.Reflection.PropertyInfo> properties = type.GetProperties().AsEnumerable();
            IEnumerable<string> propNames = properties.Select(p => p.Name);
            if (!propNames.Contains(order.Trim())) //非实体属性
            {
                order = "row_id";//默认按键排序
            }
            // Expression.Property resolves the member by name on t_pf_sheet_detail, so this step
            // depends on the name check above having succeeded.
            MemberExpression me_getBillNoVlue = System.Linq.Expressions.Expression.Property(pe_getProNo, order);
            var propInfo = type.GetProperty(order);
            var propType = propInfo.PropertyType;

            // Primitive and Nullable<> properties go to CreateDetailOrderByExpression. Other
            // property types are used as the object-typed body directly, which Expression.Lambda
            // accepts only when the property type is assignable to object without boxing.
            if (propType.IsPrimitive || //基元类型，继续判断
                    (//可空类型
                        propType.IsGenericType &&
                        propType.GetGenericTypeDefinition().Equals(typeof(Nullable<>))
                    )
                )
            {
                //ID号是数值类型->按数值排序
                return CreateDetailOrderByExpression(order);
            }

            //默认返回表达式
            return System.Linq.Expressions.Expression.Lambda<Func<t_pf_sheet_detail, object>>(me_getBillNoVlue, pe_getProNo);
        }

        /// <summary>
        /// Builds a blank detail row for a newly picked item. Quantities and amounts start at 0,
        /// and new_price and old_price both start at the current purchase price. For example, a
        /// null price gives price, new_price and old_price all equal to 0. spec_saleprice starts
        /// equal to old_saleprice, so both columns show no change until a user edits them.
        /// </summary>
        protected override PFDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            PFDetailDTO pfd = new PFDetailDTO();
            pfd.item_no = item.item_no;
            pfd.item_name = item.item_name;
            pfd.item_subno = item.item_subno;
            pfd.item_supcust = item.item_supcust;
            pfd.item_rem = item.item_rem;
            pfd.item_size = item.item_size;
            pfd.spec = item.purchase_spec;
            pfd.tax = item.purchase_tax;
            pfd.unit_no = item.unit_no;
            pfd.combine_sta = item.combine_sta;
            pfd.item_price = item.item_price;
            pfd.pro_code1 = item.pro_code1;//商品参照属性
            pfd.pro_code2 = item.pro_code2;
            pfd.pro_code3 = item.pro_code3;
            pfd.pro_code4 = item.pro_code4;
            pfd.pro_code5 = item.pro_code5;
            pfd.pro_code6 = item.pro_code6;

            pfd.large_qty = 0;
            pfd.real_qty = 0;
            pfd.price = item.price ?? 0;
            pfd.cost_price = item.avg_cost ?? 0;
            pfd.sub_amt = 0;
            pfd.tax_amt = 0;
            pfd.new_price = pfd.price;
            pfd.old_price = pfd.price;
            pfd.old_saleprice = item.sale_price;
            pfd.spec_saleprice = pfd.old_saleprice;
            return pfd;
        }

        /// <summary>
        /// A null pageIndex or pageSize skips its check. pageIndex 0 is accepted, but pageSize must
        /// be at least 1. total comes from GetInnerDetails, while the curried OrderByDetailDTOList
        /// call then reorders the converted DTOs by the same sort and direction.
        /// </summary>
        public override List<PFDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex != null && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            var dto = new List<PFDetailDTO>();
            var details = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            var lst = GetDetailDTO(details, true);
            if (lst != null && lst.Any())
            {
                dto.AddRange(lst);
            }
            dto = OrderByDetailDTOList(dto)(sort)(asc);
            return dto;
        }

        //---------------------------仅执行成功解决View与数据库状态匹配问题。
        protected override PFMasterDTO GetMasterDTO(t_pf_sheet_master master)
        {
            // A blank DTO comes back; no field of the master entity is copied into it.
            return new PFMasterDTO();
        }

        /// <summary>
        /// Only a null list is rejected; an empty list goes straight to GetInnerDetails. No
        /// ordering is applied, unlike the paged overload.
        /// </summary>
        public override List<PFDetailDTO> GetDetails(List<string> sheetNo)
        {
            if (sheetNo == null)
                throw new ArgumentNullException("sheetNo");
            var dto = new List<PFDetailDTO>();
            var details = GetInnerDetails(sheetNo);
            var lst = GetDetailDTO(details, true);
            if (lst != null && lst.Any())
            {
                dto.AddRange(lst);
            }
            return dto;
        }

        public override List<PFDetailDTO> GetFooterDTO(List<PFDetailDTO> details)
        {
            var lstDetailDTO = new List<PFDetailDTO>();

            // An empty list always comes back, so PF detail grids get no footer or summary row.
            return lstDetailDTO;
        }

        /// <summary>
        /// 新建
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected override t_pf_sheet_master CreateNewMaster(PFMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master rather than an exception. The new master takes
            // branch_no and branch_flag from the operator's branch argument, not from the DTO. It
            // stamps oper_date with the local time and starts as not approved, order status Not,
            // audit_status "0".
            if (dto == null)
                return null;
            var master = new t_pf_sheet_master
            {
                branch_no = branchNo,
                branch_list = dto.branch_list,
                start_date = dto.start_date,
                end_date = dto.end_date,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                oper_date = DateTime.Now,
                oper_id = operId,
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("PF", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                trans_no = "PF",
                audit_status = "0",
                dm_flag = dto.dm_flag
            };
            return master;
        }

        /// <summary>
        /// 处理新建后需要返回的数据
        /// </summary>
        protected override void DealNewReturnMasterDTO(PFMasterDTO mstDTO,
            t_pf_sheet_master master,
            string operId,
            string operName,
            string branchNo,
            string branchName)
        {
            // Copies server-assigned values back so the client sees the new sheet number,
            // timestamp and totals.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            // Each branch code is shown as itself in brackets and joined with ";". For example,
            // "01,02" becomes "01[01];02[02]". With no non-empty entries, Aggregate on the empty
            // sequence throws InvalidOperationException.
            var branchArray = mstDTO.branch_list.Split(new String[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            var branches = branchArray.Select(x => { return x + "[" + x + "]"; }).Aggregate((x, y) => { return x + ";" + y; });
            mstDTO.branch_list = branches;
        }

        /// <summary>
        /// 修改
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(PFMasterDTO mstDTO,
            t_pf_sheet_master master,
            string operId,
            string operName,
            string branchNo,
            string branchName)
        {
            // Only the timestamp is refreshed from the saved master; other DTO fields stay as the
            // client sent them.
            mstDTO.time_stamp = master.time_stamp;
            // Each code is looked up in branchInfoList by the first branch whose branch_no starts
            // with that code, and is shown as name[code]. For example, "01,02" becomes
            // "Name1[01];Name2[02]", with the names taken from whichever entries match first.
            var branches = mstDTO.branch_list.Split(new String[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(y => { string xx = branchInfoList.Find(x => x.branch_no.StartsWith(y)).branch_name; return xx + "[" + y + "]"; }).Aggregate((x, y) => { return x + ";" + y; });
            mstDTO.branch_list = branches;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        protected override t_pf_sheet_master CreateUpdateMaster(PFMasterDTO dto, string operId, string branchNo)
        {
            // Keeps the client's sheet_no and time_stamp and resets approve_flag to NotApproved,
            // so an edited sheet must be approved again. oper_id and oper_date are not set on this
            // entity.
            var master = new t_pf_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_list = dto.branch_list,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
                branch_flag = branchNo,
                start_date=dto.start_date,
                end_date=dto.end_date,
                branch_no = branchNo,
                dm_flag = dto.dm_flag
            };
            return master;
        }

        #endregion  重写基类方法

        #region 私有方法

        /// <summary>
        /// A null DTO yields null. Otherwise the entity records the approving operator as
        /// confirm_man, stamps work_date with the local time and sets approve_flag to Approved. The
        /// branch columns are left unset.
        /// </summary>
        protected override t_pf_sheet_master CreateApproveMaster(PFMasterDTO dto, string operId, string branchNo)
        {
            //需要审核
            if (dto == null)
                return null;
            var master = new t_pf_sheet_master
            {
                sheet_no = dto.sheet_no,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                supcust_no = dto.sup_no,
                start_date = dto.start_date,
                end_date = dto.end_date,
                memo = dto.memo,
                dm_flag = dto.dm_flag,
                branch_list = dto.branch_list
            };
            return master;
        }

        /// <summary>
        /// 处理生成的审核主单数据
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="branchNo"></param>
        protected override void DealApproveReturnMasterDTO(PFMasterDTO mstDTO,
            t_pf_sheet_master master,
            string operId,
            string operName,
            string branchNo,
            string branchName)
        {
            // The DTO is marked approved and shows the approving operator. The branch list is
            // reformatted with the same prefix lookup that DealUpdateReturnMasterDTO uses.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
            var branches = mstDTO.branch_list.Split(new String[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(y => { string xx = branchInfoList.Find(x => x.branch_no.StartsWith(y)).branch_name; return xx + "[" + y + "]"; }).Aggregate((x, y) => { return x + ";" + y; });
            mstDTO.branch_list = branches;
        }

        /// <summary>
        /// Exports only item numbers. The trimmed sheet number is read with the true flag, and each
        /// detail is projected to an ExportItemNoDTO before being merged into dt. The final row
        /// check also counts any rows dt already held before the merge.
        /// </summary>
        public override bool Convert2ItemNoExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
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
            dt.Merge(details.Select(d => new ExportItemNoDTO() { item_no = d.item_no }).ToDataTable());
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Merges the full detail DTOs, then moves up to seven known columns to the front in a
        /// fixed order. item_no must exist; the others are moved only when present.
        /// </summary>
        public override bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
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
            //按列头名称修改
            dt.Columns["item_no"].SetOrdinal(0);
            // The ordinals are fixed, so a missing column leaves its slot to whichever column sits
            // there. For example, without valid_price, sub_amt still goes to index 4 and index 3
            // keeps some other column.
            if (dt.Columns.Contains("large_qty"))
                dt.Columns["large_qty"].SetOrdinal(1);
            if (dt.Columns.Contains("real_qty"))
                dt.Columns["real_qty"].SetOrdinal(2);
            if (dt.Columns.Contains("valid_price"))
                dt.Columns["valid_price"].SetOrdinal(3);
            if (dt.Columns.Contains("sub_amt"))
                dt.Columns["sub_amt"].SetOrdinal(4);
            if (dt.Columns.Contains("tax"))
                dt.Columns["tax"].SetOrdinal(5);
            if (dt.Columns.Contains("memo"))
                dt.Columns["memo"].SetOrdinal(6);
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            return true;
        }

        protected override t_pf_sheet_detail CreateDetail(string sheetNo, PFDetailDTO dto, bool isSub = true)
        {
            // Only identifiers, item number and the four price columns are persisted for a PF
            // detail. Quantities and amounts from the DTO are dropped, and a null spec_saleprice
            // is stored as 0.
            var detail = new t_pf_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                new_price = dto.new_price,
                old_price = dto.old_price,
                sheet_no = sheetNo,
                spec_saleprice = dto.spec_saleprice ?? 0,
                old_saleprice = dto.old_saleprice
            };
            return detail;
        }

        /// <summary>
        /// 执行新建单据前，可调整数据
        /// </summary>
        protected void BeforeNewSave(
            t_pf_sheet_master master,
            List<t_pf_sheet_detail> details, string operId, string branchNo)
        {
        }

        /// <summary>
        /// Details are added and saved before the master, each with its own Save call. Any
        /// exception is caught and its message returned through err with false. A failure while
        /// saving the master therefore comes after the details' Save has already run.
        /// </summary>
        protected bool SaveNew(t_pf_sheet_master master, List<t_pf_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                if (details != null && details.Count > 0)
                {
                    Repository.Add(details);
                    Repository.Save();
                }
                Repository.Add<t_pf_sheet_master>(master);
                Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 保存前可以调整数据库单据头、明细行等数据，如需要自动生成单号
        /// 一般情况下不需要主动调用或重写该方法
        /// </summary>
        protected void BeforeUpdateSave(
            t_pf_sheet_master master,
            List<t_pf_sheet_detail> details,
            List<t_pf_sheet_detail> addedDetails,
            List<t_pf_sheet_detail> deletedDetails,
            List<t_pf_sheet_detail> updatedDetails,
            string operId, string branchNo)
        {
        }


        /// <summary>
        /// 保存后触发
        /// 一般情况下不需要主动调用或重写该方法
        /// </summary>
        protected virtual bool AfterUpdateSave(
            t_pf_sheet_master master,
            List<t_pf_sheet_detail> details,
            List<t_pf_sheet_detail> addedDetails,
            List<t_pf_sheet_detail> deletedDetails,
            List<t_pf_sheet_detail> updatedDetails,
            string operId, string branchNo, ref string err)
        {
            // Always reports success, so there is no post-update step.
            return true;
        }

        //MSG、SP:查询是否审批通过
        protected virtual bool BeforeApprove(t_pf_sheet_master master,
           List<t_pf_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // The procedure receives the two-character sheet prefix and the full sheet number. The
            // parameters are built before the prefix check below.
            SqlParameter[] pars = new SqlParameter[] {
                    new SqlParameter("@sheet_id",SqlDbType.VarChar,2),
                    new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
                    };
            pars[0].Value = master.sheet_no.Substring(0, 2);
            pars[1].Value = master.sheet_no;

            // Sheets whose number starts with "CF" skip the audit query and are allowed straight
            // away.
            if (master.sheet_no.Substring(0, 2) == "CF")
            {
                return true;
            }
            // Each returned row is checked in order. An err of "-1" stops with a "not found"
            // message. Audit status "2" means rejected, and "3" or "4" mean the audit is not yet
            // finished; all three return false. Status "0", "1" or any other value lets the loop
            // continue.
            var result = Repository.Database.SqlQuery<AuditTabResult>("exec pr_get_sheet_status @sheet_id,@sheet_no", pars).ToList();
            string errid = "";
            string approveflag = "";
            string audit_status = "";
            foreach (AuditTabResult r in result)
            {
                // Each row's values overwrite the previous ones. For example, rows with statuses 1
                // then 3 end with false and the "not finished" message, while rows 0 then 1 reach
                // the final true.
                errid = r.err.ToString();
                approveflag = r.approve_flag.ToString();
                audit_status = r.audit_status.ToString();
                if (errid == "-1")
                { err = "获取审批状态异常，未找到【" + master.sheet_no + "】相关审批判断信息！"; return false; }
                if (audit_status == "0")
                {
                }
                else if (audit_status == "1")
                {
                    continue;
                }
                else if (audit_status == "2")
                {
                    err = "审批不通过，不能进行审核！";
                    return false;
                }
                else if (audit_status == "3")
                {
                    err = "审批还没完成，不能进行审核！";
                    return false;
                }
                else if (audit_status == "4")
                {
                    err = "审批还没完成，不能进行审核！";
                    return false;
                }
            }
            // An empty result set, or rows that all pass, allows approval.
            return true;
        }


        /// <summary>
        /// 停购单据前调用，参数依据业务模块入参参数为准
        /// 一般情况下不需要主动调用或重写该方法
        /// </summary>
        protected virtual void BeforeStop(
            t_pf_sheet_master master,
            List<t_pf_sheet_detail> details,
            string operId, string branchNo)
        {
        }


        /// <summary>
        /// 处理生成的停购主单数据
        /// </summary>
        protected override void DealStopReturnMasterDTO(PFMasterDTO mstDTO,
            t_pf_sheet_master master,
            string operId,
            string operName,
            string branchNo,
            string branchName)
        {
            // After a stop, only the timestamp is copied back. This keeps the client's copy
            // current for its next save.
            mstDTO.time_stamp = master.time_stamp;
        }

        #endregion
    }
}
