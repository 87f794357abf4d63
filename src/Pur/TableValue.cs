namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>Codes the purchase return compares its parameters and lines against.</summary>
    public static class TableValue
    {
        /// <summary>Branch trade types (t_bd_branch_info.trade_type, the TradeType parameter).</summary>
        public enum TradeType
        {
            /// <summary>"1": a branch that buys and sells on its own (购销), which keeps its own item list.</summary>
            TheSystem = 1
        }

        /// <summary>Stock types of purchase-order lines (stock_type).</summary>
        public enum POBoxOP
        {
            /// <summary>官退: goods returned through the supplier's own channel, never distributed by barcode.</summary>
            Rt
        }
    }
}
