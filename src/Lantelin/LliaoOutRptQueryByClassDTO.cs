/*
 * Carries one row of a report summarised by item class: a class number and name with a quantity
 * and four money figures. Each value sits in a private field ending in 1 and is reached only
 * through a plain get/set property of the same name without that suffix, so the public names are
 * the ones outside code sees.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class LliaoOutRptQueryByClassDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品类别编号
        /// </summary>
        private string item_clsno1;
        /// <summary>
        /// 商品类别名称
        /// </summary>
        private string item_clsname1;
        /// <summary>
        /// 数量
        /// </summary>
        private decimal? real_qty1;
        /// <summary>
        /// 进价
        /// </summary>
        private decimal? mrin_money1;
        /// <summary>
        /// 售价
        /// </summary>
        private decimal? msale_money1;
        /// <summary>
        /// 税额
        /// </summary>
        private decimal? tax_money1;
        /// <summary>
        /// 未税金额
        /// </summary>
        private decimal? NoTax_money1;

        public string item_clsno
        { get => item_clsno1; set => item_clsno1 = value; }
        public string item_clsname
        { get => item_clsname1; set => item_clsname1 = value; }
        /// <summary>
        /// The quantity and money properties are nullable decimals, so a row can leave any of them
        /// without a value instead of holding zero.
        /// </summary>
        public decimal? real_qty
        { get => real_qty1; set => real_qty1 = value; }
        public decimal? mrin_money
        { get => mrin_money1; set => mrin_money1 = value; }
        public decimal? msale_money
        { get => msale_money1; set => msale_money1 = value; }
        public decimal? tax_money
        { get => tax_money1; set => tax_money1 = value; }
        public decimal? NoTax_money
        { get => NoTax_money1; set => NoTax_money1 = value; }
    }
}
