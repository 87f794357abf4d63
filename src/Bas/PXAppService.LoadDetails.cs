/*
 * Builds and exports price-adjustment detail rows for PXAppService. Convert2TDetailDTO copies a
 * detail's price fields into a separate DTO. DealExportItemNoData writes a sheet's item numbers to
 * an .xls file under ExportFiles. LoadDetails and LoadDetailsForImportItem read item info and
 * branch price rows from Repository and map them onto new DTOs. They then copy each current price
 * into its old_* field, so later edits can be compared with what was loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Data;
using System.IO;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService
    {

        /// <summary>
        /// 用于保存源单明细，以免中间被修改
        /// </summary>
        protected PXDetailDTO Convert2TDetailDTO(PXDetailDTO item)
        {
            // Each price field is copied one by one into a fresh DTO. Fields not assigned below
            // keep whatever a new PXDetailDTO starts with.
            PXDetailDTO newItem = new PXDetailDTO();

            newItem.item_no = item.item_no;
            newItem.item_name = item.item_name;
            newItem.item_subno = item.item_subno;
            newItem.item_supcust = item.item_supcust;
            newItem.item_rem = item.item_rem;
            newItem.item_size = item.item_size;
            newItem.unit_no = item.unit_no;
            newItem.item_price = item.item_price;
            newItem.sale_price = item.sale_price;
            newItem.sale_min_price = item.sale_min_price;
            newItem.base_price = item.base_price;
            newItem.vip_price = item.vip_price;
            newItem.scheme_price = item.scheme_price;
            newItem.price = item.price;
            newItem.old_price = item.old_price;
            newItem.old_sale_price = item.old_sale_price;
            newItem.old_sale_min_price = item.old_sale_min_price;
            newItem.old_vip_price = item.old_vip_price;
            newItem.old_base_price = item.old_base_price;
            newItem.old_scheme_price = item.old_scheme_price;
            newItem.old_vip_price2 = item.old_vip_price2;
            newItem.vip_price2 = item.vip_price2;
            newItem.old_vip_price3 = item.old_vip_price3;
            newItem.vip_price3 = item.vip_price3;
            newItem.old_vip_price4 = item.old_vip_price4;
            newItem.vip_price4 = item.vip_price4;
            newItem.old_vip_price5 = item.old_vip_price5;
            newItem.vip_price5 = item.vip_price5;
            
            newItem.old_base_price1 = item.old_base_price1;
            newItem.base_price1 = item.base_price1;
            newItem.old_base_price2 = item.old_base_price2;
            newItem.base_price2 = item.base_price2;
            newItem.old_base_price3 = item.old_base_price3;
            newItem.base_price3 = item.base_price3;
            newItem.old_base_price4 = item.old_base_price4;
            newItem.base_price4 = item.base_price4;
            newItem.old_base_price5 = item.old_base_price5;
            newItem.base_price5 = item.base_price5;
            newItem.old_base_price6 = item.old_base_price6;
            newItem.base_price6 = item.base_price6;
            newItem.old_base_price7 = item.old_base_price7;
            newItem.base_price7 = item.base_price7;
            newItem.old_base_price8 = item.old_base_price8;
            newItem.base_price8 = item.base_price8;


            // Counter prices are copied only when tradeVersion is exactly "B". Because the literal
            // is the receiver, a null tradeVersion simply skips the copy and leaves the defaults.
            if ("B".Equals(tradeVersion) )
            {
                newItem.old_counter_price = item.old_counter_price;
                newItem.counter_price = item.counter_price;
            }


            return newItem;
        }



        /// <summary>
        /// Returns false with error set when the sheet yields nothing to export. On success,
        /// filePath holds the web-relative path of the generated file.
        /// </summary>
        public bool DealExportItemNoData(string sheetNo, ref string filePath, ref string error)
        {
            DataTable exportData = new DataTable();
            // Collects the item number of every flow detail row on the sheet, in query order, with
            // duplicates kept.
            var items = Repository.t_pc_price_flow_detail.Where(x => x.sheet_no == sheetNo).Select(x => x.item_no).ToList();

            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            if (items.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            // One column headed "货号" gets one row per item number.
            exportData.Columns.Add("货号");
            foreach (var item in items)
            {
                exportData.Rows.Add(new object[] { item });
            }

            var fileName = string.Empty;

            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                fileName += sheetNo.Trim() + "_";
            }

            // The name is the trimmed sheet number, an underscore, "ItemNo_", the local time as
            // yyyy-MM-dd_HHmmss and ".xls". For example, sheet "PX001" gives
            // "PX001_ItemNo_<timestamp>.xls".
            fileName += "ItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";

            // MapPath goes through HttpContext.Current, so this only works while handling a web
            // request.
            var savePath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(savePath))
            {
                // Only when the folder is first created, a Modify rule for IIS_IUSRS is set.
                // ContainerInherit with InheritOnly makes the rule apply to subfolders rather than
                // to the folder itself.
                var di = Directory.CreateDirectory(savePath);

                System.Security.AccessControl.DirectorySecurity security = new System.Security.AccessControl.DirectorySecurity();

                security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));

                di.SetAccessControl(security);
            }

            // The physical path uses a backslash for writing to disk, while filePath uses a
            // forward slash for use as a URL.
            var excelFile = savePath + "\\" + fileName;

            filePath = "ExportFiles/" + fileName;
            // filePath is assigned before the file is written, so a failure inside GenerateExcel
            // still leaves the caller's filePath changed.
            ExcelHelper.GenerateExcel(exportData, excelFile);

            return true;
        }

        /// <summary>
        /// Returns one DTO per entry of itemNos that exists in item info, in the order of itemNos.
        /// Unknown numbers are skipped, and repeated numbers give repeated rows.
        /// </summary>
        public List<PXDetailDTO> LoadDetails(string[] itemNos, string branch_no, string currentBranchNo = null)
        {
            // With a branch given, only that branch's rows whose price_type is not "2" are kept.
            // With a blank branch_no, rows from every branch remain and the first match per item
            // is used.
            var branchs = Repository.t_pc_branch_price.Where(x=> itemNos.Contains(x.item_no));
            if (!string.IsNullOrWhiteSpace(branch_no))
                branchs = branchs.Where(c => c.branch_no.Trim() == branch_no.Trim()&&c.price_type!="2");

            var branchItems = branchs.ToList();

            var itemInfos = Repository.t_bd_item_info.Where(x => itemNos.Contains(x.item_no));

                // currentBranchNo, when supplied, decides the filter instead of branch_no.
                // Substring(0, 4) needs at least four characters. For example, "0001" limits items
                // to branch_price "1", while "0000…" keeps all items.
                if (currentBranchNo != null)
            {
                if (currentBranchNo.Substring(0, 4) != "0000")
                    itemInfos = itemInfos.Where(x => x.branch_price == "1");
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(branch_no) && branch_no.Substring(0, 4) != "0000")
                    itemInfos = itemInfos.Where(x => x.branch_price == "1");
            }

            var items = itemInfos.ToList();
            var details = new List<PXDetailDTO>();
            foreach (var item_no in itemNos)
            {
                var d = new PXDetailDTO();
                var branchPrice = branchItems.FirstOrDefault(x => x.item_no == item_no);
                var itemInfo = items.FirstOrDefault(x => x.item_no == item_no);
                if (itemInfo == null)
                    continue;

                // Item info is mapped first and the branch price row second, so whatever the
                // branch row maps is applied after the item-level values.
                Mapper(itemInfo, d);

                if (branchPrice != null)
                {
                    Mapper(branchPrice, d);
                }
                // These old_* snapshots record the prices as loaded: base, price, sale, sale
                // minimum, vip and scheme.
                d.old_base_price = d.base_price;
                d.old_price = d.price;
                d.old_sale_price = d.sale_price;
                d.old_sale_min_price = d.sale_min_price;
                d.counter_price = d.counter_price;
                d.old_counter_price = d.old_counter_price;
                d.old_vip_price = d.vip_price;
                d.old_scheme_price = d.scheme_price;

                details.Add(d);
            }
            return details;
           
        }


        /// <summary>
        /// Works like LoadDetails, with two further points. price_type is trimmed before the "2"
        /// check, and each added row gets a running row_id. When currentBranchNo is null, branch_no
        /// must be non-null and have at least four characters, because there is no blank check
        /// before Substring.
        /// </summary>
        public List<PXDetailDTO> LoadDetailsForImportItem(string[] itemNos, string branch_no, string currentBranchNo = null)
        {
            var branchs = Repository.t_pc_branch_price.Where(x => itemNos.Contains(x.item_no));
            if (!string.IsNullOrWhiteSpace(branch_no))
                branchs = branchs.Where(c => c.branch_no.Trim() == branch_no.Trim() && c.price_type.Trim() != "2");

            var branchItems = branchs.ToList();

            var itemInfos = Repository.t_bd_item_info.Where(x => itemNos.Contains(x.item_no));

            if (currentBranchNo != null)
            {
                if (currentBranchNo.Substring(0, 4) != "0000")
                    itemInfos = itemInfos.Where(x => x.branch_price == "1");
            }
            else
            {
                if (branch_no.Substring(0, 4) != "0000")
                    itemInfos = itemInfos.Where(x => x.branch_price == "1");
            }

            var items = itemInfos.ToList();
            var details = new List<PXDetailDTO>();
            
            // row_id counts only rows actually added. For example, itemNos [A, X, B] with X
            // missing from item info gives A row_id 1 and B row_id 2.
            var row_id = 1;
            foreach (var item_no in itemNos)
            {
                var d = new PXDetailDTO();
                var branchPrice = branchItems.FirstOrDefault(x => x.item_no == item_no);
                var itemInfo = items.FirstOrDefault(x => x.item_no == item_no);
                if (itemInfo == null)
                    continue;

                Mapper(itemInfo, d);

                if (branchPrice != null)
                {
                    Mapper(branchPrice, d);
                }
                // The old_* fields are filled exactly as in LoadDetails, so imported rows start
                // with old and current prices equal.
                d.old_base_price = d.base_price;
                d.old_price = d.price;
                d.old_sale_price = d.sale_price;
                d.old_sale_min_price = d.sale_min_price;
                d.counter_price = d.counter_price;
                d.old_counter_price = d.old_counter_price;
                d.old_vip_price = d.vip_price;
                d.old_scheme_price = d.scheme_price;

                d.row_id = row_id;
                details.Add(d);
                row_id++;
            }
            return details;
        }
    }
}
