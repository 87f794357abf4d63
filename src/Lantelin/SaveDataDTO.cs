/*
 * Holds transfer objects for BOM recipes. SaveDataDTO pairs one BOM master entity with its list of
 * detail entities so the two travel together. BakPeiFangListDTO is a flat row describing one raw
 * material in a recipe, with its quantity, unit conversion, cost and loss rate. Both derive from
 * BaseEntityDTO and contain no logic.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// Neither property is initialised, so both start as null; a caller must assign td before
    /// iterating or adding to it.
    /// </summary>
    public class SaveDataDTO : BaseEntityDTO
    {
        /// <summary>
        /// bom配方主表数据
        /// </summary>
        public t_bd_item_bom_master tm { get; set; }

        /// <summary>
        /// bom配方明细数据
        /// </summary>
        public List<t_bd_item_bom_detail> td { get; set; }
    }

    /// <summary>
    /// Most numeric fields are non-nullable decimals, so an unset value reads as 0. Only ass_qty
    /// and ass_change are nullable and can tell "not given" apart from zero.
    /// </summary>
    public class BakPeiFangListDTO : BaseEntityDTO
    {
        /// <summary>原料代码</summary>
        public string item_no { get; set; }
        /// <summary>原料名称</summary>
        public string item_name { get; set; }
        /// <summary>原料数量</summary>
        public decimal item_qty { get; set; }
        /// <summary>单位名称</summary>
        public string ass_unit { get; set; }
        /// <summary>单位换算关系</summary>
        public decimal Unit_qty { get; set; }
        /// <summary>包装单位</summary>
        public string unit_no { get; set; }
        /// <summary>成本价</summary>
        public decimal cost_price { get; set; }
        ///<summary>总金额</summary>
        public decimal batch_cost { get; set; }
        ///<summary>损耗系数（%）</summary>
        public decimal loserate { get; set; }
        /// <summary>备注</summary>
        public string memo { get; set; }
        ///<summary>BOM底货编码</summary>
        public string comb_item_no { get; set; }
        ///<summary>BOM底货单据号</summary>
        public string bom_no { get; set; }
        ///<summary>生成门店号</summary>
        public string branch_no { get; set; }
        /// <summary>辅助数量</summary>
        public decimal? ass_qty { get; set; }
        /// <summary>辅单位换算关系</summary>
        public decimal? ass_change { get; set; }
    }


}
