/*
 * Prepares a sheet's detail lines for export to an .xls file by checking that detail rows exist
 * and filling a caller-supplied DataTable. It also builds a timestamped file name and makes sure a
 * server export folder exists. It also finds the travel agencies tied to a reception number
 * through the record sheet and sheet flow tables. The methods share no state beyond the repository
 * and the export folder name.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.AutoMapper;
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Common;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using System.Data;
using System.Web;
using System.IO;
using System.Security.AccessControl;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class TEAppService
    {
        /// <summary>
        /// 将单据明细转换为导出数据表
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dt"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, List<TEDetailDTO> lst, ref string error)
        {
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            // Fails early with an error message when the repository holds no detail rows for the
            // trimmed sheet number.
            var t = GetDetailBySheetNo(sheetNo.Trim());
            if (t.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            
            // The table is filled from the passed list, converted with ToDataTable and merged, so
            // rows already in dt are kept. If dt is still empty afterwards, the same "no data"
            // message is returned.
            dt.Merge(lst.ToDataTable());
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// 根据单据编号获取该单据所有明细数据
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public List<t_fm_recpay_detail> GetDetailBySheetNo(string sheetNo)
        {
            return Repository.t_fm_recpay_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// 构建导出单据明细Excel文件名
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public virtual string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string tmp = string.Empty;
            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                tmp += sheetNo.Trim() + "_";
            }

            // For example, sheet "TE01" gives a name like "TE01_ItemDetails_yyyy-MM-dd_HHmmss.xls"
            // using local time. A blank sheet number drops the prefix.
            tmp += "ItemDetails_" + DateTime.Now.ToString(@"yyyy-MM-dd_HHmmss") + ".xls";

            return tmp;
        }

        /// <summary>
        /// 生成导出文件的保存路径
        /// </summary>
        protected static readonly string _exportDirName = "ExportFiles";
        /// <summary>
        /// 生成导出Excel文件的保存目录并设置访问权限
        /// </summary>
        /// <returns></returns>
        public virtual string GenerateExportDir()
        {
            // Resolves ~/ExportFiles under the web application root, so it needs a live
            // HttpContext.
            string fileDir = HttpContext.Current.Server.MapPath("~/" + _exportDirName);
            if (!Directory.Exists(fileDir))
            {
                DirectoryInfo di = Directory.CreateDirectory(fileDir);
                DirectorySecurity ds = new DirectorySecurity();
                // Permissions are set only when the folder is created. InheritOnly with
                // ContainerInherit makes this Modify rule apply to subfolders rather than to the
                // folder itself.
                ds.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                di.SetAccessControl(ds);

            }

            return fileDir;
        }

        /// <summary>
        /// 根据代收凭证编号 获取旅行社列表（查询所有关联该凭证编号的旅行社信息）
        /// </summary>
        /// <param name="receptionNo">代收凭证编号</param>
        /// <returns></returns>
        public List<AgencyDTO> GetAgencyDTOBySelectedRecepNo(string receptionNo, out string msg)
        {
            List<AgencyDTO> l = new List<AgencyDTO>();
            try
            {
                // Takes distinct code_no values from flow rows with com_flag "0" and code_type "2"
                // whose joined record sheet matches the reception number and has a status other
                // than "1".
                var agencyNoList = Repository.t_rm_record_sheetflow.Join(Repository.t_rm_record_sheet, f => f.record_no, r => r.record_no, (f, r) => new { f, r })
                    .Where(h => h.f.com_flag == "0" && h.r.status != "1" && h.r.reception_no == receptionNo && h.f.code_type == "2")
                    .Select(h => h.f.code_no).Distinct().ToList();

                msg = string.Empty;

                l = Repository.t_bd_travel_agency.Where(q => agencyNoList.Contains(q.agency_no)).Select(q => new AgencyDTO() { agency_no = q.agency_no, agency_name = q.agency_name }).ToList();
            }
            catch (Exception e)
            {
                // On any exception the caller gets the message and an empty list, because l is
                // only replaced after both queries succeed.
                msg = e.Message;
                
            }

            return l;
        }
    }
}
