/*
 * Handles payable sheets stored as t_fm_recpay_master rows with t_fm_recpay_detail lines, under
 * transaction code "ZP", by overriding the hooks of the generic sheet service base class. A master
 * DTO becomes an entity through CreateNewMaster, CreateUpdateMaster or CreateApproveMaster.
 * BeforeNewSave and BeforeUpdateSave then copy pay_way into each line's coin_no and total the line
 * amounts into the master's sheet_amt. The Deal*ReturnMasterDTO methods copy the stored number,
 * timestamp and totals back to the DTO. Data access goes through the base class's Repository, and
 * sheet numbers come from the SheetNoService set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Common;
using System.IO;
using System.Web;
using System.Security.AccessControl;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 应付款业务逻辑实现
    /// 2017-02-16
    /// </summary>
    public class ZPAppService : BaseSheetAppService<ZPMasterDTO, ZPDetailDTO, ZPOrderDTO, Entity.t_fm_recpay_master, Entity.t_fm_recpay_detail>
    {
        /// <summary>
        /// 单据编号设定
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Hands a ZPValidator to the base class, which receives it as its constructor argument.
        /// </summary>
        public ZPAppService()
            : base(new ZPValidator())
        {
            // The only creator of sheet numbers here; CreateNewMaster asks it for a number using
            // the "ZP" prefix and the branch.
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// 导出文件目录名
        /// </summary>
        protected readonly string _exportDirName = "ExportFiles";

        /// <summary>
        /// 设置单据打印次数
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        public void SetPrintNumber(string sheetNo)
        {
            // Finds the master by exact sheet_no and raises its print count by one.
            var sheetMaster = Repository.t_fm_recpay_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            // A null count is read as 0, so the first print stores 1 and a stored 2 becomes 3.
            sheetMaster.print_num = sheetMaster.print_num.GetValueOrDefault() + 1;
            Repository.SaveChanges();
        }

        #region 查询单据
        /// <summary>
        /// 单据转换为DTO
        /// </summary>
        /// <param name="master">单据实体</param>
        /// <returns>单据dto</returns>
        protected override ZPMasterDTO GetMasterDTO(Entity.t_fm_recpay_master master)
        {
            var mstDTO = new ZPMasterDTO();
            return mstDTO;
        }
        #endregion

        #region 审核单据
        /// <summary>
        /// 审核单据
        /// </summary>
        /// <param name="mstDTO">单据</param>
        /// <param name="focus">单据焦点</param>
        public override ZPMasterDTO ApproveSheet(ZPMasterDTO mstDTO, List<ZPDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            // Works on the tracked master loaded by sheet number, not on the DTO's fields. Only
            // the confirmer, approval time and approve_flag "1" are changed. The sheet is then
            // reloaded through GetMaster, so the caller receives what was actually saved.
            var sheetMaster = Repository.t_fm_recpay_master.FirstOrDefault(x => x.sheet_no == mstDTO.sheet_no);
            sheetMaster.confirm_man = operId;
            sheetMaster.work_date = DateTime.Now;
            sheetMaster.approve_flag = "1";
            Repository.SaveChanges();
            return GetMaster(sheetMaster.sheet_no);
        }
        #endregion

        #region 删除单据
        /// <summary>
        /// 删除单据
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="operId">操作员</param>
        /// <param name="err">错误信息</param>
        /// <returns>成功与否</returns>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // The number is trimmed once here, and both the master lookup and the detail match
            // below use the trimmed value.
            sheetNo = sheetNo.Trim();
            var master = Repository.t_fm_recpay_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            // An unknown number sets err to a message that contains the number, and nothing is
            // removed.
            if (master == null)
            {
                err = "单据【" + sheetNo + "】不存在！";
                return false;
            }
            Repository.t_fm_recpay_master.Remove(master);
            // Each stored detail number is trimmed before it is compared, so a stored "ZP001  "
            // still matches "ZP001".
            var dets = Repository.t_fm_recpay_detail.ToList().Where(w => w.sheet_no.Trim() == sheetNo);
            Repository.t_fm_recpay_detail.RemoveRange(dets);
            // The master and its lines are removed in one SaveChanges call; the result is true
            // when at least one row was affected.
            return Repository.SaveChanges() > 0;
        }
        #endregion

        #region 明细相关

        /// <summary>
        /// Starts from the base class's selector for the given column and replaces it only for
        /// "review_date". Any other name keeps the base choice.
        /// </summary>
        protected override Func<ZPDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            var func = base.CreateDetailDTOOrderBy(order);
            switch(order)
            {
                case "review_date":
                    func = (e => e.review_date);
                    break;
                default:
                    break;
            }
            return func;
        }

        /// <summary>
        /// 获取明细DTO列表中的脚部明细
        /// 实现具体单据列表查询时计算明细中的合计
        /// </summary>
        /// <param name="details">明细</param>
        /// <returns>脚明细</returns>
        public override List<ZPDetailDTO> GetFooterDTO(List<ZPDetailDTO> details)
        {
            return new List<ZPDetailDTO>();
        }

        #endregion

        #region 后处理

        /// <summary>
        /// 保存新建单据前修改单据单据
        /// </summary>
        /// <param name="master">单据</param>
        /// <param name="details">明细</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">机构</param>
        protected override void BeforeNewSave(t_fm_recpay_master master, List<t_fm_recpay_detail> details, string operId, string branchNo)
        {
            // The base processing runs first, then the total is rebuilt from the lines. Unlike the
            // update path, no line is filtered out by chr_selected here.
            base.BeforeNewSave(master, details, operId, branchNo);

            decimal? sheetAmt = 0;
            foreach (var det in details)
            {
                det.coin_no = master.pay_way;
                // A null line amount counts as 0, so lines of 100, null and 50.5 give a sheet_amt
                // of 150.5.
                sheetAmt += det.sheet_amt ?? 0;
            }
            master.sheet_amt = sheetAmt;
        }

        /// <summary>
        /// 创建新的单据
        /// </summary>
        /// <param name="dto">单据dto</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">机构</param>
        /// <returns>新的单据实体</returns>
        protected override Entity.t_fm_recpay_master CreateNewMaster(ZPMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null entity instead of an exception.
            if (null == dto)
            {
                return null;
            }
            // A fresh sheet number is drawn from the sheet number service on every call. The
            // branch goes into both branch_flag and other2. The creation date and creator repeat
            // oper_date and oper_id, and the sheet starts as not approved. sheet_amt is not set
            // here; BeforeNewSave fills it in.
            var master = new Entity.t_fm_recpay_master()
            {
                memo = dto.memo,
                supcust_no = dto.sup_no,
                is_internal = "0",
                approve_flag = ApproveFlag.NotApproved,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                com_flag = "0",
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("ZP", branchNo),
                trans_no = "ZP",
                branch_flag = branchNo,
                create_date = dto.oper_date,
                other2 = branchNo,
                create_operid = dto.oper_id,
                pay_way = dto.pay_way
            };
            return master;
        }

        /// <summary>
        /// 处理新建后返回的dto,主要是单号,时间戳等
        /// </summary>
        /// <param name="mstDTO">单据DTO</param>
        /// <param name="master">单据实体</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">机构</param>
        protected override void DealNewReturnMasterDTO(ZPMasterDTO mstDTO, Entity.t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Returns the allocated sheet number, timestamp and computed total to the caller, so
            // the client can address the new sheet. The operator name comes from the parameter,
            // not from the entity.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.pay_way = master.pay_way;
            mstDTO.sup_no = master.supcust_no;
        }
        /// <summary>
        /// Same as the new-sheet case except that pay_way and sup_no are not copied back.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(ZPMasterDTO mstDTO, Entity.t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        #endregion

        #region 单据修改

        /// <summary>
        /// 创建更新单据
        /// </summary>
        /// <param name="dto">单据DTO</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">机构</param>
        /// <returns>更新单据</returns>
        protected override Entity.t_fm_recpay_master CreateUpdateMaster(ZPMasterDTO dto, string operId, string branchNo)
        {
            // Builds an entity that is not loaded from the store and holds only the key and the
            // editable fields. approve_flag is set to not approved on it.
            var master = new Entity.t_fm_recpay_master()
            {
                sheet_no = dto.sheet_no,
                branch_flag = branchNo,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                pay_way = dto.pay_way,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved
            };
            return master;
        }

        /// <summary>
        /// 保存修改的单据，此方法子实现应在最后实现关闭事务
        /// </summary>
        /// <param name="master">单据实体</param>
        /// <param name="details">明细实体</param>
        /// <param name="addedDetails">新增明细</param>
        /// <param name="deletedDetails">删除明细</param>
        /// <param name="updatedDetails">修改的明细</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">机构</param>
        /// <param name="err">错误信息</param>
        /// <returns>成功与否</returns>
        protected override bool SaveUpdate(Entity.t_fm_recpay_master master, List<Entity.t_fm_recpay_detail> details, List<Entity.t_fm_recpay_detail> addedDetails, List<Entity.t_fm_recpay_detail> deletedDetails, List<Entity.t_fm_recpay_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            //单据修改前处理
            this.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            //处理明细
            var sheetNo = master.sheet_no;
            //删除
            var delDetails = Repository.t_fm_recpay_detail.Where(x => x.sheet_no.Trim() == sheetNo).ToList();

            // Stored lines are replaced as a whole. Every line whose trimmed sheet_no matches is
            // deleted and saved first, then the list in details, already cut down by
            // BeforeUpdateSave, is inserted.
            if (null != delDetails && delDetails.Count > 0)
            {
                Repository.Remove(delDetails);
                Repository.Save();
            }
            // If every line was unselected, nothing is inserted, and the sheet keeps its master
            // row with a total of 0.
            if (null != details && details.Count > 0)
            {
                Repository.Add(details);
                Repository.Save();
            }
            //更新主表
            var properties = GetMasterUpdateProperties();
            // Only the columns listed in GetMasterUpdateProperties are written. Any other value
            // set on the entity, such as supcust_no or approve_flag, stays as stored.
            Repository.UpdateProperties(master, properties);
            Repository.Save();

            // Returns true whenever no exception was raised, and err is never set.
            return true;
        }

        /// <summary>
        /// 创建单据明细
        /// </summary>
        /// <param name="sheetNo">单号</param>
        /// <param name="dto">dtodan</param>
        /// <returns></returns>
        protected override t_fm_recpay_detail CreateDetail(string sheetNo, ZPDetailDTO dto)
        {
            // The DTO amount fills both sheet_amt and sheet_amt_native, and the line memo is
            // stored in other1. chr_selected is carried over so that BeforeUpdateSave can filter
            // on it.
            t_fm_recpay_detail newDet = new t_fm_recpay_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                sheet_amt = dto.sheet_amt,
                sheet_amt_native = dto.sheet_amt,
                other1 = dto.memo,
                other2 = dto.other2,
                other3 = dto.other3,
                chr_selected = dto.chr_selected,
                other_amt = dto.other_amt,
                num1 = dto.num1,
                num2 = dto.num2
            };
            return newDet;
        }

        /// <summary>
        /// Names the detail columns that are written when a line is updated in place: the two
        /// amounts and the memo held in other1.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_fm_recpay_detail, object>>>()
            {
                e => e.sheet_amt,
                e => e.sheet_amt_native,
                e => e.other1
            };
        }

        /// <summary>
        /// Names the master columns that SaveUpdate writes. sheet_amt is on the list, so the total
        /// rebuilt in BeforeUpdateSave is stored.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_master, object>>> GetMasterUpdateProperties()
        {
            var properties = new List<Expression<Func<t_fm_recpay_master, object>>>() { };
            properties.Add(e => e.branch_flag);
            properties.Add(e => e.memo);
            properties.Add(e => e.other1);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.pay_way);
            properties.Add(e => e.oper_id);
            properties.Add(e => e.oper_date);
            return properties;
        }

        /// <summary>
        /// 处理保存前单据
        /// </summary>
        /// <param name="master">单据</param>
        /// <param name="details">明细</param>
        /// <param name="addedDetails">修改的单据</param>
        /// <param name="deletedDetails">删除的明细</param>
        /// <param name="updatedDetails">修改的单据</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">机构编码</param>
        protected override void BeforeUpdateSave(t_fm_recpay_master master, List<t_fm_recpay_detail> details, List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails, List<t_fm_recpay_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            //将没有被选中的明细删除
            var removeCount = details.RemoveAll(r => r.chr_selected != "1");
            decimal? sheetAmt = 0;
            foreach (var det in details)
            {
                // Each remaining line takes the master's payment way as its coin_no.
                det.coin_no = master.pay_way;
                // A selected line with a null amount counts as 0, so 100 + null gives 100.
                sheetAmt += det.sheet_amt ?? 0;
            }
            // The total covers the selected lines only; an empty list gives 0.
            master.sheet_amt = sheetAmt;
        }
        #endregion

        #region 确认相关

        /// <summary>
        /// 创建确认时的单据实体
        /// </summary>
        /// <param name="dto">单据dto</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">机构</param>
        /// <returns>更新确认会员</returns>
        protected override Entity.t_fm_recpay_master CreateApproveMaster(ZPMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null entity.
            if (null == dto)
            {
                return null;
            }

            // Holds the key fields and the approval values: the operator as confirmer, the current
            // time as work_date, and the Approved flag.
            var master = new t_fm_recpay_master()
            {
                sheet_no = dto.sheet_no,
                branch_flag = dto.branch_flag,
                pay_way = dto.pay_way,
                supcust_no = dto.sup_no,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved

            };
            return master;

        }

        /// <summary>
        /// 审核单据返回前台界面值
        /// </summary>
        /// <param name="mstDTO">单据dto</param>
        /// <param name="master">单据实体</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">机构</param>
        protected override void DealApproveReturnMasterDTO(ZPMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Shows the approval on the DTO. The confirmer's id and name come from the parameters,
            // and the timestamp from the entity.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;

        }
        #endregion

        #region 导出

        /// <summary>
        /// 将单据明细转换为DataTable
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="dt">输出DataTable</param>
        /// <param name="error">错误信息</param>
        /// <returns>成功与否</returns>
        public virtual bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, List<ZPDetailDTO> lst, ref string error)
        {
            // A number that is empty or only spaces stops the export with an error.
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            // The details are matched by the trimmed number with exact equality. Unlike
            // DeleteSheet, the stored value is not trimmed before comparing.
            List<t_fm_recpay_detail> details = this.GetDetailBySheetNo(sheetNo.Trim());

            // The stored lines serve only to check that the sheet has lines. The rows in the table
            // come from lst.
            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            // The DTO list is converted and merged into the table the caller passed in. Rows
            // already in dt stay, so a non-empty dt passes the check below even when lst is empty.
            dt.Merge(lst.ToDataTable());
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches sheet_no by exact equality, without trimming.
        /// </summary>
        public List<t_fm_recpay_detail> GetDetailBySheetNo(string sheetNo)
        {
            return Repository.t_fm_recpay_detail.Where(p => p.sheet_no == sheetNo).ToList<t_fm_recpay_detail>();
        }

        /// <summary>
        /// 生成明细导出文件名
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <returns>导出文件名</returns>
        public virtual string GenerateItemDetailsExportFileName(string sheetNo)
        {
            // The number "ZP001" gives "ZP001_ItemDetails_yyyy-MM-dd_HHmmss.xls" with the current
            // local time filled in. A blank number drops the prefix and its underscore.
            string exportFileName = string.Empty;
            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                exportFileName += sheetNo.Trim() + "_";
            }
            exportFileName += "ItemDetails_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
            return exportFileName;
        }

        /// <summary>
        /// 生成导出文件目录
        /// </summary>
        /// <returns>导出文件目录</returns>
        public virtual string GenerateExportDir()
        {
            //物理路径
            string exportDir = HttpContext.Current.Server.MapPath("~/" + _exportDirName);
            // The folder is the ExportFiles directory under the web application's root, mapped for
            // the current HTTP request. It is created and given its access rule only when it does
            // not exist yet.
            if (!Directory.Exists(exportDir))
            {
                DirectoryInfo info = Directory.CreateDirectory(exportDir);
                var dirSecurity = new DirectorySecurity();
                // Grants Modify to the IIS_IUSRS group. ContainerInherit with InheritOnly makes
                // the rule apply to subfolders created inside the folder, but not to the folder
                // itself.
                dirSecurity.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                info.SetAccessControl(dirSecurity);
            }
            // Returns the physical path, whether the folder already existed or was just created.
            return exportDir;
        }
        #endregion
    }
}
