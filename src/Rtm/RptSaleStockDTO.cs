/*
 * Holds one row of the sales and stock report as plain get/set properties over private backing
 * fields, with no logic or validation. It is the row type that RptSaleStockAppService passes to
 * its base report class. Its property names match columns of the report SQL and the keys of its
 * summary dictionary.
 */
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleStockDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        private string item_no_;
        private string item_name_;
        private string branch_no_;
        /// <summary>
        /// Both quantities are nullable decimals, so a row can leave either one unset instead of
        /// forcing a zero.
        /// </summary>
        private decimal? real_qty_;
        private decimal? stock_qty_;
        private string  branch_name_;
        /// <summary>
        /// In the report query, each pro_code column carries the code_name looked up in
        /// t_bd_base_code for types S1 to S6, not the raw code id.
        /// </summary>
        private string pro_code1_;
        private string pro_code2_;
        private string pro_code3_;
        private string pro_code4_;
        private string pro_code5_;
        private string pro_code6_;
   
        public string item_no
        {
            get { return item_no_; }
            set { item_no_ = value; }
        }
        public string item_name
        {
            get { return item_name_; }
            set { item_name_ = value; }
        }
        /// <summary>
        /// branch_no and branch_name hold the branch code and its display name.
        /// </summary>
        public string branch_no
        {
            get { return branch_no_; }
            set { branch_no_ = value; }
        }

        public decimal? real_qty
        {
            get { return real_qty_; }
            set { real_qty_ = value; }
        }
        public decimal? stock_qty
        {
            get { return stock_qty_; }
            set { stock_qty_ = value; }
        }
       
        public string branch_name
        {
            get { return branch_name_; }
            set { branch_name_ = value; }
        }

        public string pro_code1
        {
            get { return pro_code1_; }
            set { pro_code1_ = value; }
        }

        public string pro_code2
        {
            set { pro_code2_ = value; }
            get { return pro_code2_; }
        }
        public string pro_code3
        {
            set { pro_code3_ = value; }
            get { return pro_code3_; }
        }

        public string pro_code4
        {
            set { pro_code4_ = value; }
            get { return pro_code4_; }
        }

        public string pro_code5
        {
            set { pro_code5_ = value; }
            get { return pro_code5_; }
        }
        public string pro_code6
        {
            set { pro_code6_ = value; }
            get { return pro_code6_; }
        } 
    }
}
