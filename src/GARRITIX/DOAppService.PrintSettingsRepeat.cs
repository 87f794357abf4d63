/*
 * Builds the text sent to a Bluetooth printer for a transfer-out sheet, and exposes the transfer
 * settings read through _doSetSrv. It also filters and validates items before redistribution
 * checks, and maps detail column names to sort keys. The print method reads two system settings
 * through _sysSetSrv and the customer table through Repository. It assembles header, item lines,
 * total and signature blocks as bytes from BluetoothPrintHelper. Every settings property calls
 * _doSetSrv on each read.
 */
using EntityFramework.Extensions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Model;
using EVMETOR.ESHOP5.Domain.PUB.Contract;
using EVMETOR.ESHOP5.Domain.PUB.Model;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.Pay.Beans.Back;
using Evmetor.Payments;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using Utility;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService : BaseBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Collects each printed part as bytes from the helper in print order, then decodes the
        /// whole byte list as UTF-8 and returns it as one string. The order of the AddRange calls
        /// is the order lines appear on the slip.
        /// </summary>
        public override string CreateBluetoothPrintContent(DOMasterDTO master, List<DODetailDTO> details)
        {
            var totalbytes = new List<byte>();
            BluetoothPrintHelper bluetoothPrintHelper = new BluetoothPrintHelper();

            totalbytes.AddRange(bluetoothPrintHelper.GetText("直调出库单\n"));
            //显示表头            
            StringBuilder strheader = new StringBuilder();
            strheader.Append(bluetoothPrintHelper.DashLine);
            strheader.Append("No:" + master.sheet_no + "\n");
            strheader.Append("调出:" + master.branch_name.Trim() + "\n");
            strheader.Append("调入:" + master.d_branch_name.Trim() + "\n");
            // A null work_date prints an empty value after the label rather than failing.
            strheader.Append("审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "\n");
            strheader.Append("审核人:" + master.confirm_manName + "\n");
            strheader.Append("制单人:" + master.oper_name + "\n");

            //打印公司名称
            var isPrintCorName = _sysSetSrv.GetSystemValByVarId("pos_print_cor_name", "0", true) == "1";
            // Only the exact value "1" turns the company name on; the default passed in is "0", so
            // the line is off unless the setting is stored as "1".
            if (isPrintCorName)
            {
                // Loads every t_sys_customer row into memory and uses the first row's name. An
                // empty table prints the label with a blank name.
                var custList = Repository.t_sys_customer.ToList();
                var corName = custList.Count > 0 ? custList[0].name : "";
                strheader.Append("公司名称:" + corName + "\n");
            }

            strheader.Append(bluetoothPrintHelper.DashLine);

            totalbytes.AddRange(bluetoothPrintHelper.GetText(strheader.ToString()));

            //显示表头      
            decimal totalqty = 0m;
            // Read once and reused in the loop, so the column header and every item line use the
            // same code field: item_subno when the value is "1", otherwise item_no.
            var subno = _sysSetSrv.GetSystemValByVarId("pos_print_item_subno", "0", true);
            if (subno == "1")
            {
                totalbytes.AddRange(bluetoothPrintHelper.GetTwoColumn("自编码/品名", "数量\n"));
            }
            else
            {
                totalbytes.AddRange(bluetoothPrintHelper.GetTwoColumn("货号/品名", "数量\n"));
            }
            foreach (DODetailDTO p in details)
            {
                if (subno == "1")
                {
                    totalbytes.AddRange(bluetoothPrintHelper.GetText(p.item_subno.Trim() + "/" + p.item_name + "\n"));
                }
                else
                {
                    totalbytes.AddRange(bluetoothPrintHelper.GetText(p.item_no.Trim() + "/" + p.item_name + "\n"));
                }
                // Quantity sits alone in the right column with two decimals, e.g. real_qty 3.456
                // prints as "3.46".
                totalbytes.AddRange(bluetoothPrintHelper.GetTwoColumn("", Convert.ToDecimal(p.real_qty).ToString("0.00") + "\n"));
                // The total adds each quantity after rounding to two places, so it follows the
                // printed lines. For example, 1.004 and 1.004 add to 2.00, not 2.008.
                totalqty += Math.Round(Convert.ToDecimal(p.real_qty), 2);
            }
            totalbytes.AddRange(bluetoothPrintHelper.GetText(bluetoothPrintHelper.DashLine));

            // totalqty prints with decimal's default formatting, so its scale comes from the
            // rounded values, e.g. "2.00" in the example above.
            totalbytes.AddRange(bluetoothPrintHelper.GetTwoColumn("合计:", totalqty + "\n"));

            totalbytes.AddRange(bluetoothPrintHelper.GetText("备注:" + master.memo + "\n"));
            // The trailing blank lines leave paper for a handwritten signature, and the same
            // applies to the receiver line below.
            totalbytes.AddRange(bluetoothPrintHelper.GetText("取货人签名:\n\n\n\n"));
            totalbytes.AddRange(bluetoothPrintHelper.GetText("收货人签名:\n\n\n\n"));

            // The byte list is decoded as UTF-8, so the helper's output is expected to be UTF-8
            // for the Chinese labels to survive.
            var txt = System.Text.Encoding.UTF8.GetString(totalbytes.ToArray());
            return txt;
        }

        #region 参数引用
        /// <summary>
        /// 允许跨地区直调
        /// </summary>
        public bool TransApprArea
        {
            // Each of these getters forwards to _doSetSrv on every read with no caching here, so a
            // changed setting is seen on the next access.
            get
            {
                return _doSetSrv.TransApprArea();
            }
        }
        /// <summary>
        /// 允许跨商品部直调
        /// </summary>
        public bool TransApprHQ
        {
            get
            {
                return _doSetSrv.TransApprHQ();
            }
        }
        /// <summary>
        /// 允许跨直调
        /// </summary>
        public bool GarritixInOut
        {
            get
            {
                return _doSetSrv.GarritixInOut();
            }
        }
        /// <summary>
        /// 允许快速入库
        /// </summary>
        public bool GarritixFastIn
        {
            get
            {
                return _doSetSrv.GarritixFastIn();
            }
        }
        /// <summary>
        /// 是否允许出自价格为0的单子（0-不限制、1-仅提示、2-不允许出库）
        /// </summary>
        public string NoPriceWarning
        {
            get
            {
                return _doSetSrv.NoPriceWarning();
            }
        }
        /// <summary>
        /// 是否在出库时按进价重算成本
        /// </summary>
        public bool AutoCalcPrice
        {
            get
            {
                return _doSetSrv.AutoCalcPrice();
            }
        }
        /// <summary>
        /// 是否在出库时忽略按进货批号先进先出（品种多时不建议开通）
        /// </summary>
        public bool IgnoreItemBatch
        {
            get
            {
                return _doSetSrv.IgnoreItemBatch();
            }
        }
        /// <summary>
        /// 是否审批一张单一次
        /// </summary>
        public bool DySheetOne
        {
            get
            {
                return _doSetSrv.DySheetOne();
            }
        }
        /// <summary>
        /// 以警告形式拦截错发批发数量的单据
        /// </summary>
        public bool DoAlertDy
        {
            get
            {
                return _doSetSrv.DoAlertDy();
            }
        }
        /// <summary>
        /// 分部/总部间直调是否允许跨地区发生业务
        /// </summary>
        public bool AreaGarritixInOut
        {
            get
            {
                return _doSetSrv.AreaGarritixInOut();
            }
        }
        /// <summary>
        /// 直调订货单时盘点商品与开单分店的关系
        /// </summary>
        public bool NeedGoodOpenBranch
        {
            get
            {
                return _doSetSrv.NeedGoodOpenBranch();
            }
        }
        /// <summary>
        /// 直调订货单时分店只允许审批一次
        /// </summary>
        public bool ApSheetOnce
        {
            get
            {
                return _doSetSrv.ApSheetOnce();
            }
        }
        /// <summary>
        /// 直调单价参照入库方式
        /// </summary>
        public bool DOReferPrice
        {
            get
            {
                return _doSetSrv.DOReferPrice();
            }
        }
        /// <summary>
        /// Forwards to _doSetSrv and returns its string unchanged.
        /// </summary>
        public string ShowNotPrintStyle
        {
            get
            {
                return _doSetSrv.ShowNotPrintStyle();
            }
        }
        /// <summary>
        /// 出库前置库存为0提示
        /// </summary>
        public string PromptPreStockZero
        {
            get
            {
                return _doSetSrv.PromptPreStockZero();
            }
        }
        /// <summary>
        /// 出库价格大于原价即报警
        /// </summary>
        public string DoPriceCompare
        {
            get
            {
                return _doSetSrv.DoPriceCompare();
            }
        }
        /// <summary>
        /// Forwards to _doSetSrv and returns its flag unchanged.
        /// </summary>
        public bool ColdChainFunc
        {
            get
            {
                return _doSetSrv.ColdChainFunc();
            }
        }

        #endregion 参数引用

        #region 检查重配具体方法
        /// <summary>
        /// Returns a new list and leaves the input list untouched. Items with combine_sta "P" are
        /// dropped here unless item_stock is "1", although CheckItemIsValid accepts "P".
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Only items that manage stock or are bundled and whose sale_flag is not "2" are kept.
            var newitems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return newitems;
        }
        /// <summary>
        /// Tests run in a fixed order, and the first failure sets msg and returns false. msg is
        /// left as passed in when the item passes. For example, status "1", item_stock "0",
        /// combine_sta "P" and sale_flag "2" passes the first two tests and fails with the
        /// obsolete-item message.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            if (!(item.item_stock == "1" || item.combine_sta == "1" || item.combine_sta == "P"))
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
        #endregion 检查重配函数

        #region 限额单自定义列表重写方法

        /// <summary>
        /// Starts from the base class selector for the key and replaces it only for the
        /// detail-specific columns listed below. Any other key keeps whatever the base returned.
        /// </summary>
        protected override Func<DODetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            var orderByFunc = base.CreateDetailDTOOrderBy(order);
            // Matching is exact and case-sensitive, so "Sale_Price" falls through to the base
            // selector.
            switch (order)
            {
                case "item_clsno":
                    // Each selector returns object, so numeric and date fields are boxed. Sorting
                    // then compares those boxed values.
                    orderByFunc = e => e.item_clsno;
                    break;

                case "item_clsname":
                    orderByFunc = e => e.item_clsname;
                    break;

                case "item_brandname":
                    orderByFunc = e => e.item_brandname;
                    break;

                case "sale_price":
                    orderByFunc = e => e.sale_price;
                    break;

                case "sale_total":
                    orderByFunc = e => e.sale_total;
                    break;

                case "large_qty":
                    orderByFunc = e => e.large_qty;
                    break;

                case "avg_rate":
                    orderByFunc = e => e.avg_rate;
                    break;

                case "stock_type":
                    orderByFunc = e => e.stock_type;
                    break;

                case "item_barcode":
                    orderByFunc = e => e.item_barcode;
                    break;

                case "produce_date":
                    orderByFunc = e => e.produce_date;
                    break;

                case "valid_date":
                    orderByFunc = e => e.valid_date;
                    break;

                case "valid_days":
                    orderByFunc = e => e.valid_days;
                    break;

                case "place_no":
                    orderByFunc = e => e.place_no;
                    break;

                case "place_name":
                    orderByFunc = e => e.place_name;
                    break;

                case "my_stock":
                    orderByFunc = e => e.my_stock;
                    break;

                case "other_stock":
                    orderByFunc = e => e.other_stock;
                    break;

                case "product_area":
                    orderByFunc = e => e.product_area;
                    break;

                case "vip_price":
                    orderByFunc = e => e.vip_price;
                    break;
            }
            return orderByFunc;
        }

        #endregion 限额单自定义列表重写方法
    }
}
