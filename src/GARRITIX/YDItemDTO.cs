using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    //该类继承自BaseItemDTO 几个主要字段详见BaseItemDTO的描述
    public class YDItemDTO : BaseItemDTO
    {
        ///<summary>移售单价】</summary>
        public decimal? sale_price { get; set; }

        ///<summary>货位号】</summary>
        public string product_area { get; set; }

        ///<summary>箱规】</summary>
        public int? package_ratio { get; set; }

        ///<summary>商品类别编码】</summary>
        public string item_clsno { get; set; }

        ///<summary>商品类别名称】</summary>
        public string item_clsname { get; set; }

        ///<summary>主供应商编码】</summary>
        public string main_supcust { get; set; }

        ///<summary>主供应商名称】</summary>
        public string main_supcustname { get; set; }

        ///<summary>箱装量】</summary>
        public string box_conn_qty { get; set; }
    }
}
