/*
 * Describes an item as offered on this sheet type, extending the base item with price, supplier,
 * class, brand and stock fields. Two read-only properties turn stored status codes into display
 * labels: day_clean_text from day_clean, and combine_sta_name from the inherited combine_sta.
 * Neither label has a setter, so it is recomputed from the current code on every read.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class DCItemDTO : BaseItemDTO
    {
        private decimal? _saleprice;
        public decimal? sale_price
        {
            get { return _saleprice; }
            set { _saleprice = value; }
        }

        private string _productarea;
        public string product_area
        {
            get { return _productarea; }
            set { _productarea = value; }
        }

        private string _supname;
        public string sup_name
        {
            get { return _supname; }
            set { _supname = value; }
        }

        private string _suppcustno;
        public string supcust_no
        {
            get { return _suppcustno; }
            set { _suppcustno = value; }
        }

        private string _itemclsname;
        public string item_clsname
        {
            get { return _itemclsname; }
            set { _itemclsname = value; }
        }

        private string _itemclsno;
        public string item_clsno
        {
            get { return _itemclsno; }
            set { _itemclsno = value; }
        }

        /// <summary>
        /// The box conversion quantity is kept as a string, so any arithmetic on it needs the
        /// caller to parse it first.
        /// </summary>
        private string _boxconnqty;
        public string box_conn_qty
        {
            get { return _boxconnqty; }
            set { _boxconnqty = value; }
        }

        private string _itembrandname;
        public string item_brandname
        {
            get { return _itembrandname; }
            set { _itembrandname = value; }
        }

        private string _itemsupcust;
        public string item_supcust
        {
            get { return _itemsupcust; }
            set { _itemsupcust = value; }
        }

        /// <summary>
        /// sale_total is stored as given; it is not derived from sale_price or from any quantity
        /// here.
        /// </summary>
        private decimal? _saletotal;
        public decimal? sale_total
        {
            get { return _saletotal; }
            set { _saletotal = value; }
        }

        private string _dayclean;
        public string day_clean
        {
            get { return _dayclean; }
            set { _dayclean = value; }
        }

        /// <summary>
        /// Uses ordinary string equality, so only an exact "1" or "2" selects the first two labels;
        /// for example "01", " 1" or null all fall through to "非日清商品".
        /// </summary>
        public string day_clean_text
        {
            get
            {
                if (day_clean == "1")
                {
                    return "日清商品";
                }
                else if (day_clean == "2")
                {
                    return "再加工商品";
                }
                else
                {
                    return "非日清商品";
                }
            }
        }

        private decimal? _balanceqty;
        public decimal? balance_qty
        {
            get { return _balanceqty; }
            set { _balanceqty = value; }
        }

        /// <summary>
        /// Codes "1" through "7" map to their labels by exact string match, checked in order;
        /// combine_sta comes from the base class.
        /// </summary>
        public string combine_sta_name
        {
            get
            {
                if (combine_sta == "1")
                {
                    return "捆绑商品";
                }else if(combine_sta == "2")
                {
                    return "制单拆分";
                }
                else if (combine_sta == "3")
                {
                    return "制单组合";
                }
                else if (combine_sta == "4")
                {
                    return "原料";
                }
                else if (combine_sta == "5")
                {
                    return "包装辅料";
                }
                else if (combine_sta == "6")
                {
                    return "半成品";
                }
                else if (combine_sta == "7")
                {
                    return "成品";
                }
                else
                {
                    // Any other value, including null, yields this default label.
                    return "普通商品";
                }
            }
        }
    }
}
