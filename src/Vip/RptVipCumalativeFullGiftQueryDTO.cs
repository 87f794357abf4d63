/*
 * Holds one row of the VIP cumulative full-gift report; each property name equals a column alias
 * in the report query's select list, and each property only stores and returns its private backing
 * field.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Extends the base report row type with this report's columns; no property validates or
    /// converts its value.
    /// </summary>
    public class RptVipCumalativeFullGiftQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// VIP卡号
        /// </summary>
        private string _cardId;
        public string card_id
        {
            get
            {
                return _cardId;
            }
            set
            {
                _cardId = value;
            }
        }

        /// <summary>
        /// VIP名称
        /// </summary>
        private string _vipName;
        public string vip_name
        {
            get
            {
                return _vipName;
            }
            set
            {
                _vipName = value;
            }
        }

        /// <summary>
        /// VIP类型
        /// </summary>
        private string _typeName;
        public string type_name
        {
            get
            {
                return _typeName;
            }
            set
            {
                _typeName = value;
            }
        }

        /// <summary>
        /// 小票号
        /// </summary>
        private string _sheetNo;
        /// <summary>
        /// Together with card, branch, item and day, the sheet number separates one report row from
        /// another.
        /// </summary>
        public string sheet_no
        {
            get
            {
                return _sheetNo;
            }
            set
            {
                _sheetNo = value;
            }
        }

        /// <summary>
        /// 门店号
        /// </summary>
        private string _branchNo;
        public string branch_no
        {
            get
            {
                return _branchNo;
            }
            set
            {
                _branchNo = value;
            }
        }
        /// <summary>
        /// 门店名称
        /// </summary>
        private string _branchName;
        public string branch_name
        {
            get
            {
                return _branchName;
            }
            set
            {
                _branchName = value;
            }
        }
        /// <summary>
        /// 商品编号
        /// </summary>
        private string _itemNo;
        public string item_no
        {
            get
            {
                return _itemNo;
            }
            set
            {
                _itemNo = value;
            }
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        private string _itemName;
        public string item_name
        {
            get
            {
                return _itemName;
            }
            set
            {
                _itemName = value;
            }
        }

        /// <summary>
        /// 本期获得赠品数量
        /// </summary>
        private decimal? _getNums;
        /// <summary>
        /// Nullable so it can hold the summed SUM(a.get_nums) value, which SQL returns as NULL when
        /// every summed input in a group is NULL.
        /// </summary>
        public decimal? get_nums
        {
            get
            {
                return _getNums;
            }
            set
            {
                _getNums = value;
            }
        }


        /// <summary>
        /// 赠送日期
        /// </summary>
        private string _operDate;
        /// <summary>
        /// Kept as a string because the query returns the date as VARCHAR(10) in yyyy-mm-dd form,
        /// with the time dropped.
        /// </summary>
        public string oper_date
        {
            get
            {
                return _operDate;
            }
            set
            {
                _operDate = value;
            }
        }


        /// <summary>
        /// 操作员
        /// </summary>
        private string _operName;
        /// <summary>
        /// Can be null, since the operator table is joined with LEFT OUTER JOIN and gift rows
        /// without a matching operator still appear.
        /// </summary>
        public string oper_name
        {
            get
            {
                return _operName;
            }
            set
            {
                _operName = value;
            }
        }
    }
}
