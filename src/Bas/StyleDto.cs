/*
 * Plain data carriers for sales reports. They cover branch, brand, salesperson and item totals,
 * per-slot and per-day series, payment and customer breakdowns, and branch map locations. Every
 * class is private fields behind public get/set properties with no validation. Whatever a caller
 * assigns, including null or negative values, is stored and returned unchanged. Some classes use
 * lowercase property names such as name, value and itemStyle while others use PascalCase. The only
 * link between classes is GeoInfoDTO, which holds a list of GeoInfo.
 */
using System;


namespace EVMETOR.ESHOP5.Application.Bas

{
    public class BrandDto
    {
        private Int64 no;
        /// <summary>
        /// 品牌编码
        /// </summary>
        public Int64 No { get => no; set => no = value; }

        private String brand_name;
        /// <summary>
        /// 品牌名称
        /// </summary>
        public String BrandName { get => brand_name; set => brand_name = value; }


        private decimal in_amt;
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal SaleAmount { get => in_amt; set => in_amt = value; }
    }

    /// <summary>
    /// BranchName and SaleAmount are two separate arrays that both start null. Nothing here keeps
    /// their lengths equal or pairs element i of one with element i of the other, so whoever fills
    /// them must do so in step.
    /// </summary>
    public class BranchChartDto
    {
        private string[] brand_name;
        /// <summary>
        /// 门店名称
        /// </summary>
        public String[] BranchName { get => brand_name; set => brand_name = value; }

        private decimal[] in_amt;
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal[] SaleAmount { get => in_amt; set => in_amt = value; }
    }

    public class BranchDto
    {
        private Int64 no;
        /// <summary>
        /// 门店编码
        /// </summary>
        public Int64 No { get => no; set => no = value; }

        /// <summary>
        /// The backing field is named brand_name but holds the branch name exposed as BranchName.
        /// Renaming the field changes nothing outside the class.
        /// </summary>
        private String brand_name;
        /// <summary>
        /// 门店名称
        /// </summary>
        public String BranchName { get => brand_name; set => brand_name = value; }


        private decimal in_amt;
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal SaleAmount { get => in_amt; set => in_amt = value; }
    }

    /// <summary>
    /// Same shape as BranchDto plus TaskAmt. No ratio of SaleAmount to TaskAmt is computed here,
    /// and TaskAmt may be zero, so any consumer that divides by it must handle that case.
    /// </summary>
    public class BranchTaskDTO
    {
        private Int64 no;
        /// <summary>
        /// 门店编码
        /// </summary>
        public Int64 No { get => no; set => no = value; }

        private String brand_name;
        /// <summary>
        /// 门店名称
        /// </summary>
        public String BranchName { get => brand_name; set => brand_name = value; }


        private decimal in_amt;
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal SaleAmount { get => in_amt; set => in_amt = value; }

        private decimal taskAmt;
        /// <summary>
        /// 目标金额
        /// </summary>
        public decimal TaskAmt { get => taskAmt; set => taskAmt = value; }
    }

    public class SalesManDto
    {
        private Int64 no;
        /// <summary>
        /// 编码
        /// </summary>
        public Int64 No { get => no; set => no = value; }

        private String salesMan_name;
        /// <summary>
        /// 导购员姓名
        /// </summary>
        public String SalesManName { get => salesMan_name; set => salesMan_name = value; }


        private decimal inAmt;
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal SaleAmount { get => inAmt; set => inAmt = value; }
    }

    /// <summary>
    /// SaleAmount, SaleAmount_m, SaleAmount_s and SaleAmount_y are four independent decimals
    /// sharing one summary. None is derived from another or from SalePrice times Quantity, so each
    /// must be set explicitly by whoever fills the object.
    /// </summary>
    public class ItemDto
    {
        private Int64 no;
        /// <summary>
        /// 商品编码
        /// </summary>
        public Int64 No { get => no; set => no = value; }

        private String item_name;
        /// <summary>
        /// 商品名称
        /// </summary>
        public String ItemName { get => item_name; set => item_name = value; }


