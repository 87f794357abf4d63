/*
 * Implements the sheet workflow for t_fm_recpay_master and its detail rows by overriding hooks of
 * the generic sheet service. It builds master and detail entities from DTOs, sums detail amounts
 * into the master before each save, replaces all detail rows on update, and fills the DTOs sent
 * back after new, update and approve. On approval, when the pay way is the stored-value card flag
 * and the supcust_async_vip setting is 1, it finds the customer's bound VIP card, checks that the
 * balance covers sheet_amt, then writes the new balance and a consumption flow row. It also offers
 * branch lookups filtered by area, login branch, operator and trade type, a print counter, and
 * helpers that build the detail export table, the export file name and the export folder.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class RPAppService
    {

        /// <summary>
        /// Loads the first master whose sheet_no equals sheetNo and adds one to its print count, a
        /// null count counting as 0, so a never-printed sheet goes to 1 and one printed twice goes
        /// to 3.
        /// </summary>
        public void SetPrintNumber(string sheetNo)
        {
            t_fm_recpay_master master = this.Repository.t_fm_recpay_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            master.print_num = (master.print_num ?? 0) + 1;
            this.Repository.SaveChanges();
        }

        /// <summary>
        /// 获取往来销售单据实体
        /// </summary>
        /// <param name="wheres">查询条件</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">每页显示多少条</param>
        /// <param name="orderBy">排序字段</param>
        /// <param name="asc">升降序,1升序，-1降序</param>
        /// <param name="total">总共有多少条</param>
        /// <returns>往来销售返回对象</returns>
        public List<RPOrderDTO> GetOrders(List<Expression<Func<t_fm_recpay_master, bool>>> wheres, int? pageIndex, int? pageSize, Expression<Func<RPOrderDTO, object>> orderBy, bool asc, out int total, string CurrentBranchNo, string CurrentOperId)
        {

            #region 参数检查

            // pageIndex may be 0 but not negative, and pageSize must be positive; a null value
            // skips its check and is passed on unchanged to Repository.Query.
            if (pageIndex.HasValue && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            #endregion

            List<RPOrderDTO> rpOrders = new List<RPOrderDTO>();
            // Repository.Query gets the where clauses, oper_date as its ordering key and the
            // paging values, and sets total; the caller's orderBy is applied only afterwards, to
            // the DTOs built from this result.
            var rpMasters = this.Repository.Query<t_fm_recpay_master, DateTime?>(wheres, e => e.oper_date, false, pageIndex, pageSize, out total);
            // This is the overload that takes the current branch and operator, not the
            // one-parameter override further down.
            var orders = GetOrderDTO(rpMasters, CurrentBranchNo, CurrentOperId);
            // asc true sorts ascending by orderBy and false descending; a null orderBy keeps the
            // order the query produced.
            if (orderBy != null)
            {
                if (asc)
                {
                    orders = orders.OrderBy(orderBy);
                }
                else
                {
                    orders = orders.OrderByDescending(orderBy);
                }
            }
            // ToList runs the query; an empty result still gives an empty list, never null.
            var results = orders.ToList();
            if (results != null && results.Count > 0)
            {
                rpOrders.AddRange(results);
            }
            return rpOrders;
        }

        #region override methods       
        /// <summary>
        /// Yields null; GetOrders in this class calls the overload with branch and operator
        /// arguments instead.
        /// </summary>
        protected override IQueryable<RPOrderDTO> GetOrderDTO(IQueryable<t_fm_recpay_master> masters)
        {
            return null;
        }

        public override bool SheetPrtHideDetail
        {
            get
            {
                return true;  //打印单据去掉可以去掉详单区域
            }
        }

        /// <summary>
        /// Returns an empty RPMasterDTO whatever master is passed.
        /// </summary>
        protected override RPMasterDTO GetMasterDTO(t_fm_recpay_master master)
        {
           return new RPMasterDTO();
        }

        /// <summary>
        /// Returns exactly one totals row labelled 合计: each amount column is summed over details,
        /// e.g. should_amt values 10 and 5 give 15; with null or empty details the row carries only
        /// the label and default amounts.
        /// </summary>
        public override List<RPDetailDTO> GetFooterDTO(List<RPDetailDTO> details)
        {
            List<RPDetailDTO> dtList = new List<RPDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal should_amt = 0;
                decimal already_amt = 0;
                decimal not_amt = 0;
                decimal sheet_amt = 0;
                decimal other_amt = 0;
                foreach (RPDetailDTO dt in details)
                {
                    should_amt += dt.should_amt;
                    already_amt += dt.already_amt;
                    not_amt += dt.not_amt;
                    sheet_amt += dt.sheet_amt;
                    other_amt += dt.other_amt;
                }
                RPDetailDTO footDT = new RPDetailDTO() { voucher_no = "合计", should_amt = should_amt, already_amt = already_amt, not_amt = not_amt, sheet_amt = sheet_amt, other_amt = other_amt };
                dtList.Add(footDT);
            }
            // Reached only when details was null or empty, since the branch above always adds a
            // row otherwise.
            if (dtList.Count == 0)
            {
                RPDetailDTO footDT = new RPDetailDTO() { voucher_no = "合计"};
                dtList.Add(footDT);
            }
            return dtList;
        }


        /// <summary>
        /// Columns an approval writes to the master; they are the approval fields that
        /// CreateApproveMaster stamps.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_fm_recpay_master, object>>> properties = new List<Expression<Func<t_fm_recpay_master, object>>>(){
                e=>e.approve_flag,
                e=>e.confirm_man,
                e=>e.work_date
            };

            return properties;
        }
        /// <summary>
        /// Runs the base approval step first and stops if it fails; only after it may a
        /// stored-value card be debited, and every failure here returns false with err set.
        /// </summary>
        protected override bool AfterApprove(t_fm_recpay_master master, List<t_fm_recpay_detail> details, string operId, string branchNo, ref string err)
        {
            if (!base.AfterApprove(master, details, operId, branchNo, ref err))
                return false;

            // Customers whose supcust_no is also a VIP card_id and whose vip_bind_type is 1; the
            // query is only built here and runs at the Any check below.
            var query = from s in this.Repository.t_bd_supcust_info
                        join v in this.Repository.t_rm_vip_info on s.supcust_no equals v.card_id
                        where s.supcust_no == master.supcust_no && s.vip_bind_type == "1"
                        
                        select new { s,v };

            // The card debit happens only when pay_way matches the 储值卡支付 payment flag name,
            // compared case-insensitively, and the supcust_async_vip system value is 1.
            if (master.pay_way.ToUpper() == payment_flag.储值卡支付.ToString().ToUpper()&& _sysSetSrv.GetSystemValByVarId("supcust_async_vip", "0", true)== "1")
            {
                // Customers without a bound VIP card skip the debit, and the approval still
                // succeeds.
                if (query!=null && query.Select(x => x.s.supcust_no).Any())
                {
                    decimal remainAmt = 0;
                    string remainAmt1 = string.Empty;
                    // Fetches the card for supcust_no; the residual_amt column of its first row is
                    // the current balance.
                    var result = _vipSrv.GetSingleVipCard(master.supcust_no, Gvar.IsAreaOper, 2, "", branchNo, _branchSrv.IsVipOnly(branchNo), _branchSrv.IsExistsAreaVipType(branchNo));
                    if (result == null || result.Rows.Count == 0)
                    {
                        err = "储值卡不存在或者有效期不对！";
                        return false;
                    }

                    // Balance minus sheet_amt, a null sheet_amt counting as 0: a balance of 100
                    // with sheet_amt 30 leaves 70, while 20 against 30 gives -10 and fails with
                    // 金额不足.
                    remainAmt = Convert.ToDecimal(result.Rows[0]["residual_amt"].ToString());
                    remainAmt = remainAmt - (master.sheet_amt.HasValue ?  master.sheet_amt.Value : 0);
                    // The form returned by LockOper.AmountEncrypt is what VipPay stores as the
                    // card's residual_amt; the plain decimal goes into the flow row.
                    remainAmt1 = LockOper.AmountEncrypt(remainAmt);
                    if (remainAmt < 0)
                    {
                        err = "金额不足！";
                        return false;
                    }
                    // VipPay's string parameter takes the encoded amount and its decimal parameter
                    // the plain one; the pay count passed is 0.
                    if (!VipPay(master, branchNo, remainAmt1, remainAmt,0))
                    {
                        err = "储值扣款失败！";
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Debits the card in two steps: the new balance is saved to t_rm_vip_info, then a
        /// consumption row is inserted into t_rm_vip_savelist. Returns false when the insert
        /// affects no row or when either step throws.
        /// </summary>
        private bool VipPay(t_fm_recpay_master master, string branchNo, string remainAmt, decimal remainAmt1,int payCardNum)
        {
            try
            {
                //修改剩余金额
                t_rm_vip_info vip = new t_rm_vip_info()
                {
                    card_id = master.supcust_no,
                    card_no = master.supcust_no,
                    residual_amt = remainAmt,
                    vip_date = DateTime.Now
                };

                // Only these two properties are handed to UpdateProperties, for the card keyed by
                // supcust_no built above.
                var properties = new List<Expression<Func<t_rm_vip_info, object>>>();
                properties.Add(e => e.residual_amt);
                properties.Add(e => e.vip_date);

                this.Repository.UpdateProperties(vip, properties);
                // Saved on its own, before the flow row is written.
                this.Repository.Save();

                //插入储值卡消费流水
                var vipSaveCommand = new System.Text.StringBuilder();
                // Parameterized insert; the literals fix card_type '0', db_flag 1, oper_type '5',
                // the description 储值卡消费, an empty memo and a NULL new_cardno, and ope_date comes
                // from the database server's getdate().
                vipSaveCommand.Append(@"insert into t_rm_vip_savelist (");
                vipSaveCommand.Append(@"card_id,card_no,card_type,db_flag,branch_no,flow_no,oper_type,oper_id,ope_date,");
                vipSaveCommand.Append(@"consum_amt,remain_amt,new_cardno,oper_des,memo,pay_num)");
                vipSaveCommand.Append(@"values(");
                vipSaveCommand.Append(@"@cardId,");
                vipSaveCommand.Append(@"@cardNo,");
                vipSaveCommand.Append(@"'0',");//卡类别 储值卡
                vipSaveCommand.Append(@"1,");
                vipSaveCommand.Append(@"@branchNo,");
                vipSaveCommand.Append(@"@flowNo,");
                vipSaveCommand.Append(@"'5',");
                vipSaveCommand.Append(@"@cashierNo,");
                vipSaveCommand.Append(@"getdate(),@consumAmt,@remain_amt,NULL,'储值卡消费','',@pay_num)");
                // flow_no records the sheet number, oper_id comes from Gvar.OperId rather than the
                // operator passed to AfterApprove, consum_amt is the sheet amount and remain_amt
                // the plain balance.
                var cmdParms = new System.Data.SqlClient.SqlParameter[]
						{
                            new System.Data.SqlClient.SqlParameter("@cardId", master.supcust_no),
                            new System.Data.SqlClient.SqlParameter("@cardNo",master.supcust_no),
                            new System.Data.SqlClient.SqlParameter("@branchNo",branchNo),
                            new System.Data.SqlClient.SqlParameter("@flowNo",master.sheet_no),
                            new System.Data.SqlClient.SqlParameter("@cashierNo",Gvar.OperId),
                            new System.Data.SqlClient.SqlParameter("@consumAmt",master.sheet_amt),
                            new System.Data.SqlClient.SqlParameter("@remain_amt",remainAmt1),
                            new System.Data.SqlClient.SqlParameter("@pay_num",payCardNum)
						};
                // ExecuteSqlCommand returns the affected row count; fewer than one counts as
                // failure.
                if (this.Repository.Database.ExecuteSqlCommand(vipSaveCommand.ToString(), cmdParms) < 1) return false;

                return true;
            }
            catch(Exception)
            {
                // Exceptions are swallowed and reported only as false; AfterApprove then sets err
                // to 储值扣款失败.
                return false;
            }           
        }

        /// <summary>
        /// Replaces the sheet's details wholesale. Every stored row for the sheet number is
        /// removed, then details are inserted, so deletedDetails and updatedDetails are not
        /// applied one by one. BeforeUpdateSave runs first so that sheet_amt is summed before the
        /// master is written.
        /// </summary>
        protected override bool SaveUpdate(t_fm_recpay_master master, List<t_fm_recpay_detail> details, List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails, List<t_fm_recpay_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            #region 返回值重构
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            string sheetNo = master.sheet_no;
            // Stored sheet numbers are trimmed before comparing, so rows saved with trailing
            // spaces are still found and removed.
            List<t_fm_recpay_detail> delDetails = this.Repository.t_fm_recpay_detail.Where(x => x.sheet_no.Trim() == sheetNo).ToList();
            if (delDetails != null && delDetails.Count > 0)
            {
                this.Repository.Remove(delDetails);
                this.Repository.Save();
            }
            // details, the full list after editing, is what gets inserted; with null or empty
            // details the sheet ends up with no rows.
            if (details != null && details.Count > 0)
            {
                this.Repository.Add(details);
                this.Repository.Save();
            }
            // Only the columns from GetMasterUpdateProperties are written from the master built by
            // CreateUpdateMaster, including the sheet_amt just set by BeforeUpdateSave.
            List<Expression<Func<t_fm_recpay_master, object>>> masterUpdateParams = GetMasterUpdateProperties();
            this.Repository.UpdateProperties(master, masterUpdateParams);
            this.Repository.Save();
            // Always true here; failures of the repository calls surface as exceptions, not as a
            // false return.
            return true;
            #endregion
        }


        



        /// <summary>
        /// 删除单据
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">门店</param>
        /// <param name="err">错误信息</param>
        /// <returns>删除成功返回true </returns>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // Trimmed first so the master lookup and the detail match both use the bare sheet
            // number.
            sheetNo = sheetNo.Trim();
            // The master lookup compares the stored sheet_no exactly, while the details below
            // compare the trimmed stored value.
            var master = this.Repository.t_fm_recpay_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            if (master == null)
            {
                err = "单据【" + sheetNo + "】不存在！";
                return false;
            }
            // Removal is only staged; master and details are deleted together by the single
            // SaveChanges at the end.
            this.Repository.t_fm_recpay_master.Remove(master);
            // Loads every detail row into memory before filtering, so the trimming runs in C#
            // rather than in the database query.
            var del1 = this.Repository.t_fm_recpay_detail.ToList().Where(q => q.sheet_no.Trim() == sheetNo);
            base.Repository.t_fm_recpay_detail.RemoveRange(del1);

            // True when at least one row was deleted; the master alone counts as one.
            return this.Repository.SaveChanges() > 0;
        }

        /// <summary>
        /// After the base step, stamps each detail's coin_no with the master's pay_way and sets
        /// master.sheet_amt to the detail total, e.g. 12.5 and 7.5 give 20; an empty list gives 0.
        /// </summary>
        protected override void BeforeNewSave(t_fm_recpay_master master, List<t_fm_recpay_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            decimal? total = 0;
            foreach (t_fm_recpay_detail detail in details)
            {
                detail.coin_no = master.pay_way;
                total += detail.sheet_amt ?? 0;
            }
            master.sheet_amt = total;
        }

        /// <summary>
        /// Returns null for a null dto. A new sheet gets a fresh number from _sheetNoSrv for type
        /// RP and the login branch, starts unapproved, reuses oper_date as create_date, and keeps
        /// the login branch in branch_flag but the DTO's branch_no in other2.
        /// </summary>
        protected override t_fm_recpay_master CreateNewMaster(RPMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            t_fm_recpay_master master = new t_fm_recpay_master()
            {
                memo = dto.memo,
                supcust_no = dto.sup_no,
                is_internal = "0",
                approve_flag = ApproveFlag.NotApproved,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                com_flag = "0",
                time_stamp = dto.time_stamp,
                sheet_no = this._sheetNoSrv.GetSheetNo("RP", branchNo),
                trans_no = "RP",
                branch_flag = branchNo,
                create_date = dto.oper_date,
                other2 = dto.branch_no,
                create_operid = dto.oper_id,
                pay_way=dto.pay_way,                               
            };
            return master;
        }

        /// <summary>
        /// Copies the saved master's number, timestamp, amount, print count, pay way and customer
        /// back to the DTO; operator id and name come from the caller, not the master.
        /// </summary>
        protected override void DealNewReturnMasterDTO(RPMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.pay_way = master.pay_way;
            mstDTO.sup_no = master.supcust_no;  //解决在新增单据成功后，页面显示的没有内容的问题
        }

        /// <summary>
        /// Same as the new-sheet case but without pay_way and sup_no.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(RPMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Builds a detached master with sheet_no as key and only the fields an edit may change;
        /// sheet_amt is left for BeforeUpdateSave to fill, and approve_flag is reset to not
        /// approved.
        /// </summary>
        protected override t_fm_recpay_master CreateUpdateMaster(RPMasterDTO dto, string operId, string branchNo)
        {
            t_fm_recpay_master master = new t_fm_recpay_master()
            {
                sheet_no = dto.sheet_no,
                branch_flag = branchNo,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                pay_way=dto.pay_way,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
                other2 = dto.branch_no
            };
            return master;
        }

        /// <summary>
        /// Maps one detail DTO to a row of sheetNo; sheet_amt_native gets the same value as
        /// sheet_amt, and the DTO's memo is kept in other1.
        /// </summary>
        protected override t_fm_recpay_detail CreateDetail(string sheetNo, RPDetailDTO dto)
        {
            t_fm_recpay_detail detail = new t_fm_recpay_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                sheet_amt = dto.sheet_amt,
                sheet_amt_native = dto.sheet_amt,
                other1 = dto.memo,
                other2 = dto.other2,   //原打款标志
                other3 = dto.other3,
                chr_selected=dto.chr_selected,
                other_amt=dto.other_amt,
                num1=dto.num1,
                num2=dto.num2
            };
            return detail;
        }

        /// <summary>
        /// Columns a detail update may write; sheet_amt_native is listed beside sheet_amt because
        /// CreateDetail fills both from one value.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_fm_recpay_detail, object>>> properties = new List<Expression<Func<t_fm_recpay_detail, object>>>(){
                e=>e.sheet_amt,
                e=>e.sheet_amt_native,
                e=>e.other_amt,
                e=>e.other1
            };
            return properties;
        }
        /// <summary>
        /// Master columns SaveUpdate writes; sheet_amt is included so the total from
        /// BeforeUpdateSave reaches the database, while sheet_no, supcust_no and approve_flag are
        /// not listed.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_fm_recpay_master, object>>> properties = new List<Expression<Func<t_fm_recpay_master, object>>>(){
                e=>e.branch_flag,
                e=>e.memo,
                e=>e.other1,
                e=>e.sheet_amt,
                e=>e.pay_way,
                e=>e.oper_id,
                e=>e.oper_date
            };
            return properties;
        }

        /// <summary>
        /// Same stamping and summing as BeforeNewSave: a null detail amount counts as zero, so
        /// 30, null and 20 give 50.
        /// </summary>
        protected override void BeforeUpdateSave(t_fm_recpay_master master, List<t_fm_recpay_detail> details, List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails, List<t_fm_recpay_detail> updatedDetails, string operId, string branchNo)
        {
            // The base step runs first; the total is then taken from details as they stand after
            // it.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            decimal? total = 0;
            foreach (t_fm_recpay_detail detail in details)
            {
                detail.coin_no = master.pay_way;
                total += detail.sheet_amt ?? 0;
            }
            master.sheet_amt = total;
        }
        /// <summary>
        /// sheet_amt, pay_way and supcust_no come from the stored sheet because AfterApprove uses
        /// them to decide on and size the card debit.
        /// </summary>
        protected override t_fm_recpay_master CreateApproveMaster(RPMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            // A sheet that is no longer stored keeps the DTO's values; the validator then refuses it.
            t_fm_recpay_master stored = this.Repository.t_fm_recpay_master.FirstOrDefault(x => x.sheet_no == dto.sheet_no)
                ?? new t_fm_recpay_master { sheet_amt = dto.sheet_amt, pay_way = dto.pay_way, supcust_no = dto.sup_no };
            // The approver and current time go into confirm_man and work_date, which
            // GetMasterApproveProperties lists together with approve_flag.
            t_fm_recpay_master master = new t_fm_recpay_master()
            {
                sheet_no = dto.sheet_no,
                sheet_amt=stored.sheet_amt,
                branch_flag = branchNo,
                pay_way=stored.pay_way,
                supcust_no=stored.supcust_no,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                other2 = dto.branch_no
            };

            return master;
        }
        /// <summary>
        /// Only the approval fields and timestamp are copied back; the approver id and name come
        /// from the caller.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(RPMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        #endregion

        #region
        /// <summary>
        /// 根据门店查询
        /// </summary>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType,string tradeType, string filterTradeType,string clsNo, string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
        {
            // adm_customer_type is read once and decides below whether a regional login branch
            // also sees the branches it heads.
            var adm_customer_type = _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3", true);
            // A blank id returns null, not an empty list; otherwise open branches whose number
            // contains the trimmed id form the starting set.
            if (string.IsNullOrEmpty(id.Trim())) return null;


            var branchInfos = from b in this.Repository.t_bd_branch_info
                              where b.IsClose != "1" &&
                                     b.branch_no.Contains(id.Trim())                                    
                              select b;
            List<string> chainStoreBranches;

            #region 地区权限
            // Area mode matches branch_clsno exactly against the trimmed areaNo, then narrows by
            // chainStoreType using the numbers of all trade_type 1 branches.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                branchInfos = branchInfos.Where(b => b.branch_clsno == areaNo.Trim());
                chainStoreBranches = this.Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                // Case 1 keeps branches headed by 0000 that are not trade_type 1 and whose first
                // four characters are not such a branch number; case 0 keeps those headed by 0000
                // or starting with one; any other value adds no filter. If 0101 is a trade_type 1
                // branch, 010102 is kept by case 0 and dropped by case 1.
                switch (chainStoreType)
                {
                    case "1":
                        branchInfos = branchInfos.Where(e => (e.branch_header == "0000" && e.trade_type != "1") && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        branchInfos = branchInfos.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            #endregion
            #region 连锁非连锁
            else
            {
                // Outside branch 0000, only branches whose number starts with the login branch's
                // four characters are kept, e.g. login 0102 keeps 010201; with loginTradeType 1
                // and adm_customer_type 1, branches whose branch_header is the login branch are
                // kept too.
                if (branchNo.Trim() != "0000")
                {
                    #region 非总部且登录门店为区域门店
                    if (loginTradeType == "1" && adm_customer_type == "1")
                    {
                        branchInfos = branchInfos.Where(e =>
                           e.branch_no.Substring(0, 4) == branchNo.Trim() ||
                           e.branch_header == branchNo.Trim());
                    }
                    else
                    {
                        branchInfos = branchInfos.Where(e => e.branch_no.Substring(0, 4) == branchNo.Trim());
                    }
                    #endregion
                }
                else
                {
                    //总部并且操作员不是总部操作员
                    if (currentOperId != "1001")
                    {
                        // Branch 0000 with any operator id other than 1001 gets the same
                        // chainStoreType filter as area mode; operator 1001 gets no extra filter.
                        chainStoreBranches = this.Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                branchInfos = branchInfos.Where(e => (e.branch_header == "0000" && e.trade_type != "1") && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                branchInfos = branchInfos.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                        }
                    }
                }
            }
            #endregion

            #region 职能门店

            // tradeType and filterTradeType are |-separated lists: 2|5 keeps only trade types 2
            // and 5, and the same string in filterTradeType removes them.
            if (!string.IsNullOrEmpty(tradeType))
            {
                var arr = tradeType.Split(new char[] { '|' }).ToList();
                branchInfos = branchInfos.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split(new char[] { '|' }).ToList();
                branchInfos = branchInfos.Where(s => !arr.Contains(s.trade_type));
            }
            // The 5 check is a substring test on the whole string; when it matches, branches of
            // trade type 8 or 6 are dropped through a self-join and the set is ordered by
            // branch_no.
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                var query = from p in branchInfos
                            join left1 in this.Repository.t_bd_branch_info on p.branch_no equals left1.branch_no                               
                            where left1.trade_type != "8" && left1.trade_type != "6" 
                            select p;
                branchInfos = query.OrderBy(h => h.branch_no);
            }
            // Left join on apply_branch_no: a branch with no matching non-empty branch number
            // still appears, with apply_branch_no and apply_branch_name null.
            var result = from p in branchInfos
                         join b in this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null) on p.apply_branch_no equals b.branch_no into left1
                         from l1 in left1.DefaultIfEmpty()
                         select new BranchDTO()
                         {
                             id = p.branch_no,
                             name = p.branch_name,
                             man = p.branch_man,
                             tel = p.branch_tel,
                             apply_branch_no = l1.branch_no,
                             apply_branch_name = l1.branch_name
                         };
            return result.ToList();

            #endregion
        }

        /// <summary>
        /// 门店查询
        /// </summary>
        /// <param name="loginBranchNo"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0")
        {
            // Applies the same branch rules as QueryBranchById, except that the text matches
            // number or name, area mode matches branch_clsno by prefix, and branch 0000 with
            // adm_customer_type 2 is narrowed further; results can be paged.
            var adm_customer_type = _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3", true);
            var branchs = this.Repository.t_bd_branch_info.Where(b => b.IsClose != "1");

            // total starts at 1 and is set to the matching row count before paging.
            total = 1;

            #region 查询字段匹配
            // query and clsNo are trimmed and ignored when blank; clsNo matches branch_clsno as a
            // prefix.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
                branchs = branchs.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
                branchs = branchs.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            #endregion
            List<string> chainStoreBranches;
            #region 地区权限
            #region 地区查询

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Compares the first areaNo.Length characters of branch_clsno with areaNo, a
                // prefix match, where QueryBranchById needs equality.
                branchs = branchs.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                chainStoreBranches = this.Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                switch (chainStoreType)
                {
                    case "1":
                        branchs = branchs.Where(e => (e.branch_header == "0000" && e.trade_type != "1") && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        branchs = branchs.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            #endregion
            #region 连锁非连锁
            else
            {
                //非总部
                if (loginBranchNo.Trim() != "0000")
                {
                    //非总部且登录门店为区域门店
                    if (loginTradeType == "1" && adm_customer_type == "1")
                    {
                        branchs = branchs.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() ||
                            e.branch_header == loginBranchNo.Trim());
                    }
                    else
                    {
                        branchs = branchs.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    //总部并且操作员不是总部操作员
                    if (currentOperId != "1001")
                    {
                        // Same chainStoreType filter as in area mode; then, when adm_customer_type
                        // is 2, only branches whose number starts with the login branch number,
                        // here 0000, are kept.
                        chainStoreBranches = this.Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                branchs = branchs.Where(e => (e.branch_header == "0000" && e.trade_type != "1") && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                branchs = branchs.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                        }
                        //web操作员（零售业务外）
                        if (adm_customer_type == "2")
                        {
                            //地区
                            branchs = branchs.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                        }
                    }
                }
            }
            #endregion
            #endregion
            #region 包含职能 && 不包含职能
            // contrainTradeTypes is a |-separated list of trade types to keep.
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                var arr = contrainTradeTypes.Split(new char[] { '|' }).ToList();
                branchs = branchs.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split(new char[] { '|' }).ToList();

                // Exclusion joins each branch, on trimmed branch number, to branch rows whose
                // trade_type is not in filterTradeTypes, so a branch survives only if such a row
                // exists.
                var q = from q1 in branchs
                        join r in this.Repository.t_bd_branch_info.Where(t => (!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4 || true) && !arr.Contains(t.trade_type)) on q1.branch_no.Trim() equals r.branch_no.Trim()
                        select q1;
                branchs = q;
            }
            #endregion
            var bss = from t in branchs
                      join b in this.Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null) on t.apply_branch_no equals b.branch_no into left1
                      from l1 in left1.DefaultIfEmpty()
                      select new BranchDTO()
                      {
                          id = t.branch_no,
                          name = t.branch_name,
                          man = t.branch_man,
                          tel = t.branch_tel,
                          apply_branch_no = l1.branch_no,
                          apply_branch_name = l1.branch_name
                      };
            // total counts all matching rows before paging.
            total = bss.Count();
            // Paging is 1-based and needs both values: pageIndex 3 with pageSize 10 orders by id,
            // skips 20 and returns rows 21 to 30. Without both, every match is returned with no
            // explicit order.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                bss = bss.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return bss.ToList();
        }
        #endregion

        #region 导出方法

        /// <summary>
        /// Folder name under the web application root, used by GenerateExportDir.
        /// </summary>
        protected static readonly string _exportDirName = "ExportFiles";

        /// <summary>
        /// 转换ItemDetail结构为导出dataTable结构
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dt"></param>
        /// <param name="lst"></param>
        /// <returns></returns>
        public virtual bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, List<RPDetailDTO> lst, ref string error)
        {
            // Fails when sheetNo is blank or no stored detail rows exist for it; the stored rows
            // only gate the export, and the table itself is filled from lst.
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            List<t_fm_recpay_detail> details = GetDetailBySheetNo(sheetNo.Trim());
            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            // Merge adds lst's rows and any missing columns to dt, so rows already in dt stay and
            // are counted below.
            dt.Merge(lst.ToDataTable());
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            return true;
        }

        public List<t_fm_recpay_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Exact match on sheet_no, without the trimming that DeleteSheet and SaveUpdate apply
            // to stored numbers.
            return Repository.t_fm_recpay_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// 生成Item Details信息导出文件名
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public virtual string GenerateItemDetailsExportFileName(string sheetNo)
        {
            // The name is the trimmed sheet number and an underscore, then ItemDetails_, the local
            // time as yyyy-MM-dd_HHmmss and .xls; a blank sheetNo drops the first part.
            string name = string.Empty;

            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                name += (sheetNo.Trim() + "_");
            }
            name += ("ItemDetails_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls");
            return name;
        }

        /// <summary>
        /// 生成导出文件保存目录
        /// </summary>
        /// <returns></returns>
        public virtual string GenerateExportDir()
        {
            // Needs a current HttpContext, so it works only during a web request; maps
            // ~/ExportFiles to a physical path.
            var serverPath = System.Web.HttpContext.Current.Server.MapPath("~/" + _exportDirName);
            if (!System.IO.Directory.Exists(serverPath))
            {
                // Only a newly created folder gets the access rule; an existing one is returned as
                // it is.
                var dir = System.IO.Directory.CreateDirectory(serverPath);
                //授权
                var dirSecurity = new System.Security.AccessControl.DirectorySecurity();
                // Grants the IIS_IUSRS group Modify with ContainerInherit and InheritOnly, so
                // subfolders inherit the rule and the folder itself is not covered by it.
                dirSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));

                dir.SetAccessControl(dirSecurity);
            }
            return serverPath;
        }

        #endregion
    }
}
