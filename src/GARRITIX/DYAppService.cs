/*
 * Application service for DY sheets that moves stock between a requesting branch (branch_no) and a
 * sending branch (d_branch_no), stored as t_pm_sheet_master and t_pm_sheet_detail rows. It plugs
 * into the generic sheet base class through overrides: it maps DTOs to entities, recomputes line
 * amounts before saves, and supplies detail listing, Excel export, pricing, item checks and
 * receipt printing. Item lookup runs through GetItems, which prices a single match through
 * GetItemsEx. When there are several matches, GetItems caches the list in _cache for
 * LoadSelectItems to read once and then remove. The constructor reads a few system settings once,
 * and the DY switches are read from _dySetSrv on every access.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;


namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 调货单应用服务
    /// </summary>
    public partial class DYAppService : BaseBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO
        , t_pm_sheet_master, t_pm_sheet_detail>
    {
        private IDYSetting _dySetSrv;
        /// <summary>
        /// Collaborators are created here directly, so each service instance has its own setting,
        /// sheet-number, grant, cache and system-setting objects.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private IOperGrantService _grantSrv;
        /// <summary>
        /// Shared between GetItems, which stores a multi-match item list here, and LoadSelectItems,
        /// which reads that list under the matching key and then removes it.
        /// </summary>
        private ICache _cache;
        private ISysSettingService _sysSetSrv;
        private bool _onTheWayQty = false;
        private bool send_open_branch = false;

        /// <summary>
        /// 初始化 DYAppService 类的新实例
        /// </summary>
        public DYAppService()
            : base(new DYValidator())
        {
            _dySetSrv = new DYSetting();
            _sheetNoSrv = new SheetNoService();
            _grantSrv = new OperGrantService();
            _cache = new Cache();
            _sysSetSrv = new SysSettingService();
            // Both flags are read only at construction, with a default of "0". They hold true only
            // when the stored value is exactly "1", so a missing setting or any other text gives
            // false.
            this._onTheWayQty = _sysSetSrv.GetSystemValByVarId("on_the_way_qty", "0") == "1" ? true : false;
            this.send_open_branch = _sysSetSrv.GetSystemValByVarId("send_open_branch", "0").Equals("1");
        }

        /// <summary>
        /// 获取或设置验证器
        /// </summary>
        protected virtual IDYValidator Validator
        {
            // The constructor passes a DYValidator to the base class, and this cast expects to
            // find that instance in SheetValidator.
            get { return (IDYValidator)base.SheetValidator; }
        }

        /// <summary>
        /// 保存前事件（新单）
        /// 为明细行的销售金额赋值
        /// </summary>
        protected override void BeforeNewSave(t_pm_sheet_master master
            , List<t_pm_sheet_detail> details, string operId, string branchNo)
        {
            // Every line gets sub_amt recomputed as price times quantity, which replaces any
            // amount sent by the client. For example, valid_price 2.50 and real_qty 4 give sub_amt
            // 10.00.
            foreach (t_pm_sheet_detail detail in details)
            {
                detail.sub_amt = detail.valid_price * detail.real_qty;
            }

            // The base call comes after the loop, so the base save logic sees the recomputed
            // amounts.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// 保存前事件（修改单）
        /// 为明细行的销售金额赋值
        /// </summary>
        protected override void BeforeUpdateSave(t_pm_sheet_master master
            , List<t_pm_sheet_detail> details
            , List<t_pm_sheet_detail> addedDetails
            , List<t_pm_sheet_detail> deletedDetails
            , List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null change lists are replaced with empty ones so the loops below do not throw and
            // the base receives non-null added and updated lists. deletedDetails is passed through
            // as given.
            if (addedDetails == null)
            {
                addedDetails = new List<t_pm_sheet_detail>();
            }

            if (updatedDetails == null)
            {
                updatedDetails = new List<t_pm_sheet_detail>();
            }

            // The details, added and updated lists each get sub_amt = valid_price * real_qty. A
            // line that appears in more than one list is simply recomputed to the same value.
            foreach (t_pm_sheet_detail detail in details)
            {
                detail.sub_amt = detail.valid_price * detail.real_qty;
            }

            foreach (t_pm_sheet_detail detail in addedDetails)
            {
                detail.sub_amt = detail.valid_price * detail.real_qty;
            }

            foreach (t_pm_sheet_detail detail in updatedDetails)
            {
                detail.sub_amt = detail.valid_price * detail.real_qty;
            }

            // This runs after the recomputation so the base update works on the new amounts.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// 根据单据数据传输对象创建新单据头
        /// </summary>
        protected override t_pm_sheet_master CreateNewMaster(DYMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master instead of an exception, so callers must handle that
            // result.
            if (dto == null)
            {
                return null;
            }
            // The new sheet is tied to the login branch in two ways: its number comes from
            // GetSheetNo with prefix "DY" and that branch, and branch_flag records that branch.
            // branch_no and d_branch_no come from the DTO. The sheet starts unapproved and not
            // completed.
            return new t_pm_sheet_master
            {
                branch_no = dto.branch_no, //要货分店
                order_man = dto.order_man,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                d_branch_no = dto.d_branch_no, //发货分店
                valid_date = dto.valid_date,
                oper_date = dto.oper_date,
                oper_id = operId,
                time_stamp = dto.time_stamp,
                voucher_no = dto.voucher_no,
                sheet_no = _sheetNoSrv.GetSheetNo("DY", branchNo)
                ,
                branch_flag = branchNo//单据分店
                ,
                approve_flag = ApproveFlag.NotApproved//未审核
                ,
                order_status = OrderStatus.Not//未完成
                ,
                db_no = "+",
                trans_no = "DY"
            };
        }

        /// <summary>
        /// 根据单据DTO创建新的单据（一般用于修改）
        /// </summary>
        protected override t_pm_sheet_master CreateUpdateMaster(DYMasterDTO dto, string operId, string branchNo)
        {
            // There is no null check here, so dto must be non-null. sheet_no and time_stamp come
            // from the DTO to identify the edited row, the modifier and modification time are set
            // here, and approve_flag is set back to NotApproved.
            return new t_pm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no, //要货分店
                d_branch_no = dto.d_branch_no, //发货分店
                memo = dto.memo,
                supcust_no = dto.sup_no,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                valid_date = dto.valid_date,
                modified_id = operId,
                modified_date = DateTime.Now,
                approve_flag = ApproveFlag.NotApproved,//未审核
                trans_no = "DY"
            };
        }

        /// <summary>
        /// 处理新建时返回的MasterDTO
        /// </summary>
        protected override void DealNewReturnMasterDTO(DYMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the values produced by the save (generated sheet number, time stamp, amount,
            // print count) back into the DTO returned to the caller.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;//单据金额
            mstDTO.print_num = master.print_num;//打印次数
        }

        /// <summary>
        /// 处理修改时返回的MasterDTO
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(DYMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // modify_id comes from the saved master, while modify_name takes the operator name
            // passed by the caller.
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 根据单据数据传输对象创建单据明细
        /// </summary>
        protected override t_pm_sheet_detail CreateDetail(string sheetNo, DYDetailDTO dto)
        {
            // large_qty is derived unless box_conn_qty is exactly "0". In that case the DTO's own
            // large_qty is kept. Otherwise it is real_qty / spec, with a null real_qty counted as
            // 0 and a null or zero spec treated as 1. For example, real_qty 24 with spec 12 gives
            // 2, and with spec 0 gives 24. valid_price takes dto.price, or 0 when that is null.
            return new t_pm_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = (string.IsNullOrEmpty(dto.box_conn_qty) || dto.box_conn_qty != "0") ? (dto.real_qty ?? 0) / ((dto.spec ?? 0) == 0 ? 1 : dto.spec.Value) : dto.large_qty,
                memo = dto.memo,
                real_qty = dto.real_qty,
                sale_price = dto.sale_price,
                send_qty = dto.send_qty,
                sheet_no = sheetNo,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                valid_price = dto.price ?? 0,
                package_ratio = dto.package_ratio
            };
        }





        /// <summary>
        /// 获取具体单据类型的MasterDTO，将Master属性值复值到MasterDTO
        /// </summary>
        protected override DYMasterDTO GetMasterDTO(t_pm_sheet_master master)
        {
            var mstDTO = new DYMasterDTO();
            return mstDTO;
        }

        #region 商品操作重写

        /// <summary>
        /// 得到明细数据传输对象集合
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="sort">排序方式</param>
        /// <param name="asc">是否升序</param>
        /// <param name="total">总记录数</param>
        /// <returns>单据明细集合</returns>
        public override List<DYDetailDTO> GetDetails(string sheetNo
            , int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // sheetNo is required. pageIndex and pageSize may be null, but when given they must be
            // >= 0 and > 0 respectively, otherwise ArgumentOutOfRangeException is thrown.
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }

            if (pageIndex != null && pageIndex < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }

            if (pageSize != null && pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            List<DYDetailDTO> retList = new List<DYDetailDTO>();


            // All lines come from GetDetailBySql. pageIndex and pageSize are only range-checked,
            // so the whole sorted list is returned and total is its full count.
            List<DYDetailDTO> detailList = GetDetailBySql(sheetNo);
            if (detailList != null && detailList.Any())
            {
                retList.AddRange(detailList);
            }

            // OrderByDetailDTOList is curried: it takes the list, then the sort field, then the
            // direction, and returns the ordered list.
            retList = OrderByDetailDTOList(retList)(sort)(asc);

            total = retList.Count;
            return retList;
        }

        /// <summary>
        /// 执行单据导出EXCEL时,查询明细方法重载,以便子类重写取得明细不同的字段
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="dt">导出明细的数据集</param>
        /// <param name="error">错误内容</param>
        /// <returns>导出DataTable数据</returns>
        public override bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            //week step 获取明细数据
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            // Lines are read by the trimmed sheet number and merged into the caller's table;
            // DataTable.Merge adds any columns the table lacks.
            List<t_pm_sheet_detail> detail = GetDetailBySheetNo(sheetNo.Trim());
            if (detail.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            dt.Merge(detail.ToDataTable());
            // item_no is moved without a Contains check, so the merged data must include that
            // column. The other columns go to fixed positions 1 to 7 in turn. If one is absent,
            // its slot keeps whatever column is there: without item_name, large_qty still moves to
            // 2 and position 1 holds some other column.
            dt.Columns["item_no"].SetOrdinal(0);
            if (dt.Columns.Contains("item_name"))
                dt.Columns["item_name"].SetOrdinal(1);
            if (dt.Columns.Contains("large_qty"))
                dt.Columns["large_qty"].SetOrdinal(2);
            if (dt.Columns.Contains("real_qty"))
                dt.Columns["real_qty"].SetOrdinal(3);
            if (dt.Columns.Contains("valid_price"))
                dt.Columns["valid_price"].SetOrdinal(4);
            if (dt.Columns.Contains("sub_amt"))
                dt.Columns["sub_amt"].SetOrdinal(5);
            if (dt.Columns.Contains("tax"))
                dt.Columns["tax"].SetOrdinal(6);
            if (dt.Columns.Contains("memo"))
                dt.Columns["memo"].SetOrdinal(7);
            // The row count is checked again after the merge before success is reported.
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            return true;
        }

        /// <summary>
        /// 处理导出明细时的文件名
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            // Prefixes the base file name with "要货单" (requisition sheet).
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "要货单" + fileName;
            return fileName;
        }

        /// <summary>
        /// 处理导出明细时的文件名
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            // The name is built from the base item-details file name, so this export and the
            // item-details export get the same prefixed name.
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "要货单" + fileName;
            return fileName;
        }

        /// <summary>
        /// 通过单据编号和付款方式去获取价格信息
        /// </summary>
        /// <param name="obj">主页面商品查询回来填目标数据对象</param>
        /// <param name="loginBranchNo">目前登录店号</param>
        /// <param name="queryParams"></param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // The "branchNo" key holds the receiving branch and "fromBranchNo" the sending branch.
            // A missing key becomes an empty string.
            var branchNooutB = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";//送货店；
            var fromBranchNoout = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";//发货店
            // The scheme price lookup receives loginBranchNo exactly as passed in; the
            // CurrentLoginBranchNo fallback below runs after this call.
            var schemePrices = GetSchemePrice(new List<string> { obj.item_no }, branchNooutB, fromBranchNoout, loginBranchNo);
            if (string.IsNullOrEmpty(loginBranchNo))
            {
                loginBranchNo = queryParams.ContainsKey("CurrentLoginBranchNo") ? Convert.ToString(queryParams["CurrentLoginBranchNo"]) : "";
            }

            //直接读取分店价格
            var tempParams = new List<SqlParameter>();
            tempParams.Add(new SqlParameter("@item_no", obj.item_no));
            tempParams.Add(new SqlParameter("@price_type", "price"));
            tempParams.Add(new SqlParameter("@branch_no", branchNooutB));

            // Reads the receiving branch's price through the database function fn_get_branch_price
            // with price type "price". FirstOrDefault gives null when no row comes back.
            decimal? priceB = Repository.Database.SqlQuery<decimal?>("select dbo.fn_get_branch_price(@item_no,@price_type,@branch_no)", tempParams.ToArray()).FirstOrDefault();

            // A null price is stored as 0, so obj.price is set on every call.
            if (priceB.HasValue && priceB.HasValue)
            {
                obj.price = priceB.Value;
            }
            else
            {
                obj.price = 0;
            }

            // scheme_price is overwritten only when a scheme price exists; otherwise obj keeps its
            // previous value.
            if (schemePrices.Any())
            {
                obj.scheme_price = schemePrices.First().price;
            }
        }

        /// <summary>
        /// 创建业务分店表达式
        /// </summary>
        /// <param name="isArea">是否是地区</param>
        /// <param name="areaNo">地区编号</param>
        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            List<Expression<Func<t_bd_branch_area, bool>>> re = new List<Expression<Func<t_bd_branch_area, bool>>>();
            // The value is read through a dynamic ToObject<string>() call, so the stored object
            // must expose that method. A plain string value would fail at run time.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            // Only type "0" (purchase) gets the base branch-area filters. Any other type, or a
            // missing key, returns an empty list, so no branch-area condition is added.
            if ("0".Equals(type))//采购
            {
                re.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }
            return re;
        }


        /// <summary>
        /// 回车输入商品代码查询商品信息创建Where表达式
        /// </summary>
        /// <param name="dicQueryParams">查询商品参数字典</param>
        /// <returns>Where表达式</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Enter-key lookups and scan lookups both use CreateBaseWhereExpr, which adds no
            // conditions.
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 合并单行商品
        /// </summary>
        /// <param name="stockNo">门店编号</param>
        /// <param name="queryParams">所有查询参数键值对</param>
        /// <param name="curOperId">当前操作员编号</param>
        /// <param name="curBranchNo">当前门店编号</param>
        /// <param name="itemDTO">商品数据对象</param>
        /// <param name="discount">折扣</param>
        /// <param name="bFreshItem">是否替换原有字段数据：仅限商品查询界面使用</param>
        /// <param name="bFreshWgt">是否替换数量和金额：仅限商品查询界面使用</param>
        /// <param name="decFreshAmt">新金额字段：仅限商品查询界面使用</param>
        /// <param name="decFreshQty">新数量字段：仅限商品查询界面使用</param>
        /// <param name="item"></param>
        /// <returns>合并后的单行商品</returns>
        private DYItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, DYItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, DistinctInnerItemInfo item)
        {
            // Price and product code name are filled on the raw item before it is converted to a
            // DTO.
            this.CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            this.CompleteProCodeName(item);

            //读取折扣
            if (!string.IsNullOrEmpty(discount))
            {
                // A non-empty discount replaces num1 and must parse as a decimal, otherwise
                // Convert.ToDecimal throws.
                item.num1 = Convert.ToDecimal(discount);
            }

            // 将商品信息转换成返回对象
            itemDTO = this.Convert2ItemDTO(item);

            // Quantity is overwritten only when both refresh flags are set. FreshItem then
            // recalculates quantities and amounts, and RefreshItemDTO runs last.
            if (bFreshItem && bFreshWgt)
            {
                itemDTO.real_qty = decFreshQty;
            }

            //计算数量、金额
            this.FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            //最后更新一下明细数量
            this.RefreshItemDTO(itemDTO);
            return itemDTO;
        }


        /// <summary>
        /// 扫码查询商品信息创建Where表达式
        /// </summary>
        /// <param name="dicQueryParams">查询商品参数字典</param>
        /// <returns>Where表达式</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 完善单行商品的价格信息
        /// </summary>
        /// <param name="items">商品集合</param>
        /// <param name="stockNo">门店编号</param>
        /// <param name="queryParams">查询商品参数字典</param>
        /// <param name="curOperId">当前操作员编号</param>
        /// <param name="curBranchNo">当前门店编号</param>
        public override void CompletePriceInfo(List<DYDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Item numbers are de-duplicated for the two price queries, but every line, duplicates
            // included, is then given prices.
            List<string> itemNoList = items.Select(p => p.item_no).Distinct().ToList();
            // In this method the sending branch comes from the "dBranchNo" key, while
            // UpdatePriceInfoForReferenceInfo reads "fromBranchNo".
            var d = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";//发货店
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";//送货店
            //取得单位价格
            List<PriceDTO> priceLst = this.GetSchemePrice(itemNoList, branchNo, d, curBranchNo);
            List<PriceDTO> salePriceLst = this.getItemPriceBase(itemNoList, stockNo, "2");
            items.ForEach(p =>
            {
                // First throws InvalidOperationException if either price list lacks an entry for
                // an item, so both lookups must return a row for every item number.
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
                p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
            });
        }

        /// <summary>
        /// 开启选择多个模式
        /// </summary>
        public override bool ImportChoose
        {
            // Always true, which turns on multi-item selection on import.
            get { return true; }
        }

        /// <summary>
        /// 创建基本Where表达式
        /// </summary>
        /// <param name="dicQueryParams">查询商品参数字典</param>
        /// <returns>Where表达式</returns>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Returns an empty list, so lookups built from it carry no extra where conditions.
            List<Expression<Func<InnerItemInfo, bool>>> whereExprLst = new List<Expression<Func<InnerItemInfo, bool>>>();

            return whereExprLst;
        }

        /// <summary>
        /// 调货天数
        /// </summary>
        public int DYValidDay
        {
            // This and the other setting properties below read _dySetSrv on every access; this
            // class caches none of them.
            get { return this._dySetSrv.DYValidDay(); }
        }

        /// <summary>
        /// 允许下单门店选择商品
        /// </summary>
        public bool NeedGoodOpenBranch
        {
            get { return this._dySetSrv.NeedGoodOpenBranch(); }
        }

        /// <summary>
        /// 当前要货分店库存显示
        /// </summary>
        public bool DYqty
        {
            get { return this._dySetSrv.DYqty(); }
        }

        /// <summary>
        /// 当前可显示门店库存
        /// </summary>
        public bool CurStockDisplay
        {
            get { return this._dySetSrv.CurStockDisplay(); }
        }

        /// <summary>
        /// 调入门店库存显示
        /// </summary>
        public bool TargetStockDisplay
        {
            get { return this._dySetSrv.TargetStockDisplay(); }
        }

        /// <summary>
        /// 修改送货店报价
        /// </summary>
        public bool ChangeSheetPrice
        {
            get { return this._dySetSrv.ChangeSheetPrice(); }
        }

        /// <summary>
        /// 查询天数范围
        /// </summary>
        public int QueryDayRange
        {
            get { return this._dySetSrv.QueryDayRange(); }
        }


        /// <summary>
        /// 检查商品编码是否有效
        /// </summary>
        /// <param name="item">需要检查的商品</param>
        /// <param name="msg">返回的错误信息</param>
        /// <returns>有效为true,无效为false</returns>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // The checks run in order and the first failure sets msg. status must be "1", and the
            // item must manage stock (item_stock "1") or be a bundle (combine_sta "1"). A
            // sale_flag of "2" is rejected. For example, status "1", item_stock "0", combine_sta
            // "1" and sale_flag "2" passes the first two checks and fails on the third.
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

            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }

            return true;
        }


        /// <summary>
        /// 创建蓝牙小票打印内容
        /// </summary>
        /// <returns>打印文本</returns>
        public override string CreateBluetoothPrintContent(DYMasterDTO master, List<DYDetailDTO> details)
        {
            // Text is collected as bytes from BluetoothPrintHelper and decoded as UTF-8 at the
            // end; byte sequences that are not valid UTF-8 become replacement characters in the
            // returned string.
            List<byte> printData = new List<byte>();
            ESHOP5.Common.BluetoothPrintHelper printHelper = new ESHOP5.Common.BluetoothPrintHelper();
            //标题
            printData.AddRange(printHelper.GetText("要货单" + "\n"));
            //信息
            StringBuilder sbTemp = new StringBuilder();
            sbTemp.Append(printHelper.DashLine);
            sbTemp.Append("No:" + master.sheet_no + "\n");
            // branch_name and d_branch_name are trimmed without null checks, so both must be set.
            sbTemp.Append("要货分店:" + master.branch_name.Trim() + "\n");
            sbTemp.Append("发货分店:" + master.d_branch_name.Trim() + "\n");
            sbTemp.Append("审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "\n");
            sbTemp.Append("审核人:" + master.confirm_manName + "\n");
            sbTemp.Append("制单人:" + master.oper_name + "\n");

            // When pos_print_cor_name is "1", the company name is the first t_sys_customer row's
            // name, or empty when the table has no rows. The whole table is loaded to read it.
            bool posPrintCorName = _sysSetSrv.GetSystemValByVarId("pos_print_cor_name", "0") == "1";
            if (posPrintCorName)
            {
                List<t_sys_customer> cor = Repository.t_sys_customer.ToList();
                string corname = cor.Count > 0 ? cor[0].name : "";
                sbTemp.Append("公司名称:" + corname + "\n");
            }

            sbTemp.Append(printHelper.DashLine);
            printData.AddRange(printHelper.GetText(sbTemp.ToString()));
            //交易内容
            decimal num = 0m;
            printData.AddRange(printHelper.GetTwoColumn("货号/品名", "数量" + "\n"));
            // Each line prints the item number and name, then its quantity with two decimals.
            // Convert.ToDecimal turns a null real_qty into 0.
            foreach (DYDetailDTO item in details)
            {
                printData.AddRange(printHelper.GetText((item.item_no) + "/" + item.item_name + "\n"));
                printData.AddRange(printHelper.GetTwoColumn("", Convert.ToDecimal(item.real_qty).ToString("0.00") + "\n"));
                // The total adds each quantity rounded to two decimals with Math.Round's default
                // to-even rule. For example, 1.005 adds 1.00 and 1.015 adds 1.02.
                num += Math.Round(Convert.ToDecimal(item.real_qty), 2);
            }
            #region 合计行
            printData.AddRange(printHelper.GetText(printHelper.DashLine));
            printData.AddRange(printHelper.GetTwoColumn("合计:", num.ToString() + "\n"));
            #endregion
            printData.AddRange(printHelper.GetText("备注:" + master.memo + "\n"));
            printData.AddRange(printHelper.GetText("取货人签名:\n\n\n\n"));
            printData.AddRange(printHelper.GetText("收货人签名:\n\n\n\n"));
            string content = Encoding.UTF8.GetString(printData.ToArray());
            return content;
        }
        #endregion

        #region 私有方法



        /// <summary>
        /// 根据输入的itemNo 以及门店编号查询商品
        /// </summary>
        /// <param name="stockNo">门店编号</param>
        /// <param name="queryParams">查询参数</param>
        /// <param name="curOperId">当前操作员编号</param>
        /// <param name="curBranchNo">当前门店编号</param>
        /// <param name="itemDTO">商品dto</param>
        /// <param name="msg">消息</param>
        /// <returns>找到几条商品信息</returns>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out DYItemDTO itemDTO, ref string msg)
        {
            //参数自动赋值
            string discount = queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "";//折扣
            // Defaults are an empty discount, fuzzy matching and an empty item number. temp keeps
            // the raw input for the error message.
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;//是否精确匹配
            string itemNo1 = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            string temp = itemNo1;

            // Both refresh flags stay false in this method, so GetItemsEx never overrides real_qty
            // for this caller.
            bool bFreshItem = false;//是否替换原有字段数据
            bool bFreshWgt = false;//是否替换数量和金额
            // Builds the search pattern. A 13-character input with no Chinese is used as is.
            // Otherwise, unless exact match is requested, inputs of 10 or more characters without
            // Chinese get a trailing %, and anything else is wrapped in %. For example,
            // "6901234567" becomes "6901234567%", "milk" becomes "%milk%", and an empty input
            // becomes "%%".
            if (!string.IsNullOrEmpty(itemNo1) && !itemNo1.IsHasChinese() && itemNo1.Trim().Length == 13)
            {
            }
            else
            {
                if (!isItemExactMatch)
                {
                    if (!string.IsNullOrEmpty(itemNo1) && itemNo1.Trim().Length >= 10 && !itemNo1.IsHasChinese())//过滤条码的精确查询
                    {
                        itemNo1 += "%";
                    }
                    else
                    {
                        itemNo1 = "%" + itemNo1 + "%";
                    }
                }
            }
            // The SQL from GetItemsByBaseWhereSQL is run with exactly these two parameters,
            // @branchno and @itemno.
            List<SqlParameter> itemParms = new List<SqlParameter>()
            {
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", itemNo1)
            };

            // 得到查询商品的SQL语句
            string itemSql = this.GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);

            // 得到对象
            List<DYItemDTO> itemLst = this.Repository.Database.SqlQuery<DYItemDTO>(itemSql, itemParms.ToArray()).ToList();

            // With several matches, the list is cached under "DY_<pattern>__cls_ItemListCache" and
            // the count is returned with an empty DTO. For the same input, LoadSelectItems builds
            // this same key when type is "cls" and id is empty, so that call picks up this list.
            if (itemLst.Count > 1)
            {
                _cache.Add("DY_" + itemNo1 + "__cls_ItemListCache", itemLst);
                itemDTO = new DYItemDTO();
                return itemLst.Count;
            }

            // With no match, msg names the original input and 0 is returned.
            if (itemLst.Count == 0)//为0表示没有
            {
                msg = "该商品【" + temp + "】不存在或者无效！";
                itemDTO = new DYItemDTO();
                return 0;
            }

            decimal decFreshAmt1 = 0, decFreshQty1 = 0;
            // With exactly one match, the item is priced and converted, and 1 is returned.
            DYItemDTO item = itemLst.First();
            itemDTO = GetItemsEx(stockNo, queryParams, curOperId, curBranchNo, item, discount, bFreshItem, bFreshWgt, decFreshAmt1, decFreshQty1);//合并单行商品到已录入的商品集合

            return 1;//表示商品数量
        }
        /// <summary>
        /// Prices are filled on the incoming DTO first, then code names, then it is converted and
        /// its quantities and amounts are recalculated. real_qty is replaced only when both refresh
        /// flags are true.
        /// </summary>
        private DYItemDTO GetItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, DYItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {
            //直接调入默认V2版本信息
            this.CompletePriceInfo_New(itemDTO, stockNo, queryParams, curOperId, curBranchNo);
            this.CompleteProCodeName_new(itemDTO);
            itemDTO = this.Convert2ItemDTO_New(itemDTO);

            if (bFreshItem && bFreshWgt)
            {
                itemDTO.real_qty = decFreshQty;
            }

            //计算数量、金额
            this.FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            //最后更新一下明细数量
            this.RefreshItemDTO(itemDTO);
            return itemDTO;
        }
        private void CompletePriceInfo_New(DYItemDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var d = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";//发货店
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";//送货店
            //取得单位价格，此价格可能是默认方案或者指定方案的报价，注意这个报价有可能为0
            List<PriceDTO> priceLst = this.GetSchemePrice(new List<string>() { item.item_no }, branchNo, d, curBranchNo);
            List<PriceDTO> salePriceLst = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            // Unlike the list overload, a missing price entry leaves the existing price or
            // sale_price untouched instead of throwing. The scheme price itself may be 0.
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
            }

            if (salePriceLst.Any())
            {
                item.sale_price = salePriceLst.First().price;
            }
        }

        /// <summary>
        /// 加载选中的商品
        /// 处理回车或者商品弹出框传过来的itemNo或id
        /// </summary>
        /// <param name="type">cls/brand/supply</param>
        /// <param name="id">编号</param>
        /// <param name="stockNo">门店编号</param>
        /// <param name="dicQueryParams">查询参数</param>
        /// <param name="currentOperId">当前操作员</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="total">输出总记录数</param>
        /// <returns>单据商品</returns>
        public override List<DYItemDTO> LoadSelectItems(string type, string id, string stockNo
            , Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<DYItemDTO> retLst = new List<DYItemDTO>();

            total = 0;
            //获得执行的sql
            string sql = string.Empty;
            // type selects the SQL builder; any other value leaves sql empty.
            switch (type)
            {
                case "cls":
                    sql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    sql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    sql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }

            //获得查询包含文字的字段
            var itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            //添加默认是精确匹配，模糊匹配需要增加一个参数
            var isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;//是否精确匹配
            // Uses the same pattern rules as GetItems, so the cache key built below matches the
            // one GetItems stored for the same input.
            if (!string.IsNullOrEmpty(itemNo) && !itemNo.IsHasChinese() && itemNo.Trim().Length == 13)
            {
            }
            else
            {
                if (!isItemExactMatch)
                {
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !itemNo.IsHasChinese())//过滤条码的精确查询
                    {
                        itemNo += "%";
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }

            List<DYItemDTO> itemLst = null;
            //选项操作如果是页面有选择操作，那么从缓存里拿
            if (_cache.Get("DY_" + itemNo + "_" + id + "_" + type + "_ItemListCache") != null)
            {
                // The cache is read twice. A cached value that is not a List<DYItemDTO> becomes
                // null through the as cast, and the code then queries the database.
                itemLst = _cache.Get("DY_" + itemNo + "_" + id + "_" + type + "_ItemListCache") as List<DYItemDTO>;
            }
            //回车或者选项操作如果是页面选择了选择第一个会触发这里
            if (itemLst == null)
            {
                //查询包含文字的相关商品的sql;
                List<SqlParameter> itemParms = new List<SqlParameter>()
                {
                    new SqlParameter("@branchno", stockNo),
                    new SqlParameter("@itemno", itemNo)
                };
                itemLst = this.Repository.Database.SqlQuery<DYItemDTO>(sql, itemParms.ToArray()).ToList();
            }
            else
            {
                // A cached list is removed after use, so the next identical call goes to the
                // database.
                _cache.Remove("DY_" + itemNo + "_" + id + "_" + type + "_ItemListCache");
            }

            //排序
            itemLst = this.SortList(itemLst, dicQueryParams);
            //合并单行商品集合到单据商品集合
            itemLst = this.Convert2ItemDTO_New(itemLst);


            // total is the full count of converted items; pageIndex and pageSize are not applied
            // here.
            if (itemLst != null && itemLst.Count > 0)
            {
                total = itemLst.Count;
                retLst.AddRange(itemLst);
            }

            return retLst;
        }

        /// <summary>
        /// 只显示区域门店
        /// </summary>
        public bool OnlyShowAreaBranch
        {
            // Read from _dySetSrv on each access.
            get { return this._dySetSrv.OnlyShowAreaBranch(); }
        }
        #endregion
    }
}