        private decimal in_amt;
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal SaleAmount { get => in_amt; set => in_amt = value; }

        private decimal price;
        /// <summary>
        /// 销售单价
        /// </summary>
        public decimal SalePrice { get => price; set => price = value; }

        private decimal in_amt_m;
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal SaleAmount_m { get => in_amt_m; set => in_amt_m = value; }

        private decimal in_amt_s;
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal SaleAmount_s { get => in_amt_s; set => in_amt_s = value; }

        private decimal in_amt_y;
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal SaleAmount_y { get => in_amt_y; set => in_amt_y = value; }


        private decimal qty;
        /// <summary>
        /// 数量
        /// </summary>
        public decimal Quantity { get => qty; set => qty = value; }
    }

    /// <summary>
    /// 时段销售
    /// </summary>
    public class TimeSaleDTO
    {
        /// <summary>
        /// Starts as 25 zeroed slots, indices 0 to 24, so an unset slot reads as 0 instead of
        /// throwing. The setter accepts an array of any length, or null, which replaces this
        /// default, so readers should not assume 25 elements after assignment.
        /// </summary>
        private int[] todaySale = new int[25];
        /// <summary>
        /// 当天
        /// </summary>
        public int[] TodaySale
         { get => todaySale; set => todaySale = value; }

        /// <summary>
        /// Gets the same 25-slot zeroed default as TodaySale. The two arrays are independent, so
        /// matching indices line up only if the producer fills both the same way.
        /// </summary>
        private int[] yesterdaySale = new int[25];
        /// <summary>
        /// 昨天
        /// </summary>
        public int[] YesterdaySale
         { get => yesterdaySale; set => yesterdaySale = value; }
    }

    /// <summary>
    /// 门店分布
    /// </summary>
    public class GeoInfoDTO
    {
        private bool isAuthorize;
        /// <summary>
        /// 地图授权，true控制前端显示地图
        /// </summary>
        public bool IsAuthorize { get => isAuthorize; set => isAuthorize = value; }

        private string mapName;
        /// <summary>
        /// 地图名称
        /// </summary>
        public string MapName { get => mapName; set => mapName = value; }

        /// <summary>
        /// Starts null, not empty. Code adding entries must assign a list first, and readers must
        /// handle the null case.
        /// </summary>
        private System.Collections.Generic.List<GeoInfo> list;
        /// <summary>
        /// 门店分布信息
        /// </summary>
        public System.Collections.Generic.List<GeoInfo> List { get => list; set => list = value; }
    }

    public class GeoInfo
    {

        private string brand_name;
        /// <summary>
        /// 门店名称
        /// </summary>
        public string BranchName { get => brand_name; set => brand_name = value; }

        /// <summary>
        /// Kept as one string; no parsing or format check happens here, so any split into two
        /// coordinates is up to the consumer.
        /// </summary>
        private string geocode;
        /// <summary>
        /// 经纬度
        /// </summary>
        public string Geocode { get => geocode; set => geocode = value; }


        private decimal in_amt;
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal SaleAmount { get => in_amt; set => in_amt = value; }
    }

    /// <summary>
    /// 开店动态
    /// </summary>
    public class StoreAsmentDTO
    {
        /// <summary>
        /// A string Completion, while StoreAsmentsDTO below keeps Completion as a decimal. The two
        /// are distinct types with no conversion between them.
        /// </summary>
        private string completion;

        public string Completion { get => completion; set => completion = value; }
    }

    /// <summary>
    /// 开店动态
    /// </summary>
    public class StoreAsmentsDTO
    {
        private decimal completion;

        public decimal Completion { get => completion; set => completion = value; }
    }

    /// <summary>
    /// 商品销量排名
    /// </summary>
    public class SaleGoodsDTO
    {
        private string item_name;

        public string ItemName { get => item_name; set => item_name = value; }

        private decimal sale_count;

        public decimal SaleCount { get => sale_count; set => sale_count = value; }

