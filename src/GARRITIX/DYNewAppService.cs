/*
 * Extends DYAppService's approval flow and adds a stock lookup. After a distribution sheet is
 * approved, AfterApprove first writes a DO sheet into t_im_sheet_master and t_im_sheet_detail,
 * inserting it unapproved and then updating only its approval columns, and only afterwards hands
 * control to the base hook. Messages from both steps accumulate in the shared ref err string.
 * GetRealQty is independent and queries t_im_branch_stock with parameterized SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYNewAppService: DYAppService
    {
        #region 属性
        /// <summary>
        /// Created once per service instance and reused by every CreateQuickDIMaster call for DO
        /// sheet numbers and for the DO check setting.
        /// </summary>
        private ISheetNoService _sheetNoSrv = new SheetNoService();
        private IDOSetting _doSetSrv = new DOSetting();
        #endregion

        #region 总部实物仓库存
        public decimal GetRealQty(string itemNo, string branch_no)
        {
            string sql = "select * from t_im_branch_stock {0}";
            List<object> parameters = new List<object>();
            StringBuilder where = new StringBuilder();
            where.Append("WHERE 1=1 ");
            if (!string.IsNullOrEmpty(branch_no))
            {
                // branch_no may list several codes separated by commas; each is trimmed of spaces
                // and then of single quotes, so "'0001', 0002" yields @branch0 = 0001 and @branch1
                // = 0002, matched against the first four characters of branch_no.
                string[] branches = branch_no.Split(',');
                List<string> names = new List<string>();
                for (int i = 0; i < branches.Length; i++)
                {
                    names.Add("@branch" + i);
                    parameters.Add(new SqlParameter("@branch" + i, branches[i].Trim().Trim('\'')));
                }
                where.Append(" AND left(branch_no,4) IN(" + string.Join(",", names) + ")");
            }
            where.Append(" AND item_no=@item_no");
            parameters.Add(new SqlParameter("@item_no", itemNo ?? string.Empty));
            sql = string.Format(sql, where);

            // Only the first returned row is read; quantities are not summed across matching
            // branches, and when no row comes back the method returns 0.
            var item = Repository.Database.SqlQuery<t_im_branch_stock>(sql, parameters.ToArray()).FirstOrDefault();
            if (item != null)
            {
                return item.stock_qty.Value;
            }
            return 0;
        }
        #endregion

        #region 审核或取消审核配送单就处理快速直调出库
        /// <summary>
        /// 快速直调出库下写入DO单到t_im_sheet_master、t_im_sheet_detail
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool AfterApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // The DO sheet is created before the base hook runs, so base.AfterApprove receives err
            // already carrying the DO message.
            DealQuickDI(master, details, operId, ref err);
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 新增快速直调出库单
        /// </summary>
        /// <param name="master"></param>
        /// <param name="err"></param>
        /// <param name="operId"></param>
        private void DealQuickDI(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, ref string err)
        {
            string sheetNo = master.sheet_no.Trim();

            // ReSharper disable once ArgumentsStyleLiteral
            t_im_sheet_master doMaster = CreateQuickDIMaster(master, operId);

            // 明细
            var doDetails = CreateQuickDIDetail(doMaster, details);

            // 金额
            doMaster.sheet_amt = doDetails.Sum(s =>s.sub_amt);

            // The header amount is the sum of the detail sub_amt values and is set before this
            // insert, so header and details go out together in the first Save.
            this.Repository.Add(doMaster);
            this.Repository.Add<t_im_sheet_detail>(doDetails);
            this.Repository.Save();

            // 更新主表审核信息
            t_im_sheet_master approveDO = CreateQuickApproveDIMaster(doMaster, operId);
            List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>> upProps = GetDIMasterApproveProperties();
            this.Repository.UpdateProperties(approveDO, upProps);
            this.Repository.Save();
            // Appends rather than overwrites: an empty err gets the message alone, otherwise the
            // message is joined on with a comma prefix.
            if (string.IsNullOrEmpty(err))
            {
                err = "机构[" + doMaster.branch_no + "]已进行快速审核直调出库处理,单号为[" + doMaster.sheet_no + "]！";
            }
            else
            {
                err += ",且机构[" + doMaster.branch_no + "]已进行快速审核直调出库处理,单号为[" + doMaster.sheet_no + "]！";
            }
        }
        /// <summary>
        /// 新增快速直调出库单表头
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        private t_im_sheet_master CreateQuickDIMaster(t_pm_sheet_master dto, string operId)
        {
            if (dto == null)
            {
                return null;
            }
            t_im_sheet_master m = new t_im_sheet_master();
            // Source and destination are swapped: the DO's branch is the order's d_branch_no plus
            // "01" (e.g. 0002 becomes 000201), and its d_branch_no is the order's branch_no.
            m.branch_no = dto.d_branch_no + "01";
            m.memo = "系统快速生成直调出库单";
            m.supcust_no = string.Empty;
            m.d_branch_no = dto.branch_no;
            m.sheet_no = _sheetNoSrv.GetSheetNo("DO", dto.d_branch_no);
            // Substring(0, 4) requires d_branch_no to have at least four characters; a shorter
            // value throws ArgumentOutOfRangeException.
            m.branch_flag = dto.d_branch_no.Substring(0, 4);
            m.oper_id = operId;
            m.order_man = dto.order_man;
            m.oper_date = DateTime.Now;
            m.time_stamp = dto.time_stamp;
            m.voucher_no = dto.sheet_no;
            if (!string.IsNullOrEmpty(m.voucher_no) && m.voucher_no.StartsWith("MD"))
                m.md_flag = "1";
            m.approve_flag = ApproveFlag.NotApproved;
            m.order_status = OrderStatus.Not;
            m.db_no = "-";
            m.trans_no = "DO";
            // check_flag is set to 0 only when DoCheck returns true; otherwise this method leaves
            // it unset.
            if (_doSetSrv.DoCheck())
            {
                m.check_flag = "0";
            }
            return m;
        }
        /// <summary>
        /// 刷新明细价格
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        private void RefreshDIDetailPrice(t_im_sheet_master master, List<t_im_sheet_detail> details)
        {
            List<string> itemNos = details.Select(p => p.item_no).Distinct().ToList();
            var salePrice = getItemPriceBase(itemNos, master.d_branch_no, "2");
            // Once any price comes back, every detail must have a matching item_no in the result,
            // because First throws InvalidOperationException when none matches; with no prices at
            // all, details keep their current sale_price.
            if (salePrice.Any())
            {
                details.ForEach(p => p.sale_price = salePrice.First(s => s.item_no == p.item_no).price);
            }
        }
        /// <summary>
        /// 更新直调主表审核信息
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        private t_im_sheet_master CreateQuickApproveDIMaster(t_im_sheet_master master, string operId)
        {
            t_im_sheet_master m = new t_im_sheet_master();
            m.sheet_no = master.sheet_no;
            m.branch_no = master.branch_no;
            m.d_branch_no = master.d_branch_no;
            m.order_man = master.order_man;
            m.time_stamp = master.time_stamp;
            m.confirm_man = operId;
            m.work_date = DateTime.Now;
            m.approve_flag = ApproveFlag.Approved;
            return m;
        }
        #endregion
    }
}
