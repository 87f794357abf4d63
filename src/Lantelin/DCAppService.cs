/*
 * Stock-check sheet application service built on the generic sheet base class. Its overrides build
 * master and detail entities from DTOs, total the sheet amount before a new save, and write
 * generated or changed fields back into the DTOs returned after create, update and approve. File
 * import reads a spreadsheet or text file into a DataTable and fetches candidate items with one
 * raw SQL batch. It then matches each distinct first-column code by item number, sub-number,
 * supplier code, item_rem or barcode, and sums second-column quantities onto one detail row per
 * item. Other members validate items, compute footer totals, mask prices by operator rights and
 * render POS or Bluetooth print content.
 */
using System.Web.UI;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Transactions;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// DC应用服务实现
    /// </summary>
    public partial class DCAppService : BaseSheetAppService<DCMasterDTO, DCDetailDTO, DCOrderDTO, t_im_check_master, t_im_check_detail>
    {
        /// <summary>
        /// 盘点设置领域服务契约
        /// </summary>
        private Domain.Lantelin.Contract.IDCSetting _crSetSrv;

        /// <summary>
        /// 单号规则生成领域服务
        /// </summary>
        private Domain.Common.Contract.ISheetNoService _sheetNoSrv;

        /// <summary>
        /// 价格规则服务
        /// </summary>
        private Domain.Common.Contract.IPriceService _priceSrv;

        /// <summary>
        /// 操作权限领域服务契约
        /// </summary>
        private Domain.Admin.Contract.IOperGrantService _grantSrv;

        /// <summary>
        /// 门店基础数据领域服务
        /// </summary>
        private Domain.Bas.Contract.IBranchService _branchSrv;

        /// <summary>
        /// 构造方法
        /// </summary>
        public DCAppService()
            : base(new Domain.Lantelin.Implement.DCValidator())
        {
            //初始化盘点设置领域服务
            _crSetSrv = new Domain.Lantelin.Implement.DCSetting();
            //初始化单号规则生成领域服务
            _sheetNoSrv = new Domain.Common.Implement.SheetNoService();
            //初始化价格策略服务
            _priceSrv = new Domain.Common.Implement.PriceService();
            //初始化操作权限领域服务
            _grantSrv = new Domain.Admin.Implement.OperGrantService();
            //初始化门店基础数据领域服务
            _branchSrv = new Domain.Bas.Implement.BranchService();
        }

        #region 基类未提供的属性

        /// <summary>
        /// 盘点单领域规则验证实例
        /// </summary>
        protected virtual Domain.Lantelin.Contract.IDCValidator Validator
        {
            // Casts the base's SheetValidator to the stock-check validator contract. The
            // constructor passes a DCValidator to the base, so the cast holds for instances made
            // through it; if the base held another validator type, an InvalidCastException would
            // follow.
            get { return (Domain.Lantelin.Contract.IDCValidator)SheetValidator; }
        }

        #endregion

        #region 实现基类的方法

        /// <summary>
        /// Runs the base step first, then sets sheet_amt to the sum of real_qty × sale_price over
        /// all details, counting a null quantity or price as 0. Example: rows (3, 10.00) and (2,
        /// null) give 30.00. details must not be null, since the foreach throws on a null list.
        /// </summary>
        protected override void BeforeNewSave(t_im_check_master master, List<t_im_check_detail> details,
            string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            // Declared nullable only to match sheet_amt. It starts at 0 and every addend is
            // non-null, so the total is never null and an empty list yields 0.
            decimal? sum = 0;
            foreach (var item in details)
            {
                sum += (item.real_qty.GetValueOrDefault(0) * item.sale_price.GetValueOrDefault(0));
            }

            // Overwrites whatever sheet_amt the master carried, so after this step the amount
            // reflects the detail rows rather than any value built into the master.
            master.sheet_amt = sum;
        }

        /// <summary>
        /// 创建一个新的盘点单主单记录
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_im_check_master CreateNewMaster(DCMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO returns null before GetSheetNo is called, so no sheet number is requested
            // for it.
            if (dto == null)
                return null;

            // Builds the new master. The sheet number comes from the number service with the "DC"
            // prefix and the operating branch, not from the DTO. branch_flag takes the first four
            // characters of branchNo, so "000101" gives "0001", and a branchNo shorter than four
            // characters throws ArgumentOutOfRangeException. A null check_no becomes an empty
            // string, oper_range and trans_no are fixed values, and the sheet starts unapproved.
            t_im_check_master master = new t_im_check_master()
            {
                branch_no = dto.branch_no,
                memo = dto.memo,
                check_no = dto.check_no ?? "",
                voucher_no = dto.voucher_no,
                oper_range = "4",
                check_cls = dto.check_cls,
                oper_date = dto.oper_date,
                oper_id = operId,
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("DC", branchNo),//单号生成,
                branch_flag = branchNo.Substring(0, 4),
                approve_flag = Domain.Core.ApproveFlag.NotApproved,
                trans_no = "DC"
            };

            return master;
        }

        /// <summary>
        /// 创建一个指定单号的盘点单主单记录
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_im_check_master CreateUpdateMaster(DCMasterDTO dto, string operId, string branchNo)
        {
            // Builds the master used for an update. There is no null check on dto, so a null DTO
            // throws NullReferenceException. It keeps the DTO's sheet_no instead of generating one
            // and leaves oper_id, oper_date, trans_no and sheet_amt unset. branch_flag follows the
            // same four-character rule, and approve_flag is reset to not approved.
            t_im_check_master master = new t_im_check_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                check_no = dto.check_no ?? "",
                voucher_no = dto.voucher_no,
                oper_range = "4",
                check_cls = dto.check_cls,
                branch_flag = branchNo.Substring(0, 4),
                memo = dto.memo,
                time_stamp = dto.time_stamp,
                approve_flag = Domain.Core.ApproveFlag.NotApproved
            };

            return master;
        }

        /// <summary>
        /// 用新生成单据设置反显实体DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealNewReturnMasterDTO(DCMasterDTO mstDTO, t_im_check_master master, string operId,
            string operName, string branchNo, string branchName)
        {
            // Copies the values produced during the new save back to the caller: the generated
            // sheet number, the operator, the timestamp, the amount totalled in BeforeNewSave and
            // print_num.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 用修改后的单据设置返回实体DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealUpdateReturnMasterDTO(DCMasterDTO mstDTO, t_im_check_master master, string operId,
            string operName, string branchNo, string branchName)
        {
            // After an update only the modifier's name and the master's time_stamp are written
            // back. The sheet number and amount already held by the DTO stay as the caller sent
            // them.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 创建盘点单明细记录
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_im_check_detail CreateDetail(string sheetNo, DCDetailDTO dto)
        {
            // Maps one detail DTO onto an entity row for the given sheet number, which takes
            // precedence over any sheet number on the DTO. cost_price is stored as in_price and
            // stock_qty as the original stock. DTO-only values such as spec, large_qty, sale_total
            // and the balance fields are not carried onto the entity.
            t_im_check_detail detail = new t_im_check_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                memo = dto.memo,
                sale_price = dto.sale_price,
                real_qty = dto.real_qty,
                sheet_no = sheetNo,
                item_barcode = dto.item_barcode,
                in_price = dto.cost_price,//进货价
                stock_qty = dto.stock_qty//原始库存
            };
            return detail;
        }


        /// <summary>
        /// 审核时用审核时间和审核人反显
        /// </summary>
        protected override void DealApproveReturnMasterDTO(DCMasterDTO mstDTO, t_im_check_master master, string operId,
            string operName, string branchNo, string branchName)
        {
            // Fills the approval fields shown after approving. work_date is read back from the
            // master, confirm_man gets the operator id, confirm_manName gets the operator's
            // display name, and isApproved is set to true.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// 获取需要审核的单据主单属性表达式列表
        /// </summary>
        /// <returns>审核需要更改的属性</returns>
        protected override List<Expression<Func<t_im_check_master, object>>> GetMasterApproveProperties()
        {
            // Each entry is a property selector on t_im_check_master. approve_flag, confirm_man
            // and work_date are the three columns named. confirm_man and work_date are also the
            // ones read back into the DTO by DealApproveReturnMasterDTO.
            return new List<Expression<Func<t_im_check_master, object>>>()
            {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date
            };
        }

        /// <summary>
        /// 创建一个新的盘点单主单DTO用以返回
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        protected override DCMasterDTO GetMasterDTO(t_im_check_master master)
        {
            return new DCMasterDTO();
        }

        /// <summary>
        /// 更新参考性信息中的价格信息,参照INStoreItemService
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>
        public void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo,
                Dictionary<string, object> queryParams)
        {
        }

        /// <summary>
        /// 更新参考性信息中的库存信息，参照INStoreItemService
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>
        public void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo,
                Dictionary<string, object> queryParams)
        {
        }


        #endregion

        #region IDCAppService接口

        /// <summary>
        /// 查询方案价格
        /// </summary>
        /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            return null;
        }

        /// <summary>
        /// 根据商品列表计算合计信息
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<DCDetailDTO> GetFooterDTO(List<DCDetailDTO> details)
        {
            // Always returns exactly one footer row labelled "合计". Quantities, amounts and stock
            // are summed with nulls counted as 0. sale_total is rebuilt from real_qty × sale_price
            // per row instead of summing each row's sale_total. Example: rows (real 2, price 5,
            // stock 3) and (real 1, price null, stock null) give real_qty 3, sale_total 10 and
            // stock_qty 3.
            List<DCDetailDTO> footerDTOs = new List<DCDetailDTO>();
            // A null or empty list skips the sums. The block below then supplies a label-only
            // footer with every total left unset.
            if (details != null && details.Count > 0)
            {
                decimal total_large_qty = 0;
                decimal total_real_qty = 0;
                decimal total_sub_amt = 0;
                decimal total_tax_amt = 0;
                decimal total_sale_amt = 0;
                decimal total_stock_qty = 0;

                foreach (var detail in details)
                {
                    total_large_qty += detail.large_qty.GetValueOrDefault(0);
                    total_real_qty += detail.real_qty.GetValueOrDefault(0);
                    total_sale_amt += detail.real_qty.GetValueOrDefault(0) * detail.sale_price.GetValueOrDefault(0);
                    total_sub_amt += detail.sub_amt.GetValueOrDefault(0);
                    total_tax_amt += detail.tax_amt.GetValueOrDefault(0);
                    total_stock_qty += detail.stock_qty.GetValueOrDefault(0);
                }

                DCDetailDTO footerDTO = new DCDetailDTO();
                footerDTO.item_no = "合计";
                footerDTO.large_qty = total_large_qty;
                footerDTO.real_qty = total_real_qty;
                footerDTO.sale_total = total_sale_amt;
                footerDTO.sub_amt = total_sub_amt;
                footerDTO.tax_amt = total_tax_amt;
                footerDTO.stock_qty = total_stock_qty;
                footerDTOs.Add(footerDTO);
            }

            // Reached with a non-empty list only when nothing was summed, because the branch above
            // adds exactly one row otherwise.
            if (footerDTOs.Count == 0)
            {
                DCDetailDTO footerDTO = new DCDetailDTO();
                footerDTO.item_no = "合计";
                footerDTOs.Add(footerDTO);
            }
            return footerDTOs;
        }

        /// <summary>
        /// 去除明细项中的相同项
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            // Projects each item into DistinctInnerItemInfo, copying the listed fields and turning
            // a null sale_price into 0. A null items list throws ArgumentNullException from
            // Select. Fields not named here keep their defaults on the projected object.
            var itemInfoLst = items.Select(i => new DistinctInnerItemInfo()
            {
                 item_no =i.item_no, valid_days =i.valid_days, item_name =i.item_name, item_subno =i.item_subno, item_size =i.item_size, item_price =i.item_price, item_rem =i.item_rem, item_supcust =i.item_supcust, item_clsno =i.item_clsno, item_brand =i.item_brand, item_brandname =i.item_brandname, unit_no =i.unit_no, pro_code1 =i.pro_code1, pro_code2 =i.pro_code2, pro_code3 =i.pro_code3, pro_code4 =i.pro_code4, pro_code5 =i.pro_code5, pro_code6 =i.pro_code6, main_supcust =i.main_supcust, purchase_spec =i.purchase_spec, shipment_spec =i.shipment_spec, purchase_tax =i.purchase_tax, sale_tax =i.sale_tax, combine_sta =i.combine_sta, item_stock =i.item_stock, status =i.status, stock_type =i.stock_type, branch_no =i.branch_no, sale_flag =i.sale_flag, price =i.price, base_price =i.base_price, sale_price =i.sale_price ?? 0, vip_price =i.vip_price, scheme_price =i.scheme_price, vip_price2 =i.vip_price2, vip_price3 =i.vip_price3, vip_price4 =i.vip_price4, vip_price5 =i.vip_price5, base_price1 =i.base_price1, base_price2 =i.base_price2, base_price3 =i.base_price3, base_price4 =i.base_price4, base_price5 =i.base_price5, base_price6 =i.base_price6, base_price7 =i.base_price7, base_price8 =i.base_price8, product_area =i.product_area, stock_qty =i.stock_qty, avg_cost =i.avg_cost, cr_stock_qty =i.cr_stock_qty
            });

            // Which rows count as duplicates is decided by InnerItemInfoComparer.
            // Enumerable.Distinct keeps the first row of each equal group and preserves input
            // order, so earlier rows win.
            var distinctItems = itemInfoLst.Distinct(new Application.Core.InnerItemInfoComparer()).ToList();
            return distinctItems;
        }


        /// <summary>
        /// 单据回车查询商品sql条件集（参考POItemService.CreateOnItemEnterWhereExpr）
        /// </summary>
        /// <param name="dicQueryParams">搜索字段值字典</param>
        /// <returns>where条件表达式集</returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            //创建基本的where条件（不捆绑商品、包含联锁商品、包含集团商品）
            return CreateBaseWhereExpr(dicQueryParams, false);
        }


        /// <summary>
        /// 单据扫描录入输入商品sql条件集（参考POItemService.CreateScanWhereExpr）
        /// </summary>
        /// <param name="dicQueryParams">搜索字段值字典</param>
        /// <returns>where条件表达式集</returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            //去除必须管理库存的判定
            List<Expression<Func<InnerItemInfo, bool>>> lstExpr = CreateBaseWhereExpr(dicQueryParams, false);            
            // Returns the base conditions unchanged. With false as the second argument this list
            // is the same as the one built for on-enter lookup.
            return lstExpr;
        }

        /// <summary>
        /// 单据选择商品：界面选择，需要允许选中时库存为0的业务单商品（性能测试需求）
        /// </summary>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Passes false like the on-enter and scan builders. Among these where-builders only
            // CreateImportDataWhereExpr passes true.
            List<Expression<Func<InnerItemInfo, bool>>> lstExpr = CreateBaseWhereExpr(dicQueryParams, false);
            return lstExpr;
        }


        /// <summary>
        /// 硬盘导入窗体查询商品sql条件集（参考POItemService.CreateImportDataWhereExpr）
        /// </summary>
        /// <param name="dicQueryParams">搜索字段值字典</param>
        /// <returns>where条件表达式集</returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            //创建基本的where条件（不捆绑商品、包含联锁商品、包含集团商品）
            return CreateBaseWhereExpr(dicQueryParams, true);
        }


        /// <summary>
        /// 构建盘点单明细的数据结构
        /// </summary>
        /// <returns></returns>
        private DataTable GetNewDetailTable()
        {
            // Creates an empty table whose column names follow t_im_check_detail. Adding columns
            // by name alone gives each one a string data type, so values placed in it are held as
            // strings. The names match the columns listed in GetInsertSQL, though in a different
            // order.
            DataTable dt = new DataTable()
            {
                Columns = { "sheet_no", "item_no", "check_date", "in_price", "sale_price", "real_qty", "recheck_qty",
                "memo", "item_barcode", "row_id", "produce_date", "valid_date", "stock_qty" }
            };
            return dt;
        }

        /// <summary>
        /// 取得匹配到的第一个商品
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        protected InnerItemInfo GetFirstItem(string itemNo, List<InnerItemInfo> items, List<t_bd_item_barcode> lstBarcode = null)
        {
            // Looks for the code in three tiers and returns the first hit: item_no, then
            // item_subno, then barcode. Both sides are trimmed and compared case-sensitively, so "
            // A01 " matches item_no "A01" but "a01" does not. A null itemNo throws
            // NullReferenceException. An item_no match wins even if another row has the same value
            // as its sub-number.
            InnerItemInfo query = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            if (query != null)
                return query;

            query = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (query != null)
                return query;

            //所有商品都未找到，查询商品条码
            if (lstBarcode != null && lstBarcode.Count > 0)
            {
                Func<InnerItemInfo, bool> getByBarcode = null;
                // Collects every barcode row whose trimmed barcode equals the code. Each barcode
                // row needs non-null item_barcode and item_no, because both are trimmed. An item
                // is then returned if its item_no belongs to any collected row, so a barcode
                // shared by several items resolves to whichever appears first in items.
                var barcodes = lstBarcode.FindAll(r => r.item_barcode.Trim() == itemNo.Trim());
                if (barcodes != null && barcodes.Count > 0)
                {
                    getByBarcode = p => barcodes.Exists(r => r.item_no.Trim() == p.item_no.Trim());
                    query = items.FirstOrDefault(getByBarcode);
                    if (query != null)
                        return query;
                }
            }

            return null;
        }

        /// <summary>
        /// 取得匹配到的第一个盘点单商品
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        protected DCDetailDTO GetFirstItem2(string itemNo, List<DCDetailDTO> items, List<t_bd_item_barcode> lstBarcode, out int importFlag)
        {
            // Same lookup as GetFirstItem with two extra tiers. It reports which tier matched
            // through importFlag: 1 item_no, 2 item_subno, 3 item_supcust, 4 item_rem, 5 barcode,
            // and 0 with a null result when nothing matches. GetImportNo uses the flag to pick the
            // identifier it compares when summing quantity rows. Example: code "S-9" matching no
            // item number but one row's item_subno returns that row with flag 2.
            DCDetailDTO query = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            // Set before any return so the out parameter holds 0 on the not-found path.
            importFlag = 0;
            if (query != null)
            {
                importFlag = 1;
                return query;
            }

            query = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (query != null)
            {
                importFlag = 2;
                return query;
            }

            query = items.FirstOrDefault(p => p.item_supcust != null && p.item_supcust.Trim() == itemNo.Trim());
            if (query != null)
            {
                importFlag = 3;
                return query;
            }

            query = items.FirstOrDefault(p => p.item_rem != null && p.item_rem.Trim() == itemNo.Trim());
            if (query != null)
            {
                importFlag = 4;
                return query;
            }

            //所有商品都未找到，查询商品条码
            if (lstBarcode != null && lstBarcode.Count > 0)
            {
                Func<DCDetailDTO, bool> getByBarcode = null;
                var barcodes = lstBarcode.FindAll(r => r.item_barcode.Trim() == itemNo.Trim());
                if (barcodes != null && barcodes.Count > 0)
                {
                    getByBarcode = p => barcodes.Exists(r => r.item_no.Trim() == p.item_no.Trim());
                    query = items.FirstOrDefault(getByBarcode);
                    if (query != null)
                    {
                        importFlag = 5;
                        // On a barcode match the scanned code is written into the matched row's
                        // item_barcode. The row is the object held in the caller's list, so the
                        // change persists there, and GetImportNo reads it back as the barcode to
                        // sum quantities by.
                        query.item_barcode = itemNo;
                        return query;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 生成用于批量插入的SQL语句
        /// </summary>
        /// <returns></returns>
        private string GetInsertSQL(int index)
        {
            // Each parameter name carries the index suffix so several INSERT statements can share
            // one command without name clashes. Index 3 yields @sheet_no_3, @item_no_3 and so on,
            // and the caller has to add SqlParameters with exactly those names.
            var sql = string.Format(@"INSERT t_im_check_detail (sheet_no, item_no, check_date, in_price, sale_price, real_qty, stock_qty, memo, item_barcode, row_id, produce_date, valid_date, recheck_qty)
VALUES(@sheet_no_{0}, @item_no_{0}, @check_date_{0}, @in_price_{0}, @sale_price_{0}, @real_qty_{0}, @stock_qty_{0}, @memo_{0}, @item_barcode_{0}, @row_id_{0},
@produce_date_{0}, @valid_date_{0}, @recheck_qty_{0} )", index.ToString());
            return sql;
        }

        /// <summary>
        /// 用于构建包含判定的表达式树的创建扩展方法
        /// </summary>
        /// <typeparam name="TElement"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="valueSelector"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static Expression<Func<TElement, bool>> BuildContainsExpression<TElement, TValue>(Expression<Func<TElement, TValue>> valueSelector, string propertyName, IEnumerable<TValue> values)
        {
            // Despite its name, builds a predicate that ORs StartsWith tests on the string
            // property named by propertyName. Values ["A","B"] give p => p.X.StartsWith("A") |
            // p.X.StartsWith("B"), and Expression.Or on booleans evaluates every operand. The
            // property and TValue must be string or Expression.Call throws. A missing property
            // name makes GetProperty return null and Expression.Property throw, and an empty
            // values sequence makes Aggregate throw InvalidOperationException.
            MethodInfo startsWithMethod = typeof(string).GetMethod("StartsWith", new[] { typeof(string) });
            ParameterExpression p = Expression.Parameter(typeof(TElement));
            MemberExpression param = Expression.Property(p, typeof(TElement).GetProperty(propertyName));

            var equals = values.Select(value => (Expression)Expression.Call(param, startsWithMethod, Expression.Constant(value, typeof(TValue))));
            // Aggregate without a seed folds from the left, so three values produce ((a | b) | c).
            var body = equals.Aggregate<Expression>((accumulate, equal) => Expression.Or(accumulate, equal));
            return Expression.Lambda<Func<TElement, bool>>(body, p);
        }

        /// <summary>
        /// 重载：获取单据参考信息
        /// </summary>
        /// <param name="itemNo">商品编码</param>
        /// <param name="branchNo">门店编码</param>
        /// <param name="loginBranchNo">登录编码</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public ReferenceInfoDTO LoadReferenceInfo(string itemNo, string branchNo, string loginBranchNo, string operId, Dictionary<string, object> queryParams)
        {
            // Loads the stock and price snapshot for the item at branchNo, runs the two update
            // methods with the login branch, then masks prices the operator may not see.
            // sale_price is zeroed unless the operator holds SalePrice or AllPrice, and price
            // unless InPrice or AllPrice. Example: rights {InPrice} keep price and zero
            // sale_price. Masking comes last, so it applies to the values as they stand after the
            // update methods.
            var posrv = new Domain.Common.Implement.POItemService();

            //如果门店编号不为空，必须使用具体的门店编码查询库存和价格信息
            var re = posrv.GetItemStockPrice(itemNo, branchNo, false);

            // Rights are fetched once before the update methods and consulted only in the two
            // masking checks below.
            var lstGants = _grantSrv.GetPriceRights(operId);

            //更新库存信息
            UpdateStockInfoForReferenceInfo(re, loginBranchNo, queryParams);

            //更新价格信息
            UpdatePriceInfoForReferenceInfo(re, loginBranchNo, queryParams);

            //如果没有任何的批发价格权限清零
            if (!lstGants.Contains(PriceGrantType.SalePrice) && !lstGants.Contains(PriceGrantType.AllPrice))
            {
                re.sale_price = 0;
            }

            //如果没有任何的进货价格权限清零
            if (!lstGants.Contains(PriceGrantType.InPrice) && !lstGants.Contains(PriceGrantType.AllPrice))
            {
                re.price = 0;
            }
            return re;
        }


        /// <summary>
        /// 导入商品项，支持导入Excel及文本格式的数据文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="fileExtension">文件后缀名</param>
        /// <param name="dicQueryParams">导入商品项的查询参数集</param>
        /// <param name="currentOperId">操作员Id</param>
        /// <param name="currentBranchNo">门店Id</param>
        /// <param name="total">导入文件总行数</param>
        /// <param name="errCount">错误行数</param>
        /// <param name="txtFilePath">错误商品的文本文件路径（相对）</param>
        /// <returns>返回已匹配的单据商品列表</returns>
        public virtual List<DCDetailDTO> GetImportNo(string filePath, string fileExtension, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, string serverMapPath,
            out int total, out int errCount, out string txtFilePath, out bool hasHeadCol, out string invailditems)
        {
            // All outputs are assigned up front so the early return for a missing file yields an
            // empty list with zero counts and empty strings.
            List<DCDetailDTO> items = new List<DCDetailDTO>();
            total = 0;
            errCount = 0;
            txtFilePath = string.Empty;
            invailditems = string.Empty;
            hasHeadCol = false;
            List<string> errNos = new List<string>();
            List<int> errLines = new List<int>();
            // A missing file is not an error and returns the empty list, whereas an existing file
            // with no rows throws below.
            if (!File.Exists(filePath))
                return items;
            DataTable dt = null;
            // Extensions are compared exactly and case-sensitively, so ".XLS" or ".csv" leaves dt
            // null and ends in the no-data exception. Files are read with the header flag false,
            // so a header line arrives as an ordinary data row and is recognised later by its
            // "item_no" text.
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, false);
            }
            else if (fileExtension == ".txt")
            {
                dt = EVMETOR.ESHOP5.Common.TxtHelper.GetDatatable(filePath, false);
            }

            // Null or empty data stops the import with an ArgumentException rather than returning
            // an empty list.
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }

            int col_count = dt.Columns.Count;
            if (col_count < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为款号[必须输入]，次列为数量！");
            }

            //修改为使用参数化sql的查询方式
            var whereClauses = CreateImportDataWhereExpr(dicQueryParams);
            // filterItemNoType holds the combine_sta values rejected during import. It is tested
            // with string Contains, so "1P" rejects both "1" and "P".
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            string checkNo = dicQueryParams.ContainsKey("checkNo") ? Convert.ToString(dicQueryParams["checkNo"]) : "";
            // A supplied check sheet number is packed into stockNo as "branch|check", so "0001"
            // and "PD001" become "0001|PD001". GetImportParams splits this back into the two SQL
            // parameters.
            if (!string.IsNullOrEmpty(checkNo))
                stockNo = stockNo + "|" + checkNo;//处理盘点单Excel导入
            // Takes the first column of every row as a string and removes duplicates while keeping
            // first-seen order: rows A, B, A give [A, B] and total 2. total therefore counts
            // distinct codes, including a header "item_no" if present, not file rows.
            var lstItemNo = dt.AsEnumerable().Select(e => SIConverter.TryStr(e[0])).ToList().Distinct().ToList();
            total = lstItemNo.Count;
            var paramLst = GetImportParams(stockNo);
            List<t_bd_item_barcode> lstBarcode = new List<t_bd_item_barcode>();
            // GetImportString fills lstBarcode only when barcode import is enabled and some
            // barcodes match. Otherwise it stays empty and GetFirstItem2 skips its barcode tier.
            var queryStuff = GetImportString(lstItemNo, out lstBarcode);
            // SqlQuery maps result columns onto DCDetailDTO by name. ToList runs the batch once,
            // so every lookup below works against this in-memory list.
            var queryResult = Repository.Database.SqlQuery<DCDetailDTO>(queryStuff, paramLst.ToArray());
            var allSource = queryResult.ToList();

            //根据数量列的数量设置是否允许导入小计
            bool totalImportQty = IsShowSysSetFunc("cr_sheet_realqty");
            // Walks the distinct codes in first-seen order. Each code is matched and checked, its
            // summed quantity is added, and items collects one detail row per resolved item.
            for (int i = 0; i < lstItemNo.Count; i++)
            {
                string itemNo = lstItemNo[i];
                int importFlag = 0;
                string item_barcode = string.Empty;
                var tempItem = GetFirstItem2(itemNo, allSource, lstBarcode, out importFlag);
                if (tempItem == null)
                {
                    // An unmatched code that is literally "item_no" is taken as the header row and
                    // only sets hasHeadCol. Any other unmatched code is reported with i + 1, its
                    // 1-based position among the distinct codes rather than its row in the file.
                    if (itemNo != "item_no")
                    {
                        errNos.Add(itemNo);
                        errLines.Add(i + 1);
                    }
                    else
                        hasHeadCol = true;
                }
                else
                {
                    // Rows are merged by item_no, so different codes that resolve to the same
                    // item, such as its number and one of its barcodes, feed one detail row.
                    Predicate<DCDetailDTO> predicate = r => r.item_no == tempItem.item_no;
                    // The barcode is captured before the batch check below can clear it, because
                    // the barcode case of the quantity sum needs the scanned code.
                    if (importFlag == 5)
                    {
                        item_barcode = tempItem.item_barcode;
                    }

                    // If the item was already added, the loop continues with that instance so the
                    // new quantity accumulates on the row already in the result.
                    if (items.Exists(predicate))
                    {
                        tempItem = items.Find(predicate);
                    }

                    //组合商品不允许导入
                    if (!string.IsNullOrEmpty(filterItemNoType) && filterItemNoType.Contains(tempItem.combine_sta))
                    {
                        errNos.Add(itemNo);
                        errLines.Add(i);
                    }
                    else
                    {
                        if (tempItem.stock_type != "P")
                        {
                            //不管理批次的重复商品重置批次号（这样使重复的项累加）
                            tempItem.item_barcode = string.Empty;
                        }
                        // Stays 0 unless the file has exactly two columns. A one-column file, or
                        // one with three or more columns, adds nothing to real_qty.
                        decimal importQty = 0;

                        if (col_count == 2)
                        {
                            Func<DataRow, bool> getItemPred;
                            // Sums the second column over every file row whose first column equals
                            // the identifier that produced the match, so rows (A, 2) and (A, 3)
                            // give 5 for A. Because codes were de-duplicated, each code's rows are
                            // summed once. Two different codes that resolve to one item each add
                            // their own rows' sum to that item.
                            switch (importFlag)
                            {
                                case 2:
                                    //商品辅助码
                                    getItemPred = r => SIConverter.TryStr(r[0]) == tempItem.item_subno;
                                    importQty = dt.AsEnumerable().Where(getItemPred).Sum(r => SIConverter.TryDec(r[1]));
                                    break;
                                case 3:
                                    //供应商编码
                                    getItemPred = r => SIConverter.TryStr(r[0]) == tempItem.item_supcust;
                                    importQty = dt.AsEnumerable().Where(getItemPred).Sum(r => SIConverter.TryDec(r[1]));
                                    break;
                                case 4:
                                    //商品编码
                                    getItemPred = r => SIConverter.TryStr(r[0]) == tempItem.item_rem;
                                    importQty = dt.AsEnumerable().Where(getItemPred).Sum(r => SIConverter.TryDec(r[1]));
                                    break;
                                // The barcode case compares against the scanned code captured from
                                // GetFirstItem2, which equals itemNo.
                                case 5:
                                    //商品条码
                                    getItemPred = r => SIConverter.TryStr(r[0]) == item_barcode;
                                    importQty = dt.AsEnumerable().Where(getItemPred).Sum(r => SIConverter.TryDec(r[1]));
                                    break;
                                case 1:
                                default:
                                    // Flag 1 and any other value compare against the code exactly
                                    // as it appeared in the file.
                                    getItemPred = r => SIConverter.TryStr(r[0]) == itemNo;
                                    importQty = dt.AsEnumerable().Where(getItemPred).Sum(r => SIConverter.TryDec(r[1]));
                                    break;
                            }
                        }

                        // With the cr_sheet_realqty setting off, a negative summed quantity is
                        // clamped to 0 before being added. With it on, negative quantities reduce
                        // real_qty. Example: existing 4 and import -3 give 4 when off and 1 when
                        // on.
                        if (!totalImportQty)
                        {
                            tempItem.real_qty = SIConverter.TryDec(tempItem.real_qty) + (importQty < 0 ? 0 : importQty);
                        }
                        else
                        {
                            tempItem.real_qty = SIConverter.TryDec(tempItem.real_qty) + importQty;
                        }
                        // Recomputes sale_total and large_qty from the new real_qty so the row's
                        // derived values match its quantity.
                        RefreshImportDetailDTO(tempItem);

                        // Each item is added only once; later matches update the same instance in
                        // place.
                        if (!items.Exists(predicate))
                        {
                            items.Add(tempItem);
                        }
                    }
                }
            }

            // errCount counts reported codes, excluding a header row.
            errCount = errNos.Count();
            //将导入文件的商品生成一份报告
            const string dirName = "ExportFiles";
            if (errNos.Count() > 0)
            {
                // The error report is named with the current time to the second and written under
                // serverMapPath. txtFilePath pairs the fixed folder name with the same file name,
                // so the two refer to one file only when serverMapPath points at that folder.
                string txtFileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                var parentDir = serverMapPath;
                string txtFile = parentDir + @"\" + txtFileName;
                txtFilePath = dirName + "/" + txtFileName;
                // GenerateExcel receives the failing codes and their positions as parallel lists,
                // index for index.
                ExcelHelper.GenerateExcel(errNos, errLines, txtFile);
            }
            return items;
        }

        /// <summary>
        /// 取得数据库批处理参数
        /// </summary>
        /// <returns></returns>
        protected List<SqlParameter> GetImportParams(string stockNo)
        {
            //处理盘点单Excel导入
            string checkNo = string.Empty;
            // A "|" in stockNo splits it into branch and check sheet number, so "0001|PD001" gives
            // "0001" and "PD001". Parts after a second "|" are ignored, and without any "|"
            // checkNo stays empty.
            if (stockNo.Contains("|"))
            {
                string[] arr = stockNo.Split('|');
                stockNo = arr[0];
                checkNo = arr[1];
            }

            // Both values go to the batch as typed VarChar parameters of length 8 and 20.
            // @p_branchNo is used whole for the stock and snapshot joins and as its first four
            // characters for the branch-price join.
            var lstParams = new List<SqlParameter>()
            {
                new SqlParameter("@p_branchNo", System.Data.SqlDbType.VarChar, 8) {Value = stockNo},
                new SqlParameter("@p_checkNo", System.Data.SqlDbType.VarChar, 20) {Value = checkNo}
            };
            return lstParams;
        }

        /// <summary>
        /// 取得批量查询SQL
        /// </summary>
        /// <param name="lstItemNo"></param>
        /// <param name="lstBarcode"></param>
        /// <returns></returns>
        protected string GetImportString(List<string> lstItemNo, out List<t_bd_item_barcode> lstBarcode)
        {
            // Initialised first so the caller gets an empty, non-null list when barcode import is
            // off or finds nothing.
            lstBarcode = new List<t_bd_item_barcode>();
            string param_item_no = string.Empty;
            foreach (var item in lstItemNo)
            {
                // Each code becomes a quoted SQL literal with single quotes doubled, so A'1
                // becomes 'A''1', and a null code becomes an empty literal. The literals are
                // joined with commas.
                param_item_no += "'" + (item ?? string.Empty).Replace("'", "''") + "',";
            }

            // Drops the trailing comma. An empty code list makes the length -1 and Substring throw
            // ArgumentOutOfRangeException, so callers must pass at least one code.
            param_item_no = param_item_no.Substring(0, param_item_no.Length - 1);

            //优化硬盘导入速度
            StringBuilder strSql = new StringBuilder();
            // The batch first drops any #temp_items_cp left in the session, then fills it with the
            // item numbers to load. The final SELECT filters through this table instead of
            // repeating the IN list.
            strSql.Append(" if object_id('tempdb..#temp_items_cp') is not null");
            strSql.Append(" DROP TABLE #temp_items_cp");
            strSql.Append(" CREATE TABLE #temp_items_cp(item_no varchar(40))");
            strSql.Append(" insert into #temp_items_cp(item_no)");
            strSql.Append(" select item_no from t_bd_item_info where item_no in (" + param_item_no + ")");
            
            //允许通过款号(辅助码)导入商品
            if (base.sysSetSrv.GetSystemValByVarId("cr_item_rem_import", "0") == "1")
            {
                // With cr_item_rem_import set to "1", codes that equal an item's item_rem also
                // qualify, which lets GetFirstItem2 later match by that column.
                strSql.Append(" or item_rem in (" + param_item_no + ")");
            }
            // With cr_item_bar_import set to "1", matching barcode rows are read at once under
            // read-uncommitted. Only when some exist are their item numbers UNIONed into the
            // temp-table insert and the rows handed back to the caller for barcode matching.
            if (base.sysSetSrv.GetSystemValByVarId("cr_item_bar_import", "0") == "1")
            {
                //允许通过商品条码导入商品
                StringBuilder strBarSql = new StringBuilder();
                strBarSql.Append("select b.* from t_bd_item_barcode as b where b.item_barcode in (" + param_item_no + ")");

                var lstBarCodes = Repository.QueryReadUncommitted<t_bd_item_barcode>(strBarSql.ToString());
                if (lstBarCodes != null && lstBarCodes.Count > 0)
                {
                    // UNION also removes duplicate item numbers from the combined insert.
                    strSql.AppendFormat(" union select item_no from ({0}) as barcode ", strBarSql.ToString());
                    lstBarcode = lstBarCodes;
                }
            }

            // The main SELECT combines item master data with per-branch values. SqlQuery fills
            // DCDetailDTO properties by column name, so the aliases here decide which properties
            // receive values.
            strSql.Append(" SELECT ");
            strSql.Append(" [Extent1].[item_no] AS [item_no], ");
            strSql.Append(" [Extent1].[item_name] AS [item_name], ");
            strSql.Append(" [Extent1].[item_subno] AS [item_subno], ");
            strSql.Append(" [Extent1].[item_size] AS [item_size], ");
            strSql.Append(" [Extent1].[price] AS [price], ");
            strSql.Append(" [Extent1].[item_rem] AS [item_rem], ");
            strSql.Append(" [Extent1].[item_supcust] AS [item_supcust], ");
            strSql.Append(" [Extent1].[item_clsno] AS [item_clsno], ");
            strSql.Append(" [Extent1].[item_brand] AS [item_brand], ");
            strSql.Append(" [Extent2].[item_brandname] AS [item_brandname], ");
            strSql.Append(" [Extent1].[unit_no] AS [unit_no], ");
            strSql.Append(" [Extent1].[valid_days] AS [valid_days], ");
            strSql.Append(" CASE WHEN (([Extent7].[type_no] IS NULL) AND ([Extent7].[code_id] IS NULL)) THEN '' ELSE [Extent7].[code_name] END AS [C2], ");
            strSql.Append(" CASE WHEN (([Extent8].[type_no] IS NULL) AND ([Extent8].[code_id] IS NULL)) THEN '' ELSE [Extent8].[code_name] END AS [C3], ");
            strSql.Append(" CASE WHEN (([Extent9].[type_no] IS NULL) AND ([Extent9].[code_id] IS NULL)) THEN '' ELSE [Extent9].[code_name] END AS [C4], ");
            strSql.Append(" CASE WHEN (([Extent10].[type_no] IS NULL) AND ([Extent10].[code_id] IS NULL)) THEN '' ELSE [Extent10].[code_name] END AS [C5], ");
            strSql.Append(" CASE WHEN (([Extent11].[type_no] IS NULL) AND ([Extent11].[code_id] IS NULL)) THEN '' ELSE [Extent11].[code_name] END AS [C6], ");
            strSql.Append(" CASE WHEN (([Extent12].[type_no] IS NULL) AND ([Extent12].[code_id] IS NULL)) THEN '' ELSE [Extent12].[code_name] END AS [C7], ");
            strSql.Append(" [Extent1].[main_supcust] AS [main_supcust], ");
            strSql.Append(" [Extent1].[purchase_spec] AS [purchase_spec], ");
            strSql.Append(" [Extent1].[shipment_spec] AS [shipment_spec], ");
            strSql.Append(" [Extent1].[purchase_tax] AS [purchase_tax], ");
            strSql.Append(" [Extent1].[sale_tax] AS [sale_tax], ");
            strSql.Append(" [Extent1].[combine_sta] AS [combine_sta], ");
            strSql.Append(" [Extent1].[item_stock] AS [item_stock], ");
            strSql.Append(" [Extent1].[status] AS [status], ");
            strSql.Append(" [Extent1].[stock_type] AS [stock_type], ");
            strSql.Append(" [Extent1].[product_area] AS [product_area], ");
            strSql.Append(" [Extent1].[try_flag] AS [try_flag], ");
            strSql.Append(" [Extent4].[branch_no] AS [branch_no], ");
            strSql.Append(" CASE WHEN ([Extent4].[sale_flag] IS NULL) THEN [Extent1].[sale_flag] ELSE [Extent4].[sale_flag] END AS [sale_flag], ");
            // C9 takes the branch price when present. Otherwise it is 0 for branch trade_type '8'
            // and the master price for any other type.
            strSql.Append(" CASE WHEN ([Extent4].[price] IS NULL) THEN CASE WHEN ('8' = [Extent6].[trade_type]) THEN cast(0 as decimal(18)) ELSE [Extent1].[price] END ELSE [Extent4].[price] END AS [C9], ");
            // Each price column prefers the branch-price row and falls back to the item master
            // when that row or column is null.
            strSql.Append(" CASE WHEN ([Extent4].[base_price] IS NULL) THEN [Extent1].[base_price] ELSE [Extent4].[base_price] END AS [base_price], ");
            strSql.Append(" CASE WHEN ([Extent4].[sale_price] IS NULL) THEN [Extent1].[sale_price] ELSE [Extent4].[sale_price] END AS [sale_price], ");
            strSql.Append(" CASE WHEN ([Extent4].[vip_price] IS NULL) THEN [Extent1].[vip_price] ELSE [Extent4].[vip_price] END AS [vip_price], ");
            strSql.Append(" CASE WHEN ([Extent4].[scheme_price] IS NULL) THEN [Extent1].[scheme_price] ELSE [Extent4].[scheme_price] END AS [scheme_price], ");
            strSql.Append(" CASE WHEN ([Extent4].[vip_price2] IS NULL) THEN [Extent1].[vip_price2] ELSE [Extent4].[vip_price2] END AS [vip_price2], ");
            strSql.Append(" CASE WHEN ([Extent4].[vip_price3] IS NULL) THEN [Extent1].[vip_price3] ELSE [Extent4].[vip_price3] END AS [vip_price3], ");
            strSql.Append(" CASE WHEN ([Extent4].[vip_price4] IS NULL) THEN [Extent1].[vip_price4] ELSE [Extent4].[vip_price4] END AS [vip_price4], ");
            strSql.Append(" CASE WHEN ([Extent4].[vip_price5] IS NULL) THEN [Extent1].[vip_price5] ELSE [Extent4].[vip_price5] END AS [vip_price5], ");
            strSql.Append(" CASE WHEN ([Extent4].[base_price1] IS NULL) THEN [Extent1].[base_price1] ELSE [Extent4].[base_price1] END AS [base_price1], ");
            strSql.Append(" CASE WHEN ([Extent4].[base_price2] IS NULL) THEN [Extent1].[base_price2] ELSE [Extent4].[base_price2] END AS [base_price2], ");
            strSql.Append(" CASE WHEN ([Extent4].[base_price3] IS NULL) THEN [Extent1].[base_price3] ELSE [Extent4].[base_price3] END AS [base_price3], ");
            strSql.Append(" CASE WHEN ([Extent4].[base_price4] IS NULL) THEN [Extent1].[base_price4] ELSE [Extent4].[base_price4] END AS [base_price4], ");
            strSql.Append(" CASE WHEN ([Extent4].[base_price5] IS NULL) THEN [Extent1].[base_price5] ELSE [Extent4].[base_price5] END AS [base_price5], ");
            strSql.Append(" CASE WHEN ([Extent4].[base_price6] IS NULL) THEN [Extent1].[base_price6] ELSE [Extent4].[base_price6] END AS [base_price6], ");
            strSql.Append(" CASE WHEN ([Extent4].[base_price7] IS NULL) THEN [Extent1].[base_price7] ELSE [Extent4].[base_price7] END AS [base_price7], ");
            strSql.Append(" CASE WHEN ([Extent4].[base_price8] IS NULL) THEN [Extent1].[base_price8] ELSE [Extent4].[base_price8] END AS [base_price8], ");
            // stock_qty comes from the t_im_check_bak row for the branch and check sheet number,
            // not from live stock, and is null when no such row exists. avg_cost comes from branch
            // stock on the full branch number.
            strSql.Append(" [Extent13].[stock_qty] AS [stock_qty], ");
            strSql.Append(" [Extent5].[avg_cost] AS [avg_cost] ");
            strSql.Append(" FROM             [dbo].[t_bd_item_info] AS [Extent1]");
            strSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_item_brand] AS [Extent2] ON [Extent1].[item_brand] = [Extent2].[item_brand]");
            // The branch-price join uses the first four characters of @p_branchNo, so "00010203"
            // matches branch "0001".
            strSql.Append(" LEFT OUTER JOIN [dbo].[t_pc_branch_price] AS [Extent4] ON ([Extent4].[branch_no] = (SUBSTRING(@p_branchNo, 0 + 1, 4))) AND ([Extent1].[item_no] = [Extent4].[item_no])");
            strSql.Append(" LEFT OUTER JOIN [dbo].[t_im_branch_stock] AS [Extent5] ON ([Extent5].[branch_no] = @p_branchNo) AND ([Extent1].[item_no] = [Extent5].[item_no])");
            strSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_branch_info] AS [Extent6] ON [Extent4].[branch_no] = [Extent6].[branch_no]");
            strSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent7] ON ('S1' = [Extent7].[type_no]) AND ([Extent1].[pro_code1] = [Extent7].[code_id])");
            strSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent8] ON ('S2' = [Extent8].[type_no]) AND ([Extent1].[pro_code2] = [Extent8].[code_id])");
            strSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent9] ON ('S3' = [Extent9].[type_no]) AND ([Extent1].[pro_code3] = [Extent9].[code_id])");
            strSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent10] ON ('S2' = [Extent10].[type_no]) AND ([Extent1].[pro_code2] = [Extent10].[code_id])");
            strSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent11] ON ('S5' = [Extent11].[type_no]) AND ([Extent1].[pro_code5] = [Extent11].[code_id])");
            strSql.Append(" LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent12] ON ('S6' = [Extent12].[type_no]) AND ([Extent1].[pro_code6] = [Extent12].[code_id])");
            strSql.Append(" LEFT OUTER JOIN [dbo].[t_im_check_bak] AS [Extent13] ON ([Extent13].[branch_no] = @p_branchNo) AND ([Extent13].[sheet_no] = @p_checkNo) AND ([Extent1].[item_no] = [Extent13].[item_no])");
            strSql.Append(" WHERE");
            strSql.AppendFormat(" Extent1.item_no in (select item_no from #temp_items_cp) and");
            // Keeps items that manage stock or have combine_sta '1' or 'P'. It drops those whose
            // effective sale_flag is '2', taking the branch value when present and the master
            // value otherwise; a null effective flag passes. ValidateItems applies the same rule
            // to a single item.
            strSql.Append("  ([Extent1].[item_stock] = '1' OR [Extent1].[combine_sta] IN ('1','P')) AND ( NOT (('2' = (CASE WHEN ([Extent4].[sale_flag] IS NULL) THEN [Extent1].[sale_flag] ELSE [Extent4].[sale_flag] END)) AND (CASE WHEN ([Extent4].[sale_flag] IS NULL) THEN [Extent1].[sale_flag] ELSE [Extent4].[sale_flag] END IS NOT NULL)))");

            return strSql.ToString();
        }

        /// <summary>
        /// 取得导入文件的列信息
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileExtension"></param>
        /// <returns></returns>
        public virtual List<string> GetImportColumns(string filePath, string fileExtension, bool hasColumnHeader)
        {
            // Reads the file with the caller's header flag and returns its column names in order.
            // A missing file gives an empty list, while an unmatched extension or an empty table
            // throws ArgumentException.
            List<string> list = new List<string>();
            if (!File.Exists(filePath))
                return list;
            DataTable dt = null;
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (fileExtension == ".txt")
            {
                dt = EVMETOR.ESHOP5.Common.TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            foreach (DataColumn col in dt.Columns)
            {
                list.Add(col.ColumnName);
            }
            return list;
        }

        #endregion IDCAppService接口        

        #region POS打印

        /// <summary>
        /// 按POS通用格式创建盘点单打印HTML
        /// </summary>
        /// <param name="printDto">打印参数</param>
        /// <param name="master">主单</param>
        /// <param name="details">盘点商品明细</param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, DCMasterDTO master, List<DCDetailDTO> details)
        {
            // Builds the POS receipt as an HTML table and stores it in printDto.content instead of
            // returning it. Text from the sheet is HTML-encoded, while width, font size, title
            // height and title from printDto are inserted as given. sheet_no, branch_name, item_no
            // and item_name are trimmed, so a null in any of them throws NullReferenceException.
            StringBuilder sb = new StringBuilder();
            sb.Append("<table border=\"0\"  class=\"posprint\"  style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">No:" + System.Web.HttpUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">调出:" + System.Web.HttpUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (!master.work_date.HasValue ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + System.Web.HttpUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + System.Web.HttpUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");
            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            // Sums each quantity after rounding to two places, so the total equals the sum of the
            // printed values. Math.Round on decimal rounds halves to even, so 1.005 prints 1.00
            // and 1.015 prints 1.02. A null real_qty converts to 0.
            decimal total_amount = 0;
            foreach (DCDetailDTO dto in details)
            {
                sb.Append("<tr><td colspan=\"2\">" + System.Web.HttpUtility.HtmlEncode(dto.item_no.Trim()) + "/</td></tr>");
                sb.Append("<tr><td>" + System.Web.HttpUtility.HtmlEncode(dto.item_name.Trim()) + "</td><td align=\"right\">" + (Math.Round(Convert.ToDecimal(dto.real_qty), 2)).ToString().Trim() + "</td></tr>");
                total_amount += (Math.Round(Convert.ToDecimal(dto.real_qty), 2));
            }
            sb.Append("</table>");
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td>合计:</td><td align=\"right\">" + total_amount.ToString() + "&nbsp;</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + System.Web.HttpUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");

            sb.Append("</table>");
            printDto.content = sb.ToString();
        }

        /// <summary>
        /// 创建盘点单的蓝牙数据
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public override string CreateBluetoothPrintContent(DCMasterDTO master, List<DCDetailDTO> details)
        {
            // Builds the Bluetooth print payload as bytes through BluetoothPrintHelper, then
            // returns them decoded as UTF-8. Text fields are concatenated without trimming or
            // encoding, so null values print as empty.
            List<byte> data = new List<byte>();
            BluetoothPrintHelper helper = new BluetoothPrintHelper();

            data.AddRange(helper.GetText("存货盘点单\n"));
            StringBuilder sbSplitLine = new StringBuilder();
            sbSplitLine.Append(helper.DashLine);
            sbSplitLine.Append("No:" + master.sheet_no + "\n");
            sbSplitLine.Append("调出:" + master.branch_name + "\n");
            sbSplitLine.Append("审核时间:" + (!master.work_date.HasValue ? "" : master.work_date.ToString()) + "\n");
            sbSplitLine.Append("审核人:" + master.confirm_manName + "\n");
            sbSplitLine.Append("制单人:" + master.oper_name + "\n");

            // When pos_print_cor_name is "1", the first row of t_sys_customer supplies a company
            // name line. An empty table prints the label with an empty name.
            bool isNeedCorName = _sysSetSrv.GetSystemValByVarId("pos_print_cor_name", "0") == "1";
            if (isNeedCorName)
            {
                var corInfoLst = Repository.t_sys_customer.ToList();
                string corName = corInfoLst.Count > 0 ? corInfoLst[0].name : "";
                sbSplitLine.Append("公司名称:" + corName + "\n");
            }

            sbSplitLine.Append(helper.DashLine);
            data.AddRange(helper.GetText(sbSplitLine.ToString()));
            decimal total_amount = 0;
            // A column header comes first, then two lines per item: code and name, then the
            // quantity with two decimals in the right column.
            data.AddRange(helper.GetTwoColumn("货号/品名", "数量\n"));
            foreach (DCDetailDTO dto in details)
            {
                data.AddRange(helper.GetText(dto.item_no + "/" + dto.item_name + "\n"));
                data.AddRange(helper.GetTwoColumn("", Convert.ToDecimal(dto.real_qty).ToString("0.00") + "\n"));
                // The total adds rounded quantities the same way as the HTML receipt.
                total_amount += (Math.Round(Convert.ToDecimal(dto.real_qty), 2));
            }
            data.AddRange(helper.GetText(helper.DashLine));

            data.AddRange(helper.GetTwoColumn("合计:", total_amount.ToString() + "\n"));
            data.AddRange(helper.GetText("备注:" + master.memo + "\n"));
            data.AddRange(helper.GetText("取货人签名:" + "\n\n\n\n"));
            data.AddRange(helper.GetText("收货人签名:" + "\n\n\n\n"));
            // Any byte sequence from the helper that is not valid UTF-8 becomes U+FFFD in the
            // returned string.
            string retStr = System.Text.Encoding.UTF8.GetString(data.ToArray());
            return retStr;
        }

        #endregion POS打印

        #region 盘点方法

        /// <summary>
        /// 验证商品的合法性
        /// </summary>
        /// <param name="items"></param>
        /// <param name="itemNo"></param>
        /// <param name="validItems">有效的商品列表</param>
        /// <param name="msg">提示信息</param>
        /// <returns></returns>
        protected int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // Returns the count of usable items, or ValidateResult.Failure with msg set. A null or
            // empty list fails with a not-found message. A single item gets three specific checks
            // in order: status must be "1", it must manage stock or have combine_sta "1" or "P",
            // and sale_flag must not be "2". Larger lists skip those messages and are only
            // filtered, and msg is untouched on success.
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> queryItems = items ?? new List<InnerItemInfo>();
            if (queryItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return (int)ValidateResult.Failure;
            }
            if (queryItems.Count == 1)
            {
                InnerItemInfo item = queryItems.First();
                //不允许盘点，再次确认（查询时已经过滤单品单店的status(基于sale_flag)的状态）
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许盘点！", itemNo);
                    return (int)ValidateResult.Failure;
                }

                //不管理库存并且非捆绑商品状态
                if (item.item_stock != "1" && item.combine_sta != "1" && item.combine_sta != "P")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生盘点业务！", itemNo);
                    return (int)ValidateResult.Failure;
                }

                if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return (int)ValidateResult.Failure;
                }
            }

            // Keeps items that are not obsolete and that manage stock or have combine_sta "1" or
            // "P". Example: three items where one has sale_flag "2" return 2. status is not
            // checked for multi-item lists.
            validItems = queryItems.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1" || e.combine_sta == "P")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return (int)ValidateResult.Failure;
            }
            return validItems.Count;
        }

        /// <summary>
        /// 获取符合条件的商品
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Filters without messages. Unlike ValidateItems and the import query, it accepts only
            // combine_sta "1", not "P", and it does not check status. A null list throws
            // ArgumentNullException.
            List<InnerItemInfo> validItems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return validItems;
        }

        /// <summary>
        /// 检查商品的合法性
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            //不允许盘点，再次确认（查询时已经过滤单品单店的status(基于sale_flag)的状态）
            if (item.status != "1")
            {
                // Applies the same three checks as the single-item branch of ValidateItems, in the
                // same order, so when several fail the status message is the one reported.
                msg = string.Format("商品【{0}】不允许盘点！", item.item_no);
                return false;
            }

            //不管理库存并且非捆绑商品状态
            if (item.item_stock != "1" && item.combine_sta != "1" && item.combine_sta != "P")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生盘点业务！", item.item_no);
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
        /// 转换单据商品为对应的DTO
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected List<DCItemDTO> Convert2ItemDTO_New(List<InnerItemInfo> items)
        {
            // Projects items into fresh item DTOs with zero counted quantity. A null stock becomes
            // 0, and balance_qty starts at minus the stock, so a stock of 7 gives -7 before
            // anything is counted. avg_cost becomes cost_price, and purchase spec and tax become
            // spec and tax.
            var tempItems = items.Select(item => new DCItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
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
                valid_days = item.valid_days,
                price = item.price,
                cost_price = item.avg_cost,
                stock_qty = item.stock_qty ?? 0,
                balance_qty = -(item.stock_qty ?? 0),
                build_date = item.build_date,
                large_qty = 0,
                real_qty = 0,
                day_clean = item.day_clean
            });

            // ToList runs the projection once, so changes made later to the returned DTOs stay on
            // those objects.
            return tempItems.ToList();
        }

        /// <summary>
        /// 将实体转换为DTO
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected DCItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Single-item form of Convert2ItemDTO_New with the same field mapping and starting
            // values.
            DCItemDTO dto = new DCItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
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
                valid_days = item.valid_days,
                price = item.price,
                cost_price = item.avg_cost,
                stock_qty = item.stock_qty ?? 0,
                balance_qty = -(item.stock_qty ?? 0),
                build_date = item.build_date,
                large_qty = 0,
                real_qty = 0,
                day_clean = item.day_clean

            };
            return dto;
        }

        /// <summary>
        /// 将商品DTO转换为详情DTO
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected DCDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // Builds a zero-count detail row from an item. stock_qty stays nullable here while
            // balance_qty treats null as 0. balance_amt is minus stock times avg_cost, so stock 4
            // and avg_cost 2.5 give -10, and it is null when avg_cost is null. sale_price,
            // item_supcust and item_rem are copied along with the descriptive fields.
            DCDetailDTO dto = new DCDetailDTO()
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
                sale_price = item.sale_price,
                real_qty = 0,
                stock_qty = item.stock_qty,
                large_qty = 0,
                balance_qty = -(item.stock_qty ?? 0),
                in_amt = 0,
                balance_amt = -(item.stock_qty ?? 0) * item.avg_cost,
                price = item.price,
                cost_price = item.avg_cost,
                stock_type = item.stock_type,
                memo = ""
            };

            return dto;
        }

        /// <summary>
        /// 刷新明细DTO
        /// </summary>
        /// <param name="d"></param>
        protected void RefreshScanDetailDTO(DCDetailDTO d)
        {
            // sale_total is sale_price × real_qty with nulls as 0, so 3.50 × 10 gives 35.00.
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // large_qty is quantity divided by spec, with a null spec treated as 1, e.g. 24 units
            // at spec 12 gives 2; a spec of 0 is treated as 1 too.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
        }

        /// <summary>
        /// 刷新商品DTO
        /// </summary>
        /// <param name="d"></param>
        protected void RefreshItemDTO(DCItemDTO d)
        {
            // Same formulas as RefreshScanDetailDTO applied to an item DTO. large_qty is a decimal
            // quotient, so 10 units at spec 4 give 2.5.
            d.sale_total =d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.large_qty =d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
        }

        /// <summary>
        /// 刷新导入商品DTO
        /// </summary>
        /// <param name="d"></param>
        protected void RefreshImportDetailDTO(DCDetailDTO d)
        {
            // GetImportNo calls this for each imported row after its quantity changes. It uses the
            // same formulas as the other refresh methods.
            d.sale_total =d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
        }
        #endregion

        #region 滚动条码的实现
        /// <summary>
        /// 查询商品批次条码
        /// </summary>
        /// <param name="stockNo">仓库编号</param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId">登录门店</param>
        /// <param name="curStockNo">当前操作门店</param>
        /// <param name="itemDTO"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public virtual int GetBarcodes(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curStockNo, out ItemBarcodeDTO itemDTO, ref string msg)
        {
            // Returns ValidateResult.Failure with a message when no batch barcode matches, and
            // ValidateResult.Success with itemDTO set when exactly one does. Otherwise it returns
            // the number of matches with itemDTO left null, leaving the choice to the caller. The
            // matching itself happens in GetLikeQueryableBarcodes.
            itemDTO = null;
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            var itemBarcodes = GetLikeQueryableBarcodes(stockNo, queryParams, curOperId, curStockNo);
            // Materialised once so the count and the single-row read use the same results.
            List<ItemBarcodeDTO> query = itemBarcodes.ToList();
            int count = query.Count();
            if (count == 0)
            {
                msg = "没有找到该批次信息!";
                return (int)ValidateResult.Failure;
            }
            if (count == 1)
            {
                ItemBarcodeDTO info = query.First();
                itemDTO = info;
                return (int)ValidateResult.Success;
            }
            return query.Count;
        }
        #endregion 终端盘点实现

        #region 商品查询实现
        #endregion

        #region 区域分组查询


        #endregion 区域分组查询
    }
}
