/*
 * Holds one row of the picking report: the source sheet, requesting branch, item identity,
 * quantities, storage place, item category and memos. Every property is a plain get/set over its
 * private field with no checks, so nulls and any values pass through unchanged.
 * RptPickingQueryAppService aliases its report columns to branch_no, branch_name, item_no,
 * item_subno, item_name, item_size, real_qty, large_qty, unit_no, item_clsname, item_clsno,
 * voucher_no, place_name, place_no, memo and order_memo. The other properties here are not in that
 * select list.
 */
using System;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 拣货单据查询 DTO
    /// </summary>
    public class RptPickingDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        //单据id
        private Decimal _flow_id;
        //明细行数
        private Decimal? _row_id;
        //类型单据单号
        private String _sheet_no;
        //出入库单号/门店设置编号
        private String _voucher_no;
        //总部机构
        private String _branch_no;
        //总部机构
        private String _branch_name;


        //商品编码 
        private String _item_no;
        //商品子编码 
        private String _item_subno;
        //商品名称 
        private String _item_name;
        //单位编码 
        private String _unit_no;
        //规格 
        private String _item_size;
        //条码         
        private String _item_barcode;
        //生产日期 
        private DateTime? _produce_date;
        //有效期至 
        private DateTime? _valid_date;
        //订货数量 
        private Decimal? _order_qty;
        //实物数量 
        private Decimal? _real_qty;
        //辅单位数量 
        private Decimal? _large_qty;
        //规格 
        private Decimal? _spec;
        //原订货数量 
        private Decimal? _org_real_qty;
        //箱内商品数量
        private String _box_conn_qty;
        //货位编码 
        private String _place_no;
        //货位名称 
        private String _place_name;
        //类别名称 
        private String _item_clsname;
        //类别编码 
        private String _item_clsno;

        //备注
        private string _memo;

        //要货客户
        private string _customerNo;

        //主供应商
        private string _main_supcust;
        //发货门店编号
        private string _d_branch_no_ws;
        //包号
        private string _package_no;
        //订单备注
        private string _order_memo;

        /// <summary>
        /// 单据id
        /// </summary>
        public Decimal flow_id
        {
            // Unlike the other numeric properties this is a non-nullable Decimal, so it reads 0
            // until set; the report query selects no flow_id column.
            get { return _flow_id; }
            set { this._flow_id = value; }
        }
        /// <summary>
        /// 明细行数
        /// </summary>
        public Decimal? row_id
        {
            // Nullable, so an unset row number reads as null rather than 0.
            get { return _row_id; }
            set { this._row_id = value; }
        }
        /// <summary>
        /// 类型单据单号
        /// </summary>
        public String sheet_no
        {
            // The report query does not fill a column named sheet_no; the source sheet number
            // arrives as voucher_no instead.
            get { return _sheet_no; }
            set { this._sheet_no = value; }
        }
        /// <summary>
        /// 出入库单号/门店设置编号
        /// </summary>
        public String voucher_no
        {
            // The report query sets this from the union's sheet_no (a DY, DO, SS or SO sheet), and
            // GetDefaultSort orders by this column.
            get { return _voucher_no; }
            set { this._voucher_no = value; }
        }
        /// <summary>
        /// 总部机构
        /// </summary>
        public String branch_no
        {
            // Always the requesting branch: for DO sheets the query swaps the master's d_branch_no
            // into branch_no, so the field means the same side for every sheet type.
            get { return _branch_no; }
            set { this._branch_no = value; }
        }
        /// <summary>
        /// 总部机构
        /// </summary>
        public String branch_name
        {
            // Comes from a LEFT OUTER JOIN on t_bd_branch_info, so it is null when no branch row
            // matches branch_no.
            get { return _branch_name; }
            set { this._branch_name = value; }
        }


        /// <summary>
        /// 商品编码
        /// </summary>
        public String item_no
        {
            get { return _item_no; }
            set { this._item_no = value; }
        }
        /// <summary>
        /// 商品子编码
        /// </summary>
        public String item_subno
        {
            get { return _item_subno; }
            set { this._item_subno = value; }
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        public String item_name
        {
            get { return _item_name; }
            set { this._item_name = value; }
        }
        /// <summary>
        /// 单位编码
        /// </summary>
        public String unit_no
        {
            get { return _unit_no; }
            set { this._unit_no = value; }
        }
        /// <summary>
        /// 规格
        /// </summary>
        public String item_size
        {
            get { return _item_size; }
            set { this._item_size = value; }
        }
        /// <summary>
        /// 条码        
        /// </summary>
        public String item_barcode
        {
            // The inner union reads item_barcode, but the outer select does not project it, so the
            // report query leaves this unset.
            get { return _item_barcode; }
            set { this._item_barcode = value; }
        }
        /// <summary>
        /// 生产日期
        /// </summary>
        public DateTime? produce_date
        {
            // produce_date and valid_date are read inside the union but are not projected by the
            // outer select.
            get { return _produce_date; }
            set { this._produce_date = value; }
        }
        /// <summary>
        /// 有效期至
        /// </summary>
        public DateTime? valid_date
        {
            get { return _valid_date; }
            set { this._valid_date = value; }
        }
        /// <summary>
        /// 订货数量
        /// </summary>
        public Decimal? order_qty
        {
            get { return _order_qty; }
            set { this._order_qty = value; }
        }
        /// <summary>
        /// 实物数量
        /// </summary>
        public Decimal? real_qty
        {
            // Summed by GetSumSqlString together with large_qty.
            get { return _real_qty; }
            set { this._real_qty = value; }
        }
        /// <summary>
        /// 辅单位数量
        /// </summary>
        public Decimal? large_qty
        {
            // Nullable like real_qty; SQL SUM in GetSumSqlString ignores null values.
            get { return _large_qty; }
            set { this._large_qty = value; }
        }
        /// <summary>
        /// 规格
        /// </summary>
        public Decimal? spec
        {
            get { return _spec; }
            set { this._spec = value; }
        }
        /// <summary>
        /// 原订货数量
        /// </summary>
        public Decimal? org_real_qty
        {
            get { return _org_real_qty; }
            set { this._org_real_qty = value; }
        }
        /// <summary> 
        /// 箱内商品数量
        /// </summary>
        public String box_conn_qty
        {
            // Kept as a string, unlike the Decimal quantities, so any arithmetic on it needs a
            // parse first.
            get { return _box_conn_qty; }
            set { this._box_conn_qty = value; }
        }
        /// <summary>
        /// 货位编码
        /// </summary>
        public String place_no
        {
            // Reached through two LEFT OUTER JOINs (stock_target, then t_bd_item_place), so it is
            // null when the item has no stock target row for the shipping branch or the place row
            // is missing; the place_no and place_name filters test this joined value.
            get { return _place_no; }
            set { this._place_no = value; }
        }
        /// <summary>
        /// 货位名称
        /// </summary>
        public String place_name
        {
            get { return _place_name; }
            set { this._place_name = value; }
        }

        /// <summary>
        /// 类别名称
        /// </summary>
        public String item_clsname
        {
            // Category name and code come from t_bd_item_cls joined on the item's item_clsno; both
            // are null when the item or category row is missing.
            get { return _item_clsname; }
            set { this._item_clsname = value; }
        }
        /// <summary>
        /// 类别编码
        /// </summary>
        public String item_clsno
        {
            get { return _item_clsno; }
            set { this._item_clsno = value; }
        }

        public string memo
        {
            get
            {
                // Filled from the detail line's memo, while order_memo carries the master sheet's
                // memo.
                return _memo;
            }

            set
            {
                _memo = value;
            }
        }

        public string customerNo
        {
            get
            {
                // Not selected by the report query, so it stays null unless set elsewhere.
                return _customerNo;
            }

            set
            {
                _customerNo = value;
            }
        }

        public string main_supcust
        {
            get
            {
                return _main_supcust;
            }

            set
            {
                _main_supcust = value;
            }
        }

        public string d_branch_no_ws
        {
            get
            {
                // The query's union has a d_branch_no column, but no column is aliased
                // d_branch_no_ws, so the report query leaves this unset.
                return _d_branch_no_ws;
            }

            set
            {
                _d_branch_no_ws = value;
            }
        }

        public string package_no
        {
            get
            {
                return _package_no;
            }

            set
            {
                _package_no = value;
            }
        }

        public string order_memo
        {
            get
            {
                return _order_memo;
            }

            set
            {
                _order_memo = value;
            }
        }
    }
}
