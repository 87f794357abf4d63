using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// The parts of the purchase base that its other pieces use: the exact-match switch of the
    /// item lookup, the main-supplier check under the operator's data rights, and the import run
    /// that goes through GetImportString, GetImportParams, GetFirstItem and GetImportAfter.
    /// </summary>
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>
    {
        /// <summary>是否精确匹配商品 (setting isItemExactMatch), read at each item lookup.</summary>
        private bool _isItemExactMatch;

        /// <summary>
        /// 检查商品供应商: with item data rights in force (price_data_grant "1"), the main supplier
        /// of the item (status "1") when the operator's rights cover it: by brand (a whole brand
        /// with brand_one_level_6bit "1", else its first two or first character), by class (its
        /// first two or first character) or unlimited. Empty otherwise, and when rights are not
        /// in force.
        /// </summary>
        private string checkItemNo(string item_no, string curOperId)
        {
            if (_sysSrv.GetSystemValByVarId("price_data_grant", null, true) != "1")
                return string.Empty;
            DataRightType type;
            string grantData;
            if (!CheckDataGrant(curOperId, out type, out grantData))
                return string.Empty;
            t_bd_item_info item = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == item_no && p.status == "1");
            if (item == null)
                return string.Empty;
            string[] grants = (grantData ?? string.Empty).Split(',').Select(g => g.Replace("'", "").Trim()).ToArray();
            Func<string, bool> byPrefix = code => !string.IsNullOrEmpty(code) &&
                (grants.Contains(code.Substring(0, Math.Min(2, code.Length)).Trim()) || grants.Contains(code.Substring(0, 1)));
            switch (type)
            {
                case DataRightType.Brand:
                    bool wholeBrand = _sysSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true) == "1";
                    return (wholeBrand ? grants.Contains(item.item_brand) : byPrefix(item.item_brand)) ? item.main_supcust : string.Empty;
                case DataRightType.Class:
                    return byPrefix(item.item_clsno) ? item.main_supcust : string.Empty;
                case DataRightType.All:
                    return item.main_supcust;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// 导入: the codes of the file's item_no column are looked up with the SQL of
        /// GetImportString and the parameters of GetImportParams; each code is matched by
        /// GetFirstItem (code, then barcode of the line, then the barcode table); each line is
        /// filled from its rows (RefreshImportDetailDTO) and the list goes through GetImportAfter.
        /// Invalid codes are written beside the upload as in the base import.
        /// </summary>
        public override List<TDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo,
            Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo,
            out string invailditems, string serverMapPath, out string txtFilePath)
        {
            dicQueryParams = dicQueryParams ?? new Dictionary<string, object>();
            invailditems = string.Empty;
            List<TDetailDTO> lines = ImportLines(filePath, hasColumnHeader, columnMaps, serverMapPath, codes =>
            {
                List<TDetailDTO> items = codes.Count == 0
                    ? new List<TDetailDTO>()
                    : Repository.QueryReadUncommitted<TDetailDTO>(GetImportString(dicQueryParams, codes, currentOperId, currentBranchNo),
                        GetImportParams(dicQueryParams, currentOperId, currentBranchNo).Cast<object>().ToArray());
                List<t_bd_item_barcode> barcodes = Repository.t_bd_item_barcode.Where(b => codes.Contains(b.barcode) || codes.Contains(b.item_barcode)).ToList();
                return code =>
                {
                    TDetailDTO item = GetFirstItem(code, items, barcodes);
                    return item == null ? null : Mapper(item, new TDetailDTO());
                };
            }, out lstInvalidItemNo, out txtFilePath);
            GetImportAfter(dicQueryParams, lines);
            return lines;
        }
    }
}
