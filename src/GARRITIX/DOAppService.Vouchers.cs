using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService
    {
        #region 引单

        /// <summary>The open requisitions (DY) a distribution sheet can be made from, whose number or memo holds the query text.</summary>
        private IQueryable<DOVoucherNoDTO> imVoucherNoPQueryable(string query)
        {
            return SheetNoLists.PmVouchers<DOVoucherNoDTO>(Repository, "DY", query);
        }

        /// <summary>The open transfer requests (AP) a distribution sheet can be made from.</summary>
        private IQueryable<DOVoucherNoDTO> imVoucherNoIQueryable(string query)
        {
            return SheetNoLists.ImVouchers<DOVoucherNoDTO>(Repository, query);
        }

        /// <summary>
        /// The open transfer requests of a branch that are agreements (协议单据): those of the branch
        /// (d_branch_no) that the head office has agreed to (other_appr_flag "1").
        /// </summary>
        private IQueryable<DOVoucherNoDTO> imVoucherNoIQueryable(string query, string curBranchNo)
        {
            return SheetNoLists.ImVouchers<DOVoucherNoDTO>(Repository, query, curBranchNo);
        }

        /// <summary>The open sheets of a type in t_pm_sheet_master (pre-orders YD) a distribution sheet can be made from.</summary>
        private IQueryable<DOVoucherNoDTO> getImVoucherNoQueryable(string transNo, string query)
        {
            return SheetNoLists.PmVouchers<DOVoucherNoDTO>(Repository, transNo, query);
        }

        private List<object> Convert2SheetNoDTO1(IQueryable<t_im_sheet_master> masters)
        {
            return SheetNoLists.Of<GARRITIXSheetNoDTO1>(Repository, masters);
        }

        private List<object> Convert2SheetNoOnWareHouseDTO1(IQueryable<t_im_sheet_master> masters)
        {
            return SheetNoLists.Of<GARRITIXSheetNoDTO1>(Repository, masters);
        }

        private List<object> Convert2SheetNoDYDTO(IQueryable<t_pm_sheet_master> masters)
        {
            return SheetNoLists.Of<GARRITIXSheetNoDTO1>(Repository, masters);
        }

        private List<object> Convert2SheetNoPIDTO(IQueryable<t_pm_sheet_master> masters)
        {
            return SheetNoLists.OfPI(Repository, masters);
        }

        #endregion

        #region 快速入库

        /// <summary>
        /// 快速入库: the receiving branch's receipt (DI) of an approved distribution sheet, saved and approved at once;
        /// error tells the user the receipt's number.
        /// </summary>
        private void DealQuickDI(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, ref string error)
        {
            t_im_sheet_master diMaster = CreateQuickDIMaster(master, operId);
            List<t_im_sheet_detail> diDetails = CreateQuickDIDetail(diMaster, details);
            diMaster.sheet_amt = diDetails.Sum(d => d.sub_amt);
            Repository.Add(diMaster);
            Repository.Add(diDetails);
            Repository.Save();
            Repository.UpdateProperties(CreateQuickApproveDIMaster(diMaster, operId), GetDIMasterApproveProperties());
            Repository.Save();
            error += (string.IsNullOrEmpty(error) ? "" : ",且") + "机构[" + diMaster.d_branch_no + "]已进行快速审核收货处理,单号为[" + diMaster.sheet_no + "]！";
        }

        #endregion

        /// <summary>The cases (large_qty = real_qty / spec) and the amount of an imported line.</summary>
        private void RefreshLargeQty(DODetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault() / (d.spec.GetValueOrDefault() == 0 ? 1 : d.spec.Value);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
        }

        /// <summary>
        /// The lines of a sheet with their items' descriptions, class and brand names, the sending branch's stock
        /// (my_stock) and the receiving branch's (other_stock), in line order.
        /// </summary>
        private List<DODetailDTO> GetDetailBySql(string sheet_no)
        {
            return Repository.QueryReadUncommitted<DODetailDTO>(SheetDetailSql.Im, new SqlParameter("@sheet_no", sheet_no));
        }
    }
}
