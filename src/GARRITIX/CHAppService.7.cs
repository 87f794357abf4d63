using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Config;
using EVMETOR.ESHOP5.Common.Helpers;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Entity.Enums;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Message;
using EVMETOR.ESHOP5.Domain.Core.BusinessHelper;
using EVMETOR.ESHOP5.Domain.Message.Log;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Content.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class CHAppService : BaseBusinessAppService<CHMasterDTO, CHDetailDTO, CHOrderDTO, CHItemDTO,
        t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 送货订单单号检索
        /// </summary>
        /// <param name="sheetType">大类</param>
        /// <param name="loginBranchNo">检索起始机构</param>
        /// <param name="tradeType">交易类型</param>
        /// <param name="query">检索项</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="total">总记录数</param>
        /// <param name="isArea">是否区域</param>
        /// <param name="areaNo">区域编码</param>
        public List<object> QuerySheetNoListSO(string sheetType, string loginBranchNo, string tradeType, string query, int? pageIndex, int? pageSize, out int total, bool isArea =false ,string areaNo = null)
        {
            #region 组合查询表达式
            // Every predicate collected here is handed to Repository.Query together.
            List<Expression<Func<t_wm_sheet_master, bool>>> expressions = new List<Expression<Func<t_wm_sheet_master, bool>>>();
            // 单据类型
            expressions.Add(m => m.trans_no == sheetType);
            // query must not be null, because Trim is called on it before the emptiness test.
            if (!string.IsNullOrEmpty(query.Trim()))
                // 检索项（单号）
                expressions.Add(m => m.sheet_no.Contains(query.Trim()));                
            //集团设置
            bool SysSet_WholeSale = _sysSetSrv.GetSystemValByVarId("hq_wholesale", "0", true) == "1" ? true : false;
            //总部登录
            if (loginBranchNo == "0000")
            {
                //查询条件区域
                if (isArea)
                {
                    IOperGrantService operGrantSrv = new OperGrantService();
                    // Only the first four characters of branch_no are compared, so any granted
                    // code longer than four characters never matches.
                    List<string> branchNoList = operGrantSrv.GetGrantBranch1(string.Empty, "0000", isArea, areaNo, "0").GrantBranchNoList();
                    // 区域
                    expressions.Add(m => branchNoList.Contains(m.branch_no.Substring(0,4)));
                }
                //只查总部，不做处理
                else
                {
                    //只裸单
                    if (!SysSet_WholeSale)
                    {
                        // 机构编码（网络订单或配送出库单位置需要找到总部的补货中心）
                        expressions.Add(m => m.branch_no.Substring(0,4) == loginBranchNo);
                    }
                    //批发门店
                    else
                    {
                        // Same grant lookup as the area case, but with isArea false.
                        IOperGrantService operGrantSrv = new OperGrantService();
                        List<string> branchNoList = operGrantSrv.GetGrantBranch1(string.Empty, "0000", isArea, areaNo, "0").GrantBranchNoList();
                        expressions.Add(m => branchNoList.Contains(m.branch_no.Substring(0, 4)));
                    }
                }
            }
            //非总部登录
            else
            {
                // tradeType "1" widens the search to the branches granted under loginBranchNo. Any
                // other value limits it to the login branch itself.
                if (tradeType == "1")//配送出
                {
                    IOperGrantService operGrantSrv = new OperGrantService();
                    List<string> branchNoList = operGrantSrv.GetGrantBranch1(string.Empty, loginBranchNo, isArea, areaNo, "0").GrantBranchNoList();
                    expressions.Add(m => branchNoList.Contains(m.branch_no.Substring(0, 4)));
                }
                else//配送退
                {                    
                    // 机构编码（网络订单或配送出库单位置需要找到总部的补货中心）
                    expressions.Add(m => m.branch_no.Substring(0, 4) == loginBranchNo);                    
                }
            }
            // 单据状态
            expressions.Add(m => m.approve_flag == "0" && m.trans_no == "SO"); 
            #endregion
            // Paging is applied in sheet_no order, so the rows on a page are chosen by sheet
            // number.
            var list = Repository.Query<t_wm_sheet_master, string>(predicate: expressions, orderBy: m => m.sheet_no, pageIndex: pageIndex, pageSize: pageSize, total: out total);
            // The reordering by oper_date only affects the rows already on this page.
            var sheetListD = list.OrderByDescending(t => t.oper_date);
            List<object> sheetList = Convert2SheetNoDTOSO(sheetListD);
            return sheetList;
        }

        /// <summary>
        /// 按送货订单对账
        /// </summary>
        /// <param name="sheetNo">送货单号</param>
        /// <param name="voucherNo">配送出库单号</param>
        /// <param name="operId">制单人Id</param>
        /// <param name="operName">制单人姓名</param>
        /// <param name="branchNo">机构编码</param>
        /// <param name="branchName">机构名称</param>
        public CHContrastResponseDTO ContrastSheet(string sheetNo, string voucherNo, string operId, string operName, string branchNo, string branchName,ref string err , FocusHelper focus = null)
        {
            CHContrastResponseDTO cHContrastResponse = new CHContrastResponseDTO();
            // These checks sit outside the try, so missing arguments reach the caller as
            // exceptions instead of being reported through err.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(operId))
                throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException("branchNo");
            try
            {
                var sqlPara = new List<SqlParameter>();
                sqlPara.Add(new SqlParameter("@voucher_no", voucherNo));
                sqlPara.Add(new SqlParameter("@sheet_no", sheetNo));
                string sql = "";
                // Voucher numbers shorter than two characters make Substring throw here; the outer
                // catch turns that into err and a null result. An "SO" prefix reads the sent
                // quantities from the t_wm tables, any other prefix reads them from the t_im
                // tables.
                if(voucherNo.Substring(0,2) == "SO")
                {
                    // #item is the union of the items on this sheet and the items on the sheet
                    // named by its voucher_no, so an item on only one side still gets a row. For
                    // such an item, ISNULL(SUM(...), 0) gives 0 on the missing side. Barcodes are
                    // ISNULLed to '' because a NULL barcode would never satisfy the equality
                    // joins. Example: 10 sent, 8 received gives orgi_qty 10, real_qty 8, qty_err
                    // 1.
                    sql = @"
select branch_no,item_no,isnull(item_barcode,'') as item_barcode into #item
from
(
	select mt_do.branch_no, item_no,isnull(item_barcode,'') as item_barcode
	from t_im_sheet_master as mt_do
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_do.sheet_no = @sheet_no
	union
	select mt_ch.branch_no, item_no,isnull(item_barcode,'') as item_barcode
	from t_im_sheet_master as mt_ch
	inner join t_im_sheet_master as mt_do on mt_do.sheet_no = mt_ch.voucher_no
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_ch.sheet_no = @sheet_no
) as a;
select mt_do.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,dt_do.produce_date,dt_do.valid_date into #mt_do
from t_wm_sheet_master as mt_do
inner join t_wm_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
where exists(select 1 from t_im_sheet_master as mt_ch where mt_ch.voucher_no =  mt_do.sheet_no and mt_ch.sheet_no = @sheet_no);
select mt_ch.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,produce_date,valid_date into #mt_ch
		from t_im_sheet_master as mt_ch
		inner join t_im_sheet_detail as dt_ch on dt_ch.sheet_no = mt_ch.sheet_no
		where mt_ch.sheet_no = @sheet_no;
select a.place_no,b.place_name,a.branch_no,a.item_no into #stock
from t_im_stock_target as a
inner join t_bd_item_place as b on b.place_no = a.place_no and b.branch_no = a.branch_no
where exists(select 1 from #item as item where item.item_no = a.item_no) and (b.status = '0' and a.display_flag ='1')
;with base as (
	select item.item_no,bditem.item_subno,bditem.item_name,item.item_barcode,orgi_qty=isnull(sum(mt_do.real_qty),0),isnull(sum(mt_ch.real_qty),0)real_qty,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
	from #item as item
	left join #mt_do as mt_do on mt_do.item_no = item.item_no and mt_do.item_barcode = item.item_barcode
	left join #mt_ch as mt_ch on mt_ch.item_no = item.item_no and mt_ch.item_barcode = item.item_barcode
	left join #stock as stock on stock.branch_no = item.branch_no and stock.item_no = item.item_no
	left join t_bd_item_info as bditem on item.item_no = bditem.item_no
	group by item.item_no, bditem.item_subno, bditem.item_name, item.item_barcode,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
)
select item_no,item_subno,item_name,item_barcode,orgi_qty,real_qty,qty_err=(case when orgi_qty != real_qty then 1 else 0 end),produce_date,valid_date,unit_no,item_size,place_no,place_name
from base;
                        ";
                }
                else
                {
                    // Same batch as above, except that #mt_do takes the sent quantities from
                    // t_im_sheet_master and t_im_sheet_detail.
                    sql = @"
select branch_no,item_no,isnull(item_barcode,'') as item_barcode into #item
from
(
	select mt_do.branch_no, item_no,isnull(item_barcode,'') as item_barcode
	from t_im_sheet_master as mt_do
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_do.sheet_no = @sheet_no
	union
	select mt_ch.branch_no, item_no,isnull(item_barcode,'') as item_barcode
	from t_im_sheet_master as mt_ch
	inner join t_im_sheet_master as mt_do on mt_do.sheet_no = mt_ch.voucher_no
	inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
	where mt_ch.sheet_no = @sheet_no
) as a;
select mt_do.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,produce_date,valid_date into #mt_do
from t_im_sheet_master as mt_do
inner join t_im_sheet_detail as dt_do on dt_do.sheet_no = mt_do.sheet_no
where exists(select 1 from t_im_sheet_master as mt_ch where mt_ch.voucher_no =  mt_do.sheet_no and mt_ch.sheet_no = @sheet_no);
select mt_ch.sheet_no,item_no,isnull(item_barcode,'')item_barcode,real_qty,produce_date,valid_date into #mt_ch
		from t_im_sheet_master as mt_ch
		inner join t_im_sheet_detail as dt_ch on dt_ch.sheet_no = mt_ch.sheet_no
		where mt_ch.sheet_no = @sheet_no;
select a.place_no,b.place_name,a.branch_no,a.item_no into #stock
from t_im_stock_target as a
inner join t_bd_item_place as b on b.place_no = a.place_no and b.branch_no = a.branch_no
where exists(select 1 from #item as item where item.item_no = a.item_no) and (b.status = '0' and a.display_flag ='1')
;with base as (
	select item.item_no,bditem.item_subno,bditem.item_name,item.item_barcode,orgi_qty=isnull(sum(mt_do.real_qty),0),isnull(sum(mt_ch.real_qty),0)real_qty,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
	from #item as item
	left join #mt_do as mt_do on mt_do.item_no = item.item_no and mt_do.item_barcode = item.item_barcode
	left join #mt_ch as mt_ch on mt_ch.item_no = item.item_no and mt_ch.item_barcode = item.item_barcode
	left join #stock as stock on stock.branch_no = item.branch_no and stock.item_no = item.item_no
	left join t_bd_item_info as bditem on item.item_no = bditem.item_no
	group by item.item_no, bditem.item_subno, bditem.item_name, item.item_barcode,mt_do.produce_date, mt_do.valid_date, bditem.unit_no, bditem.item_size,stock.place_no,stock.place_name
)
select item_no,item_subno,item_name,item_barcode,orgi_qty,real_qty,qty_err=(case when orgi_qty != real_qty then 1 else 0 end),produce_date,valid_date,unit_no,item_size,place_no,place_name
from base;
                        ";
                }
                var list = new List<CHContrastDetailDTO>();
                // READ UNCOMMITTED lets the read proceed past rows locked by other writers, so the
                // result may include changes that are not yet committed. Nothing is written, so
                // committing only ends the transaction.
                using (var trans = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        var rows = Repository.Database.SqlQuery<CHContrastDetailDTO>(sql, sqlPara.ToArray());
                        // SqlQuery is deferred. ToList runs the batch here, inside the
                        // transaction, before Commit.
                        list = rows.ToList();
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw ex;
                    }
                }
                
                cHContrastResponse.rows = list;
                // The master is loaded after the transaction has ended and is not covered by it.
                cHContrastResponse.master = base.GetMaster(sheetNo);

                return cHContrastResponse;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex) {
                err = ex.Message;
                return null;
            }
        }

    }
}
