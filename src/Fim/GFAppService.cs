/*
 * Manages rebate sheets, each a t_fm_rebate_master header with t_fm_rebate_detail lines, by
 * overriding the hooks of BaseSheetAppService. Those hooks turn DTOs into entities for create,
 * update and approve, list the columns each operation writes, and fill the DTO returned to the
 * caller. Each detail line points, by type_no, at an item, an item class or a brand, and that key
 * is turned into a display name when lines are read. The class adds batch stopping inside one
 * database transaction, print counting, deletion, and helpers that export detail lines to an .xls
 * file in a web folder. New sheet numbers come from a SheetNoService built in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.IO;
using System.Security.AccessControl;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class GFAppService : BaseSheetAppService<GFMasterDTO, GFDetailDTO, GFOrderDTO, t_fm_rebate_master, t_fm_rebate_detail>
    {
        /// <summary>
        /// Folder name under the application root; GenerateExportDir maps it through "~/".
        /// </summary>
        protected static readonly string _exportDirName = "ExportFiles";

        /// <summary>
        /// Used only by CreateNewMaster, which asks it for a new "GF" number for the caller's
        /// branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// BatchStopSheet casts the base class's SheetValidator to IGFValidator, so the validator
        /// passed here must implement that interface.
        /// </summary>
        public GFAppService()
            : base(new GFValidator())
        {
            _sheetNoSrv = new SheetNoService();
        }

        #region sheet print
        /// <summary>
        /// 打印后设置显示
        /// </summary>
        /// <param name="sheetNo"></param>
        public void SetPrintNumber(string sheetNo)
        {
            // The sheet number must match exactly, with no trimming.
            t_fm_rebate_master entity = Repository.t_fm_rebate_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            // A null print_num counts as 0, so the first print stores 1 and each later print adds
            // one.
            entity.print_num = (entity.print_num ?? 0) + 1;
            Repository.SaveChanges();
        }
        #endregion

        protected override GFMasterDTO GetMasterDTO(t_fm_rebate_master master)
        {
            return new GFMasterDTO();
        }

        protected override List<GFDetailDTO> GetDetailDTO(IQueryable<t_fm_rebate_detail> details)
        {
            // The column projection runs in the database query. Names are filled in afterwards,
            // row by row in memory.
            var items = details.Select(p => new GFDetailDTO
            {
                flow_id = p.flow_id,
                row_id = p.row_id,
                sheet_no = p.sheet_no,
                type_no = p.type_no,
                rebate_rate = p.rebate_rate,
                item_no = p.item_no
            }).ToList();
            foreach (var item in items)
            {
                // Each row costs one extra lookup. Type "1" matches item_no against items, "2"
                // against item_clsno and "3" against item_brand. Any other type, or a key with no
                // match, leaves item_name unset. Unlike GetItems, type "1" here does not filter on
                // sale_flag.
                switch (item.type_no)
                {
                    case "1":
                        t_bd_item_info t_bd_item_info = this.Repository.t_bd_item_info.FirstOrDefault(i => i.item_no == item.item_no);
                        if (t_bd_item_info != null)
                            item.item_name = t_bd_item_info.item_name;
                        break;
                    case "2":
                        t_bd_item_cls t_bd_item_cls = this.Repository.t_bd_item_cls.FirstOrDefault(i => i.item_clsno == item.item_no);
                        if (t_bd_item_cls != null)
                            item.item_name = t_bd_item_cls.item_clsname;
                        break;
                    case "3":
                        t_bd_item_brand t_bd_item_brand = this.Repository.t_bd_item_brand.FirstOrDefault(i => i.item_brand == item.item_no);
                        if (t_bd_item_brand != null)
                            item.item_name = t_bd_item_brand.item_brandname;
                        break;
                }
            }   //end foreach

            return items;
        }

        /// <summary>
        /// 获取返利单汇总信息
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<GFDetailDTO> GetFooterDTO(List<GFDetailDTO> details)
        {
            // Ignores the given details and returns an empty list, so rebate sheets get no summary
            // rows.
            var lst = new List<GFDetailDTO>();

            return lst;
        }

        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            var master = Repository.t_fm_rebate_master;
            // The trimmed number is used for both removals below. The first removal needs an exact
            // match; the second compares trimmed stored values, so it also catches numbers stored
            // with padding.
            sheetNo = sheetNo.Trim();
            master.Remove(master.FirstOrDefault(x => x.sheet_no == sheetNo));
            // ToList loads every rebate master into memory before the trimmed comparison is
            // applied.
            var deletes = Repository.t_fm_rebate_master.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_fm_rebate_master.RemoveRange(deletes);
            // Succeeds when SaveChanges reports at least one affected row.
            return Repository.SaveChanges() > 0;
        }

        protected override void BeforeNewSave(t_fm_rebate_master master, List<t_fm_rebate_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        protected override t_fm_rebate_master CreateNewMaster(GFMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO gives a null master rather than an exception.
            if (dto == null)
                return null;

            //新建单
            var entity = new t_fm_rebate_master
            {
                branch_no = dto.branch_no,
                memo = dto.memo,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                scheme_name = dto.scheme_name,
                inout_flag = dto.inout_flag,
                is_internal = "0",
                approve_flag = ApproveFlag.NotApproved,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                com_flag = "0",
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("GF", branchNo),
                trans_no = "GF",
                branch_flag = branchNo,
                create_date = dto.oper_date,
                create_branch = branchNo,
                create_operid = dto.oper_id,
                pay_way = dto.pay_way,
                order_status = "0"
            };
            return entity;
        }

        protected override void DealNewReturnMasterDTO(GFMasterDTO mstDTO, t_fm_rebate_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the generated sheet number and stored time_stamp back, so the caller gets the
            // values the database now holds.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt; //这个字段都没用的
            mstDTO.print_num = master.print_num;
        }

        protected override void DealUpdateReturnMasterDTO(GFMasterDTO mstDTO, t_fm_rebate_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Same mapping as for a new sheet. Operator id and name come from the parameters, not
            // from the entity.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt; //这个字段都没用的
            mstDTO.print_num = master.print_num;
        }

        #region update overrides

        /// <summary>
        /// 创建一个用于更新的代表单据主表信息实体对象
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_fm_rebate_master CreateUpdateMaster(GFMasterDTO dto, string operId, string branchNo)
        {
            // Builds an entity keyed only by sheet_no, for a property-level update. approve_flag
            // is reset to NotApproved. inout_flag, pay_way, order_status and approve_flag are set
            // here but are not in GetMasterUpdateProperties.
            t_fm_rebate_master upMaster = new t_fm_rebate_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = branchNo,
                memo = dto.memo,
                scheme_name = dto.scheme_name,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                inout_flag = dto.inout_flag,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
                pay_way = dto.pay_way,
                order_status = dto.order_status
            };

            return upMaster;
        }

        #endregion update overrides

        #region kill
        protected t_fm_rebate_master CreateStopMaster(GFMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO gives null, the same as for create and approve.
            if (dto == null)
                return null;
            // Stamps the stopping operator and the current time and sets OrderStatus.Stop.
            // BatchStopSheet writes only the three columns named in GetMasterStopProperties.
            t_fm_rebate_master stopMaster = new t_fm_rebate_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                order_status = OrderStatus.Stop
            };

            return stopMaster;
        }
        #endregion kill
        protected override t_fm_rebate_detail CreateDetail(string sheetNo, GFDetailDTO dto)
        {
            // sheet_no comes from the parameter, not the DTO, so each line takes the master's
            // number, including one just generated on create.
            t_fm_rebate_detail entity = new t_fm_rebate_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                item_no = dto.item_no,
                type_no = dto.type_no,
                rebate_rate = dto.rebate_rate
            };

            return entity;
        }

        /// <summary>
        /// 单一实体更新 详情字段
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_rebate_detail, object>>> GetDetailUpdateProperties()
        {
            // Only these three columns change on updated detail lines. The keys flow_id, row_id
            // and sheet_no stay as stored.
            return new List<Expression<Func<t_fm_rebate_detail, object>>> {  
                e => e.type_no,
                e => e.item_no,
                e => e.rebate_rate
            };
        }

        /// <summary>
        /// 单一实体更新 主表字段
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_rebate_master, object>>> GetMasterUpdateProperties()
        {
            // Columns written when a sheet is edited. Fields set by CreateUpdateMaster but missing
            // here are not in this list.
            List<Expression<Func<t_fm_rebate_master, object>>> lst = new List<Expression<Func<t_fm_rebate_master, object>>>();
            lst.Add(e => e.branch_no);
            lst.Add(e => e.begin_date);
            lst.Add(e => e.memo);
            lst.Add(e => e.end_date);
            lst.Add(e => e.oper_id);
            lst.Add(e => e.oper_date);
            lst.Add(e => e.scheme_name);

            return lst;
        }

        protected override void BeforeUpdateSave(t_fm_rebate_master master, List<t_fm_rebate_detail> details, List<t_fm_rebate_detail> addedDetails, List<t_fm_rebate_detail> deletedDetails, List<t_fm_rebate_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        #region Approve override

        /// <summary>
        /// 创建用于审核的单据
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override t_fm_rebate_master CreateApproveMaster(GFMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            // The approver is the calling operator, and work_date is the current server time. Only
            // approve_flag, confirm_man and work_date are listed for writing in
            // GetMasterApproveProperties.
            t_fm_rebate_master approveMaster = new t_fm_rebate_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = dto.branch_flag,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                approve_flag = ApproveFlag.Approved,
                pay_way = dto.pay_way,
                work_date = DateTime.Now
            };

            return approveMaster;
        }

        /// <summary>
        /// 审核前执行
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_fm_rebate_master master, List<t_fm_rebate_detail> details, string operId, string branchNo, ref string err)
        {
            // No rebate-specific check; every sheet passes and err is left as it was.
            return true;
        }

        /// <summary>
        /// 获取用于审核实体对象需要更新的属性字段
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_rebate_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_fm_rebate_master, object>>> {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date
            };
        }

        protected override void DealApproveReturnMasterDTO(GFMasterDTO mstDTO, t_fm_rebate_master master, string operId, string operName, string branchNo, string branchName)
        {
            // confirm_man in the result is the caller's operId, which matches what
            // CreateApproveMaster stored.
            mstDTO.begin_date = master.begin_date;
            mstDTO.end_date = master.end_date;
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        #endregion Approve override

        /// <summary>
        /// 货品明细导出获取datatable
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dt"></param>
        /// <param name="lst"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, List<GFDetailDTO> lst, ref string error)
        {

            // sheetNo must not be null, because it is trimmed before the empty check.
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            // Stored lines are queried only to confirm the sheet has any. The table is built from
            // lst, not from these rows.
            var items = GetDetailBySheetNo(sheetNo.Trim());
            if (items.Count() == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            // Rows from lst are merged into whatever dt already holds. For example, if the sheet
            // has three stored lines but lst and dt are both empty, the method still fails with
            // the no-data message below.
            dt.Merge(lst.ToDataTable());

            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            return true;
        }



        public List<t_fm_rebate_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Exact match, no trimming; callers trim first when needed.
            return Repository.t_fm_rebate_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// 货品明细生成文件名
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public virtual string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string fileName = String.Empty;

            // A null sheetNo throws here. A blank one leaves out the prefix.
            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                fileName += sheetNo.Trim() + "_";
            }
            // For sheetNo " ABC " the result is "ABC_ItemDetails_" plus a yyyy-MM-dd_HHmmss
            // timestamp and ".xls". The second-level timestamp keeps repeated exports of the same
            // sheet apart.
            fileName += "ItemDetails_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";

            return fileName;
        }

        /// <summary>
        /// 生成文件目录
        /// </summary>
        /// <returns></returns>
        public virtual string GenerateExportDir()
        {
            // Needs a current HTTP request, because the path is resolved through
            // HttpContext.Current.
            string exportDir = HttpContext.Current.Server.MapPath("~/" + _exportDirName);

            // Permissions are set only when the folder is first created; an existing folder is
            // returned as is.
            if (!Directory.Exists(exportDir))
            {
                // 根据物理路径创建文件夹。
                DirectoryInfo dir = Directory.CreateDirectory(exportDir);

                // 修改IIS_IUSRS的权限
                DirectorySecurity exportDirSecurity = new DirectorySecurity();
                // ContainerInherit with InheritOnly makes the Modify rule pass to subfolders
                // without applying to the folder object itself.
                exportDirSecurity.AddAccessRule(
                    new FileSystemAccessRule("IIS_IUSRS",
                        FileSystemRights.Modify,
                        InheritanceFlags.ContainerInherit,
                        PropagationFlags.InheritOnly,
                        AccessControlType.Allow));

                dir.SetAccessControl(exportDirSecurity);
            }

            return exportDir;
        }

        /// <summary>
        /// 根据item_no值获取
        /// </summary>
        /// <param name="typeNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public string GetItems(string typeNo, string itemNo, ref string msg)
        {
            // Resolves a key to a display name by type: "1" item, "2" item class, "3" brand. Type
            // "1" skips items whose sale_flag is "2" or "3". An unknown type or no match returns
            // an empty string, and msg is never written.
            t_bd_item_info t_bd_item_info;
            t_bd_item_cls t_bd_item_cls;
            t_bd_item_brand t_bd_item_brand;
            switch (typeNo)
            {
                case "1":
                    t_bd_item_info = this.Repository.t_bd_item_info.FirstOrDefault(e => e.item_no == itemNo && e.sale_flag != "2" && e.sale_flag != "3");
                    if (t_bd_item_info != null)
                    {
                        return t_bd_item_info.item_name;
                    }
                    break;
                case "2":
                    t_bd_item_cls = this.Repository.t_bd_item_cls.FirstOrDefault(e => e.item_clsno == itemNo);
                    if (t_bd_item_cls != null)
                    {
                        return t_bd_item_cls.item_clsname;
                    }
                    break;
                case "3":
                    t_bd_item_brand = this.Repository.t_bd_item_brand.FirstOrDefault(e => e.item_brand == itemNo);
                    if (t_bd_item_brand != null)
                    {
                        return t_bd_item_brand.item_brandname;
                    }
                    break;
            }
            return "";
        }

        protected List<Expression<Func<t_fm_rebate_master, object>>> GetMasterStopProperties()
        {
            // The only master columns BatchStopSheet writes when stopping a sheet.
            return new List<Expression<Func<t_fm_rebate_master, object>>> {
                e => e.order_status,
                e => e.modified_date,
                e => e.modified_id
            };
        }

        protected void DealStopReturnMasterDTO(GFMasterDTO mstDTO, t_fm_rebate_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the stop time from the entity built by CreateStopMaster, so it matches the
            // stored value.
            mstDTO.isStop = true;
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        public bool ValidateBeforeStop(t_fm_rebate_master master, IList<t_fm_rebate_detail> details, ref string err)
        {
            // Checks run in order: an empty number, then a reload from the database, then the
            // stored order_status, so the decision uses the saved state rather than the passed
            // entity. BatchStopSheet calls the validator's ValidateBeforeStop, not this method.
            if (string.IsNullOrEmpty(master.sheet_no))
            {
                err = "单据号为空！";
                return false;
            }

            var tmpMaster = Repository.Query<t_fm_rebate_master, object>((e => e.sheet_no == master.sheet_no), e => e.sheet_no).FirstOrDefault();
            if (tmpMaster == null)
            {
                err = "单据已被删除，请刷新！";
                return false;
            }

            if (tmpMaster.order_status == "3")
            {
                err = "单据已被终止，请重新打开单据！";
                return false;
            }

            if (tmpMaster.order_status == "2")
            {
                err = "单据已被处理，无法终止！";
                return false;
            }

            return true;
        }

        public bool BatchStopSheet(List<string> sheetNoList, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            // A null list throws before any transaction starts. An empty list commits nothing and
            // returns true.
            if (sheetNoList == null)
                throw new ArgumentNullException("sheetNoList");

            // All sheets in the list are stopped in one transaction. Any exception rolls back the
            // whole batch and puts its message in err.
            using (var transation = Repository.Database.BeginTransaction())
            {
                try
                {
                    foreach (var item in sheetNoList)
                    {
                        var tmpMaster = Repository.Set<t_fm_rebate_master>().Where(p => p.sheet_no == item).FirstOrDefault();
                        // Sheets whose stored status is already "3" are skipped without an error
                        // and do not stop the batch.
                        if (tmpMaster.order_status == "3")
                            continue;

                        // The stored DTO supplies branch_no and time_stamp for the stop entity.
                        var dto = GetMaster(item);
                        var master = CreateStopMaster(dto, operId, branchNo);
                        //--明细
                        var wheres = new List<Expression<Func<t_fm_rebate_detail, bool>>>();
                        wheres.Add(d => d.sheet_no == item);
                        var details = Repository.Query<t_fm_rebate_detail, decimal?>(wheres, d => d.row_id).ToList();
                        // A failed check returns false without Commit, so updates already saved
                        // for earlier sheets in this loop are not committed.
                        if (!((IGFValidator)SheetValidator).ValidateBeforeStop(master, details, ref err))
                            return false;

                        var DeleteMasterProperties = GetMasterStopProperties();

                        // Marks only the stop columns as changed. Save then writes them inside the
                        // open transaction.
                        Repository.UpdateProperties<t_fm_rebate_master>(master, DeleteMasterProperties);

                        Repository.Save();

                        DealStopReturnMasterDTO(dto, master, operId, operName, branchNo, branchName);
                    }
                    transation.Commit();

                    return true;
                }
                catch (Exception ex)
                {
                    transation.Rollback();
                    err = ex.Message;
                    return false;
                }
            }
        }
    }
}
