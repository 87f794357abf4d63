/*
 * Partial service for VIP special-price sheets, each stored as one t_rm_vip_speprice_master row
 * plus branch and detail rows that share its sheet_no. The public overloads that take a ref error
 * string run a same-named inner overload inside a database transaction and commit it. They turn
 * any exception into the error text and a false result. The inner overloads do the work through
 * Repository: delete sheets, stamp stop or confirm fields, or replace a sheet's child rows. The
 * query methods read masters or details, turn them into DTOs, and return them with paging and a
 * total count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// VIP适用销售单AppService
    /// </summary>
    public partial class VSAppService
    {
        #region 保存修改
        /// <summary>
        /// Replaces every detail row and branch row of master.sheet_no with the given lists, then
        /// updates the master. The three Save calls are separate, so the steps are only atomic if
        /// the caller has opened a transaction. Exceptions propagate to the caller; otherwise the
        /// result is true.
        /// </summary>
        protected bool SaveUpdate(t_rm_vip_speprice_master master,
                                  List<t_rm_vip_speprice_branch> branches,
                                  List<t_rm_vip_speprice_detail> details,
                                  string operId,
                                  string branchNo,
                                  ref string err)
        {

            // Existing details are loaded without change tracking and handed to Remove. The new
            // list is added before the same Save, so a detail that keeps its key is deleted and
            // re-inserted rather than edited.
            var dets = (from u in this.Repository.t_rm_vip_speprice_detail
                        where u.sheet_no == master.sheet_no
                        select u).AsNoTracking().ToList();
            this.Repository.Remove(dets);
            this.Repository.Add(details);
            this.Repository.Save();

            // Branches follow the same remove-then-add pattern as details, with their own Save.
            var bra = (from u in this.Repository.t_rm_vip_speprice_branch
                       where u.sheet_no == master.sheet_no
                       select u).AsNoTracking().ToList();
            this.Repository.Remove(bra);
            this.Repository.Add(branches);
            this.Repository.Save();

            // The master is written last, after both child tables have been replaced.
            this.Repository.Update(master);
            this.Repository.Save();

            return true;
        }
        #endregion

        #region 单据审核、终止、删除操作
        /// <summary>
        /// 单据的删除，待审核状态下的单据，进行删除操作，同时送审单上的信息记录也删除。
        /// </summary>
        /// <returns>
        /// bool:是否删除成功
        /// </returns>
        public bool Delete(List<string> planNoList,
                           string operId,
                           string operName,
                           string branchNo,
                           string branchName,
                           ref string error)
        {
            #region 参数验证
            // This check sits outside the try, so a null list reaches the caller as an exception
            // instead of a false result with error text.
            if (planNoList == null)
            {
                throw new ArgumentNullException("planNoList");
            }
            #endregion
            // If Delete or Commit throws, the using block disposes the transaction without
            // committing, so the batch is rolled back. error receives the exception's ToString(),
            // which includes its stack trace.
            try
            {
                using (var scope = this.Repository.Database.BeginTransaction())
                {
                    Delete(planNoList);
                    scope.Commit();
                }
                return true;
            }
            catch (Exception exp)
            {
                error = exp.ToString();
                return false;
            }
        }

        /// <summary>
        /// Deletes whole sheets by number in one Save: masters, their branches and their details.
        /// Masters are removed through new entities that carry only sheet_no, so none are loaded
        /// first. Branch and detail rows are loaded with a Contains filter over the whole list.
        /// Numbers that match no rows add nothing to remove. The result is true unless an exception
        /// is thrown.
        /// </summary>
        public bool Delete(List<string> planNoList)
        {
            //按单据编号构造表头实体
            var masters = (from planNo in planNoList
                           select new t_rm_vip_speprice_master() { sheet_no = planNo }).ToList();
            //批量删除表头
            this.Repository.Remove(masters);
            //删除适用门店
            var bra = this.Repository.t_rm_vip_speprice_branch.Where(planNo => planNoList.Contains(planNo.sheet_no)).ToList();
            this.Repository.Remove(bra);
            //删除折扣商品
            var dets = this.Repository.t_rm_vip_speprice_detail.Where(u => planNoList.Contains(u.sheet_no)).ToList();
            this.Repository.Remove(dets);
            //保存
            this.Repository.Save();
            return true;
        }

        /// <summary>
        /// 终止VIP适用销售折扣单
        /// </summary>
        /// <param name="planNoList">单据编号列表</param>
        /// <param name="operId">操作人ID</param>
        /// <param name="operName">操作人名称</param>
        /// <param name="branchNo">操作机构</param>
        /// <param name="branchName">操作机构名称</param>
        /// <param name="error">出错信息</param>
        /// <returns>终止成功返回true,否则返回false</returns>
        public bool StopSheet(List<string> planNoList,
                              string operId,
                              string operName,
                              string branchNo,
                              string branchName,
                              ref string error)
        {
            #region 参数验证
            if (planNoList == null)
            {
                throw new ArgumentNullException("planNoList");
            }

            #endregion
            try
            {
                using (var scope = this.Repository.Database.BeginTransaction())
                {
                    // Only planNoList and operId reach the inner overload.
                    StopSheet(planNoList,
                        operId);
                    scope.Commit();
                }
                return true;
            }
            catch (Exception exp)
            {
                error = exp.ToString();
                return false;
            }
        }

        /// <summary>
        /// 终止VIP适用销售折扣单
        /// </summary>
        /// <param name="planNoList">单据编号列表</param>
        /// <param name="operId">操作人ID</param>
        public void StopSheet(List<string> planNoList,
                              string operId)
        {
            //查询要终止的单据
            var masters = (from u in this.Repository.t_rm_vip_speprice_master
                           where planNoList.Contains(u.sheet_no)
                           select u).ToList();
            // One timestamp is taken for the whole batch, so every sheet stopped by this call gets
            // the same stop_date.
            var stopDate = DateTime.Now;

            masters.ForEach(u => { u.stop_man = operId; u.stop_date = stopDate; });
            this.Repository.Update(masters);
            this.Repository.Save();
        }
        #endregion

        #region 审核VIP适用销售折扣单
        /// <summary>
        /// 审核VIP适用销售折扣单
        /// </summary>
        /// <param name="planNoList">单据编号列表</param>
        /// <param name="operId">操作人ID</param>
        /// <param name="operName">操作人名称</param>
        /// <param name="branchNo">操作机构</param>
        /// <param name="branchName">操作机构名称</param>
        /// <param name="error">出错信息</param>
        /// <returns>审核成功返回true,否则返回false</returns>
        public bool ApproveSheet(List<string> planNoList,
                              string operId,
                              string operName,
                              string branchNo,
                              string branchName,
                              ref string error)
        {
            #region 参数验证
            if (planNoList == null)
            {
                throw new ArgumentNullException("planNoList");
            }
            #endregion

            try
            {
                using (var scope = this.Repository.Database.BeginTransaction())
                {
                    // Only planNoList and operId reach the inner overload; the other parameters
                    // are not passed on.
                    ApproveSheet(planNoList, operId);
                    scope.Commit();
                }

                return true;
            }
            catch (Exception exp)
            {
                error = exp.ToString();
                return false;
            }
        }

        /// <summary>
        /// 审核VIP适用销售折扣单
        /// </summary>
        /// <param name="planNoList">单据编号列表</param>
        /// <param name="operId">操作人ID</param>
        public void ApproveSheet(List<string> planNoList,
                                 string operId)
        {
            //查询要审核的单据
            var masters = (from u in this.Repository.t_rm_vip_speprice_master
                           where planNoList.Contains(u.sheet_no)
                           select u).ToList();
            // stopDate holds the approval time here. Like StopSheet, it is taken once so the whole
            // batch shares one confirm_date.
            var stopDate = DateTime.Now;

            masters.ForEach(u => { u.confirm_man = operId; u.confirm_date = stopDate; });
            this.Repository.Update(masters);
            this.Repository.Save();
        }
        #endregion

        #region 创建实体
        /// <summary>
        /// Builds a detail row for sheet planNo from the DTO's item number, sale price and VIP
        /// quantity. It is not saved here.
        /// </summary>
        protected t_rm_vip_speprice_detail CreateDetail(string planNo, VSDetailDTO dto)
        {
            var res = new t_rm_vip_speprice_detail
            {
                sheet_no = planNo,
                item_no = dto.item_no,
                sale_price = dto.SalePrice,
                vip_sheet_qty = dto.VipQty,
            };

            return res;
        }

        /// <summary>
        /// 创建门店
        /// </summary>
        /// <param name="masterDto"></param>
        /// <param name="planNo"></param>
        /// <returns></returns>
        private List<t_rm_vip_speprice_branch> CreateBranches(VSMasterDTO masterDto, string planNo)
        {
            var list = new List<t_rm_vip_speprice_branch>();
            // Adds one branch row per BranchNoList entry, each stamped with planNo, so a branch
            // number listed twice produces two rows. A null BranchNoList makes Select throw
            // ArgumentNullException.
            list.AddRange(masterDto.BranchNoList.Select(dto => new t_rm_vip_speprice_branch()
            {
                sheet_no = planNo,
                branch_no = dto.BranchNo
            }));

            return list;
        }

        /// <summary>
        /// 创建VIP适用销售折扣单实体
        /// </summary>
        /// <param name="dto">VIP适用销售折扣单DTO</param>
        /// <returns>实体</returns>
        protected override t_rm_vip_speprice_master CreateEntity(VSMasterDTO dto)
        {
            var res = new t_rm_vip_speprice_master();
            res.sheet_no = dto.SheetNo;
            res.sheet_memo = dto.SheetMemo;
            res.begin_date = dto.BeginDate;
            res.end_date = dto.EndDate;
            res.vip_type = dto.VipType;
            res.oper_man = dto.OperMan;
            // Example: a DTO with no OperDate gets DateTime.Now, while a DTO with a value keeps it
            // unchanged.
            res.oper_date = dto.OperDate == null ? DateTime.Now : dto.OperDate.GetValueOrDefault();
            // Confirm and stop fields are copied as given, so a new sheet with empty ConfirmMan
            // and StopMan counts as neither approved nor stopped until ApproveSheet or StopSheet
            // writes them.
            res.confirm_man = dto.ConfirmMan;
            res.confirm_date = dto.ConfirmDate;
            res.stop_man = dto.StopMan;
            res.stop_date = dto.StopDate;
            return res;
        }
        #endregion
 
        #region 检索查询
        /// <summary>
        /// 查询VIP适用销售折扣单表头信息
        /// </summary>
        /// <param name="wheres">表头检索条件集合</param>
        /// <param name="pageIndex">页码，从0开始</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="orderBy">排序</param>
        /// <param name="total">总记录数</param>
        /// <param name="asc">是否升序</param>
        /// <returns>表头集合</returns>
        public List<VSOrderDTO> GetOrders(
            List<Expression<Func<t_rm_vip_speprice_master, bool>>> wheres,
            int? pageIndex,
            int? pageSize,
            Expression<Func<VSOrderDTO, object>> orderBy,
            bool asc,
            out int total)
        {
            #region 参数验证
            // Negative page numbers and non-positive page sizes are rejected before any query
            // runs. A null value for either one means no paging is requested.
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            #endregion
          
            // The result is a new list, so callers get an empty list rather than null when nothing
            // matches.
            var res = new List<VSOrderDTO>();

            // The repository query orders by oper_date, newest first, and receives the paging
            // arguments only when no orderBy is given; total is filled from this call.
            var query = this.Repository.Query(wheres,
                                              e => e.oper_date,
                                              false,
                                              orderBy == null ? pageIndex : null,
                                              orderBy == null ? pageSize : null,
                                              out total);
            // GetOrderDTO turns the master query into a VSOrderDTO query. orderBy therefore names
            // DTO members, not entity columns.
            var queryDto = GetOrderDTO(query);
            // The caller's orderBy is applied to the DTO query after that call, and only when it
            // is not null; the requested page is then taken from the ordered rows.
            if (orderBy != null)
            {
                queryDto = asc ? queryDto.OrderBy(orderBy) : queryDto.OrderByDescending(orderBy);
                // Paging here needs both values. If only one is given, all ordered rows are
                // returned.
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    // Example: pageIndex 2 and pageSize 20 skip 20 rows and take 20, which gives
                    // rows 21 to 40.
                    queryDto = queryDto.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
                }
            }
            var dto = queryDto.ToList();
            if (dto.Count > 0)
            {
                res.AddRange(dto);
            }

            return res;
        }

    
        /// <summary>
        /// 查询VIP适用销售折扣单表体信息
        /// </summary>
        /// <param name="planNo">VIP适用销售折扣单编号</param>
        /// <param name="branchNo">门店编号</param>
        /// <param name="pageIndex">页码，从0开始</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="total">总记录数</param>
        /// <returns>表体集合</returns>
        public List<VSDetailDTO> GetDetails(string planNo, 
                                            string branchNo,
                                            int? pageIndex,
                                            int? pageSize,
                                            out int total)
        {
            #region 参数验证
            // An empty planNo is rejected with the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(planNo))
            {
                throw new ArgumentNullException("planNo");
            }
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }

            #endregion

            var res = new List<VSDetailDTO>();

            // Paging and total come from GetInnerDetails. Only planNo filters the rows; branchNo
            // is not applied.
            var query = GetInnerDetails(planNo,
                                        pageIndex,
                                        pageSize,
                                        out total);
            var dto = GetDetailDTO(query);
            // The DTO result is checked for null as well as for being empty before it is copied
            // into res.
            if (dto != null && dto.Any())
            {
                res.AddRange(dto);
            }

            return res;
        }
        #endregion

        #region 公用方法

        /// <summary>
        /// 查询VIP适用销售折扣单表体信息
        /// </summary>
        /// <param name="planNo">VIP适用销售折扣单编号</param>
        /// <param name="pageIndex">页码，从0开始</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="total">总记录数</param>
        /// <returns>表体集合</returns>
        protected IQueryable<t_rm_vip_speprice_detail> GetInnerDetails(string planNo,
                                                                       int? pageIndex,
                                                                       int? pageSize,
                                                                       out int total)
        {
            // Builds a query for one sheet's detail rows. There is a single sheet_no filter, no
            // ordering expression, ascending order, and the caller's paging values. pageIndex and
            // pageSize are passed through unchanged, so the way page numbers map to rows is
            // decided in Repository.Query. That call also fills total.
            var wheres = new List<Expression<Func<t_rm_vip_speprice_detail, bool>>>();
            wheres.Add(d => d.sheet_no == planNo);
            var query = this.Repository.Query<t_rm_vip_speprice_detail, object>(wheres,
                                              null,
                                              true,
                                              pageIndex,
                                              pageSize,
                                              out total);
            return query;
        }
        #endregion
    }
}
