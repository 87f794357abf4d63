/*
 * Part of an application service for warehouse sheets. It reads three settings from _ssSetSrv and
 * records a payment against a sheet by inserting a receipt/payment sheet and approving it inside
 * one database transaction. It pages sheet detail rows into RIDetailDTO lists, reading origin rows
 * once the master is approved, and creates, edits, deletes and queries express (shipping) records
 * keyed by sheet number. The payment and express methods report failure through a false or null
 * return plus a message in the ref err string, while the detail readers throw when given bad
 * paging arguments.
 */
namespace EVMETOR.ESHOP5.Application.Wsm
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Domain.Common.Contract;
    using EVMETOR.ESHOP5.Domain.Wsm;
    using EVMETOR.ESHOP5.Domain.Wsm.Contract;
    using EVMETOR.ESHOP5.Entity;
    using EVMETOR.ESHOP5.Infrastructure.Repositories;
    using EVMETOR.ESHOP5.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// 销售进货订单的应用层服务
    /// </summary>
    public partial class UIAppService
    {
        /// <summary>
        /// Each getter calls the settings service again on every read, so nothing is cached in this
        /// class and a changed setting is seen on the next access.
        /// </summary>
        public bool PromptPriceBelowCost
        {
            get { return _ssSetSrv.PromptPriceBelowCost(); }
        }

        public bool RIBySO
        {
            get { return _ssSetSrv.RIBySO(); }
        }

        public bool PayAfterApprove
        {
            get { return _ssSetSrv.PayAfterApprove(); }
        }

        /// <summary>
        /// With pay_type "1" the whole sheet_amt, rounded to two places, is paid; any other
        /// pay_type uses pay_money, which must be above zero. Amounts are stored negated, so
        /// payMoney comes back negative, for example pay_money 50 gives payMoney -50.
        /// </summary>
        public bool PayMoneyAfterApprove(string sheet_no, string pay_type, decimal pay_money, string operId, ref string err, out decimal payMoney)
        {
            payMoney = 0;
            // For example, pay_type "2" with pay_money 0 returns false here and leaves err
            // unchanged, as does a missing sheet on the next lines.
            if (pay_type != "1" && pay_money <= 0) return false;
            var master = this.Repository.t_wm_sheet_master.SingleOrDefault(t => t.sheet_no == sheet_no);
            if (master == null) return false;
            // The prefix passed for the new sheet number is the first four characters of
            // branch_no. A shorter or null branch_no throws here, before the transaction starts,
            // and this method does not catch that exception.
            var rpno = _sheetNoSrv.GetSheetNo("RP", master.branch_no.Substring(0, 4));
            // The receipt/payment master is created unapproved (approve_flag "0"). When the sheet
            // has no pay_way it takes "PTB".
            var rpmaster = new t_fm_recpay_master()
            {
                sheet_no = rpno,
                trans_no = "RP",
                supcust_no=master.supcust_no,
                settle_date=master.pay_date,
                is_bysheet = "1",
                pay_way = string.IsNullOrEmpty(master.pay_way) ? "PTB" : master.pay_way,
                approve_flag="0",
                oper_id= operId,
                oper_date=DateTime.Now,
                flag_post="0",
                other2 = master.other,
                other1=master.other1
            };
            // The detail row points back to the paid sheet through voucher_no and uses discount 1
            // and coin "RMB".
            var rpdetail = new t_fm_recpay_detail()
            {
                sheet_no =rpno,
                voucher_no =master.sheet_no,
                discount=1m,
                chr_selected="1",
                coin_no="RMB"
            };
            if (pay_type == "1")
            {
                // Convert.ToDecimal turns a null amount into 0. As an example, sheet_amt 123.455
                // rounds away from zero to 123.46 and is stored as -123.46 on both the master and
                // the detail.
                rpmaster.sheet_amt = -Math.Round(Convert.ToDecimal(master.sheet_amt), 2, MidpointRounding.AwayFromZero);
                rpdetail.sheet_amt = -Math.Round(Convert.ToDecimal(master.sheet_amt), 2, MidpointRounding.AwayFromZero);
                rpdetail.sheet_amt_native = -Math.Round(Convert.ToDecimal(master.sheet_amt), 2, MidpointRounding.AwayFromZero);
            }
            else
            {
                // pay_money is negated as given and not rounded.
                rpmaster.sheet_amt = -pay_money;
                rpdetail.sheet_amt = -pay_money;
                rpdetail.sheet_amt_native = -pay_money;
            }
            // The transaction spans both saves, so if the approval save fails, the rows inserted
            // by the first save are rolled back as well.
            var contextTransaction = this.Repository.Database.BeginTransaction();
            try
            {
                this.Repository.Add<t_fm_recpay_master>(rpmaster);
                this.Repository.Add<t_fm_recpay_detail>(rpdetail);
                // The first save inserts the unapproved rows. Only after that are the approval
                // fields set, and the second save writes them together with the sheet's paid_amt.
                this.Repository.Save();
                rpmaster.approve_flag = "1";
                rpmaster.confirm_man = operId;
                rpmaster.work_date = DateTime.Now;
                // paid_amt accumulates the negated amount, with null treated as 0. For example,
                // paid_amt 0 plus -123.46 gives -123.46.
                master.paid_amt = (master.paid_amt ?? 0) + (rpmaster.sheet_amt ?? 0);
                this.Repository.Save();
                contextTransaction.Commit();
                // payMoney is assigned only after the commit, so on any failure it stays 0.
                payMoney =rpmaster.sheet_amt.Value;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the saves or the commit ends up here, and its message is the
                // only content placed in err.
                contextTransaction.Rollback();
                err = ex.Message;
                return false;
            }
            finally
            {
                // The transaction is disposed on every path, after commit or rollback.
                if (contextTransaction != null) contextTransaction.Dispose();
            }
        }
        /// <summary>
        /// 构造查询条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        private List<Expression<Func<Core.InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var exprList = new List<Expression<Func<Core.InnerItemInfo, bool>>>();
            return exprList;
        }
        /// <summary>
        /// 获取单据明细列表
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<RIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // A null pageIndex or pageSize passes validation and is handed on unchanged to
            // GetInnerDetails, which also supplies total. The result is never null; an empty page
            // gives an empty list.
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            if (pageIndex != null && pageIndex < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            var dtoList = new List<RIDetailDTO>();
            var pof = this.GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            //分页查询记录
            var tempList = this.GetDetailDTO(pof, branchNo);
            if (tempList != null && tempList.Any())
            {
                dtoList.AddRange(tempList);
            }
            return dtoList;
        }
        /// <summary>
        /// 获取单据明细列表
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<RIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            if (pageIndex != null && pageIndex < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            var dtoList = new List<RIDetailDTO>();
            // The sheet's approval state decides where its detail rows are read from.
            var master = GetMaster(sheetNo);
            //查询单据
            if (master.approve_flag == "1")
            {
                // Approved sheets read origin detail rows with an empty sort and true, so the
                // caller's sort and asc are not used in this branch.
                var pof = base.GetInnerOriginDetails(sheetNo, pageIndex, pageSize, "", true, out total);
                var tempList = this.GetOriginDetailDTO(pof, branchNo);
                if (tempList != null && tempList.Any())
                {
                    dtoList.AddRange(tempList);
                }
                return dtoList;
            }
            else
            {
                // Unapproved sheets read the current detail rows, passing sort and asc down.
                var pof = this.GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
                //分页查询记录
                var tempList = this.GetDetailDTO(pof, branchNo);
                if (tempList != null && tempList.Any())
                {
                    dtoList.AddRange(tempList);
                }
                // The fetched page is then sorted again in memory by OrderByDetailDTOList, which
                // is applied in three curried steps: list, then sort key, then direction.
                dtoList = OrderByDetailDTOList(dtoList)(sort)(asc);
                return dtoList;
            }
        }

        /// <summary>
        /// voucherNo is treated as the sheet number, and the origin detail rows of that sheet are
        /// paged ordered by flow_id. total comes from the repository query.
        /// </summary>
        public override List<RIDetailDTO> ImportVoucherOrderDetails(string voucherNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            string sheetNo = voucherNo;
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("voucherNo");
            if (pageIndex != null && pageIndex < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            var dtoList = new List<RIDetailDTO>();
            total = 0;
            var exprList = new List<Expression<Func<t_wm_sheet_detail_origin, bool>>>();
            exprList.Add(d => d.sheet_no == sheetNo);
            //查询单据
            var pof = this.Repository.Query<t_wm_sheet_detail_origin, Decimal?>(exprList, d => d.flow_id, true, pageIndex, pageSize, out total);
            //分页查询记录
            var tempList = this.ConvertVoucher2DetailDTO_Origin(pof, branchNo);
            if (tempList != null && tempList.Count > 0)
            {
                dtoList.AddRange(tempList);
            }
            return dtoList;
        }

        //销售单物流
        //根据单据id获取物流信息
        public SOExpressDTO GetSheetExpress(string sheetNo)
        {
            // FirstOrDefault runs without any ordering. Because SaveSheetExpress can add several
            // records for one sheet, which record is returned is not fixed by this code.
            var entity = this.Repository.t_wm_express.FirstOrDefault(p => p.sheet_no == sheetNo);
            if (entity == null)
                return null;
            return ConvertWmExpress(entity);
        }
        //保存信息对应单据的物流
        public SOExpressDTO SaveSheetExpress(SOExpressDTO entity, ref string err)
        {

            // The checks run in order and only the first one that fails sets err. A successful
            // save returns the same DTO that was passed in.
            if (string.IsNullOrWhiteSpace(entity.SheetNo)) { err = "单据不存在"; return null; }
            if (string.IsNullOrWhiteSpace(entity.ExpressName)) { err = "物流公司必填"; return null; }
            if (string.IsNullOrWhiteSpace(entity.ExpressNo)) { err = "物流单号必填"; return null; }
            var model = this.ConvertSOExpressDTO(entity);
            // The sheet must exist in t_wm_sheet_master. Nothing here checks for an existing
            // express record, so each call inserts a new row.
            if (!this.Repository.t_wm_sheet_master.Any(p => p.sheet_no == model.sheet_no)) { err = "单据无效"; return null; }
            this.Repository.Add(model);
            this.Repository.Save();
            return entity;
        }
        //编辑信息
        public SOExpressDTO EditSheetExpress(SOExpressDTO entity, ref string err)
        {
            // Unlike saving, this method does not check the sheet number.
            if (entity.Id < 1) { err = "信息不存在"; return null; }
            if (string.IsNullOrWhiteSpace(entity.ExpressName)) { err = "物流公司必填"; return null; }
            if (string.IsNullOrWhiteSpace(entity.ExpressNo)) { err = "物流单号必填"; return null; }
            var model = this.ConvertSOExpressDTO(entity);
            var properies = new List<Expression<Func<t_wm_express, object>>>();
            properies.Add(e => e.express_name);
            properies.Add(e => e.express_no);
            properies.Add(e => e.memo);
            // Only express_name, express_no and memo are written. The sheet_no and the fresh
            // oper_date built by ConvertSOExpressDTO are not updated.
            this.Repository.UpdateProperties<t_wm_express>(model, properies);
            this.Repository.Save();
            return entity;
        }
        //删除信息
        public bool DeleteSheetExpress(long id, ref string err)
        {
            if (id < 1) { err = "Id不能为空"; return false; }
            // The record is looked up again by Id, and a missing row is reported through err
            // rather than thrown.
            var model = this.Repository.t_wm_express.FirstOrDefault(p => p.Id == id);
            if (model == null) { err = "数据不存在"; return false; }
            this.Repository.Remove(model);
            this.Repository.Save();
            return true;
        }
        //获取信息数据 keyword是物流单号，物流公司
        public List<SOExpressGridDTO> QuerySheetExpress(string sheetNo, string keyword)
        {
            // keyword is matched as a substring of either the express number or the express name.
            // Results are ordered newest first by oper_date.
            var data = this.Repository.t_wm_express.Where(p => p.sheet_no == sheetNo);
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                data = data.Where(p => p.express_no.Contains(keyword) || p.express_name.Contains(keyword));
            }
            var EntityList = data.OrderByDescending(p => p.oper_date).ToList();
            // When nothing matches, null is returned rather than an empty list.
            if (EntityList == null || EntityList.Count <= 0) return null;
            var newList = new List<SOExpressGridDTO>();
            foreach (var entity in EntityList)
            {
                var dto = ConvertToSOExpressGridDTO(entity);
                if (dto != null)
                    newList.Add(dto);
            }
            return newList;
        }

        private SOExpressGridDTO ConvertToSOExpressGridDTO(t_wm_express entity)
        {
            if (entity == null) return null;
            return new SOExpressGridDTO
            {
                Id = entity.Id,
                express_name = entity.express_name,
                express_no = entity.express_no,
                memo = entity.memo,
                Oper_date = entity.oper_date
            };
        }

        //转换20170427
        private t_wm_express ConvertSOExpressDTO(SOExpressDTO entity)
        {
            // oper_date is always set to the current time on conversion, so a saved record carries
            // its creation time.
            return new t_wm_express
            {
                Id = entity.Id,
                sheet_no = entity.SheetNo,
                express_name = entity.ExpressName,
                express_no = entity.ExpressNo,
                memo = entity.Memo,
                oper_date = DateTime.Now
            };
        }

        /// <summary>
        /// Only Id, sheet number, express name and express number are copied; memo and oper_date
        /// are not set on the returned DTO.
        /// </summary>
        private SOExpressDTO ConvertWmExpress(t_wm_express entity)
        {
            return new SOExpressDTO
            {
                Id = entity.Id,
                SheetNo = entity.sheet_no,
                ExpressName = entity.express_name,
                ExpressNo = entity.express_no
            };
        }
    }
}
