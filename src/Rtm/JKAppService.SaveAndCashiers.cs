/*
 * Implements the cash pay-in sheet side of JKAppService: hooks that the base sheet workflow calls
 * around delete, new save, update and approve, plus lookups for cashiers and payment ways. Before
 * a new save or an update, the master's sheet_amt is recomputed from the detail rows as par_value
 * times rate. After the save, the stored values are copied back into the master DTO for the
 * caller. The cashier queries filter t_sys_operator by cashier flag and branch, and also bring in
 * operator "1001". The limit properties read from _saleSet on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 现金交款单
    /// </summary>
    public partial class JKAppService
    {
        /// <summary>
        /// 单号服务
        /// </summary>
        private ISheetNoService _sheetNoSrv;


        #region 根据表头、表身和汇总列设置Grid
        #endregion

        #region 主表、表身查询条件下拉菜单
        /// <summary>
        /// Always returns exactly one summary row labelled "合计". With details, par_value is summed
        /// with null counted as 0: for 100, null and 50 the row holds 150. The rate is not applied
        /// here, unlike sheet_amt in the save hooks.
        /// </summary>
        public override List<JKDetailDTO> GetFooterDTO(List<JKDetailDTO> details)
        {
            List<JKDetailDTO> dtos = new List<JKDetailDTO>();
            if (details != null && details.Count > 0)
            {

                decimal totalvalue = 0;
                foreach (JKDetailDTO d in details)
                {
                    totalvalue += d.par_value.GetValueOrDefault(0);

                }

                JKDetailDTO dto = new JKDetailDTO
                {
                    cashier_id = "合计",
                    par_value = totalvalue,

                };

                dtos.Add(dto);
            }

            // Reached with an empty list only when details was null or empty, so the caller still
            // gets a "合计" row, but its par_value is left unset.
            if (dtos.Count == 0)
            {
                JKDetailDTO dto = new JKDetailDTO
                {
                    cashier_id = "合计",

                };

                dtos.Add(dto);
            }

            return dtos;
        }
        #endregion

        #region 删除单据
        /// <summary>
        /// 删除单据
        /// </summary>
        /// <param name="sheetNo">单号</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">分店</param>
        /// <param name="err">出错时会返回错误信息</param>
        /// <returns>返回是否删除成功</returns>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // The master is matched on the trimmed number exactly as stored, while details are
            // matched after trimming their stored sheet_no as well, so padded detail keys still
            // match.
            sheetNo = sheetNo.Trim();
            Repository.t_rm_payin_master.Remove(Repository.t_rm_payin_master.FirstOrDefault(x => x.sheet_no == sheetNo));
            // ToList runs the query first, so the Trim comparison is done in memory rather than in
            // the database.
            IEnumerable<t_rm_payin_detail> deletedDetails = Repository.t_rm_payin_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_rm_payin_detail.RemoveRange(deletedDetails);
            // The master and detail removals are committed in a single SaveChanges, and the method
            // reports success only when at least one row was affected.
            return Repository.SaveChanges() > 0;
        }
        #endregion

        #region 保存单据前的验证
        /// <summary>
        /// The base validation runs first, then the total is rebuilt from the details. For example,
        /// par 100 at rate 1 plus par 50 at rate 0.5 gives 125. A null par_value or rate counts as
        /// 0, so that row adds nothing.
        /// </summary>
        protected override void BeforeNewSave(t_rm_payin_master master, List<t_rm_payin_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            decimal? totMny = 0;
            foreach (t_rm_payin_detail r in details)
            {
                totMny += (r.par_value.GetValueOrDefault(0) * r.rate.GetValueOrDefault(0));
            }
            // Overwrites whatever total came from the client, so sheet_amt always matches the
            // details being saved.
            master.sheet_amt = totMny;
        }
        #endregion

        #region 单据-保存新单
        /// <summary>
        ///  处理服务端添加新单成功后需要返回的主表DTO的其它属性
        /// </summary>
        /// <param name="mstDTO">主表DTO对象</param>
        /// <param name="master">保存成功的主表实体对象</param>
        /// <param name="operId">操作员</param>
        /// <param name="operName">操作员名称</param>
        /// <param name="branchNo">当前分店</param>
        /// <param name="branchName">当前分店名称</param>
        protected override void DealNewReturnMasterDTO(JKMasterDTO mstDTO, t_rm_payin_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the values the server set during the save back to the DTO, such as the sheet
            // number, time_stamp and the recomputed sheet_amt, so the client shows what was
            // stored.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;//可refresh.
            mstDTO.oper_name = operName; //这两个可refresh.
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        #endregion

        #region 单据-修改单据
        /// <summary>
        /// 处理服务端修改单据成功后需要返回的主表DTO的其它属性
        /// </summary>
        /// <param name="mstDTO">主表DTO对象</param>
        /// <param name="master">保存成功的主表实体对象</param>
        /// <param name="operId">操作员</param>
        /// <param name="operName">操作员名称</param>
        /// <param name="branchNo">当前分店</param>
        /// <param name="branchName">当前分店名称</param>
        protected override void DealUpdateReturnMasterDTO(JKMasterDTO mstDTO, t_rm_payin_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Same copy-back as for a new sheet, so the client gets the refreshed time_stamp and
            // the total recomputed in BeforeUpdateSave.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;//可refresh.
            mstDTO.oper_name = operName; //这两个可refresh.
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        #endregion

        #region 单据-保存单身

        #endregion

        #region 单据-修改单身
        /// <summary>
        /// Lists the master columns handed to the base update. sheet_amt sits alongside the header
        /// fields so that the total recomputed in BeforeUpdateSave is included.
        /// </summary>
        protected override List<Expression<Func<t_rm_payin_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_rm_payin_master, object>>> list = new List<Expression<Func<t_rm_payin_master, object>>>();
            list.Add(e => e.branch_flag);
            list.Add(e => e.memo);    
            list.Add(e => e.selldate);
            list.Add(e=>e.payin_date);
            list.Add(e => e.sheet_amt);
            list.Add(e => e.oper_id);
            list.Add(e => e.oper_date);
            list.Add(e => e.branch_no);
            return list;
        }

        protected override void BeforeUpdateSave(t_rm_payin_master master, List<t_rm_payin_detail> details, List<t_rm_payin_detail> addedDetails, List<t_rm_payin_detail> deletedDetails, List<t_rm_payin_detail> updatedDetails, string operId, string branchNo)
        {
            // The base hook runs first, and the total is then rebuilt from the full details list,
            // not only the added or updated rows, so unchanged rows still count.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            decimal? totMny = 0;
            foreach (t_rm_payin_detail r in details)
            {
                totMny += (r.par_value.GetValueOrDefault(0) * r.rate.GetValueOrDefault(0));
            }
            master.sheet_amt = totMny;
        }
        #endregion

        #region 单据-审核单据
        /// <summary>
        /// 反写服务端审核成功返回的DTO对象的属性
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealApproveReturnMasterDTO(JKMasterDTO mstDTO, t_rm_payin_master master, string operId, string operName, string branchNo, string branchName)
        {
            // After approval, the DTO takes the approver from the calling operator, takes
            // work_date and time_stamp from the entity, and is marked approved.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        #endregion

        /// <summary>
        /// 根据传入branchNo判断是否是仓库
        /// </summary>
        /// <param name="loginBranchNo"></param>
        /// <returns></returns>
        public bool getBranchesById(string loginBranchNo)
        {
            // A new BranchService is created on each call. The result is true only when the
            // branch's trimmed trade_type equals "8".
            BranchService branchSrv = new BranchService();
            t_bd_branch_info branch = branchSrv.GetBranchInfo(loginBranchNo);
            if (branch.trade_type.Trim() == "8")
                return true;
            else
                return false;
        }

        /// <summary>
        /// 点选期初库存调出对话框的对应供货商的时候，查询其的商品型号，供选择
        /// </summary>
        /// <param name="supcustNo">供应商代码</param>
        /// <param name="branch_no">当前分店</param>
        /// <param name="msg">消息字符串</param>
        /// <returns></returns>
        public List<JKDetailDTO> GetDPDTOBySelectedSupcustNo(string supcustNo, string branch_no, out string msg)
        {
            msg = string.Empty;
            return null;

        }

        /// <summary>
        /// 根据新收银员列表
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>收银员列表</returns>
        public List<CashierDTO> QueryCashierById(string id, string branchNo)
        {

            // A blank id or branchNo returns null, not an empty list. Otherwise the trimmed id is
            // matched as a substring of oper_id.
            if (string.IsNullOrEmpty(id.Trim())) return null;
            if (string.IsNullOrEmpty(branchNo.Trim())) return null;
            // Returns cashiers of the given branch plus operator "1001" whatever its flag or
            // branch, ordered by oper_id and with names trimmed.
            IQueryable<CashierDTO> query = Repository.t_sys_operator.Where(o => o.oper_id.Contains(id.Trim())
                                                                  && ((o.cashier_flag == "1" && o.branch_no == branchNo) || o.oper_id == "1001"))
                                                                  .OrderBy(o => o.oper_id)
                                                                  .Select(o => new CashierDTO()
                                                                  {
                                                                      id = o.oper_id,
                                                                      name = o.oper_name.Trim()
                                                                  });
            return query.ToList();
        }


        /// <summary>
        /// 根据新收银员列表
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="branchNo">当前分店</param>
        /// <param name="status">状态</param>
        /// <returns>收银员列表</returns>
        public List<CashierDTO> QueryCashierById(string id, string branchNo, string status)
        {

            if (string.IsNullOrEmpty(id.Trim())) return null;
            if (string.IsNullOrEmpty(branchNo.Trim())) return null;
            // When a status is given, oper_status must also contain it, and that applies to the
            // "1001" row too.
            if (!string.IsNullOrEmpty(status))
            {
                IQueryable<CashierDTO> query = Repository.t_sys_operator.Where(o => o.oper_id.Contains(id.Trim())
                                                               && (((o.cashier_flag == "1" && o.branch_no == branchNo) || o.oper_id == "1001") && o.oper_status.Contains(status)))
                                                               .OrderBy(o => o.oper_id)
                                                               .Select(o => new CashierDTO()
                                                               {
                                                                   id = o.oper_id,
                                                                   name = o.oper_name.Trim()
                                                               });
                return query.ToList();
            }
            else
            {
                // Used when no status is given, so no oper_status condition is added.
                IQueryable<CashierDTO> query = Repository.t_sys_operator.Where(o => o.oper_id.Contains(id.Trim())
                                                                  && o.cashier_flag == "1" && o.branch_no == branchNo || o.oper_id == "1001")
                                                                  .OrderBy(o => o.oper_id)
                                                                  .Select(o => new CashierDTO()
                                                                  {
                                                                      id = o.oper_id,
                                                                      name = o.oper_name.Trim()
                                                                  });
                return query.ToList();
            }
        }
        /// <summary>
        /// 获取现金收银员列表
        /// </summary>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<CashierDTO> QueryCashiers(string query, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // Each expression in the list is handed to Repository.Query together with ordering by
            // oper_id and the paging values, and that call also sets total.
            List<Expression<Func<t_sys_operator, bool>>> filters = new List<Expression<Func<t_sys_operator, bool>>>();
            filters.Add(e => e.cashier_flag == "1");
            filters.Add(e => e.branch_no == branchNo);
            // A non-blank trimmed query must appear within either the operator id or the operator
            // name.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                filters.Add(e => e.oper_id.Contains(query.Trim()) || e.oper_name.Contains(query.Trim()));
            }
            IQueryable<t_sys_operator> data = Repository.Query<t_sys_operator, string>(filters, e => e.oper_id, true, pageIndex, pageSize, out total);

            List<CashierDTO> casherlst = data.Select(e => new CashierDTO
            {
                id = e.oper_id,
                name = e.oper_name.Trim(),

            }).ToList();
            #region 添加系统管理员

            // Operator "1001" is fetched separately, after paging, and appended to the end. The
            // returned list can therefore hold one more item than pageSize, and total counts only
            // the filtered cashiers.
            CashierDTO casherObj = Repository.t_sys_operator.Where(a => a.oper_id == "1001").Select(a => new CashierDTO
            {
                id = a.oper_id,
                name = a.oper_name.Trim()
            }).FirstOrDefault();
            casherlst.Add(casherObj);
            #endregion

            return casherlst;
        }

        /// <summary>
        /// 获取现金收银员列表
        /// </summary>
        /// <param name="query"></param>
        /// <param name="branchNo"></param>
        /// <param name="status"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<CashierDTO> QueryCashiers(string query, string branchNo, string status, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_sys_operator, bool>>> filters = new List<Expression<Func<t_sys_operator, bool>>>();
            filters.Add(e => e.cashier_flag == "1");
            filters.Add(e => e.branch_no == branchNo);
            // Only this overload filters on status. A null or empty status adds no condition.
            if (!string.IsNullOrEmpty(status))
                filters.Add(e => e.oper_status.Contains(status));
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                filters.Add(e => e.oper_id.Contains(query.Trim()) || e.oper_name.Contains(query.Trim()));
            }
            IQueryable<t_sys_operator> data = Repository.Query<t_sys_operator, string>(filters, e => e.oper_id, true, pageIndex, pageSize, out total);

            List<CashierDTO> casherlst = data.Select(e => new CashierDTO
            {
                id = e.oper_id,
                name = e.oper_name.Trim(),

            }).ToList();
            #region 添加系统管理员

            // As in the overload without status, the "1001" row is appended after paging and is
            // not subject to the status filter.
            CashierDTO casherObj = Repository.t_sys_operator.Where(a => a.oper_id == "1001").Select(a => new CashierDTO
            {
                id = a.oper_id,
                name = a.oper_name.Trim()
            }).FirstOrDefault();
            casherlst.Add(casherObj);
            #endregion

            return casherlst;
        }
        /// <summary>
        /// 获取现金交款单上显示的"交款最高限额"的值
        /// </summary>
        public int JKUpAlert
        {
            get
            {
                // Read from _saleSet on every access; nothing is cached in this class.
                return _saleSet.JKUpAlert();
            }
        }
        /// <summary>
        /// 获取现金交款单上显示的"交款最低限额"的值
        /// </summary>
        public int JKDownAlert
        {
            get
            {
                // Like JKUpAlert, read from _saleSet on each access.
                return _saleSet.JKDownAlert();
            }
        }
        /// <summary>
        /// 获取现金交款单上显示的"交款参考值"的值
        /// </summary>
        public int JKDownAmt
        {
            get
            {
                // Delegates to _saleSet on each access.
                return _saleSet.JKDownAmt();
            }
        }
        /// <summary>
        /// 获取现金交款单上显示的"交款参考值"的值
        /// </summary>
        public int JKUpAmt
        {
            get
            {
                // Delegates to _saleSet on each access.
                return _saleSet.JKUpAmt();
            }
        }
        /// <summary>
        /// 获取现金交款单上显示的"交款参考值"的值
        /// </summary>
        public int JKAmtFs
        {
            get
            {
                // Delegates to _saleSet on each access.
                return _saleSet.JKAmtFs();
            }
        }
        /// <summary>
        /// 据付款方式名称或简拼获取付款方式信息列表
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="payFlag">付款标志</param>
        /// <param name="pDto">唯一匹配时返回的付款方式Dto</param>
        /// <param name="msg"></param>
        /// <returns>匹配的记录数</returns>
        public int QueryPayWayByIdWithType(string query, string payFlag, out PayWayDTO pDto, ref string msg)
        {
            // pDto stays null unless exactly one payment way matches. A blank query returns 0
            // without setting msg.
            pDto = null;
            if (string.IsNullOrEmpty(query.Trim())) return 0;
            string[] notContain = "ORD,DJF,MOY,RTN".Split(',');
            List<Expression<Func<t_bd_payment_info, bool>>> filters = new List<Expression<Func<t_bd_payment_info, bool>>>();

            if (!string.IsNullOrEmpty(payFlag))
            {
                #region 贷记卡预存款和代金券不允许返回
                // Contains checks anywhere in the string, so "1|0" as well as "0" adds the
                // exclusion of the listed pay_way codes.
                if (payFlag.Contains("0"))
                {
                    filters.Add(t => !notContain.Contains(t.pay_way));
                }
                #endregion

                // payFlag is split on '|', and pay_flag must equal one of the parts. For example,
                // "0|2" allows "0" or "2".
                string[] arr = payFlag.Split(new char[] { '|' });
                filters.Add(t => arr.Contains(t.pay_flag));
            }

            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // The trimmed query is matched as a substring of the pay_way code only, not of the
                // name.
                filters.Add(t => t.pay_way.Contains(query.Trim()));
            }
            // Only payment ways whose jk_flag is "1" are returned.
            filters.Add(t => "1".Equals(t.jk_flag));

            // Results are ordered by pay_way, with no paging arguments passed.
            List<t_bd_payment_info> PaymentWayInfo = Repository.Query<t_bd_payment_info, string>(filters, e => e.pay_way, true).ToList();
            int total = PaymentWayInfo.Count();

            // With exactly one match the DTO is filled from it. With several matches, pDto stays
            // null and msg is left untouched, and only the count is returned.
            if (total == 1)
            {
                t_bd_payment_info entity = PaymentWayInfo.FirstOrDefault();

                pDto = new PayWayDTO()
                {

                    pay_way = entity.pay_way,
                    pay_name = entity.pay_name,
                    rate = entity.rate,
                    jf_flag = entity.jf_flag,
                    jk_flag = entity.jk_flag,
                     pay_memo = entity.pay_memo

                };
            }
            else if (total == 0)
            {
                // Only the zero-match case sets msg, so callers can show it when the returned
                // count is 0.
                msg = "选择的付款方式不存在或此付款方式无需做缴款单！";
            }

            return total;
        }
    }
}
