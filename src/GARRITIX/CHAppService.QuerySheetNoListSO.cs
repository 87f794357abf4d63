/*
 * Finds unapproved "SO" sheet numbers by collecting filter expressions for the sheet type, an
 * optional sheet-number fragment and a branch scope, then running one paged repository query and
 * converting the resulting page. The branch scope depends on whether the login branch is "0000",
 * the area flag, the hq_wholesale system setting and the trade type. Each case either matches the
 * first four characters of branch_no against the login branch or against a granted-branch list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class CHAppService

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
            // Every expression added below is passed together as the predicate list of the
            // repository query at the end.
            List<Expression<Func<t_wm_sheet_master, bool>>> expressions = new List<Expression<Func<t_wm_sheet_master, bool>>>();
            // 单据类型
            expressions.Add(m => m.trans_no == sheetType);
            // A null or blank query adds no sheet-number filter.
            if (!string.IsNullOrWhiteSpace(query))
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
                    // This builds the granted branch list starting from "0000" for the given area.
                    // A row then matches when the four-character prefix of its branch_no is in
                    // this list.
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
                        // With wholesale enabled, headquarters uses the same granted-branch lookup
                        // as the area case instead of matching only its own prefix.
                        IOperGrantService operGrantSrv = new OperGrantService();
                        List<string> branchNoList = operGrantSrv.GetGrantBranch1(string.Empty, "0000", isArea, areaNo, "0").GrantBranchNoList();
                        expressions.Add(m => branchNoList.Contains(m.branch_no.Substring(0, 4)));
                    }
                }
            }
            //非总部登录
            else
            {
                // Only tradeType "1" widens the scope to granted branches. Any other value,
                // including null, falls through to the exact login-branch prefix match.
                if (tradeType == "1")//配送出
                {
                    IOperGrantService operGrantSrv = new OperGrantService();
                    // Unlike the headquarters cases, the grant lookup here starts from the login
                    // branch rather than "0000".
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
            // Paging happens inside the repository, ordered by sheet_no, and total is filled
            // through the out parameter by this call.
            var list = Repository.Query<t_wm_sheet_master, string>(predicate: expressions, orderBy: m => m.sheet_no, pageIndex: pageIndex, pageSize: pageSize, total: out total);
            // This re-sorts only the already fetched page, newest oper_date first. Which rows make
            // up the page is still decided by the sheet_no order above.
            var sheetListD = list.OrderByDescending(t => t.oper_date);
            // The sorted page is converted to plain objects for the caller.
            List<object> sheetList = Convert2SheetNoDTOSO(sheetListD);
            return sheetList;
        }


    }
}
