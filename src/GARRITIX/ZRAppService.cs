/*
 * Application service for sheets with transaction code "ZR", built on a generic master/detail base
 * class. It turns incoming master and detail DTOs into t_zm_sheet_master and t_zm_sheet_detail
 * entities for new saves, updates and approvals. It then copies server-set values such as the
 * sheet number, time stamp and approval data back into the DTOs. Before each save it walks the
 * detail rows and rewrites sub_amt when it drifts from valid_price × real_qty by more than a
 * tolerance that grows with quantity. Item lookups are filtered by status, stock-management and
 * discontinued flags, then filled with purchase, sale, average-cost and scheme prices from
 * base-class helpers. It also builds the footer totals row, the export file names and an HTML
 * receipt for POS printing.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
using System.Transactions;



namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZRAppService : BaseBusinessAppService<ZRMasterDTO, ZRDetailDTO, ZROrderDTO, ZRItemDTO, t_zm_sheet_master, t_zm_sheet_detail>
    {
        /// <summary>
        /// Source of every purchase-setting property below. Each property getter calls it afresh,
        /// so a setting read inside a loop is fetched once per pass.
        /// </summary>
        private IPOSetting _poSetSrv;//采购设置服务
        /// <summary>
        /// Issues new sheet numbers. CreateNewMaster asks it for one per new sheet, passing the
        /// "ZR" prefix and the caller's branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv;//单据编号服务
        private IOperGrantService _grantSrv;//操作员授权服务
        private ICache _cache;//缓存服务
        /// <summary>
        /// Read by CreatePosPrintContent for the purchase_kcsl switch.
        /// </summary>
        private ISysSettingService _sysSrv;//系统设置服务

        /// <summary>
        /// Passes a ZRValidator to the base class, which exposes it as SheetValidator. The services
        /// are created directly here, so each instance of this class has its own set.
        /// </summary>
        public ZRAppService()
            : base(new ZRValidator())
        {
            _poSetSrv = new POSetting();
            _sheetNoSrv = new SheetNoService();
            _grantSrv = new OperGrantService();
            _cache = new Cache();
            _sysSrv = new SysSettingService();
        }

        /// <summary>
        /// Views the base SheetValidator as IROValidator. The as-cast yields null instead of
        /// throwing when the validator does not implement that interface.
        /// </summary>
        protected virtual IROValidator Validator
        {
            get { return SheetValidator as IROValidator; }
        }

        /// <summary>
        /// 再次保存操作前的明细对象处理，比如明细的计算金额可能有修改，则需要在这里转换成新的明细对象列表返回
        /// 覆盖父类方法
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected override void BeforeNewSave(t_zm_sheet_master master, List<t_zm_sheet_detail> details, string operId, string branchNo)
        {
            // Each row is changed in place, so the base save that follows sees the corrected
            // amounts. When AutoCalcPrice is off, sub_amt is first overwritten with price ×
            // quantity, which makes the later difference zero. If either value is null, the lifted
            // multiplication leaves sub_amt null.
            foreach (t_zm_sheet_detail item in details)
            {
                //不启用自动计算金额
                if (!AutoCalcPrice)
                    item.sub_amt = item.valid_price * item.real_qty;
                //如果进价大于0，则对价格进行检查，如果进价和通过数量和金额计算得来的不一致并且金额差大于0.00005，则修正进价
                if (item.valid_price > 0)
                {
                    // Only reached when valid_price is positive; a null price compares as false
                    // and leaves sub_amt untouched. A null amount or quantity counts as zero here.
                    // The tolerance scales with quantity, so 4 units allow a gap of 0.0002. With a
                    // negative quantity the threshold is negative, so the amount is always
                    // recomputed.
                    decimal priceDif = item.sub_amt.GetValueOrDefault() - item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
                    decimal threshold = item.real_qty.GetValueOrDefault() * 0.00005M;
                    if (Math.Abs(priceDif) > threshold)
                    {
                        // An out-of-tolerance amount is replaced by the product rounded to 4
                        // places. For example, price 2.5 × qty 4 with a stored 10.01 becomes 10.
                        item.sub_amt = Math.Round(item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }

                }
            }
            // Called after the loop so base processing works on rows that are already reconciled.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// 更新前的明细对象处理，比如明细的计算金额可能有修改，则需要在这里转换成新的明细对象列表返回。
        /// 覆盖父类方法
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected override void BeforeUpdateSave(t_zm_sheet_master master, List<t_zm_sheet_detail> details, List<t_zm_sheet_detail> addedDetails, List<t_zm_sheet_detail> deletedDetails, List<t_zm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists are swapped for empty ones, so the loops below and the
            // base call always receive lists. The swap is local to this method.
            if (addedDetails == null)
            {
                addedDetails = new List<t_zm_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_zm_sheet_detail>();
            }



            // Same reconciliation as BeforeNewSave, applied to the full detail list and then to
            // the added and updated rows. Example: price 3.3333, quantity 3 and a stored 10.00
            // give a gap of 0.0001 against a threshold of 0.00015, so 10.00 is kept.
            foreach (t_zm_sheet_detail item in details)
            {
                t_zm_sheet_detail detail = item;

                //不启用自动计算金额
                if (!AutoCalcPrice)
                    detail.sub_amt = detail.valid_price * detail.real_qty;
                //如果售价大于0，则对价格进行检查，如果售价和通过数量和金额计算得来的不一致并且金额差大于0.00005，则修正售价
                if (detail.valid_price > 0)
                {
                    decimal priceDif = detail.sub_amt.GetValueOrDefault() - detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                    decimal threshold = detail.real_qty.GetValueOrDefault() * 0.00005M;
                    if (Math.Abs(priceDif) > threshold)
                    {
                        detail.sub_amt = Math.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }

                }
            }

            // Deleted rows are not reconciled; only the full list, the added rows and the updated
            // rows are.
            foreach (t_zm_sheet_detail item in addedDetails)
            {
                t_zm_sheet_detail detail = item;
                
                //不启用自动计算金额
                if (!AutoCalcPrice)
                    detail.sub_amt = detail.valid_price * detail.real_qty;
                //如果售价大于0，则对价格进行检查，如果售价和通过数量和金额计算得来的不一致并且金额差大于0.00005，则修正售价
                if (detail.valid_price > 0)
                {
                    decimal priceDif = detail.sub_amt.GetValueOrDefault() - detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                    decimal threshold = detail.real_qty.GetValueOrDefault() * 0.00005M;
                    if (Math.Abs(priceDif) > threshold)
                    {
                        detail.sub_amt = Math.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }

                }
            }

            // AutoCalcPrice is read again for every row here as well, each time through the
            // purchase-setting service.
            foreach (t_zm_sheet_detail item in updatedDetails)
            {
                t_zm_sheet_detail detail = item;

                //不启用自动计算金额
                if (!AutoCalcPrice)
                    detail.sub_amt = detail.valid_price * detail.real_qty;
                //如果售价大于0，则对价格进行检查，如果售价和通过数量和金额计算得来的不一致并且金额差大于0.00005，则修正售价
                if (detail.valid_price > 0)
                {
                    decimal priceDif = detail.sub_amt.GetValueOrDefault() - detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                    decimal threshold = detail.real_qty.GetValueOrDefault() * 0.00005M;
                    if (Math.Abs(priceDif) > threshold)
                    {
                        detail.sub_amt = Math.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }

                }
            }
            // Receives the empty lists created above in place of the caller's nulls.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        #region 新增读取单和新增单相关
        /// <summary>
        /// Returns null for a null DTO before the sheet-number service is called. Otherwise the
        /// master starts unapproved, with order status Not, and is stamped with the current time
        /// and operator.
        /// </summary>
        protected override t_zm_sheet_master CreateNewMaster(ZRMasterDTO dto, string operId, string branchNo)
        {

            if (dto == null)
                return null;
            // Header fields come from the DTO; note that sup_no maps to supcust_no.
            var m = new t_zm_sheet_master();
            m.branch_no = dto.branch_no;
            m.order_man = dto.order_man;
            m.memo = dto.memo;
            m.supcust_no = dto.sup_no;
            m.oper_date = System.DateTime.Now;
            m.oper_id = operId;
            m.time_stamp = dto.time_stamp;
            m.voucher_no = dto.voucher_no;
            // A new number is requested on every call, passing the "ZR" prefix and the caller's
            // branch.
            m.sheet_no = _sheetNoSrv.GetSheetNo("ZR", branchNo);
            // branch_flag records the caller's branch, which can differ from branch_no taken from
            // the DTO.
            m.branch_flag = branchNo;//DC
            m.approve_flag = ApproveFlag.NotApproved;
            m.order_status = OrderStatus.Not;
            //启用冷链验收时，直配退货业务的初始审核状态为0，启用不启用冷链验收的单据初始审核状态为3
            m.sp_flag = ColdChainApproval ? "0" : "3";
            // db_no and trans_no are fixed literals for every new sheet built here.
            m.db_no = "-";
            m.trans_no = "ZR";
            return m;

        }

        /// <summary>
        /// 根据dto创建实体master对象
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected override t_zm_sheet_master CreateUpdateMaster(ZRMasterDTO dto, string operId, string branchNo)
        {
            // Unlike CreateNewMaster, there is no null check, so dto must not be null. Only the
            // editable header fields and the modification data are set. approve_flag is reset to
            // NotApproved on every update, and sp_flag is taken from the client.
            var m = new t_zm_sheet_master();
            m.sheet_no = dto.sheet_no;
            m.trans_no = "ZR";
            m.branch_no = dto.branch_no;
            m.voucher_no = dto.voucher_no;
            m.memo = dto.memo;
            m.supcust_no = dto.sup_no;
            m.order_man = dto.order_man;
            m.time_stamp = dto.time_stamp;
            m.modified_id = operId;
            m.sp_flag = dto.sp_flag;
            m.modified_date = DateTime.Now;
            m.approve_flag = ApproveFlag.NotApproved;


            return m;
        }

        /// <summary>
        /// 根据新增单的新单号，操作员ID和时间戳设置 直配退货单对象的属性
        ///用于为新增保存返回新DTO对象
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealNewReturnMasterDTO(ZRMasterDTO mstDTO, t_zm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the server-assigned sheet number and sp_flag, plus time_stamp, sheet_amt and
            // print_num read from the saved master, so the client sees the values set during the
            // save.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.sp_flag = master.sp_flag;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 根据更新单后的单号、操作员ID和时间戳设置 采购单对象的属性
        ///用于为 数据更新后返回给客户端最新的时间戳和相关单据信息
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        protected override void DealUpdateReturnMasterDTO(ZRMasterDTO mstDTO, t_zm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // modify_name comes from the caller's operName, because the master stores only the
            // operator ID.
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.sp_flag = master.sp_flag;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 根据判断非空列后的详细DTO,设置主表编号  创建实体detail对象
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_zm_sheet_detail CreateDetail(string sheetNo, ZRDetailDTO dto)
        {

            // Maps one detail DTO to an entity under sheetNo. The DTO's price field becomes
            // valid_price, which is the value the save hooks multiply by real_qty. sale_price and
            // orgi_price are copied unchanged.
            var obj = new t_zm_sheet_detail();

            obj.flow_id = dto.flow_id;
            obj.row_id = dto.row_id;
            obj.item_no = dto.item_no;
            obj.large_qty = dto.large_qty;
            obj.memo = dto.memo;
            obj.real_qty = dto.real_qty;
            obj.sale_price = dto.sale_price;
            obj.send_qty = dto.send_qty;
            obj.sheet_no = sheetNo;
            obj.sub_amt = dto.sub_amt;
            obj.tax = dto.tax;
            obj.valid_price = dto.price;
            obj.valid_date = dto.valid_date;
            obj.orgi_price = dto.orgi_price;
            obj.item_barcode = dto.item_barcode;
            obj.produce_date = dto.produce_date;

            return obj;
        }
        #endregion

        #region  自动审核（采购单自动审核后，只更新单据审核人,工作时间和审核状态这三个字段）
        /// <summary>
        /// 根据DTO、采购单号、操作员Id设置采购单审核后状态相关的属性，创建master
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected override t_zm_sheet_master CreateApproveMaster(ZRMasterDTO dto, string operId, string branchNo)
        {
            // Builds the approval entity: approve_flag is Approved, confirm_man is the approving
            // operator and work_date is the current time, plus the identifying and header fields
            // from the DTO.
            if (dto == null)
                return null;
            t_zm_sheet_master mst = new t_zm_sheet_master();
            mst.sheet_no = dto.sheet_no;
            mst.branch_no = dto.branch_no;
            mst.voucher_no = dto.voucher_no;
            mst.supcust_no = dto.sup_no;
            mst.order_man = dto.order_man;
            mst.time_stamp = dto.time_stamp;
            mst.sp_flag = dto.sp_flag;
            mst.confirm_man = operId;
            mst.work_date = DateTime.Now;
            mst.approve_flag = ApproveFlag.Approved;
            mst.trans_no = "ZR";
            return mst;
        }

        /// <summary>
        /// 根据审核人、操作员名字、审核时间戳处理采购单审核后的结果对象
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealApproveReturnMasterDTO(ZRMasterDTO mstDTO, t_zm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // isApproved is set without any check; the caller decides whether this runs.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        #endregion

        #region  对供应商审核（更新的角色类型不一致的但对象类型一致，只更新不同的属性）
        /// <summary>
        /// 根据DTO、操作员Id设置采购单审核后状态相关的属性，创建master
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected t_zm_sheet_master CreateAgreeOrDisagreeApproveMaster(ZRMasterDTO dto, string operId, string branchNo)
        {
            // Holds only the sheet and branch keys, time_stamp and the new sp_flag; every other
            // field of the entity stays unset.
            if (dto == null)
                return null;
            var mst = new t_zm_sheet_master();
            mst.sheet_no = dto.sheet_no;
            mst.branch_no = dto.branch_no;
            mst.time_stamp = dto.time_stamp;
            mst.sp_flag = dto.sp_flag;
            return mst;
        }

        /// <summary>
        /// 总部同意或者不同意前的检查
        /// </summary>
        /// <param name="mstDTO">采购单数据对象</param>
        /// <param name="error">操作时发生的错误消息</param>
        /// <returns>操作是否合法（true）或者不合法（false）</returns>
        private bool ValidateBeforeAgree(ZRMasterDTO mstDTO, ref string error)
        {
            return true;
        }

        #region 私有方法
        /// <summary>
        /// 同意不同意后，对单店进行的一些必要处理
        /// </summary>
        /// <param name="master">采购单</param>
        /// <param name="operId">操作字符串</param>
        /// <param name="mstDTO">采购单数据对象</param>
        /// <param name="error">输出参数，运行发生的错误</param>
        /// <returns>有无错误（true）或者无错误（false）</returns>
        private bool AfterAgree(t_zm_sheet_master master, string operId, ZRMasterDTO mstDTO, ref string error)
        {
            return true;
        }
        /// <summary>
        /// 处理同意本地单に対して供应商审核、不同意的操作后的返回结果对象
        /// </summary>
        /// <param name="mstDTO">采购单数据对象</param>
        /// <param name="master">采购单实体对象</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="operName">操作员名称</param>
        private void DealAgreeReturnMasterDTO(ZRMasterDTO mstDTO, t_zm_sheet_master master, string operId, string operName)
        {

            // Only sp_flag and time_stamp are copied back to the client.
            mstDTO.sp_flag = master.sp_flag;
            mstDTO.time_stamp = master.time_stamp;
        }
        #endregion

        #endregion
        protected override ZRMasterDTO GetMasterDTO(t_zm_sheet_master master)
        {
            return new ZRMasterDTO()
            {
            };
        }



        /// <summary>
        /// 生成商品汇总信息
        /// </summary>
        /// <param name="sheetNo">单号</param>
        /// <returns></returns>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            // Prepends the literal "直配退货" to whatever name the base class builds for the sheet.
            var fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "直配退货" + fileName;
            return fileName;
        }

        /// <summary>
        /// 生成商品汇总信息
        /// </summary>
        /// <param name="sheetNo">单号</param>
        /// <returns></returns>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            // Prefixed the same way as the item-details export name.
            var fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "直配退货" + fileName;

            return fileName;
        }

        /// <summary>
        /// 根据商品列表计算合计值
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<ZRDetailDTO> GetFooterDTO(List<ZRDetailDTO> details)
        {

            // Always returns exactly one row whose item_no is the label "合计". Null fields count as
            // zero in each sum; for example, rows with real_qty 2 and null give a footer real_qty
            // of 2.
            List<ZRDetailDTO> footer = new List<ZRDetailDTO>();

            if (details != null && details.Count > 0)
            {

                decimal large_qty = 0;
                decimal real_qty = 0;
                decimal send_qty = 0;
                decimal sub_amt = 0;

                decimal sale_total = 0;
                decimal tax_amt = 0;

                decimal send_amt = 0;

                foreach (var obj in details)
                {
                    large_qty += obj.large_qty.GetValueOrDefault(0);
                    real_qty += obj.real_qty.GetValueOrDefault(0);
                    send_qty += obj.send_qty.GetValueOrDefault(0);
                    sub_amt += obj.sub_amt.GetValueOrDefault();
                    sale_total += obj.sale_total.GetValueOrDefault(0);
                    tax_amt += obj.tax_amt.GetValueOrDefault(0);
                    send_amt += obj.send_amt.GetValueOrDefault(0);
                }

                // The footer carries only the summed quantities and amounts; price fields stay
                // null.
                var foot = new ZRDetailDTO();
                foot.item_no = "合计";
                foot.large_qty = large_qty;
                foot.real_qty = real_qty;
                foot.send_qty = send_qty;
                foot.sub_amt = sub_amt;

                foot.sale_total = sale_total;
                foot.tax_amt = tax_amt;
                foot.send_amt = send_amt;


                footer.Add(foot);
            }
            // Reached only for null or empty input, where the footer row carries the label and
            // leaves every total null.
            if (footer.Count == 0)
            {
                ZRDetailDTO foot = new ZRDetailDTO();
                foot.item_no = "合计";
                footer.Add(foot);
            }
            return footer;
        }


        /// <summary>
        /// 获取明细列表
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<ZRDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // sheetNo is required. pageIndex may be 0 or more and pageSize must be positive when
            // given; either one may be null.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");

            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<ZRDetailDTO> details = new List<ZRDetailDTO>();

            // Loads the entity query with the paging and sort arguments. total is set by this
            // call, before any conversion to DTOs.
            IQueryable<t_zm_sheet_detail> innerDetails = this.GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);

            // Converts the entities to DTOs for branchNo. A null or empty result leaves details
            // empty.
            List<ZRDetailDTO> detailDtos = GetDetailDTO(innerDetails, branchNo);

            if (detailDtos != null && detailDtos.Any())
            {

                details.AddRange(detailDtos);
            }


            // OrderByDetailDTOList is curried: it takes the list, then the sort key, then the
            // direction, and its result replaces details.
            details = OrderByDetailDTOList(details)(sort)(asc);

            return details;
        }



        #region 补充辅助方法
        /// <summary>
        /// 获取入库天数
        /// </summary>
        /// <returns></returns>
        public string GetSheetDay()
        {
            // Reads the in_sheet_day system value through the base class's sysSetSrv and returns
            // it as text, with no parsing.
            string day = this.sysSetSrv.GetSystemValByVarId("in_sheet_day");
            return day;
        }
        /// <summary>
        /// 补充商品的售价\进价\平均成本信息
        /// </summary>
        /// <param name="item"></param>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Fills the purchase price, sale price and average cost for a single item. Returns
            // without changes when the item, its item_no or the operator ID is missing.
            if (item == null || string.IsNullOrEmpty(item.item_no) || string.IsNullOrEmpty(curOperId))
                return;

            // The base helpers take lists, so the single item number is wrapped in one.
            List<string> itemNos = new List<string> { item.item_no };
            
            // A missing supplyNo key gives an empty supplier number.
            var supcustNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");

            var accList = new List<PriceDTO>();
            var branchSaleList = new List<PriceDTO>();
            var averageList = new List<PriceDTO>();
            var schemeList = new List<PriceDTON>();
            accList = GetValidPrice(stockNo, supcustNo, itemNos);
            // Scheme prices are optional here. Any exception leaves schemeList empty, so the
            // purchase price from accList stands.
            try
            {
                schemeList = GetValidPriceAfterPF(stockNo, supcustNo, itemNos);
            }
            catch (Exception)
            {
            }
            branchSaleList = getItemPriceBase(itemNos, stockNo, "2");
            averageList = GetAvgCost(itemNos, stockNo);
            // Order matters: accList sets price first, then a scheme price that has a value
            // overrides it. For example, 8.00 from accList and 7.50 from the scheme yields 7.50,
            // while a null scheme price keeps 8.00.
            if (accList != null && accList.Count > 0)
                item.price = accList.First(s => s.item_no == item.item_no).price;
            if (schemeList != null && schemeList.Count > 0)
            {
                decimal? tempPrice = schemeList.First(s => s.item_no == item.item_no).price;//预订单中商品价格
                if (tempPrice.HasValue)
                    item.price = tempPrice;
            }
            // The sale price is fetched with price kind "2", the same code used by GetSalePrice
            // and UpdatePriceInfoForReferenceInfo.
            if (branchSaleList != null && branchSaleList.Count > 0)
                item.sale_price = branchSaleList.First(s => s.item_no == item.item_no).price;
            if (averageList != null && averageList.Count > 0)
                item.avg_cost = averageList.First(s => s.item_no == item.item_no).price;

        }

        /// <summary>
        /// 创建扫描查询商品的where表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Scan, item-select and import queries all share the filter built by
            // CreateBaseWhereExpr.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 创建选择商品查询的where表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 批量获取商品进价、售价、成本价和原价信息
        /// </summary>
        /// <param name="items"></param>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        public override void CompletePriceInfo(List<ZRDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Batch version: the four price lists are fetched once for all item numbers, then
            // matched to each item by item_no. Returns early for a null or empty list or a missing
            // operator ID.
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId))
                return;
            List<string> itemNos = items.Select(p => p.item_no).ToList();

            var supcustNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");
            // Source branch for scheme prices. A missing out_branch_no key falls back to the
            // literal "000001".
            var dbFromNo = Convert.ToString(queryParams.ContainsKey("out_branch_no") ? queryParams["out_branch_no"] : "000001");
           
            var accList = new List<PriceDTO>();
            var branchSaleList = new List<PriceDTO>();
            var averageList = new List<PriceDTO>();
            var originList = new List<PriceDTO>();
            accList = GetValidPrice(stockNo, supcustNo, itemNos);
            branchSaleList = getItemPriceBase(itemNos, stockNo, "2");
            averageList = GetAvgCost(itemNos, stockNo);
            // Scheme prices go to orgi_price here, not to price as in the single-item version, and
            // average cost goes to cost_price instead of avg_cost.
            originList = GetSchemePrice(itemNos, stockNo, dbFromNo, curBranchNo);

            foreach (var item in items)
            {

                // Each non-empty list overwrites its field on every item. A null or empty list
                // leaves that field as it was.
                if (accList != null && accList.Count > 0)
                    item.price = accList.First(s => s.item_no == item.item_no).price;
                if (branchSaleList != null && branchSaleList.Count > 0)
                    item.sale_price = branchSaleList.First(s => s.item_no == item.item_no).price;
                if (averageList != null && averageList.Count > 0)
                    item.cost_price = averageList.First(s => s.item_no == item.item_no).price;
                if (originList != null && originList.Count > 0)
                    item.orgi_price = originList.First(s => s.item_no == item.item_no).price;
            }
        }
        /// <summary>
        /// 创建导入数据使用的where表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }



        /// <summary>
        /// 五合一查询商品信息
        /// </summary>
        /// <param name="itemDTO"></param>
        /// <param name="msg"></param>
        /// <param name="isProCodeOpen"></param>
        /// <param name="item"></param>
        private void getItemsEx(ref ZRItemDTO itemDTO, ref string msg, bool isProCodeOpen, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, DistinctInnerItemInfo item)
        {
            // Custom property names are filled only when isProCodeOpen is set. A failure there
            // does not stop the lookup; it is appended to msg in the form "msg;label:exception
            // message".
            if (isProCodeOpen)
            {
                try
                {
                    CompleteProCodeName(item);
                }
                catch (Exception ex)
                {
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }
            // itemDTO is replaced through the ref parameter, so the caller receives the new
            // object.
            itemDTO = Convert2ItemDTO(item);

            //称重类商品获取金额，按金额折算数量
            if (bFreshItem && bFreshWgt)
            {
                // For weighed fresh items, the quantity is set from decFreshQty before FreshItem
                // runs with the amount.
                itemDTO.real_qty = decFreshQty;
            }
            // RefreshItemDTO runs last, after the quantity and fresh-item amounts are settled.
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
        }

        #endregion

        #region 补充采购设置相关
        /// <summary>
        /// Each property below calls _poSetSrv on every access and returns its result as is.
        /// </summary>
        public int PayValidDay
        {
            get
            {
                return _poSetSrv.PayValidDay();
            }
        }
        /// <summary>
        /// 按设置结果决定是否按照供应商提供的价格进行返回，还是通过企业设置的价格体系进行返回
        /// </summary>
        public bool UseMainSupply
        {
            get
            {
                return _poSetSrv.UseMainSupply();
            }
        }
        /// <summary>
        /// 是否提示条码价格大于成本
        /// </summary>
        /// <returns></returns>
        public bool PromptInPriceLargerCost
        {
            get
            {
                return _poSetSrv.PromptInPriceLargerCost();
            }
        }
        /// <summary>
        /// 是否提示条码价格大于条码管理的价格
        /// </summary>
        /// <returns></returns>
        public bool PromptInPriceLargerInfoIn
        {
            get
            {
                return _poSetSrv.PromptInPriceLargerInfoIn();
            }
        }
        /// <summary>
        /// 采购入库单是否必须生成订单
        /// </summary>
        public bool MustOrder
        {
            get
            {
                return _poSetSrv.MustOrder();
            }
        }
        /// <summary>
        /// 是否提示审核后再执行付款
        /// </summary>
        public bool PromptPayAfterApprove
        {
            get
            {
                return _poSetSrv.PromptPayAfterApprove();
            }
        }
        /// <summary>
        /// POS打印左补空格
        /// </summary>
        public string PosPrintLeftPad
        {
            get
            {
                return _poSetSrv.PosPrintLeftPad();
            }
        }
        /// <summary>
        /// 是否按单采购
        /// </summary>
        public bool ReturnBySheet
        {
            get
            {
                return _poSetSrv.ReturnBySheet();
            }
        }
        /// <summary>
        /// 启用自动计算金额
        /// </summary>
        public bool AutoCalcPrice
        {
            // Read by the save hooks for each detail row. When false, they overwrite sub_amt with
            // price × quantity before the tolerance check.
            get
            {
                return _poSetSrv.AutoCalcPrice();
            }
        }
        /// <summary>
        /// 按单退货时，只合并一条明细
        /// </summary>
        public bool ReturnBySheetOnlyOne
        {
            get
            {
                return _poSetSrv.ReturnBySheetOnlyOne();
            }
        }
        /// <summary>
        /// 提示退货价低于成本
        /// </summary>
        public bool PromptReturnPriceLowerCost
        {
            get
            {
                return _poSetSrv.PromptReturnPriceLowerCost();
            }
        }
        /// <summary>
        /// 是否忽略商品批次
        /// </summary>
        public bool IgnoreItemBatch
        {
            get
            {
                return _poSetSrv.IgnoreItemBatch();
            }
        }
        /// <summary>
        /// 启用冷链验收时，直配退货业务个单据初始审核状态是0
        /// </summary>
        public bool ColdChainApproval
        {
            // Chooses the initial sp_flag in CreateNewMaster: "0" when true, "3" when false.
            get
            {
                return _poSetSrv.ColdChainApproval();
            }
        }
        /// <summary>
        /// Returns the number of usable items and fills validItems, or returns 0 with a message.
        /// With no candidates, the item is reported missing. With exactly one candidate, its
        /// status, stock-or-bundle and discontinued flags are checked in that order, and the first
        /// failure sets msg.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            //如果checkItems中没有要校验的条码，返回不合法
            List<InnerItemInfo> chkItems = items ?? new List<InnerItemInfo>();
            if (chkItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或者无效！", itemNo);
                return 0;
            }

            if (chkItems.Count == 1)
            {
                InnerItemInfo item = chkItems.First();
                //检查商品状态
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                // This rule fails only when the item neither manages stock nor is a bundle.
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", itemNo);
                    return 0;
                }
                //检查淘汰标识
                if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            //筛选出符合条件的商品（过滤掉淘汰商品和不管理库存商品和非捆绑商品）
            validItems = chkItems.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            // The filter above does not look at status, so with several candidates only
            // discontinued items and items that neither manage stock nor are bundles are dropped.
            // Example: three candidates, one with sale_flag "2", give a result of 2.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        /// <summary>
        /// Same filter as in ValidateItems, without the status check; items must not be null.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            //筛选出符合条件的商品（过滤掉淘汰商品和不管理库存商品和非捆绑商品）
            var arr = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return arr;
        }

        /// <summary>
        /// Single-item check in the same order as ValidateItems: status must be "1", the item must
        /// manage stock or be a bundle, and sale_flag must not be "2". The first failure sets msg
        /// and returns false.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            //检查商品状态
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            //检查淘汰标识
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }
        #endregion 补充采购设置相关

        #region 获取进价，售价业务
        /// <summary>
        /// 获取商品进价
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<PriceDTO> GetValidPurchasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Uses the indexer, so queryParams must contain supplyNo; a missing key throws
            // KeyNotFoundException, unlike the ContainsKey lookups elsewhere.
            string supcustNo = Convert.ToString(queryParams["supplyNo"]);
           
            var result = GetValidPrice(branchNo,supcustNo,itemNos);

            return result;
        }
        /// <summary>
        ///  获取商品导购价
        /// </summary>
        /// <param name="toBranchNo"></param>
        /// <param name="fromBranchNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // loginBranchNo must be present in queryParams. It is passed as the last argument to
            // the helper, after the item numbers and both branches.
            string storeInfoCode = Convert.ToString(queryParams["loginBranchNo"]);
            var result = GetSchemePrice(itemNos, toBranchNo, fromBranchNo, storeInfoCode);

            return result;
        }
        /// <summary>
        /// 获取商品售价
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<PriceDTO> GetSalePrice(string branchNo, List<string> itemNos)
        {
            // Thin wrapper using price kind "2", the same as the other sale-price lookups in this
            // class.
            return getItemPriceBase(itemNos, branchNo, "2");
        }
        #endregion

        #region 添加商品时补全商品进价和成本价业务
        /// <summary>
        /// 单条商品查询时补充进价和售价信息
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // The purchase price is looked up for the branchNo taken from queryParams, while the
            // sale price uses loginBranchNo. Missing keys become empty strings.
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            var supcustNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");

            var accList = GetValidPrice(branchNo, supcustNo, new List<string> { obj.item_no });
           
            List<PriceDTO> branchSaleList = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
            // Only one item number is queried, so the first entry of each list is taken without
            // matching item_no.
            if (accList.Any())
                obj.price = accList.First().price;
            if (branchSaleList != null && branchSaleList.Any())
                obj.sale_price = branchSaleList.First().price;
            
        }

        /// <summary>
        /// 单条商品查询时补充库存数量和库存金额
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>

        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");

            // Stock quantity comes from the branch named in queryParams, not from loginBranchNo.
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        /// <summary>
        /// 单条商品查询时补充历史价格
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>
        public override void UpdateHistoryPriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // All three keys must be present. Note that the supplier key here is SupcustNo, not
            // supplyNo.
            var itemNo = Convert.ToString(queryParams["itemNo"]);
            var stockNo = Convert.ToString(queryParams["branchNo"]);
            var supcustNo = Convert.ToString(queryParams["SupcustNo"]);

            // History is requested with the literal transaction type "PI".
            obj.HistoryPrice = GetHistoryPrice(itemNo, "PI", supcustNo, stockNo);
        }
        #endregion

        #region 获取直配退货单单条信息快捷打印

        public override void CreatePosPrintContent(PosPrintDTO printDto, ZRMasterDTO master, List<ZRDetailDTO> details)
        {
            // A purchase_kcsl value of "1" switches the receipt to a three-column item layout; the
            // lookup defaults to "0".
            bool isKcSl = _sysSrv.GetSystemValByVarId("purchase_kcsl", "0") == "1";

            StringBuilder itemBuilder = new StringBuilder();
            // The receipt is one outer HTML table. Sheet, supplier, branch and operator texts are
            // HTML-encoded, and most are trimmed.
            itemBuilder.Append("<table border=\"0\"   class=\"posprint\"  style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            itemBuilder.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            // Dashed separator rows use nowrap with hidden overflow, so the dashes are clipped to
            // the table width instead of wrapping.
            itemBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            itemBuilder.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            // The order-number row is left out when voucher_no is null.
            itemBuilder.Append((master.voucher_no == null ? "" : "<tr><td  colspan=\"2\">订单号:" + WebUtility.HtmlEncode(master.voucher_no.Trim()) + "</td></tr>"));
            itemBuilder.Append("<tr><td  colspan=\"2\">供应商:" + WebUtility.HtmlEncode(master.sup_name.Trim()) + "</td></tr>");
            itemBuilder.Append("<tr><td  colspan=\"2\">退货仓库:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            // An unset work_date prints as empty text; a set one uses the default string form of
            // DateTime.
            itemBuilder.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date.HasValue ? master.work_date.ToString() : "") + "</td></tr>");
            itemBuilder.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            itemBuilder.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            itemBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            #region 商品详情
            // Item lines sit in a nested table inside one outer row, so their column widths can
            // differ from the header's two columns.
            itemBuilder.Append("<tr><td  colspan=\"2\">");
            itemBuilder.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");

            if (!isKcSl)
            {
                itemBuilder.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            }
            else
            {
                itemBuilder.Append("<tr><td style=\"width:50%\">货号/品名</td><td  style=\"width:20%\" align=\"right\">数量</td><td  style=\"width:30%\" align=\"right\">库存数量</td></tr>");
            }

            decimal realQtyTotal = 0M;
            // Each item takes two rows: the code and name across the full width, then the quantity
            // rounded to 2 places.
            foreach (var obj in details)
            {
                if (!isKcSl)
                {
                    itemBuilder.AppendFormat("<tr><td colspan=\"2\">{0}/{1}</td></tr>", WebUtility.HtmlEncode(obj.item_no.Trim()), WebUtility.HtmlEncode(obj.item_name.Trim()));
                    itemBuilder.Append("<tr><td colspan=\"2\" align=\"right\">" + Math.Round(Convert.ToDecimal(obj.real_qty), 2).ToString().Trim() + "</td></tr>");
                }
                else
                {
                    itemBuilder.AppendFormat("<tr><td colspan=\"3\">{0}/{1}</td></tr>", WebUtility.HtmlEncode(obj.item_no.Trim()), WebUtility.HtmlEncode(obj.item_name.Trim()));
                    itemBuilder.AppendFormat("<tr><td></td><td colspan=\"1\" align=\"right\">{0}</td><td colspan=\"1\" align=\"right\">{1}</td></tr>", Math.Round(Convert.ToDecimal(obj.real_qty), 2).ToString().Trim(), Math.Round(Convert.ToDecimal(0), 2).ToString().Trim());

                }
                // The total adds the rounded quantities, so it matches the printed figures.
                // Math.Round here rounds halves to even: 1.005 and 2.004 print as 1.00 and 2.00
                // and total 3.00 instead of 3.009.
                realQtyTotal += Math.Round(Convert.ToDecimal(obj.real_qty), 2);
            }
            itemBuilder.Append("</table>");
            itemBuilder.Append("</td></tr>");
            #endregion

            itemBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // The footer shows only the quantity total.
            itemBuilder.Append("<tr><td>合计:</td><td align=\"right\">" + realQtyTotal.ToString() + "</td></tr>");
            itemBuilder.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            // Two tall blank rows leave room for the pickup and receiver signatures.
            itemBuilder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            itemBuilder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            itemBuilder.Append("</table>");
            // The finished markup is stored in printDto.content; nothing is returned.
            printDto.content = itemBuilder.ToString();

        }
        #endregion
    }
}
