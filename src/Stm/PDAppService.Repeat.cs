/*
 * Builds the store stock-count sheet (PD) for the generic sheet service it derives from. Header
 * entities (t_im_check_init) and detail entities (t_im_check_sum) are made from client DTOs for
 * new, edited and approved sheets, and saved values are copied back into the DTO returned to the
 * client. The base class decides when each override runs. The overrides supply the entities, the
 * columns to write, detail sort keys, delete SQL, footer totals and printable HTML. Item lookups
 * are screened by the same rules throughout: status must be "1", the item must keep stock or be a
 * bundle, and a sale_flag of "2" rejects it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ISHOP4.BLL;
using System.Linq.Expressions;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 门店盘点应用服务类
    /// </summary>
    public class PDAppService : BaseSheetAppService<PDMasterDTO, PDDetailDTO, PDOrderDTO, Entity.t_im_check_init, Entity.t_im_check_sum>
    {
        #region 属性
        private IPDSetting _pdSetSrv;
        /// <summary>
        /// Source of sheet numbers; CreateNewMaster is the only method here that asks it for one.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public PDAppService()
            : base(new PDValidator())
        {
            _pdSetSrv = new PDSetting();
            _sheetNoSrv = new SheetNoService();
        }
        #endregion

        #region 通过属性ShtValidator得到一个门店盘点的验证器 不用强制类型转换的方便调用
        /// <summary>
        /// 门店盘点的验证器
        /// </summary>
        protected virtual IPDValidator Validator
        {
            get
            {
                // The cast succeeds only if SheetValidator implements IPDValidator and throws
                // InvalidCastException otherwise. The object is whatever validator the constructor
                // passed to the base, here a PDValidator.
                return (IPDValidator)this.SheetValidator;
            }
        }
        #endregion

        #region 创建新单据的实现方法

        /// <summary>
        /// 创建一个新头
        /// </summary>
        /// <param name="dto">新头数据源</param>
        /// <param name="operId">当前操作员Id</param>
        /// <param name="branchNo">当前分店编码</param>
        /// <returns>新头</returns>
        protected override Entity.t_im_check_init CreateNewMaster(PDMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null header instead of an exception, so the caller has to cope
            // with a null result.
            if (dto == null)
            {
                return null;
            }

            Entity.t_im_check_init tIm = new Entity.t_im_check_init();

            tIm.branch_no = dto.branch_no;
            tIm.memo = dto.memo;
            tIm.check_cls = dto.check_cls;
            // oper_date comes from the server clock when the entity is built, not from the client.
            tIm.oper_date = DateTime.Now;
            tIm.oper_id = operId;
            tIm.time_stamp = dto.time_stamp;
            tIm.oper_range = dto.oper_range;
            // The sheet number is drawn with the "PD" prefix for the login branch. branch_no keeps
            // the DTO's counted branch while branch_flag records the login branch, so the two may
            // differ.
            tIm.sheet_no = _sheetNoSrv.GetSheetNo("PD", branchNo);
            tIm.branch_flag = branchNo;
            // Every new header starts as not approved; in this class only CreateApproveMaster sets
            // Approved.
            tIm.approve_flag = ApproveFlag.NotApproved;
            // trans_no is fixed to the same "PD" code used as the sheet-number prefix.
            tIm.trans_no = "PD";

            return tIm;
        }

        /// <summary>
        /// 创建一个修改头
        /// </summary>
        /// <param name="dto">修改数据源</param>
        /// <param name="operId">当前操作员Id</param>
        /// <param name="branchNo">当前分店编码</param>
        /// <returns>修改头</returns>
        protected override Entity.t_im_check_init CreateUpdateMaster(PDMasterDTO dto, string operId, string branchNo)
        {
            // Only the key fields, time_stamp and approve_flag are filled. Which header columns
            // are actually written on update is governed by GetMasterUpdateProperties.
            Entity.t_im_check_init tIm = new Entity.t_im_check_init();

            tIm.sheet_no = dto.sheet_no;
            tIm.time_stamp = dto.time_stamp;
            // Editing a sheet puts it back to not approved.
            tIm.approve_flag = ApproveFlag.NotApproved;
            tIm.branch_no = dto.branch_no;

            return tIm;
        }

        /// <summary>
        /// 处理返回客户端的DTO
        /// </summary>
        /// <param name="mstDTO">返回的头DTO</param>
        /// <param name="master">新增/修改的头DO</param>
        /// <param name="operId">当前操作员</param>
        /// <param name="operName">当前操作员名称</param>
        /// <param name="branchNo">当前分店</param>
        /// <param name="branchName">当前分店名称</param>
        protected override void DealNewReturnMasterDTO(PDMasterDTO mstDTO, Entity.t_im_check_init master, string operId, string operName, string branchNo, string branchName)
        {
            //赋予返回的DTO一些必要的值
            mstDTO.sheet_no = master.sheet_no;
            // Along with the sheet_no copied above, which tells the client the number drawn in
            // CreateNewMaster, the operator id and name come from the call arguments rather than
            // from the entity.
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            // time_stamp, sheet_amt and print_num are read from the entity as it stands when this
            // hook runs, so values set while saving reach the client.
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 处理返回客户端的DTO
        /// </summary>
        /// <param name="mstDTO">返回的头DTO</param>
        /// <param name="master">新增/修改的头DO</param>
        /// <param name="operId">当前操作员</param>
        /// <param name="operName">当前操作员名称</param>
        /// <param name="branchNo">当前分店</param>
        /// <param name="branchName">当前分店名称</param>
        protected override void DealUpdateReturnMasterDTO(PDMasterDTO mstDTO, Entity.t_im_check_init master, string operId, string operName, string branchNo, string branchName)
        {
            //赋予返回的DTO一些必要的值
            mstDTO.modify_name = operName;
            // After an edit only the modifier name and time_stamp go back; every other field keeps
            // what the client sent.
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 创建一个新明细
        /// </summary>
        /// <param name="sheetNo">新单号</param>
        /// <param name="dto">新明细DTO</param>
        /// <returns>新明细</returns>
        protected override Entity.t_im_check_sum CreateDetail(string sheetNo, PDDetailDTO dto)
        {
            // The row is tied to the sheetNo argument rather than to a sheet number carried in the
            // DTO, so new rows land under the header's number.
            Entity.t_im_check_sum tId = new Entity.t_im_check_sum();

            tId.item_no = dto.item_no;
            tId.flow_id = dto.flow_id;
            tId.row_id = dto.row_id;
            tId.memo = dto.memo;
            tId.sheet_no = sheetNo;
            // Only identity fields, memo and process_status are copied. Counted quantities and
            // amounts in the DTO are not carried onto the entity here.
            tId.process_status = dto.process_status;
            return tId;
        }

        #endregion

        #region 创建修改单据的实现方法
        /// <summary>
        /// 获取头表需要修改的字段（注意table生成时会过滤掉类型为bool且不可为null的字段）
        /// </summary>
        /// <returns></returns>
        protected override List<System.Linq.Expressions.Expression<Func<Entity.t_im_check_init, object>>> GetMasterUpdateProperties()
        {
            // An update writes only approve_flag and confirm_man of the header. Other fields set
            // in CreateUpdateMaster, such as branch_no, are not in this list.
            return new List<System.Linq.Expressions.Expression<Func<Entity.t_im_check_init, object>>>() {
                e=>e.approve_flag, 
                e=>e.confirm_man
            };
        }

        /// <summary>
        /// 获取明细表需要修改的字段（注意table生成时会过滤掉类型为bool且不可为null的字段）
        /// </summary>
        /// <returns></returns>
        protected override List<System.Linq.Expressions.Expression<Func<Entity.t_im_check_sum, object>>> GetDetailUpdateProperties()
        {
            // For detail rows only memo and process_status are listed for update; row identity and
            // quantities are not.
            return new List<System.Linq.Expressions.Expression<Func<Entity.t_im_check_sum, object>>>() {
                e=>e.memo,
                e=>e.process_status
            };
        }
        #endregion

        #region 创建审核单据的实现方法
        /// <summary>
        /// 创建一个审核头
        /// </summary>
        /// <param name="dto">审核数据源</param>
        /// <param name="operId">当前操作员Id</param>
        /// <param name="branchNo">当前分店编码</param>
        /// <returns>审核头</returns>
        protected override Entity.t_im_check_init CreateApproveMaster(PDMasterDTO dto, string operId, string branchNo)
        {
            // As in CreateNewMaster, a null DTO gives a null header.
            if (dto == null)
            {
                return null;
            }
            Entity.t_im_check_init tIm = new Entity.t_im_check_init();
            tIm.sheet_no = dto.sheet_no;
            tIm.branch_no = dto.branch_no;
            tIm.time_stamp = dto.time_stamp;
            // The approver is the current operator id, and work_date records the approval time
            // from the server clock.
            tIm.confirm_man = operId;
            tIm.work_date = DateTime.Now;
            tIm.approve_flag = ApproveFlag.Approved;
            return tIm;
        }
        #endregion

        #region 创建审核单据返回的实现方法
        /// <summary>
        /// 处理返回客户端的DTO
        /// </summary>
        /// <param name="mstDTO">返回的头DTO</param>
        /// <param name="master">新增/修改的头DO</param>
        /// <param name="operId">当前操作员</param>
        /// <param name="operName">当前操作员名称</param>
        /// <param name="branchNo">当前分店</param>
        /// <param name="branchName">当前分店名称</param>
        protected override void DealApproveReturnMasterDTO(PDMasterDTO mstDTO, Entity.t_im_check_init master, string operId, string operName, string branchNo, string branchName)
        {
            //赋予返回的DTO一些必要的值
            mstDTO.work_date = master.work_date;
            // The approver id and name come from the call arguments. isApproved is set to true
            // directly rather than derived from approve_flag.
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;//审核状态
        }

        /// <summary>
        /// 获取头表需要审核或反审核的字段（注意table生成时会过滤掉类型为bool且不可为null的字段）
        /// </summary>
        /// <returns></returns>
        protected override List<System.Linq.Expressions.Expression<Func<Entity.t_im_check_init, object>>> GetMasterApproveProperties()
        {
            // Approval writes the three fields that CreateApproveMaster sets besides the key and
            // time_stamp: approve_flag, confirm_man and work_date.
            return new List<System.Linq.Expressions.Expression<Func<Entity.t_im_check_init, object>>>() {
                e=>e.approve_flag, 
                e=>e.confirm_man,
                e=>e.work_date,
            };
        }
        #endregion

        #region 创建查询返回客户端的DTO
        /// <summary>
        /// 获取门店盘点客户端的DTO
        /// </summary>
        /// <param name="master">门店盘点的DO</param>
        /// <returns>客户端的DTO</returns>
        protected override PDMasterDTO GetMasterDTO(Entity.t_im_check_init master)
        {
            // Returns a new, empty DTO; no field of master is copied into it.
            PDMasterDTO mstDTO = new PDMasterDTO();

            return mstDTO;
        }
        #endregion

        #region 明细表排序获取Key的方法
        /// <summary>
        /// 获取门店盘点明细表根据排序字段进行排序的Key
        /// </summary>
        /// <param name="order">排序字段</param>
        /// <returns>返回的Key</returns>
        protected override Func<PDDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // The base key is kept as the fallback, so an order name not listed below still sorts
            // by whatever the base chooses.
            var key = base.CreateDetailDTOOrderBy(order);

            // Only these four names replace the key. For example, "check_qty" sorts by the DTO's
            // check_qty, while "memo" or a null order matches no case and keeps the base key.
            switch (order)
            {
                case "item_no":
                    key = e => e.item_no;
                    break;
                case "balance_qty":
                    key = e => e.balance_qty;
                    break;
                case "stock_qty":
                    key = e => e.stock_qty;
                    break;
                case "check_qty":
                    key = e => e.check_qty;
                    break;
            }
            return key;
        }
        #endregion

        #region 商品回车显示事件相关程序代码（商品自动提示信息）

        #region 为基本资料服务的接口方法
        /// <summary>
        /// 商品回车显示事件相关程序代码（商品自动提示信息） 价格方案
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="queryParams"></param>
        /// <param name="loginBranchNo"></param>
        /// <returns></returns>
        public void UpdatePriceInfoForReferenceInfo(Domain.Common.Implement.ReferenceInfoDTO obj,string loginBranchNo, Dictionary<string, object> queryParams)
        {
        }
        #region 这个盘点子系统取库存的方法目前没有 库存的业务逻辑还是在子系统 （库存的业务逻辑已经在云提供 比如捆绑子商品）
        /// <summary>
        /// 商品回车显示事件相关程序代码（商品自动提示信息） 库存方案
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="queryParams"></param>
        /// <param name="loginBranchNo"></param>
        /// <returns></returns>
        public void UpdateStockInfoForReferenceInfo(Domain.Common.Implement.ReferenceInfoDTO obj,string loginBranchNo, Dictionary<string, object> queryParams)
        {
        }
#endregion
        #endregion

        /// <summary>
        /// 删除明细的sql语句
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        protected override string GetDeleteDetailSql(string sheetNo)
        {
            // The base statement runs first. The appended DELETE then removes t_im_check_detail
            // rows whose sheet belongs to a t_im_check_master row with this check_no.
            var sql = base.GetDeleteDetailSql(sheetNo);
            var table = "t_im_check_detail";
            var sql2 = "{2}; DELETE FROM {0} where sheet_no in (select sheet_no from t_im_check_master where check_no='{1}')";
            // Single quotes are doubled so the sheet number stays inside the SQL literal: PD'01
            // becomes 'PD''01'. A null sheetNo is formatted as an empty string, giving
            // check_no=''.
            return string.Format(sql2, table, sheetNo == null ? null : sheetNo.Replace("'", "''"), sql);
        }

        /// <summary>
        /// 删除头的sql语句
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        protected override string GetDeleteMasterSql(string sheetNo)
        {
            var sql = base.GetDeleteMasterSql(sheetNo);
            var table = "t_im_check_master";
            var sql2 = "{2}; DELETE FROM {0} where check_no='{1}'";
            // Same pattern for the header: the base SQL, then a delete of t_im_check_master rows
            // whose check_no equals the escaped sheet number.
            return string.Format(sql2, table, sheetNo == null ? null : sheetNo.Replace("'", "''"), sql);
        }

        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Returns null rather than an empty list, so callers have to treat null as no scheme
            // prices.
            return null;
        }

        /// <summary>
        /// 获取明细合计列
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<PDDetailDTO> GetFooterDTO(List<PDDetailDTO> details)
        {
            // Exactly one row comes back. It is either the totals row or an empty row labelled 合计
            // when details is null or has no rows.
            var dtos = new List<PDDetailDTO>();
            if (details != null && details.Count > 0)
            {
                var stock_qty = 0.0m;
                var check_qty = 0.0m;
                var balance_qty = 0.0m;
                var in_price = 0.0m;
                var check_amt = 0.0m;
                var in_amount = 0.0m;
                var sale_amount = 0.0m;
                var stock_amt = 0.0m;
                var stock_sale_amt = 0.0m;
                var check_sale_amt = 0.0m;

                foreach (var d in details)
                {
                    // Null fields count as 0. For example, stock_qty values 10, null and 2.5 total
                    // 12.5.
                    stock_qty += d.stock_qty ?? 0;
                    check_qty += d.check_qty ?? 0;
                    balance_qty += d.balance_qty ?? 0;
                    // in_price is summed like the amounts, so two rows priced 3 and 4 show 7 in
                    // the footer, not an average.
                    in_price += d.in_price ?? 0;
                    check_amt += d.check_amt ?? 0;
                    in_amount += d.in_amount ?? 0;
                    sale_amount += d.sale_amount ?? 0;
                    stock_amt += d.stock_amt ?? 0;
                    stock_sale_amt += d.stock_sale_amt ?? 0;
                    check_sale_amt += d.check_sale_amt ?? 0;
                }

                var total = new PDDetailDTO();
                total.item_no = "合计";
                total.stock_qty = stock_qty;
                total.check_qty = check_qty;
                total.balance_qty = balance_qty;
                total.in_price = in_price;
                total.check_amt = check_amt;
                total.in_amount = in_amount;
                total.sale_amount = sale_amount;
                total.stock_amt = stock_amt;
                total.stock_sale_amt = stock_sale_amt;
                total.check_sale_amt = check_sale_amt;
                dtos.Add(total);
            }

            // This branch is reached only when details was null or empty; the fallback row leaves
            // every numeric field unset.
            if (dtos.Count == 0)
            {
                var total = new PDDetailDTO();
                total.item_no = "合计";
                dtos.Add(total);
            }

            return dtos;
        }

        #region 商品回车显示事件相关代码
        /// <summary>
        /// 商品回车显示事件相关程序代码（商品自动提示信息）
        /// </summary>
        /// <param name="dicQueryParams">头的查询参数</param>
        /// <returns></returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Item entry, scan, item selection and import all delegate to CreateBaseWhereExpr, so
            // a predicate added there applies to all four.
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 智能查找回车相关代码
        /// <summary>
        /// 智能查找回车相关程序代码（补全价格信息：商品数量价格和库存均已准备好）
        /// 门店盘点有些地方用到了搜索 很多地方用不到搜索出来的结果 所以需要下面这个方法来决定使用不使用搜索出来的东西来初始化
        /// DistinctInnerItemInfo item：商品对象
        /// string stockNo：仓库编码
        /// Dictionary queryParams：头部查询条件
        /// string curOperId：当前操作员
        /// string curBranchNo：当前机构
        /// </summary>
        protected void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
        }

        /// <summary>
        /// 智能查找回车相关程序代码
        /// </summary>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 选择商品回车相关代码
        /// <summary>
        /// 选择商品相关程序代码
        /// </summary>
        /// <param name="dicQueryParams">头的查询参数</param>
        /// <returns></returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 补全价格信息方法
        public void CompletePriceInfo(List<PDDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
        }
        #endregion


        /// <summary>
        /// 导入商品相关代码
        /// </summary>
        /// <param name="dicQueryParams">头的查询参数</param>
        /// <returns></returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 生成部分有业务相关自定义的搜索过滤条件（主要针对相对参数SQL过滤）
        /// </summary>
        /// <param name="dicQueryParams">头部查询条件</param>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // The list is returned empty, so no extra predicate narrows the item query.
            var exprs = new List<Expression<Func<InnerItemInfo, bool>>>();

            return exprs;
        }
        #endregion

        #region 门店盘点打印相关
        /// <summary>
        /// 创建门店盘点的打印信息
        /// </summary>
        /// <param name="master">门店盘点的头对象</param>
        /// <param name="details">门店盘点的明细集合</param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, PDMasterDTO master, List<PDDetailDTO> details)
        {
            // Builds one HTML table into printDto.content: header lines, a nested four-column
            // detail table, a totals table and the memo. Width, font size and title height come
            // from printDto.
            StringBuilder sb = new StringBuilder();
            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            //父标题
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">差异处理单</td></tr>");
            sb.Append("<tr><td colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-------------------------------------------------</td></tr>");
            // Values are HTML-encoded, so characters such as < or & in a sheet number or name
            // print as text.
            sb.Append("<tr><td colspan=\"2\">No:" + System.Net.WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td colspan=\"2\">盘点仓库:" + System.Net.WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            //盘点类型
            string CheckType = master.oper_range.Trim();
            // oper_range codes "0" to "3" get a label. Any other code, for example "5", is printed
            // as its trimmed code.
            switch (master.oper_range.Trim())
            {
                case "0":
                    CheckType = "全场盘点";
                    break;
                case "1":
                    CheckType = "单品盘点";
                    break;
                case "2":
                    CheckType = "类别盘点";
                    break;
                case "3":
                    CheckType = "品牌盘点";
                    break;
            }

            sb.Append("<tr><td colspan=\"2\">盘点范围:" + System.Net.WebUtility.HtmlEncode(CheckType) + "</td></tr>");
            //审核时间
            sb.Append("<tr><td colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.Value.ToString("yyyy-MM-dd")) + "</td></tr>");
            //审核人
            sb.Append("<tr><td colspan=\"2\">审核人：" + System.Net.WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            //制单人
            sb.Append("<tr><td colspan=\"2\">制单人：" + System.Net.WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-------------------------------------------------</td></tr>");
            //详细信息部分
            sb.Append("<tr><td colspan=\"2\">");
            sb.Append("<table border=\"0\"  style=\"width:97%;table-layout:fixed;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr>");
            sb.Append("<th style=\"font-weight:normal;\" align=\"left\">货号</th>");
            sb.Append("<th style=\"font-weight:normal;\" align=\"right\">库存数</th>");
            sb.Append("<th style=\"font-weight:normal;\" align=\"right\">盘点数</th>");
            sb.Append("<th style=\"font-weight:normal;\" align=\"right\">差异</th>");
            sb.Append("</tr>");

            // Running totals use the unrounded values; rounding happens only when a value is
            // printed.
            decimal stock_qty = 0m;
            decimal check_qty = 0m;
            decimal balance_qty = 0m;
            foreach (var det in details)
            {
                sb.Append("<tr>");
                sb.Append("<td style=\"width: 35%;word-wrap: break-word;\">" + System.Net.WebUtility.HtmlEncode(det.item_no.Trim()) + "</td>");
                // Math.Round with two digits uses banker's rounding by default, so 3.456 prints as
                // 3.46 and 2.345 prints as 2.34.
                sb.Append("<td style=\"text-align: right\">" + Math.Round(Convert.ToDecimal(det.stock_qty), 2).ToString().Trim() + "</td>");
                sb.Append("<td style=\"text-align: right\">" + Math.Round(Convert.ToDecimal(det.check_qty), 2).ToString().Trim() + "</td>");
                sb.Append("<td style=\"text-align: right\">" + Math.Round(Convert.ToDecimal(det.balance_qty), 2).ToString().Trim() + "</td>");
                sb.Append("</tr>");
                sb.Append("<tr><td colspan=\"4\">" + System.Net.WebUtility.HtmlEncode(det.item_name) + "</td></tr>");

                // Convert.ToDecimal on a null value gives 0, so a row without check_qty adds
                // nothing here and prints 0 above.
                stock_qty += Convert.ToDecimal(det.stock_qty);
                check_qty += Convert.ToDecimal(det.check_qty);
                balance_qty += Convert.ToDecimal(det.balance_qty);
            }
            sb.Append("</table>");
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-------------------------------------------------</td></tr>");
            sb.Append("<tr>");
            sb.Append("<td colspan=\"2\">");
            // The totals table uses a fixed font size of 12 instead of printDto.fontSize. Its
            // first cell takes the same 35% width as the item column, so the three sums line up
            // under the detail columns.
            sb.Append("<table border=\"0\" style=\"width: 100%; table-layout: fixed; font-size: 12\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<td style=\"width: 35%; word-wrap: break-word\">合计:</td>");
            sb.AppendFormat("<td style=\"text-align: right\">{0}&ensp;</td>", Math.Round(Convert.ToDecimal(stock_qty), 2).ToString());
            sb.AppendFormat("<td style=\"text-align: right\">{0}&ensp;</td>", Math.Round(Convert.ToDecimal(check_qty), 2).ToString());
            sb.AppendFormat("<td style=\"text-align: right\">{0}&ensp;</td>", Math.Round(Convert.ToDecimal(balance_qty), 2).ToString());
            sb.Append("</table>");
            sb.Append("</td>");
            sb.Append("</tr>");

            sb.Append("<tr><td  colspan=\"2\">备注：" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }
        #endregion

        #region 适应STM.EXE的变更
        /// <summary>
        /// 对商品集合进行校验
        /// </summary>
        /// <param name="items">商品集合</param>
        /// <param name="itemNo">未能查询到数据的情况下，用于显示给客户端显示的错误信息；查询到数据时与该参数无关</param>
        /// <param name="validItems">校验后的经营范围内的商品集合</param>
        /// <param name="msg">当是集合元素个数为0或两个以上时，该参数用于传出给客户端的错误信息</param>
        /// <returns></returns>
        protected new int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // validItems is set before any check, so it is never left unassigned, even on a
            // failure path.
            validItems = new List<InnerItemInfo>();

            // A null list is treated like an empty one and reported as not found.
            var listTmp = items ?? new List<InnerItemInfo>();

            //商品不存在
            if (listTmp.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            //只有一条记录的时候，要检查商品状态、是否管理库存、是否是捆绑商品、淘汰情况等等
            else if (listTmp.Count == 1)
            {
                // With exactly one match, the checks run in order: status, then stock or bundle,
                // then retired. The first failure sets msg. With two or more matches these checks
                // are skipped and only the filter below applies.
                var itemTmp = listTmp.First();

                if (itemTmp.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许处理！", itemNo);
                    return 0;
                }

                if (itemTmp.item_stock != "1" && itemTmp.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生盘点业务！", itemNo);
                    return 0;
                }

                if (itemTmp.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }

            // Keeps items that are not retired (sale_flag not "2") and either keep stock
            // (item_stock "1") or are bundles (combine_sta "1"); status is not part of this
            // filter.
            validItems = listTmp
                .Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1"))
                .ToList();

            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            // The count is the return value. For example, three matches with one retired return 2,
            // and msg is left as it was.
            return validItems.Count;
        }

        /// <summary>
        /// 详见父类
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Same filter as ValidateItems but without messages; a null list throws
            // ArgumentNullException from Where.
            var validItems = items
                .Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1"))
                .ToList();
            return validItems;
        }

        /// <summary>
        /// 详见父类
        /// </summary>
        /// <param name="item"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Same checks, order and messages as the single-match branch of ValidateItems, except
            // that the message names item.item_no instead of the number the user typed.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许处理！", item.item_no);
                return false;
            }

            if (item.item_stock != "1" && item.combine_sta != "1")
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
        /// 详见父类
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected PDItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // spec, tax and cost_price are filled from purchase_spec, purchase_tax and avg_cost;
            // the other fields keep their names, including the current stock_qty.
            var dto = new PDItemDTO()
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
                stock_qty = item.stock_qty
            };
            return dto;
        }

        /// <summary>
        /// 详见父类
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected PDDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // A fresh detail starts with zero quantities and amounts and an empty memo. Unlike
            // Convert2ItemDTO, no stock_qty, sale_price or product_area is copied.
            var dto = new PDDetailDTO()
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
                large_qty = 0,
                real_qty = 0,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo = "",
            };
            return dto;
        }
        #endregion
    }
}
