/*
 * Serves delivery sheets, each stored as one t_pd_sheet_master row with t_pd_sheet_detail rows: it
 * lists masters with branch codes shown as names, pages and sorts details joined with item data,
 * saves, approves and stops sheets, filters and converts items for entry, and fills export
 * DataTables. Each write entry point checks its arguments and builds entities from the DTOs
 * through CreateXxxMaster and CreateDetail. It then runs a PDeliveryValidator check and makes its
 * repository writes and Save calls inside one database transaction, with overridable Before/After
 * hooks around them. Apart from the argument checks made before the try blocks, failures come back
 * as a null result plus a message in the ref err string. After a commit the incoming master DTO is
 * updated in place by a Deal...ReturnMasterDTO method and returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Data.Entity.Core;
using OptimisticConcurrencyException = System.Data.Entity.Core.OptimisticConcurrencyException;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Prc.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
namespace EVMETOR.ESHOP5.Application.Prc
{
    public partial class PDeliveryAppService
    {


        #region 组织机构名称转换
        /// <summary>
        /// 获取单据集合
        /// </summary>
        /// <param name="wheres">查询条件集合</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页数据条数</param>
        /// <param name="orderBy">排序字段</param>
        /// <param name="asc">根据排序字段asc：true降序：false</param>
        /// <param name="total">返回总记录数</param>
        /// <returns>指定的列表</returns>
        public override List<PDeliveryOrderDTO> GetOrders(List<Expression<Func<t_pd_sheet_master, bool>>> wheres, int? pageIndex, int? pageSize, Expression<Func<PDeliveryOrderDTO, object>> orderBy, bool asc, out int total)
        {
            // A negative page index or a page size of zero or less is rejected before any query
            // runs; a null for either is passed on to the repository as it is.
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<PDeliveryOrderDTO> dtos = new List<PDeliveryOrderDTO>();

            // The repository applies the caller's conditions, orders masters by oper_date with
            // false as the ascending flag, takes pageIndex and pageSize, and sets total;
            // GetOrderDTO then projects the masters into DTOs.
            IQueryable<t_pd_sheet_master> matsers = this.Repository.Query<t_pd_sheet_master, DateTime?>(wheres, e => e.oper_date, false, pageIndex, pageSize, out total);
            IQueryable<PDeliveryOrderDTO> dtosquery = GetOrderDTO(matsers);

            // A caller-given orderBy is applied to the DTO query on top of what Query returned, so
            // it replaces the oper_date order for the rows that come back; a null orderBy keeps
            // the repository's order.
            if (orderBy != null)
            {
                if (asc)
                {
                    dtosquery = dtosquery.OrderBy(orderBy);
                }
                else
                {
                    dtosquery = dtosquery.OrderByDescending(orderBy);
                }
            }

            List<PDeliveryOrderDTO> data = dtosquery.ToList();
            if (data != null && data.Count > 0)
            {
                // The whole branch table is read once here, so each code below is matched with
                // List.Find in memory rather than with one query per code as the
                // Deal...ReturnMasterDTO methods do.
                var branchList = this.Repository.t_bd_branch_info.ToList();
                foreach (PDeliveryOrderDTO dto in data)
                {
                    // branch_list holds comma-separated branch codes; empty pieces are dropped,
                    // each code is matched to the first branch whose branch_no starts with it, and
                    // the results are joined with semicolons. For "0001,,0002" the output is
                    // "name1[0001];name2[0002]"; if the second code had no match the result would
                    // be "name1[0001];".
                    string[] branchNos = dto.branch_list.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    string branchNames = branchNos.Select(x =>
                    {
                        var branch = branchList.Find(t => t.branch_no.StartsWith(x));
                        return branch == null ? string.Empty : string.Format("{0}[{1}]", branch.branch_name, x);
                    }).Aggregate((x, y) => x + ";" + y);
                    dto.branch_list = branchNames;
                }
                dtos.AddRange(data);
            }

            return dtos;
        }
        #endregion
        #region 查询单调单号

        /// <summary>
        /// 查询单单编号
        /// </summary>
        /// <param name="sheetType">单据类型</param>
        /// <param name="tradeType">经营方式</param>
        /// <param name="queryExp">自定义查询条件</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页数据条数</param>
        /// <param name="total">返回总记录数</param>
        /// <returns>指定的列表</returns>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<t_pd_sheet_master, bool>>> queryExp, int? pageIndex, int? pageSize, out int total)
        {
            // Returns only approved sheets (approve_flag "1") of the requested transaction type,
            // paged and ordered by sheet_no with false as the ascending flag. When a list is
            // passed, the two conditions are appended to the caller's own queryExp list, so that
            // list grows by two entries per call.
            IQueryable<t_pd_sheet_master> data = null;

            if (queryExp == null)
                queryExp = new List<Expression<Func<t_pd_sheet_master, bool>>>();

            //根据单据类型查询
            queryExp.Add(m => m.trans_no == sheetType);

            //只查询已审核的单据
            queryExp.Add(m => m.approve_flag == "1");
            data = this.Repository.Query<t_pd_sheet_master, string>(queryExp, m => m.sheet_no, false, pageIndex, pageSize, out total);

            List<object> retSheetNos = Convert2SheetNoDTO(data);
            return retSheetNos;
        }

        /// <summary>
        /// 转换单号Model为DTO
        /// </summary>
        /// <param name="masters">单据集合</param>
        /// <returns>单据集合DTO</returns>
        public override List<object> Convert2SheetNoDTO(IQueryable<t_pd_sheet_master> masters)
        {
            // Each item is an anonymous object carrying only sheet_no, start_date and end_date;
            // the projection runs in the query, so no other master column is read.
            var data = masters.Select(m => new
            {
                m.sheet_no,
                m.start_date,
                m.end_date
            });

            List<object> sheetInfoList = data.ToList<object>();
            return sheetInfoList;
        }

        #endregion

        #region 查询并转换单据明细

        public override List<PDeliveryDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // Paging and the database sort happen in GetInnerDetails; GetDetailDTO then joins item
            // data and puts the page in row_id order, and the final OrderByDetailDTOList call,
            // given the list, then sort, then asc, decides the order that is returned. total is
            // the count reported by the repository for the sheet's detail rows, not the number of
            // DTOs left after the join.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");

            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<PDeliveryDetailDTO> retDtos = new List<PDeliveryDetailDTO>();

            IQueryable<t_pd_sheet_detail> details = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            List<PDeliveryDetailDTO> dtos = GetDetailDTO(details, true);
            if (dtos != null && dtos.Any())
            {
                retDtos.AddRange(dtos);
            }

            retDtos = OrderByDetailDTOList(retDtos).Invoke(sort).Invoke(asc);
            return retDtos;
        }

        protected override PDeliveryMasterDTO GetMasterDTO(t_pd_sheet_master master)
        {
            PDeliveryMasterDTO mDTO = new PDeliveryMasterDTO();
            return mDTO;
        }

        /// <summary>
        /// 获取单据明细DTO(仅限查问)
        /// </summary>
        /// <param name="sheetNo">单据编号集合</param>
        /// <returns>单据明细DTO</returns>
        public override List<PDeliveryDetailDTO> GetDetails(List<string> sheetNo)
        {
            // A null list throws, but an empty list is allowed and gives an empty result because
            // no sheet_no matches. No paging is applied, so every detail row of every listed sheet
            // is loaded.
            if (sheetNo == null)
                throw new ArgumentNullException("sheetNo");

            List<PDeliveryDetailDTO> retDtos = new List<PDeliveryDetailDTO>();

            IQueryable<t_pd_sheet_detail> details = GetInnerDetails(sheetNo);
            List<PDeliveryDetailDTO> dtos = GetDetailDTO(details, true);
            if (dtos != null && dtos.Any())
            {
                retDtos.AddRange(dtos);
            }

            return retDtos;
        }

        /// <summary>
        /// 获取单据的内部明细
        /// </summary>
        /// <param name="sheetNo">单据编号集合</param>
        /// <returns>单据明细</returns>
        protected virtual IQueryable<t_pd_sheet_detail> GetInnerDetails(List<string> sheetNo)
        {
            List<Expression<Func<t_pd_sheet_detail, bool>>> wheres = new List<Expression<Func<t_pd_sheet_detail, bool>>>();
            // Contains on the captured list is translated by Entity Framework into an IN condition
            // on sheet_no; rows are ordered by sheet_no with true as the ascending flag, without
            // paging, and the total count is discarded.
            wheres.Add(d => sheetNo.Contains(d.sheet_no));
            int total = 0;
            IQueryable<t_pd_sheet_detail> details = this.Repository.Query<t_pd_sheet_detail, string>(wheres, d => d.sheet_no, true, null, null, out total);

            return details;
        }
        #endregion
        public override List<PDeliveryDetailDTO> GetFooterDTO(List<PDeliveryDetailDTO> details)
        {
            List<PDeliveryDetailDTO> retVal = new List<PDeliveryDetailDTO>();
            return retVal;
        }


        #region 单据保存相关

        #region 编辑单据相关

        /// <summary>
        /// 保存单据(单据编号为空时新增，否则修改)
        /// </summary>
        /// <param name="mstDTO">单据DTO</param>
        /// <param name="detDTOs">单据明细DTO集合</param>
        /// <param name="addedDetDTOs">已增加的单据明细DTO集合</param>
        /// <param name="deletedDetDTOs">已删除的单据明细DTO</param>
        /// <param name="updatedDetDTOs">已修改的单据明细DTO集合</param>
        /// <param name="operId">操作员编码</param>
        /// <param name="operName">操作员名称</param>
        /// <param name="branchNo">操作分店编码</param>
        /// <param name="branchName">操作分店名称</param>
        /// <param name="err">错误信息</param>
        /// <param name="focus">需要聚焦的控件及原因</param>
        /// <returns>单据</returns>
        public override PDeliveryMasterDTO SaveSheet(PDeliveryMasterDTO mstDTO, List<PDeliveryDetailDTO> detDTOs, List<PDeliveryDetailDTO> addedDetDTOs,
            List<PDeliveryDetailDTO> deletedDetDTOs, List<PDeliveryDetailDTO> updatedDetDTOs, string operId, string operName, string branchNo, string branchName, ref string err,
            FocusHelper focus = null)
        {
            // These checks sit outside the try, so they are the only failures SaveSheet raises as
            // exceptions; everything after them ends as err plus a null return.
            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");

            if (detDTOs == null)
                throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId))
                throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException("branchNo");
            var validator = new PDeliveryValidator();
            try
            {
                // An empty sheet_no means a new sheet. Details are built with master.sheet_no, the
                // value CreateNewMaster left on the new master, so every detail carries the
                // master's number before anything is written.
                if (string.IsNullOrEmpty(mstDTO.sheet_no))
                {
                    t_pd_sheet_master master = CreateNewMaster(mstDTO, operId, branchNo);
                    List<t_pd_sheet_detail> details = detDTOs.Select(d => { return CreateDetail(master.sheet_no, d); }).ToList();

                    using (var transaction = this.Repository.Database.BeginTransaction())
                    {
                        // In the new path BeforeNewSave runs before validation, so the validator
                        // sees whatever the hook changed on the master and details. An early
                        // return null leaves the transaction uncommitted; disposing it at the end
                        // of the using block rolls back anything SaveNew had already saved.
                        try
                        {
                            //插入单据前操作
                            BeforeNewSave(master, details, operId, branchNo);
                            //验证master，details
                            if (!validator.ValidateBeforeNewSave(master, details, ref err, focus))
                                return null;
                            if (!SaveNew(master, details, operId, branchNo, ref err)) return null;
                            //插入单据后操作
                            if (!AfterNewSave(master, details, operId, branchNo, ref err)) return null;
                            // Commit comes only after AfterNewSave has written the audit rows and
                            // read back the time stamp, so the sheet and its audit flow are stored
                            // together or not at all.
                            transaction.Commit();
                        }
                        catch (SqlException sx)
                        {
                            // Rolls back and rethrows so the outer catch turns the exception into
                            // err; an OptimisticConcurrencyException there gets the fixed reopen
                            // message instead of its own text.
                            transaction.Rollback();
                            throw sx;
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            throw ex;
                        }
                    }

                    //回显信息
                    DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                else
                {
                    // Edit path: all four detail lists are rebuilt as entities carrying the
                    // master's sheet_no; a null added, deleted or updated DTO list stays null, and
                    // SaveUpdate skips it. Unlike the new path, validation runs before the
                    // transaction is opened.
                    List<t_pd_sheet_detail> details, addedDetails, deletedDetails, updatedDetails;

                    t_pd_sheet_master master = CreateUpdateMaster(mstDTO, operId, branchNo);
                    details = detDTOs.Select(d => { return CreateDetail(master.sheet_no, d); }).ToList();

                    addedDetails = addedDetDTOs != null ? addedDetDTOs.Select(d => { return CreateDetail(master.sheet_no, d); }).ToList() : null;
                    deletedDetails = deletedDetDTOs != null ? deletedDetDTOs.Select(d => { return CreateDetail(master.sheet_no, d); }).ToList() : null;
                    updatedDetails = updatedDetDTOs != null ? updatedDetDTOs.Select(d => { return CreateDetail(master.sheet_no, d); }).ToList() : null;
                    //验证
                    if (!validator.ValidateBeforeUpdateSave(master, details, addedDetails, updatedDetails, deletedDetails, ref err, focus))
                        return null;

                    using (var transaction = this.Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            // SaveUpdate either returns true or throws, so a null here comes from
                            // AfterUpdateSave; as above, leaving the using block without Commit
                            // rolls the edits back.
                            if (!SaveUpdate(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err)) return null;
                            if (!AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err)) return null;
                            transaction.Commit();
                        }
                        catch (SqlException sx)
                        {
                            transaction.Rollback();
                            throw sx;
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            throw ex;
                        }
                    }

                    //回显信息
                    DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                // The caller's own DTO is returned after the Deal method has updated it in place;
                // no new object is created.
                return mstDTO;
            }
            catch (OptimisticConcurrencyException)
            {
                // A concurrency conflict raised anywhere in the save, including one rethrown from
                // an inner catch, gets this fixed message, and the caller only sees null.
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception e)
            {
                // Any other failure, whether raised while building entities, rethrown after a
                // rollback or thrown in the Deal step, reports its own message text.
                err = e.Message;
                return null;
            }
        }


        /// <summary>
        /// Details are added and saved before the master row, each with its own Save, all under the
        /// transaction opened by SaveSheet; a null or empty details list skips the first step. Any
        /// exception becomes err and false, which makes SaveSheet return null without committing.
        /// </summary>
        protected bool SaveNew(t_pd_sheet_master master, List<t_pd_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                //插入明细
                if (details != null && details.Count > 0)
                {
                    this.Repository.Add<t_pd_sheet_detail>(details);
                    this.Repository.Save();
                }
                //插入主单据
                this.Repository.Add<t_pd_sheet_master>(master);
                this.Repository.Save();
                return true;
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }

        protected virtual bool AfterNewSave(t_pd_sheet_master master, List<t_pd_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Reads the branch row whose branch_no equals the first four characters of
                // branchNo, taking only branch_header and trade_type.
                var assistant = this.Repository.t_bd_branch_info
                    .Where(m => m.branch_no == branchNo.Substring(0, 4)).Select(m => new { m.branch_header, m.trade_type }).FirstOrDefault();
                // Audit flow rows are created when no such branch row exists, or when its
                // branch_header is "0000" and its trade_type is not "1". With header "0000" and
                // trade type "2" flag stays true; header "0101" or trade type "1" turns it off.
                bool flag = true;
                if (assistant != null)
                {
                    if (assistant.branch_header != "0000" || assistant.trade_type == "1")
                    {
                        flag = false;
                    }
                }

                if (flag)
                {
                    // real_cnt of the first audited project whose sheet_id equals this sheet's
                    // trans_no gives the number of audit steps; with no such project, or a null
                    // real_cnt, count is null and nothing is inserted.
                    var count = this.Repository.t_au_project_master.Where(m => m.sheet_id == master.trans_no && m.is_audited == "1").Select(m => m.real_cnt).FirstOrDefault();
                    if (count.HasValue)
                    {
                        List<t_au_sheet_auditflow> list = new List<t_au_sheet_auditflow>();
                        // One pending row per step, numbered from 1: with real_cnt 3 the rows get
                        // au_id 1, 2 and 3, each with is_audited and is_pass "0" and the master's
                        // operator and operation date. A real_cnt of 0 adds an empty list.
                        for (int i = 1; i <= count.Value; i++)
                        {
                            var model = new t_au_sheet_auditflow();
                            model.sheet_id = master.trans_no;
                            model.au_id = i;
                            model.sheet_no = master.sheet_no;
                            model.is_audited = "0";
                            model.is_pass = "0";
                            model.creator = master.oper_id;
                            model.create_date = master.oper_date;
                            list.Add(model);
                        }
                        this.Repository.Add<t_au_sheet_auditflow>(list);
                        this.Repository.Save();
                    }
                }

                // After the inserts the master's time_stamp is read back from the saved row, so
                // DealNewReturnMasterDTO can hand the stored value to the caller for its next
                // save.
                var dbSet = this.Repository.Set<t_pd_sheet_master>();

                byte[] b = dbSet.Where(m1 => m1.sheet_no == master.sheet_no).Select(m1 => m1.time_stamp).FirstOrDefault();
                master.time_stamp = b;

                return true;
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }


        protected virtual bool SaveUpdate(t_pd_sheet_master master, List<t_pd_sheet_detail> details, List<t_pd_sheet_detail> addedDetails, List<t_pd_sheet_detail> deletedDetails, List<t_pd_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // The hook runs before any write, so an override can adjust the entities that the
            // steps below store.
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            //更新已删除的
            if (deletedDetails != null && deletedDetails.Count > 0)
            {
                // Detail writes go in the order deleted, added, updated, each with its own Save,
                // and the master comes last; there is no catch here, so an exception reaches
                // SaveSheet, which rolls the transaction back.
                this.Repository.Remove<t_pd_sheet_detail>(deletedDetails);
                this.Repository.Save();
            }

            //保存已添加的
            if (addedDetails != null && addedDetails.Count > 0)
            {
                this.Repository.Add<t_pd_sheet_detail>(addedDetails);
                this.Repository.Save();
            }

            //保存已更新的
            if (updatedDetails != null && updatedDetails.Count > 0)
            {
                // Updated details go through UpdateProperties with the four columns from
                // GetDetailUpdateProperties, not through Add, so only those columns are named for
                // the update.
                List<Expression<Func<t_pd_sheet_detail, object>>> updatepro = GetDetailUpdateProperties();
                this.Repository.UpdateProperties<t_pd_sheet_detail>(updatedDetails, updatepro);
                this.Repository.Save();
            }

            // Only the master columns listed by GetMasterUpdateProperties are handed to
            // UpdateProperties on an edit.
            List<Expression<Func<t_pd_sheet_master, object>>> properties = GetMasterUpdateProperties();
            this.Repository.UpdateProperties<t_pd_sheet_master>(master, properties);
            this.Repository.Save();

            return true;
        }

        /// <summary>
        /// 单据修改属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_pd_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // Adding a column to this list is how SaveUpdate gets to write it; master columns
            // missing from it are not passed to UpdateProperties when a sheet is edited.
            List<Expression<Func<t_pd_sheet_master, object>>> properties = new List<Expression<Func<t_pd_sheet_master, object>>>();
            properties.Add(e => e.memo);//备注
            properties.Add(e => e.branch_list);
            properties.Add(e => e.start_date);
            properties.Add(e => e.end_date);
            return properties;
        }

        /// <summary>
        /// 单据明细修改属性
        /// </summary>
        /// <returns></returns>
        protected List<Expression<Func<t_pd_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // Updated detail rows pass only item_no and the three price columns to
            // UpdateProperties; row_id, flow_id and sheet_no are not among them.
            List<Expression<Func<t_pd_sheet_detail, object>>> properties = new List<Expression<Func<t_pd_sheet_detail, object>>>();

            properties.Add(e => e.item_no);
            properties.Add(e => e.scheme_price);
            properties.Add(e => e.plan_scheme_price);
            properties.Add(e => e.diff_price);
            return properties;
        }



        public override PDeliveryMasterDTO ApproveSheet(PDeliveryMasterDTO mstDTO, List<PDeliveryDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            var validator = new PDeliveryValidator();

            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");
            if (detDTOs == null)
                throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId))
                throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException("branchNo");
            try
            {
                // Order of steps: entities are built with CreateApproveMaster, validated outside
                // the transaction, then inside it BeforeApprove, the approve columns, AfterApprove
                // and Commit. A false from either hook returns null, and the uncommitted
                // transaction is rolled back when disposed.
                t_pd_sheet_master master = CreateApproveMaster(mstDTO, operId, branchNo);
                var details = detDTOs.Select(d => { return CreateDetail(master.sheet_no, d); }).ToList();
                //验证
                if (!validator.ValidateBeforeApprove(master, details, ref err, focus))
                    return null;

                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    try
                    {
                        if (!BeforeApprove(master, details, operId, branchNo, ref err)) return null;
                        List<Expression<Func<t_pd_sheet_master, object>>> updatepro = GetMasterApproveProperties();
                        this.Repository.UpdateProperties<t_pd_sheet_master>(master, updatepro);
                        this.Repository.Save();
                        if (!AfterApprove(master, details, operId, branchNo, ref err)) return null;
                        transaction.Commit();
                    }
                    catch (OptimisticConcurrencyException)
                    {
                        // Errors inside the transaction are handled here with an explicit
                        // rollback, so the outer catches only see failures from building,
                        // validating, opening the transaction or the Deal step.
                        transaction.Rollback();
                        err = "此单据已被其它用户修改，请重新打开！";
                        return null;
                    }
                    catch (Exception e)
                    {
                        transaction.Rollback();
                        err = e.Message;
                        return null;
                    }
                }

                //回显数据
                DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);

                return mstDTO;
            }
            catch (OptimisticConcurrencyException)
            {
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception e)
            {
                err = e.Message;
                return null;
            }
        }

        protected override List<Expression<Func<t_pd_sheet_master, object>>> GetMasterApproveProperties()
        {
            // Approval writes only approve_flag, confirm_man and work_date, taking their values
            // from the master built by CreateApproveMaster.
            List<Expression<Func<t_pd_sheet_master, object>>> properties = new List<Expression<Func<t_pd_sheet_master, object>>>();

            properties.Add(e => e.approve_flag);
            properties.Add(e => e.confirm_man);
            properties.Add(e => e.work_date);
            return properties;
        }


        /// <summary>
        /// Empty hook called inside the stop transaction before the master update; work added by an
        /// override runs in the same transaction.
        /// </summary>
        protected virtual void BeforeStop(t_pd_sheet_master master, List<t_pd_sheet_detail> details, string operId, string branchNo)
        {
        }

        public override PDeliveryMasterDTO StopSheet(PDeliveryMasterDTO mstDTO, List<PDeliveryDetailDTO> detDTOs,
            string operId, string operName, string branchNo, string branchName, ref string err)
        {
            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");
            if (detDTOs == null)
                throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId))
                throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException("branchNo");
            try
            {
                // Unlike SaveSheet and ApproveSheet, stopping validates inside the transaction,
                // and the DTO is refreshed and returned from within the inner try.
                var master = CreateStopMaster(mstDTO, operId, branchNo);
                var details = detDTOs.Select(d => { return CreateDetail(master.sheet_no, d); }).ToList();
                var validator = new PDeliveryValidator();

                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    // committed is set right after Commit so that, if DealStopReturnMasterDTO
                    // throws afterwards, the catch does not call Rollback on a transaction that
                    // has already been committed.
                    var committed = false;
                    try
                    {
                        //验证
                        if (!validator.ValidateBeforeStop(master, details, ref err))
                            return null;
                        // BeforeStop and AfterStop return void, so they can only abort by
                        // throwing, which the catch turns into err and a rollback.
                        BeforeStop(master, details, operId, branchNo);
                        List<Expression<Func<t_pd_sheet_master, object>>> updatepro = GetMasterStopProperties();
                        this.Repository.UpdateProperties<t_pd_sheet_master>(master, updatepro);
                        this.Repository.Save();
                        AfterStop(master, details, operId, branchNo);
                        transaction.Commit();
                        committed = true;

                        //回显
                        DealStopReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);

                        return mstDTO;
                    }
                    catch (Exception e)
                    {
                        if (!committed)
                            transaction.Rollback();
                        err = e.Message;
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                err = e.Message;
                return null;
            }
        }

        #region 终止单据相关

        /// <summary>
        /// Builds a master carrying only the key, the caller's time_stamp and the stop values,
        /// approve_flag "3" and order_status Stop. GetMasterStopProperties names exactly these two
        /// columns, so nothing else on the row is written.
        /// </summary>
        protected override t_pd_sheet_master CreateStopMaster(PDeliveryMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            t_pd_sheet_master model = new t_pd_sheet_master
            {
                sheet_no = dto.sheet_no,
                time_stamp = dto.time_stamp,
                approve_flag = "3",
                order_status = OrderStatus.Stop
            };
            return model;
        }

        protected override List<Expression<Func<t_pd_sheet_master, object>>> GetMasterStopProperties()
        {
            List<Expression<Func<t_pd_sheet_master, object>>> properties = new List<Expression<Func<t_pd_sheet_master, object>>>();
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.order_status);
            return properties;
        }

        /// <summary>
        /// Only the time stamp is copied back; unlike the new, update and approve paths,
        /// branch_list is left as the caller sent it.
        /// </summary>
        protected override void DealStopReturnMasterDTO(PDeliveryMasterDTO mstDTO, t_pd_sheet_master master,
            string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Empty hook called after the master update and before Commit, so work added by an
        /// override is committed or rolled back together with the stop.
        /// </summary>
        protected virtual void AfterStop(t_pd_sheet_master master, List<t_pd_sheet_detail> details, string operId, string branchNo)
        {
        }
        #endregion
        #endregion
        #endregion

        #region 聚焦点




        #endregion

        #region  扫码录入

        /// <summary>
        /// Items offered for entry must have status "1" and a sale_flag other than "2" and "3";
        /// both filters stay in the IQueryable and run in the database.
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            items = items.Where(e => e.status == "1");
            items = items.Where(e => e.sale_flag != "2" && e.sale_flag != "3");
            return items;
        }


        /// <summary>
        /// Gives only the sale_flag condition, without the status check used in
        /// GetValidQueryableItems; entries in dicQueryParams do not change the list.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> wheres = new List<Expression<Func<InnerItemInfo, bool>>>();
            wheres.Add(t => t.sale_flag != "2" && t.sale_flag != "3");
            return wheres;
        }
        #endregion

        #region 组织机构录入



        #endregion

        #region 导入数据相关操作


        #region 转换相关


        #endregion
        #endregion

        #region 单据明细转Dto
        /// <summary>
        /// Inner join with t_bd_item_info, so a detail whose item_no has no item row is left out.
        /// The sheet number is trimmed before comparing, and null spec and price values become 0 in
        /// the DTO.
        /// </summary>
        public override List<PDeliveryDetailDTO> GetDetailDTOBySheetNo(string sheetNo)
        {
            IQueryable<PDeliveryDetailDTO> details = this.Repository.t_pd_sheet_detail
                .Join(this.Repository.t_bd_item_info, p => p.item_no, i => i.item_no, (p, i) => new { p, i }).Where(p => p.p.sheet_no == sheetNo.Trim()).Select(p => new PDeliveryDetailDTO()
                {
                    sheet_no = p.p.sheet_no,
                    item_no = p.p.item_no,
                    item_subno = p.i.item_subno,
                    item_name = p.i.item_name,
                    unit_no = p.i.unit_no,
                    combine_sta = p.i.combine_sta,
                    item_size = p.i.item_size,
                    spec = p.i.purchase_spec ?? 0,
                    scheme_price = p.p.scheme_price ?? 0,
                    plan_scheme_price = p.p.plan_scheme_price ?? 0,
                    diff_price = p.p.diff_price ?? 0
                });
            return details.ToList();
        }
        #endregion

        #region 数据转换

        /// <summary>
        /// Queryable form, so the projection runs in the database. A newly picked item starts with
        /// plan_scheme_price equal to its scheme_price and diff_price 0, and cost_price comes from
        /// avg_cost.
        /// </summary>
        protected override List<PDeliveryItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var dtos = items.Select(item => new PDeliveryItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                combine_sta = item.combine_sta,
                valid_days = item.valid_days,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                build_date = item.build_date,
                scheme_price = item.scheme_price,
                plan_scheme_price = item.scheme_price,
                diff_price = 0
            });
            return dtos.ToList();
        }

        /// <summary>
        /// Single-item form of the projection above; it differs in turning a null item_price into 0
        /// and in not setting build_date.
        /// </summary>
        protected override PDeliveryItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            PDeliveryItemDTO dto = new PDeliveryItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price ?? 0,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                combine_sta = item.combine_sta,
                valid_days = item.valid_days,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                scheme_price = item.scheme_price,
                plan_scheme_price = item.scheme_price,
                diff_price = 0
            };
            return dto;
        }


        /// <summary>
        /// Makes a fresh detail line from an item: quantities and amounts start at 0, null price
        /// and avg_cost become 0, and the planned price starts equal to the item's scheme_price
        /// with diff_price 0.
        /// </summary>
        protected override PDeliveryDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            PDeliveryDetailDTO dto = new PDeliveryDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                combine_sta = item.combine_sta,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                large_qty = 0,
                real_qty = 0,
                price = item.price ?? 0,
                cost_price = item.avg_cost ?? 0,
                sub_amt = 0,
                tax_amt = 0,
                scheme_price = item.scheme_price,
                plan_scheme_price = item.scheme_price,
                diff_price = 0
            };
            return dto;
        }
        #endregion

        #region 明细查询组装

        /// <summary>
        /// Filters on the exact sheet_no, turns the sort name into a key selector through
        /// SortExpression, and lets the repository apply the order, the paging and the total count.
        /// </summary>
        protected IQueryable<t_pd_sheet_detail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            List<Expression<Func<t_pd_sheet_detail, bool>>> wheres = new List<Expression<Func<t_pd_sheet_detail, bool>>>();
            wheres.Add(d => d.sheet_no == sheetNo);
            var expr = SortExpression(sort);
            IQueryable<t_pd_sheet_detail> details = this.Repository.Query<t_pd_sheet_detail, object>(wheres, expr, asc, pageIndex, pageSize, out total);
            return details;
        }

        protected Expression<Func<t_pd_sheet_detail, object>> SortExpression(string order)
        {
            // An empty sort name, or one that is not a property of t_pd_sheet_detail, falls back
            // to row_id.
            ParameterExpression param = Expression.Parameter(typeof(t_pd_sheet_detail));
            Type type = typeof(t_pd_sheet_detail);
            if (string.IsNullOrEmpty(order)) order = "row_id";
            if (!type.GetProperties().AsEnumerable().Select(p => p.Name).Contains(order.Trim()))
            {
                order = "row_id";
            }
            MemberExpression exp = Expression.Property(param, order);
            PropertyInfo pi = type.GetProperty(order);

            Type propType = pi.PropertyType;
            Expression<Func<t_pd_sheet_detail, object>> retExpr;
            // Primitive and Nullable<> properties are routed to CreateDetailOrderByExpression
            // because a value-typed property cannot be the body of a lambda returning object as it
            // stands; reference-typed properties such as sheet_no are used directly. scheme_price
            // is nullable (other code applies ?? 0 to it), so sorting by it takes the first branch
            // and gives e => new { e.scheme_price }.
            if (propType.IsPrimitive || (propType.IsGenericType && propType.GetGenericTypeDefinition().Equals(typeof(Nullable<>))))
            {
                retExpr = CreateDetailOrderByExpression(order);
            }
            else
            {
                retExpr = Expression.Lambda<Func<t_pd_sheet_detail, object>>(exp, param);
            }
            return retExpr;
        }

        protected Expression<Func<t_pd_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // Each value-typed key is wrapped in an anonymous object, whose type is a class, so
            // the lambda fits Func<t_pd_sheet_detail, object>; sheet_no is a string and is
            // returned directly.
            Expression<Func<t_pd_sheet_detail, object>> ret = null;
            if (!string.IsNullOrEmpty(order))
            {
                // Only row_id, flow_id, sheet_no and the three price columns have a case; any other
                // name leaves ret null.
                switch (order)
                {
                    case "row_id":
                        ret = e => new { e.row_id };
                        break;
                    case "flow_id":
                        ret = e => new { e.flow_id };
                        break;
                    case "sheet_no":
                        ret = e => e.sheet_no;
                        break;
                    case "scheme_price":
                        ret = e => new { e.scheme_price };
                        break;
                    case "plan_scheme_price":
                        ret = e => new { e.plan_scheme_price };
                        break;
                    case "diff_price":
                        ret = e => new { e.diff_price };
                        break;
                }
            }
            return ret;
        }
        #endregion

        #region 转Master

        #endregion

        #region 转DTO
        protected override void DealNewReturnMasterDTO(PDeliveryMasterDTO mstDTO, t_pd_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            //回显单据信息
            mstDTO.sheet_no = master.sheet_no;
            // Copies the new sheet's number, operator, time stamp, amount and print count back to
            // the caller's DTO, then rewrites branch_list from codes to display text. Each code
            // runs its own FirstOrDefault query for the first branch whose branch_no starts with
            // it, giving "name[code]" or an empty piece, and the pieces are joined with
            // semicolons, so the DTO no longer holds the comma-separated codes.
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            string branchNames = mstDTO.branch_list.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(x =>
            {
                var branch = this.Repository.t_bd_branch_info.FirstOrDefault(y => y.branch_no.StartsWith(x));
                return branch == null ? string.Empty : string.Format("{0}[{1}]", branch.branch_name, x);
            }).Aggregate((x, y) => x + ";" + y);
            mstDTO.branch_list = branchNames;
        }

        protected override void DealUpdateReturnMasterDTO(PDeliveryMasterDTO mstDTO, t_pd_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            //回显单据信息
            mstDTO.time_stamp = master.time_stamp;
            string branchNames = mstDTO.branch_list.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(x =>
            {
                var branch = this.Repository.t_bd_branch_info.FirstOrDefault(y => y.branch_no.StartsWith(x));
                return branch == null ? string.Empty : string.Format("{0}[{1}]", branch.branch_name, x);
            }).Aggregate((x, y) => x + ";" + y);
            mstDTO.branch_list = branchNames;
        }



        protected override void DealApproveReturnMasterDTO(PDeliveryMasterDTO mstDTO, t_pd_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            //显示单据信息
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
            string branchNames = mstDTO.branch_list.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(x =>
            {
                var branch = this.Repository.t_bd_branch_info.FirstOrDefault(y => y.branch_no.StartsWith(x));
                return branch == null ? string.Empty : string.Format("{0}[{1}]", branch.branch_name, x);
            }).Aggregate((x, y) => x + ";" + y);
            mstDTO.branch_list = branchNames;
        }

        #endregion

        #region 导出Excel
        /// <summary>
        /// 列出所有已经录入的商品编号
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="dt">导出数据的DataTable（通过模板产生）</param>
        /// <param name="error">导出过程中发生的错误消息</param>
        /// <returns>True:数据填充成功，False:导出失败</returns>
        public override bool Convert2ItemNoExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            // Fills the template table with one item_no row per detail of the sheet. Merge adds
            // the rows and, with the DataTable.Merge defaults, any column the template lacks. A
            // blank sheet number or a sheet without details sets error and returns false.
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            List<t_pd_sheet_detail> details = GetDetailBySheetNo(sheetNo.Trim(), true);
            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            dt.Merge(details.Select(d => new ExportItemNoDTO()
            {
                item_no = d.item_no
            }).ToDataTable());

            // This check on the merged table covers the case where merging added no rows.
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            return true;
        }

        /// <summary>
        ///  导出数据
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="dt">导出数据的DataTable（通过模板产生）</param>
        /// <param name="error">导出过程中发生的错误消息</param>
        /// <returns>True:数据填充成功，False:导出失败</returns>
        public override bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            // Merges every detail column into the template, then moves item_no to position 0 and,
            // when present, large_qty, real_qty, valid_price, sub_amt, tax and memo to positions 1
            // to 6. The moves go in ascending position order, so each SetOrdinal call leaves the
            // columns already placed in front of it where they are.
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            List<t_pd_sheet_detail> details = GetDetailBySheetNo(sheetNo.Trim(), true);
            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            dt.Merge(details.ToDataTable());
            dt.Columns["item_no"].SetOrdinal(0);
            if (dt.Columns.Contains("large_qty"))
                dt.Columns["large_qty"].SetOrdinal(1);
            if (dt.Columns.Contains("real_qty"))
                dt.Columns["real_qty"].SetOrdinal(2);
            if (dt.Columns.Contains("valid_price"))
                dt.Columns["valid_price"].SetOrdinal(3);
            if (dt.Columns.Contains("sub_amt"))
                dt.Columns["sub_amt"].SetOrdinal(4);
            if (dt.Columns.Contains("tax"))
                dt.Columns["tax"].SetOrdinal(5);
            if (dt.Columns.Contains("memo"))
                dt.Columns["memo"].SetOrdinal(6);
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            return true;
        }

        /// <summary>
        /// 单据编号查询商品编码
        /// </summary>
        /// <param name="sheetNo">单据编码</param>
        /// <returns>单据详细信息</returns>
        public override List<t_pd_sheet_detail> GetDetailBySheetNo(string sheetNo, bool isSub = true)
        {
            // Exact match on sheet_no, with no join with item data and no ordering.
            var details = this.Repository.t_pd_sheet_detail.Where(p => p.sheet_no == sheetNo);
            return details.ToList();
        }
        #endregion

        #region 创建单据明细

        protected override t_pd_sheet_detail CreateDetail(string sheetNo, PDeliveryDetailDTO dto, bool isSub = true)
        {
            // Only keys and the three price fields are copied from the DTO; sheet_no comes from
            // the argument, so it overrides whatever number the DTO carries. Item names,
            // quantities and other display fields are not kept on the entity.
            t_pd_sheet_detail model = new t_pd_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                scheme_price = dto.scheme_price,
                plan_scheme_price = dto.plan_scheme_price,
                diff_price = dto.diff_price,
            };
            model.sheet_no = sheetNo;

            return model;
        }
        #endregion

        #region  获取单据明细
        protected override List<PDeliveryDetailDTO> GetDetailDTO(IQueryable<t_pd_sheet_detail> details, bool isSub = true)
        {
            // Inner join with item data, so details without a matching item row are dropped. The
            // query is materialised with ToList before the row_id sort, so the sort runs in memory
            // and replaces any order the incoming query had.
            var dtos = details.Join(this.Repository.t_bd_item_info,
                p => p.item_no,
                i => i.item_no,
                (p, i) => new
                {
                    p,
                    i
                }).Select(p => new PDeliveryDetailDTO
                {
                    sheet_no = p.p.sheet_no,
                    flow_id = p.p.flow_id,
                    row_id = p.p.row_id,
                    item_no = p.p.item_no,
                    item_name = p.i.item_name,
                    item_size = p.i.item_size,
                    item_subno = p.i.item_subno,
                    item_rem = p.i.item_rem,
                    unit_no = p.i.unit_no,
                    item_supcust = p.i.item_supcust,
                    scheme_price = p.p.scheme_price,
                    plan_scheme_price = p.p.plan_scheme_price,
                    diff_price = p.p.diff_price,
                    combine_sta = p.i.combine_sta
                });
            //根据序号排序
            var detailsDTO =
                dtos.ToList().OrderBy(p => p.row_id);
            return detailsDTO.ToList();
        }
        #endregion 获取单据明细
    }
}
