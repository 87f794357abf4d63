/*
 * Two overloads attach inspection-certificate files to the detail rows of a purchase sheet. Each
 * copies the uploaded file or files into serverMapPath under a name built from the sheet number
 * and the item number and barcode taken from dicQueryParams. It then writes the stored name or
 * names into licence_info of the sheet's detail rows for that item, inside one database
 * transaction. When the "item_batch" system variable is on, only rows whose item has
 * is_check_quality_user 'T' are updated. The result is true on success; err carries the exception
 * message when saving fails, and txtFilePath gives the relative path of the stored file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.IO;
using Newtonsoft.Json;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService
    {
        /// <summary>
        /// 导入检验证书
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileExtension"></param>
        /// <param name="sheetNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="total"></param>
        /// <param name="txtFilePath"></param>
        /// <param name="serverMapPath"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public virtual bool ImportLicence(string filePath, string fileExtension, string sheetNo,
            Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out int total, out string txtFilePath, string serverMapPath, out string err)
        {
            err = "";
            // Only used to build the relative path returned in txtFilePath, joined to the file
            // name with "/".
            const string url = @"ExportFiles\Licence";
            var items = new List<PIDetailDTO>();
            total = 0;
            txtFilePath = string.Empty;

            // A missing key yields an empty string, so it leaves an empty segment in the file name
            // and the detail filter matches only rows whose item_no is empty.
            string item_no = (dynamic)(dicQueryParams.ContainsKey("item_no") ? dicQueryParams["item_no"] : "");
            string item_barcode = (dynamic)(dicQueryParams.ContainsKey("item_barcode") ? dicQueryParams["item_barcode"] : "");
            // A missing source file returns false with err still empty and nothing written to disk
            // or database.
            if (!File.Exists(filePath))
                return false;
            // For example sheetNo "PI001", item_no "A1", barcode "690" and extension ".pdf" give
            // "Licence_PI001_A1_690.pdf".
            var fileName = "Licence_" + sheetNo + "_" + item_no + "_" + item_barcode + fileExtension;
            var serverPath = serverMapPath;
            var serverFilePath = FileOper.LocalPath(serverPath + "\\" + fileName);
            txtFilePath = url + "/" + fileName;
            // If a file of that name already exists it is kept as is, yet the rows below still get
            // the name.
            if (!File.Exists(serverFilePath))
            {
                if (!Directory.Exists(serverPath))
                {
                    Directory.CreateDirectory(serverPath);
                }
                // OpenWrite creates the new file; an empty source leaves a zero-length file.
                using (FileStream fs = File.OpenWrite(serverFilePath))
                {
                    byte[] byteArray = File.ReadAllBytes(filePath);//把文件读入byte[]
                    if (byteArray != null && byteArray.Length > 0)
                    {
                        fs.Write(byteArray, 0, byteArray.Length);
                    }
                }
            }
            // First() throws when no master row has this sheet number, and this happens outside
            // the try block, so the exception reaches the caller instead of being returned in err.
            var sheetFind = this.Repository.t_pm_sheet_master.Where(r => r.sheet_no == sheetNo).First();
            var details = this.Repository.t_pm_sheet_detail.Where(r => r.sheet_no == sheetNo && r.item_no == item_no).ToList();
            ISysSettingService sysSetService = new SysSettingService();
           #region 根据是否启用商品批次管理更新数据质控号T
           bool isUseItemBatch = sysSetService.ShowSysVarId("item_batch");
           if (isUseItemBatch)
           {
               // details is already a list, so this is an in-memory join against t_bd_item_info;
               // rows whose item is not found or is not flagged 'T' are dropped.
               details = details.Join(this.Repository.t_bd_item_info, p => p.item_no, i => i.item_no, (p, i) => new { p, i }).Where(a => a.i.is_check_quality_user.Value == 'T').Select(a => a.p).ToList();
           }
           #endregion
           if (details != null)
           {
               using (var dbTran = this.Repository.Database.BeginTransaction())
               {
                   try
                   {
                       // The rows are tracked by the repository, so Save below persists these
                       // changes inside the open transaction.
                       details.ForEach(r =>
                           {
                               r.licence_info = fileName;
                           });
                       this.Repository.Save();
                       dbTran.Commit();
                   }
                   catch (Exception ex)
                   {
                       // Only the database changes are undone; the copied file stays on disk.
                       dbTran.Rollback();
                       err = ex.Message;
                       return false;
                   }
               }
           }
            // Also reached when no detail row matched, in which case nothing was updated.
            return true;
        }

        /// <summary>
        /// 导入检验证书,允许多个文件
        /// </summary>
        /// <param name="filePathList"></param>
        /// <param name="fileExtensionList"></param>
        /// <param name="sheetNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="total"></param>
        /// <param name="txtFilePath"></param>
        /// <param name="serverMapPath"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public virtual bool ImportLicence(List<string> filePathList,List<string> fileExtensionList, string sheetNo,
            Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out int total, out string txtFilePath, string serverMapPath, out string err)
        {
            err = "";
            const string url = @"ExportFiles\Licence";
            var items = new List<PIDetailDTO>();
            total = 0;
            txtFilePath = string.Empty;

            string item_no = (dynamic)(dicQueryParams.ContainsKey("item_no") ? dicQueryParams["item_no"] : "");
            string item_barcode = (dynamic)(dicQueryParams.ContainsKey("item_barcode") ? dicQueryParams["item_barcode"] : "");
            
            // Every source path is checked before any copy, so one missing file aborts before
            // anything is written.
            foreach(var filePath in filePathList){
                if (!File.Exists(filePath))
                    return false;
            }
            var fileName = string.Empty;

            var licenceInfoBuilder=new StringBuilder();
            var licenceInfo = string.Empty;
            // Extensions pair by index with filePathList, so filePathList must have at least as
            // many entries; names here carry an index suffix and no "Licence_" prefix.
            if (fileExtensionList.Count()>0)
            {
                int i = 0;
                foreach (var fileExtension in fileExtensionList)
                {
                    // With extensions ".pdf" and ".jpg" this gives "PI001_A1_690_0.pdf" and then
                    // "PI001_A1_690_1.jpg".
                    var licenceFileName = sheetNo + "_" + item_no + "_" + item_barcode + "_"+i+fileExtension;
                    if (i == 0)
                    {
                        fileName = licenceFileName;
                    }
                    var serverPath = serverMapPath;
                    var serverFilePath = FileOper.LocalPath(serverPath + "\\" + licenceFileName);
                    // Overwritten on every pass, so the returned path points to the last file.
                    txtFilePath = url + "/" + licenceFileName;
                    // An existing file with the same name is not replaced but its name is still
                    // recorded.
                    if (!File.Exists(serverFilePath))
                    {
                        if (!Directory.Exists(serverPath))
                        {
                            Directory.CreateDirectory(serverPath);
                        }

                        var filePath=filePathList[i];
                        using (FileStream fs = File.OpenWrite(serverFilePath))
                        {
                            byte[] byteArray = File.ReadAllBytes(filePath);//把文件读入byte[]
                            if (byteArray != null && byteArray.Length > 0)
                            {
                                fs.Write(byteArray, 0, byteArray.Length);
                            }
                        }
                    }
                    // Each name is followed by a comma that is trimmed after the loop, giving
                    // "PI001_A1_690_0.pdf,PI001_A1_690_1.jpg".
                    licenceInfoBuilder.Append(licenceFileName+",");
                    i++;
                }
            }
            // With an empty extension list licenceInfo stays empty, and the update below then sets
            // licence_info to an empty string.
            if (licenceInfoBuilder.Length > 0)
            {
                licenceInfo = licenceInfoBuilder.ToString().TrimEnd(',');
            }
            var sheetFind = this.Repository.t_pm_sheet_master.Where(r => r.sheet_no == sheetNo).First();
            var details = this.Repository.t_pm_sheet_detail.Where(r => r.sheet_no == sheetNo && r.item_no == item_no).ToList();
            ISysSettingService sysSetService = new SysSettingService();
            #region 根据是否启用商品批次管理更新数据质控号T
            bool isUseItemBatch = sysSetService.ShowSysVarId("item_batch");
            if (isUseItemBatch)
            {
                // Same in-memory filter as the single-file overload: only rows whose item is
                // flagged 'T' keep the new names.
                details = details.Join(this.Repository.t_bd_item_info, p => p.item_no, i => i.item_no, (p, i) => new { p, i }).Where(a => a.i.is_check_quality_user.Value == 'T').Select(a => a.p).ToList();
            }
            #endregion
            if (details != null)
            {
                using (var dbTran = this.Repository.Database.BeginTransaction())
                {
                    try
                    {
                        details.ForEach(r =>
                        {
                            // Replaces any earlier value with the whole comma-separated list for
                            // this upload.
                            r.licence_info = licenceInfo;
                        });
                        this.Repository.Save();
                        dbTran.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Only the database changes are undone; files already copied remain in
                        // serverMapPath.
                        dbTran.Rollback();
                        err = ex.Message;
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
