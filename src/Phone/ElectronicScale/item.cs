/*
 * A plain data holder for one scale item record: codes, names, normal and sale prices, a measure
 * flag, unit, use date, tare, pack weight and error, and eight spare string fields. Every property
 * only reads or writes its private backing field, with no checks or conversion. The DefaultValue
 * attributes only record a default for tools that read them; they do not set the fields.
 */
using System.ComponentModel;

namespace EVMETOR.ESHOP5.Application.Phone.ElectronicScale
{
    /// <summary>
    /// Without any assignment, strings start null, the nullable decimals start null and packweight
    /// starts at 0.
    /// </summary>
    public class item
    {      

        private string _plu_no;
        private string _item_no;
        private string _item_name;
        private string _item_subname;
        private string _item_subno;

        /// <summary>
        /// Nullable, so a price that was never given stays null instead of reading as 0.
        /// </summary>
        private decimal? _price;
        private decimal? _sale_price;
        private string _measure_flag;
        private string _unit;

        private string _usedate;
        private decimal? _tare;
        /// <summary>
        /// Unlike the other numeric fields this one is not nullable, so it can never be "unset" and
        /// starts at 0.
        /// </summary>
        private decimal _packweight;
        private string _packerror;

        private string _other1;
        private string _other2;
        private string _other3;
        private string _other4;
        private string _other5;
        private string _other6;
        private string _other7;
        private string _other8;

        public string plu_no
        {
            get { return _plu_no; }
            set { _plu_no = value; }
        }
        public string item_no
        {
            get { return _item_no; }
            set { _item_no = value; }
        }
        public string item_name
        {
            get { return _item_name; }
            set { _item_name = value; }
        }
        public string item_subname
        {
            get { return _item_subname; }
            set { _item_subname = value; }
        }
        public string item_subno
        {
            get { return _item_subno; }
            set { _item_subno = value; }
        }

        /// <summary>
        /// The attribute is given the int 0, not a decimal, and does not make the property return
        /// 0; a new item still reports null here.
        /// </summary>
        [DefaultValue(0)]
        public decimal? price
        {
            get { return _price; }
            set { _price = value; }
        }
        [DefaultValue(0)]
        public decimal? sale_price
        {
            get { return _sale_price; }
            set { _sale_price = value; }
        }
        public string measure_flag
        {
            get { return _measure_flag; }
            set { _measure_flag = value; }
        }
        public string unit
        {
            get { return _unit; }
            set { _unit = value; }
        }
        public string usedate
        {
            get { return _usedate; }
            set { _usedate = value; }
        }
        /// <summary>
        /// Tare carries no DefaultValue attribute, unlike price, sale_price and packweight.
        /// </summary>
        public decimal? tare
        {
            get { return _tare; }
            set { _tare = value; }
        }
        [DefaultValue(0)]
        public decimal packweight
        {
            get { return _packweight; }
            set { _packweight = value; }
        }
        /// <summary>
        /// The recorded default is the string "0", yet the backing field itself starts as null.
        /// </summary>
        [DefaultValue("0")]
        public string packerror
        {
            get { return _packerror; }
            set { _packerror = value; }
        }
        /// <summary>
        /// The same "0" string default is recorded on all eight spare fields.
        /// </summary>
        [DefaultValue("0")] 
        public string other1
        {
            get { return _other1; }
            set { _other1 = value; }
        }
        [DefaultValue("0")]
        public string other2
        {
            get { return _other2; }
            set { _other2 = value; }
        }
        [DefaultValue("0")]
        public string other3
        {
            get { return _other3; }
            set { _other3 = value; }
        }
        [DefaultValue("0")]
        public string other4
        {
            get { return _other4; }
            set { _other4 = value; }
        }
        [DefaultValue("0")]
        public string other5
        {
            get { return _other5; }
            set { _other5 = value; }
        }
        [DefaultValue("0")]
        public string other6
        {
            get { return _other6; }
            set { _other6 = value; }
        }
        [DefaultValue("0")]
        public string other7
        {
            get { return _other7; }
            set { _other7 = value; }
        }
        [DefaultValue("0")]
        public string other8
        {
            get { return _other8; }
            set { _other8 = value; }
        }

    }
}
