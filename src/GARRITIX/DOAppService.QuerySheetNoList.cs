using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using EVMETOR.ESHOP5.Application.Core;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Web;
using Gma.QrCodeNet.Encoding;
using System;
using Gma.QrCodeNet.Encoding.Windows.Render;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.AutoMapper;
using System.Dynamic;
using System.Data.SqlClient;


using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net.Http;
using Newtonsoft.Json;



using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 订单service
    /// </summary>
    public partial class DOAppService
    {
        /// <summary>
        /// 查询订单单号集合
        /// </summary>
        /// <param name="sheetType"></param>
        /// <param name="tradeType"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<object> QuerySheetNoList(string sheetType, string tradeType, string curBranchNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            var result = new List<object>();
            switch (sheetType)
            {
                case "DY"://订货单
                    #region 机构调拨的超市订货单

                    var predicate = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                    predicate.Add(f => f.trans_no == sheetType); //表示订货单
                    // A null, empty or all-space query adds no sheet-number filter.
                    if (!string.IsNullOrWhiteSpace(query)) //机构调拨出按订货单号查询
                        predicate.Add(f => f.sheet_no.Contains(query.Trim()));
                    // Order sheets are filtered by branch unless tradeType is "0" and GarritixInOut is
                    // true. Only the first four characters of d_branch_no are compared, so
                    // curBranchNo is matched as a four-character prefix.
                    if (!"0".Equals(tradeType) || !GarritixInOut) //按机构查询
                        predicate.Add(f => f.d_branch_no.Substring(0, 4) == curBranchNo);
                    predicate.Add(f => f.approve_flag == "1" && (f.order_status == "0" || f.order_status == "1" || f.order_status == "3" || f.order_status == null)); //审核通过、订单状态（新增订单，修改后未提交的订单，部分收货的订单，null）
                    // total is set by the paged query, so it counts every matching sheet, not just
                    // this page.
                    var subItemQueryResult1 = Repository.Query(predicate, f => f.sheet_no, false, pageIndex, pageSize, out total);
                    result = Convert2SheetNoDYDTO(subItemQueryResult1);
                    #endregion
                    break;
                case "PI"://采购入库
                    #region 机构调拨的入库单
                    var predicate2 = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                    predicate2.Add(f => f.trans_no == sheetType); //表示采购入库单
                    if (!string.IsNullOrWhiteSpace(query)) //机构调拨出按订货单号查询
                        predicate2.Add(f => f.sheet_no.Contains(query.Trim()));
                    // This condition differs from the order-sheet case. tradeType "0" is limited to
                    // branch_flag "0000" when GarritixInOut is false; any other trade type to
                    // receipts whose branch_no starts with curBranchNo.
                    if ("0".Equals(tradeType) && !GarritixInOut) //机构调拨按总部查询
                        predicate2.Add(f => f.branch_flag == "0000"); //总部
                    else if (!"0".Equals(tradeType))
                        predicate2.Add(f => f.branch_no.Substring(0, 4) == curBranchNo);

                    // Unlike order sheets, status "3" (partly received) is not accepted here.
                    predicate2.Add(f => f.approve_flag == "1" && (f.order_status == "0" || f.order_status == "1" || f.order_status == null)); //审核通过、订单状态（新增订单，修改后未提交的订单，null）
                    var subItemQueryResult2 = Repository.Query(predicate2, f => f.sheet_no, false, pageIndex, pageSize, out total);
                    result = Convert2SheetNoPIDTO(subItemQueryResult2);
                    #endregion
                    break;
                // Any other sheet type gives an empty list and a total of 0, so callers never get
                // null.
                default:
                    total = 0;
                    break;
            }
            return result;
        }
    }
}
