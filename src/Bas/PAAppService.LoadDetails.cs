/*
 * Backs a price-adjustment sheet screen: it exports a sheet's item codes to an Excel file, builds
 * detail rows for requested item numbers, and lists the branches an operator may pick. The two
 * loaders share one pattern: each fetches branch prices and item info for all requested numbers in
 * two queries, then walks the requested array in order and matches rows in memory by trimmed item
 * number. The branch list applies the operator's branch, trade type and area-login flags as
 * successive query filters, and the database query runs only once they are all applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Web;
using System.IO;
using System.Security.AccessControl;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;


namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PAAppService
    {
        /// <summary>
        /// 处理单据导出功能（货号）
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="filePath"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool DealExportItemNoData(string sheetNo, ref string filePath, ref string error)
        {
            var dt = new DataTable();
            // The sheet's oper_code values become the single "货号" column, one row per detail row,
            // in query order.
            var itemNoList = this.Repository.t_pc_price_auto_detail.Where(x => x.sheet_no == sheetNo).Select(x => x.oper_code).ToList();

            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            if (itemNoList.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            dt.Columns.Add("货号");
            foreach (string oper_code in itemNoList)
            {
                dt.Rows.Add(oper_code);
            }
            #region 文件生成和存放
            //文件存放路径
            string inputFileName = string.Empty;

            // The sheet number prefixes the file name, so a sheet "P01" exported at 14:30:05 gives
            // for example "P01_ItemNo_2024-01-02_143005.xls".
            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                inputFileName += sheetNo.Trim() + "_";
            }

            //文件生成
            inputFileName += "ItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";

            string path = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(path))
            {
                //创建新文件夹
                DirectoryInfo di = Directory.CreateDirectory(path);
                //添加IIS_IUSRS用户组的修改权限规则
                DirectorySecurity ds = new DirectorySecurity();
                // The rule is added only when the folder is first created; an existing folder
                // keeps whatever permissions it has.
                ds.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                di.SetAccessControl(ds);
            }
            //保存到本机
            string phypath = path;
            string downPath = phypath + "\\" + inputFileName;
            // The caller receives this site-relative path, while the workbook itself is written to
            // the physical path built just above.
            filePath = "ExportFiles/" + inputFileName;
            ExcelHelper.GenerateExcel(dt, downPath);
            #endregion
            return true;
        }




        /// <summary>
        /// 根据货号加载品号明细DTO
        /// </summary>
        /// <param name="itemNos">货号集合</param>
        /// <param name="branch_no">选中的机构编码</param>
        /// <returns>明细DTO集合</returns>
        public List<PADetailDTO> LoadDetails(string[] itemNos, string branch_no)
        {
            var t_pc_branch_price = this.Repository.t_pc_branch_price.Where(x => itemNos.Contains(x.item_no));
            if (!string.IsNullOrWhiteSpace(branch_no))
            {
                // Both sides are trimmed, so stored branch numbers with padding still match; with
                // a blank branch_no every branch's price rows are kept.
                t_pc_branch_price = t_pc_branch_price.Where(c => c.branch_no.Trim() == branch_no.Trim());
            }
            var dbBranchPriceData = t_pc_branch_price.ToList();

            var t_bd_item_info = this.Repository.t_bd_item_info.Where(x => itemNos.Contains(x.item_no));
            // When branch_no does not begin with "0000", only items whose branch_price flag is "1"
            // are loaded. A blank branch_no (all branches) loads every item, as the head office does.
            if (!string.IsNullOrWhiteSpace(branch_no) && !branch_no.StartsWith("0000", StringComparison.Ordinal))
            {
                t_bd_item_info = t_bd_item_info.Where(x => x.branch_price == "1");
            }
            var dblItemInfoData = t_bd_item_info.ToList();

            var list = new List<PADetailDTO>();
            // Output follows the order of itemNos, and a number repeated in the array yields a
            // repeated DTO.
            foreach (var item in itemNos)
            {
                var dtoDetail = new PADetailDTO();
                // Only the first matching price row is used, so when several branches are loaded
                // the earliest one in the query result wins.
                var branchPrice = dbBranchPriceData.FirstOrDefault(c => c.item_no.Trim() == item.Trim());
                var itemModel = dblItemInfoData.FirstOrDefault(c => c.item_no.Trim() == item.Trim());
                // Items missing from the filtered item info are dropped, including items excluded
                // by the branch_price rule above.
                if (itemModel == null) continue;
                this.Mapper(itemModel, dtoDetail);
                if (branchPrice != null)
                {
                    // Branch price data is mapped after the item data, and only when a price row
                    // exists for this branch.
                    this.Mapper(branchPrice, dtoDetail);
                }
                list.Add(dtoDetail);
            }

            return list;
        }

        /// <summary>
        /// 根据货号加载品号明细DTO
        /// </summary>
        /// <param name="itemNos">货号集合</param>
        /// <param name="branch_no">选中的机构编码</param>
        /// <returns>明细DTO集合</returns>
        public List<PADetailDTO> LoadDetailsForImportItem(string[] itemNos, string branch_no)
        {
            var t_pc_branch_price = this.Repository.t_pc_branch_price.Where(x => itemNos.Contains(x.item_no));
            if (!string.IsNullOrWhiteSpace(branch_no))
            {
                t_pc_branch_price = t_pc_branch_price.Where(c => c.branch_no.Trim() == branch_no.Trim());
            }
            var dbBranchPriceData = t_pc_branch_price.ToList();

            var t_bd_item_info = this.Repository.t_bd_item_info.Where(x => itemNos.Contains(x.item_no));
            if (!string.IsNullOrWhiteSpace(branch_no) && !branch_no.StartsWith("0000", StringComparison.Ordinal))
            {
                t_bd_item_info = t_bd_item_info.Where(x => x.branch_price == "1");
            }
            var dblItemInfoData = t_bd_item_info.ToList();

            var list = new List<PADetailDTO>();
            // Row ids count only the kept items: for itemNos [A, B, C] where B has no item info, A
            // gets row 1 and C gets row 2.
            int rownum = 1;
            foreach (var item in itemNos)
            {
                var dtoDetail = new PADetailDTO();
                var branchPrice = dbBranchPriceData.FirstOrDefault(c => c.item_no.Trim() == item.Trim());
                var itemModel = dblItemInfoData.FirstOrDefault(c => c.item_no.Trim() == item.Trim());
                if (itemModel == null) continue;
                // Only the item number and row id are filled; none of the item's other data is
                // copied into the DTO.
                dtoDetail.oper_code = itemModel.item_no;
                dtoDetail.row_id = rownum;
                list.Add(dtoDetail);
                rownum++;
            }

            return list;
        }

        //根据机构号和机构类别操作
        public object LoadBranchByArea(string brancNo, bool IsAreaLogin, string branch_area, string areaNo, string currentBranchTradeType, string currentOperId)
        {
            // "ALL" turns into an empty class-number prefix, or into the operator's own area
            // number for an area login, so the area limit still holds.
            if (branch_area == "ALL")
            {
                branch_area = string.Empty;
                if (IsAreaLogin)
                {
                    branch_area = areaNo;
                }
            }
            // Only branches with these trade types are ever listed.
            var searchConditions = new string[] { "0", "2", "3", "8", "1" };
            var queryable = this.Repository.t_bd_branch_info.Where(
                x => x.branch_clsno.StartsWith(branch_area) && searchConditions.Contains(x.trade_type));


            // A branch other than "0000" with a trade type other than "1" sees only itself.
            if (brancNo != "0000" && currentBranchTradeType != "1")
            {
                queryable = queryable.Where(t => t.branch_no == brancNo);
            }

            // A trade type "1" branch sees itself and every branch whose header is its number.
            if (currentBranchTradeType == "1")
            {
                //当前机构或以当前机构为上级的机构
                queryable = queryable.Where(t => t.branch_header == brancNo || t.branch_no == brancNo);
            }

            // Area logins are further limited to branches directly under "0000", and this combines
            // with the filters applied above.
            if (IsAreaLogin)
            {
                // Operators without the super grant who log in at "0000" (other than operator
                // "1001") additionally lose trade type "1" branches.
                if (!_operGrant.SuperGrant_flag(currentOperId) && brancNo == "0000" && currentOperId != "1001")
                {
                    var branch_nos_tem = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                    queryable = queryable.Where(e => e.branch_header == "0000" && e.trade_type != "1");
                }
                else
                {
                    queryable = queryable.Where(e => e.branch_header == "0000");
                }
            }

            var data = queryable.ToList();
            // The result is a sequence of anonymous objects carrying only BranchName and BranchNo,
            // built from the list already fetched.
            return data.Select(x => new { BranchName = x.branch_name, BranchNo = x.branch_no });
        }

    }
}
