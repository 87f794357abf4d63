/*
 * Carries one row of settings for a branch and an item class, with one string property for each
 * day from Monday to Sunday. Every property simply reads and writes its private field with no
 * validation, so null or any text a caller assigns comes back as is.
 */
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
	/// 自動叫貨分類
	/// </summary>
    public class ImAutoplanSetDTO
    {
        /// <summary>
        /// Nothing here requires branch_no or item_clsno to be set, or checks that a name matches
        /// its number, because numbers and names are stored independently.
        /// </summary>
        private string _branch_no;
        private string _branch_name;
        private string _item_clsno;
        private string _item_clsname;
        /// <summary>
        /// The seven day fields are strings rather than bools, so the class puts no limit on what
        /// they hold; code reading them has to agree on the text used, and a day left unset stays
        /// null.
        /// </summary>
        private string _monday;
        private string _tuesday;
        private string _wednesday;
        private string _thursday;
        private string _friday;
        private string _saturday;
        private string _sunday;
        /// <summary>
        /// 門市編號
        /// </summary>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }
        /// <summary>
        /// 門市名稱
        /// </summary>
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }
        /// <summary>
        /// 商品類別編號
        /// </summary>
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }
        /// <summary>
        /// 商品類別名稱
        /// </summary>
        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }
        /// <summary>
        /// 星期一
        /// </summary>
        public string monday
        {
            get { return _monday; }
            set { _monday = value; }
        }
        /// <summary>
        /// 星期二
        /// </summary>
        public string tuesday
        {
            get { return _tuesday; }
            set { _tuesday = value; }
        }        
        /// <summary>
        /// 星期三
        /// </summary>
        public string wednesday
        {
            get { return _wednesday; }
            set { _wednesday = value; }
        }        
        /// <summary>
        /// 星期四
        /// </summary>
        public string thursday
        {
            get { return _thursday; }
            set { _thursday = value; }
        }        
        /// <summary>
        /// 星期五
        /// </summary>
        public string friday
        {
            get { return _friday; }
            set { _friday = value; }
        }        
        /// <summary>
        /// 星期六
        /// </summary>
        public string saturday
        {
            get { return _saturday; }
            set { _saturday = value; }
        }
        /// <summary>
        /// 星期日
        /// </summary>
        public string sunday
        {
            // Sunday is the last of the seven day properties, and the class offers no indexer or
            // collection over the days, so code that loops by weekday has to map each DayOfWeek to
            // its property itself.
            get { return _sunday; }
            set { _sunday = value; }
        }
    }
}
