using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Adm.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {

        private IBranchService _branchSrv;

        #region 访问DB数据
        /// <summary>
        /// 根据单号获取商品明细SQL
        /// </summary>
        /// <param name="sheet_no"></param>
        /// <returns></returns>
        protected List<YPDetailDTO> GetDetailDTOBySql(string sheet_no)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("select ");
            sb.AppendLine("flow_id = p.flow_id,");
            sb.AppendLine("row_id = p.row_id,");
            sb.AppendLine("item_no = p.item_no,");
            sb.AppendLine("item_name = i.item_name,");
            sb.AppendLine("item_size = i.item_size,");
            sb.AppendLine("item_subno = i.item_subno,");
            sb.AppendLine("item_rem = i.item_rem,");
            sb.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            sb.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            sb.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            sb.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            sb.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            sb.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            sb.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            sb.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            sb.AppendLine("pro_code9=ISNULL(b9.code_name,''),");
            sb.AppendLine("unit_no = i.unit_no,");
            sb.AppendLine("sheet_no = p.sheet_no,");
            sb.AppendLine("item_barcode = p.item_barcode,");
            sb.AppendLine("c_qty = p.c_qty,");
            sb.AppendLine("f_qty = p.f_qty,");
            sb.AppendLine("m_qty = p.m_qty,");

            sb.AppendLine("stock_type = i.stock_type");
            sb.AppendLine("from t_im_checkrecord_detail p");
            // The inner join drops any count line whose item_no has no row in t_bd_item_info.
            sb.AppendLine("inner join t_bd_item_info i on p.item_no = i.item_no");
            // The left joins keep the line when an attribute code has no match for its type, and
            // ISNULL then shows an empty name.
            sb.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            sb.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            sb.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            sb.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            sb.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            sb.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            sb.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            sb.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            sb.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");
     
            // The sheet number is passed as a parameter, not concatenated into the SQL text.
            sb.AppendLine("where p.sheet_no=@sheet_no");
            List<SqlParameter> param = new List<SqlParameter>();
            param.Add(new SqlParameter("@sheet_no", sheet_no));
            List<YPDetailDTO> detailList = Repository.QueryReadUncommitted<YPDetailDTO>(sb.ToString(), param.ToArray());
            foreach (var d in detailList)
            {
                // Null quantities count as zero. The book-vs-first-count difference is c_qty minus
                // f_qty, so c_qty 10 and f_qty 8 give cf_diversity 2.
                d.cf_diversity = d.c_qty.GetValueOrDefault() - d.f_qty.GetValueOrDefault();
                // The recount difference is f_qty minus m_qty, so f_qty 8 and m_qty 9 give
                // m_diversity -1.
                d.m_diversity = d.f_qty.GetValueOrDefault() - d.m_qty.GetValueOrDefault();
            }
            return detailList;
        }




        public List<t_im_checkrecord_detail> GetDetailBySheetNo(string sheetNo)
        {
            return Repository.t_im_checkrecord_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }
        #endregion


        #region 读取引用信息
        public ReferenceInfoDTO LoadReferenceInfo(string itemNo, string branchNo, Dictionary<string, object> queryParams)
        {
            ReferenceInfoDTO result;
            // The indexer throws if the itemBarcode key is absent. Only a non-empty barcode
            // switches the lookup to the batch stock and price.
            if (queryParams["itemBarcode"] != null && !string.IsNullOrEmpty((string)queryParams["itemBarcode"]))
            {
                string itemBarcode = (string)queryParams["itemBarcode"];
                result = GetItemBatchStockPrice(itemNo, itemBarcode, branchNo);
            }
            else
            {
                result = GetItemStockPrice(itemNo, branchNo);
            }

            //拆零商品
            var combiItem = Repository.t_bd_item_combsplit.Where(x => x.item_no == itemNo).FirstOrDefault();
            if (combiItem != null)
            {
                // The parent must be flagged combine_sta "4". Otherwise the item keeps its own
                // stock.
                var splitItem = Repository.t_bd_item_info.Where(x => x.item_no == combiItem.comb_item_no && x.combine_sta == "4").FirstOrDefault();
                if (splitItem != null)
                {
                    var splitItemStock = GetItemStockPrice(splitItem.item_no, branchNo);
                    // Only the stock quantity comes from the parent. The prices stay those of the
                    // item itself.
                    result.stock_qty = splitItemStock.stock_qty;
                }
            }

            return result;
        }
        #endregion


        #region 巡店任务专用方法
        /// <summary>
        /// 获取门店当前库存
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public Decimal? getBranchStockQty(string itemNo, string branchNo)
        {
            return _branchSrv.GetBranchStock(itemNo, branchNo);
        }
        #endregion


        #region 统计信息
        /// <summary>
        /// 生成统计信息
        /// </summary>
        /// <param name="details">统计列赋值</param>
        /// <returns></returns>
        public override List<YPDetailDTO> GetFooterDTO(List<YPDetailDTO> details)
        {
            List<YPDetailDTO> result = new List<YPDetailDTO>();

            if (details != null && details.Count > 0)
            {
                decimal cost_amt_otal = 0;
                decimal total_amt = 0;
                decimal sale_amt_otal = 0;

                foreach (var item in details)
                {
                    // The three totals add up the quantity columns, not amounts, with null
                    // counting as zero.
                    cost_amt_otal = cost_amt_otal + item.c_qty.GetValueOrDefault();
                    total_amt = total_amt + item.f_qty.GetValueOrDefault();
                    sale_amt_otal = sale_amt_otal + item.m_qty.GetValueOrDefault();
                }

                var row = new YPDetailDTO();
                row.c_qty = cost_amt_otal;
                row.f_qty = total_amt;
                row.m_qty = sale_amt_otal;

                // The label in item_no is what marks this row as the totals row.
                row.item_no = "合计";
                result.Add(row);
            }

            // A null or empty list still yields one totals row, with the label set and the
            // quantities left null.
            if (result.Count == 0)
            {
                var row = new YPDetailDTO();
                row.item_no = "合计";
                result.Add(row);
            }
            return result;
        }
        #endregion

    }
}