        /// <summary>
        /// The property is named unit_no and its backing field unitNo, the reverse of the naming
        /// used elsewhere in this file. Callers bind to unit_no.
        /// </summary>
        private string unitNo;

        public string unit_no { get => unitNo; set => unitNo = value; }

    }

    /// <summary>
    /// 品牌销量排名
    /// </summary>
    public class SaleBrandDTO
    {
        private string brand_name;

        public string BrandName { get => brand_name; set => brand_name = value; }

        private decimal sale_count;

        public decimal SaleCount { get => sale_count; set => sale_count = value; }
    }

    /// <summary>
    /// 月销售趋势统计
    /// </summary>
    public class MonthDaySaleDTO
    {
        private decimal sale_amt;

        public decimal saleAmt { get => sale_amt; set => sale_amt = value; }

        /// <summary>
        /// The day is a plain int, not a DateTime, so any ordering or grouping by day is numeric.
        /// </summary>
        private int date_time;

        public int daytime { get => date_time; set => date_time = value; }
    }

    /// <summary>
    /// 日销售统计
    /// </summary>
    public class DaySaleDTO
    {
        /// <summary>
        /// Same two members as MonthDaySaleDTO with the fields declared in the opposite order.
        /// Declaration order has no effect on property access.
        /// </summary>
        private int date_time;

        public int daytime { get => date_time; set => date_time = value; }

        private decimal sale_amt;

        public decimal saleAmt { get => sale_amt; set => sale_amt = value; }
    }

    public class DayPayWayDTO
    {
        private decimal saleAmt;

        /// <summary>
        /// Inside this setter, value is the setter's implicit parameter, not this property. The
        /// assignment therefore stores the incoming amount in saleAmt and does not recurse.
        /// </summary>
        public decimal value { get => saleAmt; set => saleAmt = value; }

        private string pay_name;

        public string name { get => pay_name; set => pay_name = value; }

        private string item_style;

        public string itemStyle { get => item_style; set => item_style = value; }
    }


    /// <summary>
    /// Shares the name, value and itemStyle member names with DayPayWayDTO, but the two are
    /// separate types and neither converts to the other.
    /// </summary>
    public class DayCustomerSaleDTO
    {
        private string customer_name;

        public string name { get => customer_name; set => customer_name = value; }

        private decimal sale_amt;

        public decimal value { get => sale_amt; set => sale_amt = value; }

        private string item_style;

        public string itemStyle { get => item_style; set => item_style = value; }
    }

    public class SaleAmtDTO
    {
        /// <summary>
        /// Nullable, so a missing total (null) stays distinct from a real total of zero. Callers
        /// must check HasValue, or fall back to a default, before doing arithmetic.
        /// </summary>
        private decimal? saleAmt;
        public decimal? sale_amt { get => saleAmt; set => saleAmt = value; }
    }

    /// <summary>
    /// The field is called brand_name, but the only public access is through the lowercase property
    /// name.
    /// </summary>
    public class BranchAreaSaleDTO
    {
        private string brand_name;

        public string name { get => brand_name; set => brand_name = value; }

        private decimal sale_amt;

        public decimal value { get => sale_amt; set => sale_amt = value; }
    }

    /// <summary>
    /// A generic name/value pair; like the other lowercase-named classes, it stores whatever label
    /// and amount are assigned.
    /// </summary>
    public class Entitys
    {
        private string entity_name;

        public string name { get => entity_name; set => entity_name = value; }

        private decimal amt;

        public decimal value { get => amt; set => amt = value; }
    }

    /// <summary>
    /// Sale and return quantities are stored separately. No net quantity is computed here, so
    /// subtracting ret_qty from sale_qty is left to the consumer.
    /// </summary>
    public class SaleRetQty
    {
        private decimal saleQty;

        public decimal sale_qty { get => saleQty; set => saleQty = value; }

        private decimal retQty;

        public decimal ret_qty { get => retQty; set => retQty = value; }

    }
}
