/*
 * Two data-transfer shapes for rent projects with the same fields, one for a single project and
 * one for list queries, both built on BaseEntityDTO. They carry the transaction code and name,
 * cost and rent amounts, measured quantity, memo, and supplier branch number and name. Amounts and
 * quantity are nullable, so a missing value stays distinct from zero.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vas
{
    /// <summary>
    /// 租赁项目处理DTO
    /// </summary>
    public class RentProjectDTO : BaseEntityDTO
    {
        /// <summary>交易代码</summary>
        public string trans_no { get; set; }
        /// <summary>项目名称</summary>
        public string trans_name { get; set; }
        /// <summary>
        /// Cost amount of the project, kept nullable like rent_price and qty.
        /// </summary>
        public decimal? cost_price { get; set; }
        /// <summary>租金</summary>
        public decimal? rent_price { get; set; }
        /// <summary>备注</summary>
        public string memo { get; set; }
        /// <summary>实际计量数量</summary>
        public decimal? qty { get; set; }
        /// <summary>租赁供应商</summary>
        public string branch_no { get; set; }
        /// <summary>业态名称</summary>
        public string branch_name { get; set; }
    }

    /// <summary>
    /// 租赁项目处理DTO集合查询
    /// </summary>
    public class RentProjectListDTO : BaseEntityDTO
    {
        /// <summary>交易代码</summary>
        public string trans_no { get; set; }
        /// <summary>项目名称</summary>
        public string trans_name { get; set; }
        /// <summary>
        /// Same nullable cost field as on the single-item shape, so both types carry identical
        /// data.
        /// </summary>
        public decimal? cost_price { get; set; }
        /// <summary>租金</summary>
        public decimal? rent_price { get; set; }
        /// <summary>备注</summary>
        public string memo { get; set; }
        /// <summary>实际计量数量</summary>
        public decimal? qty { get; set; }
        /// <summary>租赁供应商</summary>
        public string branch_no { get; set; }
        /// <summary>业态名称</summary>
        public string branch_name { get; set; }
    }
}
