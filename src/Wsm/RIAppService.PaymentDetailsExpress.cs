/*
 * Posts payments against a sheet, reads its detail rows a page at a time, imports order detail
 * rows, and stores express (shipping) records for a sheet, all through the shared Repository.
 * PayMoneyAfterApprove reads a t_wm_sheet_master row and builds a t_fm_recpay_master with one
 * t_fm_recpay_detail carrying the negated amount. Inside one transaction it saves them, flips
 * approval and adds the amount to the sheet's paid_amt. The detail readers check the paging
 * arguments, page rows through inner helpers and convert them to DTOs. The express methods check
 * input and convert between t_wm_express and DTOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RIAppService

    {
        /// <summary>
        /// 是否支持按订单批发
        /// </summary>
        public bool RIBySO
        {
            get
            {
                // Delegates to _ssSetSrv on every read; the value is not cached here.
                return _ssSetSrv.RIBySO();
            }
        }

        /// <summary> 收付标准模式审批后付款
        /// </summary>
        public bool PayAfterApprove
        {
            get
            {
                // Read afresh from _ssSetSrv on each access, like RIBySO.
                return _ssSetSrv.PayAfterApprove();
            }
        }


        /// <summary> 收付标准模式审批后付款
        /// </summary>
        public bool PayMoneyAfterApprove(string sheet_no, string pay_type,decimal pay_money, string operId, ref string err, out decimal payMoney)
        {
            // The out value is set before any early return, so every false result reports 0.
            payMoney = 0;
            // Pay type "1" pays the whole sheet and ignores pay_money; any other type needs a
            // positive pay_money. For example, type "2" with 0 returns false before any query, and
            // err is left untouched.
            if (pay_type != "1" && pay_money <= 0) return false;
            // SingleOrDefault throws if two masters share the sheet number, and this happens
            // outside the try, so that exception reaches the caller.
            var rimaster = Repository.t_wm_sheet_master
                .SingleOrDefault(t => t.sheet_no == sheet_no);

            if (rimaster == null)
                return false;
            // The number prefix is the first four characters of the branch number; a shorter
            // branch number throws here, also outside the try.
            var newNo = _sheetNoSrv.GetSheetNo("RP", rimaster.branch_no.Substring(0, 4));
            // The new master starts with approve_flag "0" and is switched to approved only after
            // its first save. An empty pay_way falls back to "PTB".
            var master = new t_fm_recpay_master
            {
                sheet_no = newNo,
                trans_no = "RP",
                supcust_no = rimaster.supcust_no,
                settle_date = rimaster.pay_date,
                is_bysheet = "1",
                pay_way = string.IsNullOrEmpty(rimaster.pay_way) ? "PTB" : rimaster.pay_way,
                approve_flag = "0",
                oper_id = operId,
                oper_date = DateTime.Now,
                flag_post = "0",
                other2 = rimaster.other,
                other1 = rimaster.other1
            };
            // A single detail row links the new sheet to the source sheet through voucher_no.
            var detail = new t_fm_recpay_detail
            {
                sheet_no = newNo,
                voucher_no = rimaster.sheet_no,
                discount = 1,
                chr_selected = "1",
                coin_no = "RMB"
            };
            // Amounts are stored negative. A full payment of a sheet_amt of 123.455 rounds away
            // from zero to 123.46 and is stored as -123.46 on the master and both detail amount
            // fields.
            if (pay_type == "1")
            {
                master.sheet_amt = -Math.Round(Convert.ToDecimal(rimaster.sheet_amt), 2, MidpointRounding.AwayFromZero);
                detail.sheet_amt = -Math.Round(Convert.ToDecimal(rimaster.sheet_amt), 2, MidpointRounding.AwayFromZero);
                detail.sheet_amt_native = -Math.Round(Convert.ToDecimal(rimaster.sheet_amt), 2, MidpointRounding.AwayFromZero);

            }
            else
            {
                // A partial amount is negated without rounding, so 50 becomes -50.
                master.sheet_amt = -(pay_money);
                detail.sheet_amt = -(pay_money);
                detail.sheet_amt_native = -(pay_money);

            }
            // Both saves share this transaction, so a failure in the second save also removes the
            // rows inserted by the first.
            var trans = this.Repository.Database.BeginTransaction();
            try
            {
                this.Repository.Add(master);
                this.Repository.Add(detail);
                // The first save inserts the rows unapproved; the second persists the approval
                // fields and the changed paid_amt on the tracked entities.
                this.Repository.Save();
                master.approve_flag = "1";
                master.confirm_man = operId;
                master.work_date = DateTime.Now;
                // A null paid_amt or sheet_amt counts as 0. With paid_amt 100 and a master amount
                // of -50, paid_amt becomes 50.
                rimaster.paid_amt = (rimaster.paid_amt.HasValue ? rimaster.paid_amt : 0) + (master.sheet_amt.HasValue ? master.sheet_amt : 0);
                this.Repository.Save();
                trans.Commit();
                // The caller receives the signed master amount, for example -50.
                payMoney = master.sheet_amt.Value;
                return true;
            }
            catch (Exception e)
            {
                // On any failure the transaction is rolled back, err carries the exception message
                // and payMoney stays 0.
                trans.Rollback();
                err = e.Message;
                return false;
            }
            finally
            {
                if (trans != null)
                {
                    trans.Dispose();
                }
            }
        }


        /// <summary>
        /// 根据单号获取明细行
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="branchNo">机构号</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页行数</param>
        /// <param name="total">总行数</param>
        public List<RIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            #region 参数检查

            // Null pageIndex or pageSize skips its check and is passed on unchanged.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");

            if (pageIndex != null && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize != null && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            #endregion
            List<RIDetailDTO> lst = new List<RIDetailDTO>();

            // GetInnerDetails sets total. The converted rows are copied into a fresh list, so the
            // caller gets an empty list rather than null.
            var details = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            List<RIDetailDTO> dto = GetDetailDTO(details, branchNo);
            if (dto != null && dto.Any())
            {
                lst.AddRange(dto);
            }
            return lst;
        }

        /// <summary>
        /// 根据单号获取明细行
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="branchNo">机构号</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页行数</param>
        /// <param name="total">总行数</param>
        public List<RIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            #region 参数检查

            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");

            if (pageIndex != null && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize != null && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            #endregion
            List<RIDetailDTO> lst = new List<RIDetailDTO>();
            // The master is dereferenced directly, so an unknown sheet number throws here. An
            // approved sheet reads origin rows with an empty sort in ascending order and returns
            // without the final sort, so sort and asc are not applied.
            if (GetMaster(sheetNo).approve_flag == "1")
            {
                var origindetails = GetInnerOriginDetails(sheetNo, pageIndex, pageSize, "", true, out total);
                List<RIDetailDTO> dtoorigin = GetOriginDetailDTO(origindetails, branchNo);
                if (dtoorigin != null && dtoorigin.Any())
                {
                    lst.AddRange(dtoorigin);
                }
                return lst;
            }
            // For an unapproved sheet, sort and asc go to the query. The page is then sorted again
            // in memory by OrderByDetailDTOList, which takes the list, the sort key and the
            // direction one call at a time.
            var details = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            List<RIDetailDTO> dto = GetDetailDTO(details, branchNo);
            if (dto != null && dto.Any())
            {
                lst.AddRange(dto);
            }
            lst = OrderByDetailDTOList(lst)(sort)(asc);
            return lst;
        }


        /// <summary>
        /// 根据订单编号导入明细
        /// </summary>
        /// <param name="voucherNo">订单编号</param>
        /// <param name="branchNo">机构号</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页行数</param>
        /// <param name="total">总行数</param>
        /// <returns>明细集合</returns>
        public override List<RIDetailDTO> ImportVoucherOrderDetails(string voucherNo, string branchNo,
            int? pageIndex, int? pageSize, out int total)
        {
            #region
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");

            if (pageIndex != null && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize != null && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            #endregion 

            List<RIDetailDTO> lst = new List<RIDetailDTO>();
            // Repository.Query overwrites this total; the assignment only satisfies the out rule
            // before the call.
            total = 0;
            var queryLst = new List<Expression<Func<t_wm_sheet_detail_origin, bool>>>();
            // Origin detail rows are matched on sheet_no equal to the voucher number and paged
            // with flow_id as the order key.
            queryLst.Add(d => d.sheet_no == voucherNo);
            var pagedLst = Repository.Query(queryLst, w => w.flow_id, true, pageIndex, pageSize, out total);
       
            List<RIDetailDTO> dto = ConvertVoucher2DetailDTO_Origin(pagedLst, branchNo);
            if (dto != null && dto.Count > 0)
            {
                lst.AddRange(dto);
            }
            return lst;

        }

        /// <summary>
        /// 根据单号获取物流信息
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        public SOExpressDTO GetSheetExpress(string sheetNo)
        {
            // The match comes from FirstOrDefault with no ordering, so when a sheet has several
            // express records, which one is returned is not fixed. No match gives null.
            var express = Repository.t_wm_express.FirstOrDefault(p => p.sheet_no == sheetNo);
            if (express == null)
                return null;
            return ConvertWmExpress(express);
        }

        /// <summary>
        /// Checks run in this order: sheet number, express name, express number, then whether the
        /// sheet exists. The first failure sets err and returns null. On success the input DTO
        /// itself is returned.
        /// </summary>
        public SOExpressDTO SaveSheetExpress(SOExpressDTO entity, ref string err)
        {
            if (string.IsNullOrWhiteSpace(entity.SheetNo))
            {
                err = "单据不存在";
                return null;
            }
            if (string.IsNullOrWhiteSpace(entity.ExpressName))
            {
                err = "物流公司必填";
                return null;
            }
            if (string.IsNullOrWhiteSpace(entity.ExpressNo))
            {
                err = "物流单号必填";
                return null;
            }
            // The converter stamps oper_date with the current time and copies the DTO's Id.
            var model = ConvertSOExpressDTO(entity);
            if (!Repository.t_wm_sheet_master.Any(p => p.sheet_no == model.sheet_no))
            {
                err = "单据无效";
                return null;
            }
            // Records are always added, never updated, so saving twice stores two rows.
            Repository.Add(model);
            Repository.Save();
            return entity;
        }
        public bool DeleteSheetExpress(long id, ref string err)
        {
            // Ids below 1 are treated as missing.
            if (id < 1)
            {
                err = "Id不能为空";
                return false;
            }
            var model = Repository.t_wm_express.FirstOrDefault(p => p.Id == id);
            if (model == null)
            {
                err = "数据不存在";
                return false;
            }
            Repository.Remove(model);
            Repository.Save();
            return true;
        }

        public List<SOExpressGridDTO> QuerySheetExpress(string sheetNo, string keyword)
        {
            // The query stays deferred until ToList. A keyword keeps rows whose express number or
            // express name contains it, and the results are ordered newest first.
            var list = Repository.t_wm_express.Where(p => p.sheet_no == sheetNo);
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                list = list.Where(p => p.express_no.Contains(keyword) || p.express_name.Contains(keyword));
            }
            var entity = list.OrderByDescending(p => p.oper_date).ToList();
            // An empty result returns null rather than an empty list, so callers must test for
            // null.
            if (entity == null || entity.Count <= 0) return null;
            var dto = new List<SOExpressGridDTO>();
            foreach (var item in entity)
            {
                var model = ConvertToSOExpressGridDTO(item);
                if (model != null)
                    dto.Add(model);
            }
            return dto;
        }

        private SOExpressGridDTO ConvertToSOExpressGridDTO(t_wm_express entity)
        {
            // A null entity maps to null, which the loop in QuerySheetExpress skips.
            if (entity == null) return null;
            var dto = new SOExpressGridDTO()
            {
                Id = entity.Id,
                express_name = entity.express_name,
                express_no = entity.express_no,
                memo = entity.memo,
                Oper_date = entity.oper_date
            };
            return dto;
        }
        private t_wm_express ConvertSOExpressDTO(SOExpressDTO entity)
        {
            var model = new t_wm_express()
            {
                Id = entity.Id,
                sheet_no = entity.SheetNo,
                express_name = entity.ExpressName,
                express_no = entity.ExpressNo,
                memo = entity.Memo,
                oper_date = DateTime.Now
            };

            return model;
        }
        private SOExpressDTO ConvertWmExpress(t_wm_express entity)
        {
            // Memo and oper_date are not copied into this DTO, unlike the grid conversion.
            var model = new SOExpressDTO()
            {
                Id = entity.Id,
                SheetNo = entity.sheet_no,
                ExpressName = entity.express_name,
                ExpressNo = entity.express_no
            };

            return model;
        }
    }
}
