/*
 * Handles purchase return sheets, which are stored as t_pm_sheet_master and t_pm_sheet_detail rows
 * with trans_no "RO". Overridden hooks build the master and detail entities from the DTOs, keep
 * each line subtotal close to price × quantity before a new or updated sheet is saved, and copy
 * server-assigned values back into the DTO. Other members load detail rows with raw parameterized
 * SQL through Repository.Database, export them to a DataTable, and add up footer totals. Further
 * members fill purchase, distribution, sale and average-cost prices, check item validity and load
 * item picker lists. Purchase-return settings are read from _poSetSrv each time a property is
 * accessed, and picker lists can come from _cache under a key built from the search text, id and
 * type.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using System.Net;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Data;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 退货单应用处理类
    /// </summary>
    public partial class ReturnGuideAppService : PurchaseBusinessAppService<ROMasterDTO, ReturnGuideDetailDTO, ROOrderDTO, ROItemDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        #region 构造函数

        /// <summary>
        /// The validator passed to the base is an ROValidator, which the Validator property later
        /// casts back to IROValidator. The services created here serve sheet numbering (_sheetNoSrv
        /// in CreateNewMaster), purchase settings (_poSetSrv behind the properties) and the picker
        /// list cache (_cache in LoadSelectItems).
        /// </summary>
        public ReturnGuideAppService() : base(new ROValidator()) 
        {
            _poSetSrv = new POSetting();
            _sheetNoSrv = new SheetNoService();
            _grantSrv = new OperGrantService();
            _cache = new EVMETOR.ESHOP5.Infrastructure.Cache.Cache();
            _sysSrv = new SysSettingService();
        }

        #endregion

        #region 私有变量

        /// <summary>
        /// 单据号服务接口
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// 权限服务
        /// </summary>
        private IOperGrantService _grantSrv;

        /// <summary>
        /// 缓存
        /// </summary>
        private ICache _cache;

        /// <summary>
        /// 系统变量服务
        /// </summary>
        private ISysSettingService _sysSrv;

        /// <summary>
        /// 采购配置服务
        /// </summary>
        private IPOSetting _poSetSrv;

        /// <summary>
        /// 单据验证器
        /// </summary>
        private ISheetValidator<t_pm_sheet_master, t_pm_sheet_detail> _sheetVal;

        /// <summary>
        /// 是否加盟采购
        /// </summary>
        private bool isJiaMengPurchase = false;

        /// <summary>
        /// 当前操作工号
        /// </summary>
        private string _curOperId;

        /// <summary>
        /// 当前操作部门
        /// </summary>
        private string _curBranchNo;

        #endregion

        #region 验证器

        /// <summary>
        /// 退货单验证器
        /// </summary>
        protected virtual IROValidator Validator
        {
            // This is an explicit cast. It throws InvalidCastException if the base's
            // SheetValidator does not implement IROValidator, and it yields null when
            // SheetValidator is null.
            get { return (IROValidator)this.SheetValidator; }
        }

        #endregion   

        #region 重载方法

        /// <summary>
        /// Normalizes each detail's sub_amt before a new sheet is saved. When AutoCalcPrice is off,
        /// sub_amt is first forced to valid_price × real_qty, with nulls counted as 0. Then, for
        /// rows with a positive price, any sub_amt that drifts from price × qty by more than the
        /// tolerance is replaced by the rounded product.
        /// </summary>
        protected override void BeforeNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo)
        {
            foreach (t_pm_sheet_detail item in details)
            {
                //判定是否自动计算折扣(不自动计算就等于进价*数量)
                if (!AutoCalcPrice) item.sub_amt = (item.valid_price ?? 0) * (item.real_qty ?? 0);

                //如果进价大于0，减去进价后的金额应该在一个误差范围内
                decimal tmpNotTaxPrice;
                // Rows whose price is null, zero or negative keep whatever sub_amt they arrived
                // with. The tolerance grows with quantity. For example, qty 4 allows a gap of
                // 0.0002. With price 2.5, a sub_amt of 10.001 (gap 0.001) is reset, while 10.0001
                // (gap 0.0001) is kept.
                if ((item.valid_price ?? 0) > 0)
                {
                    if (Math.Abs(tmpNotTaxPrice = ((item.sub_amt ?? 0) - (item.valid_price ?? 0)*(item.real_qty ?? 0)))
                        > ((item.real_qty ?? 0)*new decimal(0.00005)))
                    {
                        // Replacement amount is price*qty rounded to 4 places, e.g.
                        // price 1.23, qty 3 gives 3.69.
                        item.sub_amt = Math.Round((item.valid_price ?? 0)*(item.real_qty ?? 0), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            
            // The base runs after the loop, so it receives the adjusted sub_amt values in the same
            // detail objects.
            base.BeforeNewSave(master, details, operId,branchNo);
        }

        /// <summary>
        /// 保存前修改明细数据
        /// </summary>
        /// <param name="master">主表对象</param>
        /// <param name="details">明细集合</param>
        /// <param name="addedDetails">被添加的明细集合</param>
        /// <param name="deletedDetails">被删除的明细集合</param>
        /// <param name="updatedDetails">被修改的明细集合</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">操作部门</param>
        protected override void BeforeUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails,
            List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null lists are replaced here so the loops below do not throw. The replacements are
            // also what gets passed to the base at the end, so the base sees empty lists rather
            // than null. deletedDetails is passed through as given, because its rows are not
            // recalculated.
            if (addedDetails == null)
            {
                addedDetails = new List<t_pm_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_pm_sheet_detail>();
            }
            //初始化所有明细的小计与税额
            foreach (t_pm_sheet_detail item in details)
            {
                //判定是否自动计算折扣(不自动计算就等于进价*数量)
                if (!AutoCalcPrice) item.sub_amt = (item.valid_price ?? 0) * (item.real_qty ?? 0);

                //如果进价大于0，减去进价后的金额应该在一个误差范围内
                decimal tmpNotTaxPrice;
                // This applies the same price × quantity tolerance rule as BeforeNewSave, here to
                // every row in the full detail list.
                if ((item.valid_price ?? 0) > 0)
                {
                    if (Math.Abs(tmpNotTaxPrice = ((item.sub_amt ?? 0) - (item.valid_price ?? 0)*(item.real_qty ?? 0)))
                        > ((item.real_qty ?? 0)*new decimal(0.00005)))
                    {
                        item.sub_amt = Math.Round((item.valid_price ?? 0)*(item.real_qty ?? 0), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }

            //初始化新增的明细行的小计与税额
            foreach (t_pm_sheet_detail item in addedDetails)
            {
                //判定是否自动计算折扣(不自动计算就等于进价*数量)
                if (!AutoCalcPrice) item.sub_amt = (item.valid_price ?? 0) * (item.real_qty ?? 0);

                //如果进价大于0，减去进价后的金额应该在一个误差范围内
                decimal tmpNotTaxPrice;
                // Newly added rows get the same normalization. A row that also appears in details
                // is simply checked again, and the rule gives the same result the second time.
                if ((item.valid_price ?? 0) > 0)
                {
                    if (Math.Abs(tmpNotTaxPrice = ((item.sub_amt ?? 0) - (item.valid_price ?? 0)*(item.real_qty ?? 0)))
                        > ((item.real_qty ?? 0)*new decimal(0.00005)))
                    {
                        item.sub_amt = Math.Round((item.valid_price ?? 0)*(item.real_qty ?? 0), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }

            //初始化修改的数据的小计与税额
            foreach (t_pm_sheet_detail item in updatedDetails)
            {
                //判定是否自动计算折扣(不自动计算就等于进价*数量)
                if (!AutoCalcPrice) item.sub_amt = (item.valid_price ?? 0) * (item.real_qty ?? 0);

                //如果进价大于0，减去进价后的金额应该在一个误差范围内
                decimal tmpNotTaxPrice;
                // Updated rows get the same normalization before the base update logic runs.
                if ((item.valid_price ?? 0) > 0)
                {
                    if (Math.Abs(tmpNotTaxPrice = ((item.sub_amt ?? 0) - (item.valid_price ?? 0)*(item.real_qty ?? 0)))
                        > ((item.real_qty ?? 0)*new decimal(0.00005)))
                    {
                        item.sub_amt = Math.Round((item.valid_price ?? 0)*(item.real_qty ?? 0), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }

            // The possibly replaced empty lists, not the caller's nulls, are what the base
            // receives.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// Builds a new master entity from the DTO, and a null DTO yields null. The DTO's sup_no
        /// goes into supcust_no. oper_id is taken from the caller rather than from the DTO, and the
        /// sheet starts in the not-approved and "not" order states.
        /// </summary>
        protected override t_pm_sheet_master CreateNewMaster(ROMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            t_pm_sheet_master master = new t_pm_sheet_master();
            master.branch_no = dto.branch_no;//门店代码
            master.order_man = dto.order_man;//订货人
            master.memo = dto.memo;//备注
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;
            master.oper_date = dto.oper_date;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            master.sale_way = dto.sale_way;
            // A new sheet number is drawn from the numbering service for prefix "RO" and the
            // operating branch. Each call to this method requests a fresh number.
            master.sheet_no = _sheetNoSrv.GetSheetNo("RO", branchNo);
            // branch_flag records the operator's branch, while branch_no above comes from the DTO.
            // The two can differ when a sheet is made for another store.
            master.branch_flag = branchNo;
            master.approve_flag = ApproveFlag.NotApproved;//订单状态 默认未审核
            master.order_status = OrderStatus.Not;//发货单标志
            // These are fixed initial values for every new return sheet: db_no "+", trans_no "RO"
            // and audit_status "0".
            master.db_no = "+";
            master.trans_no = "RO";//单据代号
            master.audit_status = "0";

            return master;
        }

        /// <summary>
        /// Builds the master entity used for an update. It has no null check, so a null dto throws
        /// NullReferenceException on the first property access. The sheet is identified by
        /// dto.sheet_no. Only the fields copied here are set on this entity, and oper_id and
        /// oper_date stay unset.
        /// </summary>
        protected override t_pm_sheet_master CreateUpdateMaster(ROMasterDTO dto, string operId, string branchNo)
        {
            t_pm_sheet_master master = new t_pm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.trans_no = "RO";//退货单代号
            /*DTO-->代修改实体*/
            master.branch_no = dto.branch_no;//门店代码
            master.voucher_no = dto.voucher_no;//订单号
            master.sale_way = dto.sale_way;//销售方式
            master.memo = dto.memo;//备注
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;
            master.order_man = dto.order_man;
            // The timestamp from the DTO is carried over unchanged and is not regenerated here.
            master.time_stamp = dto.time_stamp;//时间戳
            master.modified_id = operId;
            master.modified_date = DateTime.Now;//修改日期
            // Every edit puts the sheet back into the not-approved state, whatever state it was in
            // before.
            master.approve_flag = ApproveFlag.NotApproved;//单据状态 修改为未审核
            return master;
        }
        /// <summary>
        /// Copies the values assigned while saving back into the DTO returned to the caller: the
        /// generated sheet_no, the timestamp, sheet_amt and print_num. The operator name comes from
        /// the parameter because the master entity holds only the id.
        /// </summary>
        protected override void DealNewReturnMasterDTO(ROMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo,
           string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;//单据编号
            mstDTO.oper_id = operId;//操作人ID
            mstDTO.oper_name = operName;//操作人姓名
            mstDTO.time_stamp = master.time_stamp;//时间戳
            mstDTO.sheet_amt = master.sheet_amt;//单据金额(折扣额)
            mstDTO.print_num = master.print_num;//打印次数
        }
        /// <summary>
        /// After an update, the modifier id and date set in CreateUpdateMaster, plus the timestamp,
        /// are copied back into the DTO. The name again comes from the operName parameter.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(ROMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo,
           string branchName)
        {
            mstDTO.modify_id = master.modified_id;//修改人ID
            mstDTO.modify_name = operName;//修改人姓名
            mstDTO.modify_date = master.modified_date;//修改日期
            mstDTO.time_stamp = master.time_stamp;//时间戳
        }
        /// <summary>
        /// Maps one detail DTO to an entity row belonging to sheetNo. Most fields are copied by
        /// name.
        /// </summary>
        protected override t_pm_sheet_detail CreateDetail(string sheetNo, ReturnGuideDetailDTO dto)
        {
            t_pm_sheet_detail detail = new t_pm_sheet_detail();
            detail.flow_id = dto.flow_id;//流水号
            detail.row_id = dto.row_id;//行号
            detail.item_no = dto.item_no;//商品编码
            detail.large_qty = dto.large_qty;//大单位数量
            detail.memo = dto.memo;//备注
            detail.real_qty = dto.real_qty;//数量

            detail.sale_price = dto.sale_price;
            detail.send_qty = dto.send_qty;
            detail.sheet_no = sheetNo;
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            // The DTO's price becomes valid_price. This is the value BeforeNewSave and
            // BeforeUpdateSave use when checking sub_amt.
            detail.valid_price = dto.price;
            detail.valid_date = dto.valid_date;
            detail.item_barcode = dto.item_barcode;
            detail.produce_date = dto.produce_date;
            // order_qty and come_num always start at 0 on return detail rows.
            detail.order_qty = 0;
            detail.come_num = 0;
            detail.package_ratio = dto.package_ratio;
            return detail;
        }


        protected override ROMasterDTO GetMasterDTO(t_pm_sheet_master master)
        {
            
            ROMasterDTO dto = new ROMasterDTO();

            return dto;
        }

        #endregion

        /// <summary>
        /// Loads a sheet's detail rows and attaches item_name from t_bd_item_info. Both queries are
        /// parameterized.
        /// </summary>
        public override List<t_pm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            string sql = "select * from t_pm_sheet_detail  where sheet_no=@sheetNo ";
            // A null sheetNo is sent as an empty string, which makes the first query return no
            // rows.
            var result = Repository.Database.SqlQuery<t_pm_sheet_detail>(sql.ToString(), new SqlParameter("@sheetNo", sheetNo ?? string.Empty)).ToList();

          
            List<string> list = result.Select(c => c.item_no).ToList();
            string str_item = "";
            var itemParams = new List<SqlParameter>();
            // One parameter is built per detail row, with the item number trimmed. For example,
            // rows with items "A " and "B" produce the list "@item0,@item1" with values "A" and
            // "B". A duplicated item number just adds another parameter to the IN list.
            foreach (string h in list)
            {
                string paramName = "@item" + itemParams.Count;
                itemParams.Add(new SqlParameter(paramName, h.ToString().Trim()));
                str_item += paramName + ",";
            }
            str_item = str_item.TrimEnd(',');
            // With no detail rows, the method returns here, so the IN query never runs with an
            // empty list.
            if (itemParams.Count == 0) return new List<t_pm_sheet_detail>();

            string sql_item = string.Format("select item_no ,item_name from t_bd_item_info  where item_no in ({0}) ", str_item);
            var result_item = Repository.Database.SqlQuery<ROItemAddDTO>(sql_item.ToString(), itemParams.ToArray()).ToList();
            // This is an inner join, so a detail row whose item_no has no match in the item query
            // is left out of the result. Only the fields listed are copied into the new row
            // objects.
            List<t_pm_sheet_detail> data = result.Join(result_item, i => i.item_no, e => e.item_no, (i, e) => new t_pm_sheet_detail
                 {
                     flow_id = i.flow_id,
                     sheet_no = i.sheet_no,
                     item_no = i.item_no,
                     row_id = i.row_id,
                     order_qty = i.order_qty,//采购数量
                     large_qty = i.large_qty,
                     real_qty = i.real_qty,//验收数量
                     send_qty = i.send_qty,//赠品数量
                     orgi_price = i.orgi_price,
                     valid_price = i.valid_price,
                     sub_amt = i.sub_amt,//折扣小计
                     tax = i.tax,//税额
                     sale_price = i.sale_price,//售价
                     come_num = i.come_num,//进货频度
                     memo = i.memo,//备注
                     produce_date = i.produce_date,//批号
                     item_barcode = i.item_barcode,//国际条码
                     valid_date = i.valid_date,//有效期至
                     item_name = e.item_name,
                 }).ToList();
            return data;
        }

        /// <summary>
        /// Fills dt with the sheet's detail rows for export. It returns false with a message in
        /// error when sheetNo is blank after trimming, or when no rows come back.
        /// </summary>
        public override bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            // Detail rows come from GetDetailBySheetNo, so only rows whose item exists in
            // t_bd_item_info are exported.
            List<t_pm_sheet_detail> list = this.GetDetailBySheetNo(sheetNo.Trim());
            if (list.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            // Merge adds the list's columns and rows into the caller's table. It does not replace
            // anything the table already holds.
            dt.Merge(list.ToDataTable());

            
            // Each SetOrdinal moves one column to a fixed position and shifts the others. Applying
            // them in ascending order gives item_no, item_name, large_qty, real_qty, valid_price,
            // sub_amt, tax and memo as the first columns, and any of those missing are skipped.
            dt.Columns["item_no"].SetOrdinal(0);
            if (dt.Columns.Contains("item_name")) dt.Columns["item_name"].SetOrdinal(1);
            if (dt.Columns.Contains("large_qty")) dt.Columns["large_qty"].SetOrdinal(2);
            if (dt.Columns.Contains("real_qty")) dt.Columns["real_qty"].SetOrdinal(3);
            if (dt.Columns.Contains("valid_price")) dt.Columns["valid_price"].SetOrdinal(4);
            if (dt.Columns.Contains("sub_amt")) dt.Columns["sub_amt"].SetOrdinal(5);
            if (dt.Columns.Contains("tax")) dt.Columns["tax"].SetOrdinal(6);
            if (dt.Columns.Contains("memo")) dt.Columns["memo"].SetOrdinal(7);

            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }  
            return true;
        }

        /// <summary>
        /// Prefixes "退货向导" to the file name built by the base class.
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "退货向导" + fileName;
            return fileName;
        }
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "退货向导" + fileName;
            return fileName;
        }

        /// <summary>
        /// Builds the grid footer, which is a single row with item_no set to "合计" holding the
        /// column sums. Null values count as 0, so lines with real_qty 3 and null sum to 3.
        /// </summary>
        public override List<ReturnGuideDetailDTO> GetFooterDTO(List<ReturnGuideDetailDTO> details)
        {
            List<ReturnGuideDetailDTO> dtoList = new List<ReturnGuideDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal sum_large_qty = 0;
                decimal sum_real_qty = 0;
                decimal sum_send_qty = 0;
                decimal sum_sub_amt = 0;
                decimal sum_sale_total = 0;
                decimal sum_tax_amt = 0;
                decimal sum_not_tax_amt = 0;

                foreach (ReturnGuideDetailDTO d in details)
                {
                    sum_large_qty += d.large_qty ?? 0;//大单位数量  
                    sum_real_qty += d.real_qty ?? 0;//数量
                    sum_send_qty += d.send_qty ?? 0;//赠品数量
                    sum_sub_amt += d.sub_amt ?? 0;//小计金额
                    sum_sale_total += d.sale_total ?? 0;
                    sum_tax_amt += d.tax_amt ?? 0;
                    sum_not_tax_amt += d.not_tax_amt ?? 0;

                }

                ReturnGuideDetailDTO subTotal = new ReturnGuideDetailDTO();
                subTotal.item_no = "合计";
                subTotal.large_qty = sum_large_qty;
                subTotal.real_qty = sum_real_qty;
                subTotal.send_qty = sum_send_qty;
                subTotal.sub_amt = sum_sub_amt;
                subTotal.sale_total = sum_sale_total;
                subTotal.tax_amt = sum_tax_amt;
                subTotal.not_tax_amt = sum_not_tax_amt;
                dtoList.Add(subTotal);
            }

            // A null or empty list still gets a footer row, but that row has only the "合计" label
            // and no totals.
            if (dtoList.Count == 0)
            {
                ReturnGuideDetailDTO subTotal = new ReturnGuideDetailDTO();
                subTotal.item_no = "合计";
                dtoList.Add(subTotal);
            }

            return dtoList;
        }

        #region 商品列表入口重写
        /// <summary>
        /// Item entry, barcode scanning, item selection and data import all delegate to
        /// CreateBaseWhereExpr. Changing the base filter therefore changes all four lookups
        /// together.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Fills the price fields of a single picked item. It does nothing when the item, its
        /// item_no or the operator id is missing.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId,
            string curBranchNo)
        {
            if (item == null || string.IsNullOrEmpty(item.item_no) || string.IsNullOrEmpty(curOperId)) return;

            var items = new List<string> { item.item_no };
            // A missing "supplyNo" key means an empty supplier number is passed to the price
            // lookups.
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            List<PriceDTO> priceLst = new List<PriceDTO>();
            List<PriceDTO> salePriceLst = new List<PriceDTO>();
            List<PriceDTO> costPriceList = new List<PriceDTO>();
            List<PriceDTON> pfPriceLst = new List<PriceDTON>();
            priceLst = GetValidPrice(stockNo, supplyNo, items);

            // If the pf price lookup throws, the exception is swallowed and pfPriceLst stays
            // empty. The purchase price from GetValidPrice then remains the item's price.
            try
            {
                pfPriceLst = GetValidPriceAfterPF(stockNo, supplyNo, items);
            }
            catch (Exception)//处理pf价格出错
            {
               
            }
            // Sale prices are looked up with price type "2". The same code is used for sale prices
            // elsewhere in this class.
            salePriceLst = getItemPriceBase(items, stockNo, "2");
            costPriceList = GetAvgCost(items, stockNo);

            // The order of these assignments matters. item.price is first set from the valid
            // purchase price and then overwritten by the pf price only when the pf lookup returned
            // a value for this item.
            if (priceLst != null && priceLst.Count > 0)
                item.price = priceLst.First(s => s.item_no == item.item_no).price;

            if (pfPriceLst != null && pfPriceLst.Count > 0)
            {
                var tmp = pfPriceLst.First(s => s.item_no == item.item_no).price;
                if (tmp.HasValue) item.price = tmp;
            }

            if (salePriceLst != null && salePriceLst.Count > 0)
                item.sale_price = salePriceLst.First(s => s.item_no == item.item_no).price;

            // The average cost goes into avg_cost. The list overload below writes the same value
            // to cost_price instead.
            if (costPriceList != null && costPriceList.Count > 0)
                item.avg_cost = costPriceList.First(s => s.item_no == item.item_no).price;
        }

        /// <summary>
        /// 根据条件，构建表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<EVMETOR.ESHOP5.Application.Core.InnerItemInfo, bool>>> CreateScanWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 根据条件，构建表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<EVMETOR.ESHOP5.Application.Core.InnerItemInfo, bool>>> CreateSelectItemWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Fills prices for a batch of detail DTOs with one lookup per price kind for all their
        /// item numbers. It does nothing for a null or empty list or a missing operator id.
        /// </summary>
        public override void CompletePriceInfo(List<ReturnGuideDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId)) return;
            var priItems = items.Select(p => p.item_no).ToList();

            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var priceLst = new List<PriceDTO>();
            List<PriceDTO> salePriceLst = new List<PriceDTO>();
            List<PriceDTO> costPriceList = new List<PriceDTO>();
            List<PriceDTON> pfPriceLst = new List<PriceDTON>();
            priceLst = GetValidPrice(stockNo, supplyNo, priItems);

            try
            {
                pfPriceLst = GetValidPriceAfterPF(stockNo, supplyNo, priItems);
            }
            catch (Exception)//处理pf价格出错
            {

            }
            salePriceLst = getItemPriceBase(priItems, stockNo, "2");
            costPriceList = GetAvgCost(priItems, stockNo);

            // Each row is matched to its entry in each price list by item_no. Unlike the
            // single-item overload, the pf price goes into pf_price and leaves price as the valid
            // purchase price.
            items.ForEach(p =>
            {
                if (priceLst != null && priceLst.Count > 0)
                    p.price = priceLst.First(s => s.item_no == p.item_no).price;

                if (salePriceLst != null && salePriceLst.Count > 0)
                    p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;

                if (costPriceList != null && costPriceList.Count > 0)
                    p.cost_price = costPriceList.First(s => s.item_no == p.item_no).price;

                if (pfPriceLst != null && pfPriceLst.Count > 0)
                {
                    var tmp = pfPriceLst.First(s => s.item_no == p.item_no).price;
                    if (tmp.HasValue) p.pf_price = tmp;
                }
            });
        }

        #endregion

        #region 实现导入订单数据接口

        /// <summary>
        /// The import filter uses the same base expression as the item lookups above.
        /// </summary>
        protected override List<Expression<Func<EVMETOR.ESHOP5.Application.Core.InnerItemInfo, bool>>> CreateImportDataWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        #endregion

        #region 一些特殊验证控制

        /// <summary>
        /// Batch input of details is accepted here without any extra check.
        /// </summary>
        public override bool ValidateBeforeBatchInputDetails(Dictionary<string, object> param, string operId, string branchNo, ref string msg)
        {
            return true;
        }

        #endregion

        #region 私有方法

        

        #endregion

        #region 从入库单导入


        #endregion

        #region properity







        /// <summary>
        /// 小票打印
        /// </summary>
        public string PosPrintLeftPad
        {
            get { return _poSetSrv.PosPrintLeftPad(); }
        }

        /// <summary>
        /// 根据退货依据的单据退货
        /// </summary>
        public bool ReturnBySheet
        {
            get { return _poSetSrv.ReturnBySheet(); }
        }

        /// <summary>
        /// 退货单是否自动计算折扣价
        /// </summary>
        public bool AutoCalcPrice
        {
            // Every read goes through _poSetSrv with no local copy. The save hooks read it once
            // per detail row, so a setting changed during a save can apply to some rows and not
            // others.
            get { return _poSetSrv.AutoCalcPrice(); }
        }

        /// <summary>
        /// 依据的原单据只能被一张退货单退一次
        /// </summary>
        public bool ReturnBySheetOnlyOne
        {
            get { return _poSetSrv.ReturnBySheetOnlyOne(); }
        }

        /// <summary>
        /// 退货调价是否提示
        /// </summary>
        public bool PromptReturnPriceLowerCost
        {
            get { return _poSetSrv.PromptReturnPriceLowerCost(); }
        }

        /// <summary>
        /// 忽略批号
        /// </summary>
        public bool IgnoreItemBatch
        {
            get { return _poSetSrv.IgnoreItemBatch(); }
        }

        #endregion

        #region 重载父类商品实现方法

        /// <summary>
        /// Returns the number of usable items and puts them in validItems. On failure it returns 0
        /// with a message in msg. Only when exactly one candidate is found does it check status,
        /// stock/bundle flags and sale_flag one by one, reporting the first rule that fails.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            var pos = items ?? new List<InnerItemInfo>();
            if (pos.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或者无效！", itemNo);
                return 0;
            }
            //由于查询条件是区域或者门店下存在该商品
            if (pos.Count == 1)
            {
                var p = pos.First();
                if (p.status != "1") //商品已停用
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                if (p.item_stock != "1" && p.combine_sta != "1") //禁止采购非管理库存且非生产捆绑商品
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", itemNo);
                    return 0;
                }
                if (p.sale_flag == "2") //已经淘汰
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            // With several candidates the status flag is not checked. Only obsolete items
            // (sale_flag "2") and items that neither track stock nor are bundles are dropped. For
            // example, three items where one has sale_flag "2" and one has item_stock and
            // combine_sta both not "1" leave 1 valid item.
            validItems = pos.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();//过滤不可用商品
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        /// <summary>
        /// Applies the same filter as the multi-item branch of ValidateItems. A null items list
        /// throws ArgumentNullException from Where.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            List<InnerItemInfo> validItems =
                items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();//过滤不可用商品
            return validItems;
        }

        /// <summary>
        /// Checks the rules in a fixed order: status must be "1", then stock tracking or bundle
        /// status is required, then the item must not be obsolete. The first failure sets msg and
        /// returns false.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1") //商品已停用
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1") //禁止采购非管理库存且非生产捆绑商品
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "2") //已经淘汰
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        #endregion

        #region 暴露接口，以便外部调用（手动调用）

        /// <summary>
        /// 获取有效的采购价格
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<PriceDTO> GetValidPurchasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The "supplyNo" key must be present, or the dictionary indexer throws
            // KeyNotFoundException. A non-string value throws InvalidCastException.
            string supplyNo = (string)queryParams["supplyNo"];
            var priceInfo = base.GetValidPrice(branchNo, supplyNo, itemNos);
            return priceInfo;
        }

        /// <summary>
        /// 获取配送协议价
        /// </summary>
        /// <param name="toBranchNo"></param>
        /// <param name="fromBranchNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Requires the "loginBranchNo" key, which is cast to string. The base overload takes
            // the item list first, then the to, from and login branches.
            string curBranchNo = (string)queryParams["loginBranchNo"];
            var priceInfo = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, curBranchNo);
            return priceInfo;
        }

        /// <summary>
        /// 获取销售价
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<PriceDTO> GetSalePrice(string branchNo, List<string> itemNos)
        {
            // Sale prices for the given branch, using the same price type "2" as
            // CompletePriceInfo.
            var pirceInfo = getItemPriceBase(itemNos, branchNo, "2");
            return pirceInfo;
        }


        #endregion

        #region 编辑框下拉联想相关支持重载
        /// <summary>
        /// Fills price and sale_price on a dropdown suggestion. The purchase price uses the
        /// "branchNo" and "supplyNo" query values, and the sale price uses loginBranchNo. In each
        /// case the first returned entry is taken, and an empty result leaves the field unchanged.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo
            , Dictionary<string, object> queryParams)
        {
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            string supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var items = new List<string> { obj.item_no };
            var priceInfo = GetValidPrice(branchNo, supplyNo, items);
            var priceInfoForSale = getItemPriceBase(items, loginBranchNo, "2");
            if (priceInfo.Any()) obj.price = priceInfo.First().price;
            if (priceInfoForSale.Any()) obj.sale_price = priceInfoForSale.First().price;
        }

        /// <summary>
        /// Stock quantity is read for the "branchNo" query value. When that key is missing, an
        /// empty branch number is used.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo
            , Dictionary<string, object> queryParams)
        {
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        #endregion

        #region 单据打印
        #endregion        

        #region 排序
        #endregion

        #region 列表加载

        /// <summary>
        /// Returns one page of a sheet's detail DTOs. It throws for an empty sheetNo, a negative
        /// pageIndex or a pageSize of 0 or less. total is filled by GetInnerDetails.
        /// </summary>
        public List<ReturnGuideDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");

            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            var dtoList = new List<ReturnGuideDetailDTO>();
            // Paging and the initial sort happen in GetInnerDetails. The rows are then converted
            // to DTOs for branchNo.
            var queryable = this.GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            var result = GetDetailDTO(queryable, branchNo);
            if (result != null && result.Any())
            {
                dtoList.AddRange(result);
            }
            // OrderByDetailDTOList returns a function selected by sort, which is then applied with
            // asc. This reorders the loaded page in memory.
            dtoList = OrderByDetailDTOList(dtoList).Invoke(sort)(asc);
            return dtoList;
        }


        /// <summary>
        /// 获取在制单天数内的单据
        /// </summary>
        /// <returns></returns>
        public string GetSheetDay()
        {
            // Returns the raw value of system variable "in_sheet_day" as a string. Any parsing is
            // left to the caller.
            string sheetDayStr = base.sysSetSrv.GetSystemValByVarId("in_sheet_day");
            return sheetDayStr;
        }

        #endregion

        #region 选定商品

        /// <summary>
        /// 得到选定商品的列表
        /// </summary>
        /// <param name="type">cls:类别  brand:品牌 supply:供应商</param>
        /// <param name="id">品牌no或者类别id</param>
        /// <param name="stockNo">门店编号</param>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId">登录人工号</param>
        /// <param name="currentBranchNo">登录人归属机构</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="total">总的记录数</param>
        /// <returns></returns>
        public override List<ROItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            #region 构建Query
            List<ROItemDTO> itemDtoList = new List<ROItemDTO>();
            total = 0;
            string sql = string.Empty;
            // type picks the SQL builder: "cls" for category, "brand" for brand, "supply" for
            // supplier. Any other value leaves sql empty.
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

            // Unless isItemExactMatch is true, the item number is wrapped in % wildcards, so "123"
            // becomes "%123%". An empty search becomes "%%".
            var itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            var isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;
           
            if (!isItemExactMatch)
                itemNo = "%" + itemNo + "%";
           
            List<ROItemDTO> tempCache = null;
            // The cache key combines the wrapped item text, id and type, for example
            // "%123%_05_cls_ItemListCache". Exact and wildcard searches therefore use different
            // entries.
            if (_cache.Get(itemNo + "_" + id + "_" + type + "_ItemListCache") != null)//如果有缓存  添加缓存的目的在于不用每次请求重新排序
                tempCache = _cache.Get(itemNo + "_" + id + "_" + type + "_ItemListCache") as List<ROItemDTO>;
            List<ROItemDTO> tmpItems;
            if (tempCache == null)
            {
                #region 取列表
                var sortItemNo = "item_no";
                string order = "";
                if (dicQueryParams.ContainsKey("sort"))
                {
                    sortItemNo = dicQueryParams["sort"] == null ? "item_no" : Convert.ToString(dicQueryParams["sort"]);
                    // order is read through a dynamic ToObject<string>() call, so the value stored
                    // under "order" must support that method.
                    order = dicQueryParams["order"] == null ? "" : ((dynamic)dicQueryParams["order"]).ToObject<string>();
                }
                // Both query parameters are bound here. The SQL from the chosen builder refers to
                // them as @branchno and @itemno.
                var param = new List<SqlParameter>(){
                
                    new SqlParameter("@branchno",stockNo),
                    new SqlParameter("@itemno",itemNo)
                        
                    };
                tmpItems = Repository.Database.SqlQuery<ROItemDTO>(sql, param.ToArray()).ToList();//打开查询，到缓存查询，没有的话 从数据库查询          
                #endregion
            }
            else
            {
                // A cached list is used only once. The entry is removed before use, and this
                // method does not put the list back, so the next identical request queries the
                // database.
                _cache.Remove(itemNo + "_" + id + "_" + type + "_ItemListCache");//移除缓存
                tmpItems = tempCache;
            }

            // Sorting runs on both the cached and the database path.
            tmpItems = SortList(tmpItems, dicQueryParams);//排序之后
           
            // Rows with combine_sta "8" are dropped after sorting.
            tmpItems = tmpItems.FindAll(x => x.combine_sta != "8");//过滤商品捆绑状态是否为生产
            tmpItems = Convert2ItemDTO_New(tmpItems);
           
            if (tmpItems != null && tmpItems.Count > 0)
            {
                // total is the count of the full filtered list, and the whole list is returned in
                // itemDtoList.
                total = tmpItems.Count;
                itemDtoList.AddRange(tmpItems);
            }
            #endregion

            return itemDtoList;
        }

        /// <summary>
        /// Copies each item into a new ROItemDTO. Purchase fields are moved to their display names:
        /// purchase_spec becomes spec, purchase_tax becomes tax and avg_cost becomes cost_price.
        /// Fields not listed are left at their defaults.
        /// </summary>
        private List<ROItemDTO> Convert2ItemDTO_New(List<ROItemDTO> items)
        {
            var result = items.Select(item => new ROItemDTO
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
                item_brandname = item.item_brandname,
                item_clsname = item.item_clsname,
                unit_no = item.unit_no,
                valid_days = item.valid_days,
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
                price = item.price,//进价
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio,
                main_supcust = item.main_supcust,
                sup_name = item.sup_name,
                box_conn_qty = item.box_conn_qty,
                build_date = item.build_date,
            });
            return result.ToList();
        }

        #endregion

        #region 选择商品私有方法

        #endregion

        #region 导入条码支持
        /// <summary>
        /// Builds the fixed parameters for barcode import from the query dictionary. When a key is
        /// missing, these defaults are used: empty branchNo, tradeType "0" and branchHeader "0000".
        /// </summary>
        protected override List<SqlParameter> GetImportParams(Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            var branchNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            var tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            // bool.Parse accepts only "true" or "false", ignoring case and surrounding spaces. Any
            // other value throws FormatException.
            var isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            var branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            var isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;//门店还是配送中心登陆
            var currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";
            var param = new List<SqlParameter>()
            {
                new SqlParameter("@p_tradeType", SqlDbType.VarChar, 1) { Value = tradeType },
                new SqlParameter("@p_currentBranchNo", SqlDbType.VarChar, 8) { Value = currentBranchNo },
                new SqlParameter("@p_branchHeader", SqlDbType.VarChar, 4) { Value = branchHeader },
                new SqlParameter("@p_branch_no", SqlDbType.VarChar, 8) { Value = branchNo },
                new SqlParameter("@p_date", SqlDbType.VarChar, 10) { Value = DateTime.Today.ToString("yyyy-MM-dd") },
                new SqlParameter("@p_oper_id", SqlDbType.VarChar, 4) { Value = currentOperId }
            };
            return param;
        }



        #endregion
    }
}
