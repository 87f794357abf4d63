using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Data.SqlClient;

using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 门店销售汇总查询（无分组） 数据视图dto
    /// </summary>
    public class RptWsmSaleSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// Store class code and name come from a left join on the store's class, so both are null
        /// when the store has no matching class row.
        /// </summary>
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        /// <summary>
        /// Store code is the report's default sort and its only group-by field, and subtotal rows
        /// are recognised by the text 小计 in this field.
        /// </summary>
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        /// <summary>
        /// With item name, price and the other item fields below, this makes each row one store and
        /// one item; the SQL groups on every one of these columns.
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 门店售价
        /// </summary>
        public Nullable<decimal> sale_branch_price { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public Nullable<decimal> sale_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public Nullable<decimal> sale_amt { get; set; }

        /// <summary>
        /// 退货数量
        /// </summary>
        public Nullable<decimal> ret_qty { get; set; }

        /// <summary>
        /// 退货金额
        /// </summary>
        public Nullable<decimal> ret_amt { get; set; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        public Nullable<decimal> giv_qty { get; set; }

        /// <summary>
        /// 赠送金额
        /// </summary>
        public Nullable<decimal> giv_amt { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public Nullable<decimal> pre_amt { get; set; }

        /// <summary>
        /// 实销数量
        /// </summary>
        public Nullable<decimal> sum_qty { get; set; }

        /// <summary>
        /// 实销金额
        /// </summary>
        public Nullable<decimal> sum_amt { get; set; }

        /// <summary>
        /// 货号
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 货名
        /// </summary>
        public string item_subname { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 商品大小
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 品牌代码
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 属性一
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 属性二
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 属性三
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 属性四
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 属性五
        /// </summary>
        public string pro_code5 { get; set; }

        /// <summary>
        /// 属性六
        /// </summary>
        public string pro_code6 { get; set; }

        /// <summary>
        /// 组合类别（普通商品，捆绑商品，制单商品）
        /// </summary>
        public string combine_sta { get; set; }
        /// <summary>
        /// 不含税金额
        /// </summary>
        public Nullable<decimal> not_tax_amt { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public Nullable<decimal> tax_amt { get; set; }
        /// <summary>
        /// 销项税率
        /// </summary>
        public Nullable<decimal> sale_tax { get; set; }
        /// <summary>
        /// 主供应商
        /// </summary>
        public string main_supcust { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 商品价格
        /// </summary>
        public Nullable<decimal> price { get; set; }

        /// <summary>
        /// 商品状态
        /// </summary>
        public string sale_flag { get; set; }
    }

}
