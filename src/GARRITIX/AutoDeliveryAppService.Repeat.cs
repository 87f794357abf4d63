/*
 * Runs the auto-delivery item query and turns the chosen lines into delivery-order entities, one
 * per ordering branch. LoadSelectItems takes the inner SQL from GetSqlString and the parameters
 * from GetParams, wraps the SQL in a row-numbered CTE with an optional grid filter, and reads the
 * result inside a read-uncommitted transaction. GrantByClass and GrantByBrand build extra WHERE
 * fragments from the operator's data rights, which CheckDataGrant reads. ConvertItemsToEntitys
 * groups lines by branch, builds each master with CreateDoMasterDto and its details with
 * ConvertItemsToDTOs, then fills item and price data through the shared doAppService.
 * QueryAutoDeliverySettings lists the category plans enabled for today's weekday.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Admin;
using EVMETOR.ESHOP5.Application.ART;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using System.Data;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 门店自动叫货 应用服务类
    /// </summary>
    public partial class AutoDeliveryAppService : BaseAppService
    {
        //系统参数设置服务
        private ISysSettingService _sysSetSrv;
        /// <summary>
        ///  操作员授权服务
        /// </summary>
        private IOperGrantService _operGrant;
        /// <summary>
        /// 单号服务
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        /// <summary>
        /// 机构服务
        /// </summary>
        private IBranchService _branchSrv;

        /// <summary>
        /// One instance is shared by every ConvertItemsToEntitys call. It supplies item completion,
        /// scheme prices, base retail prices and POS price completion for the generated lines.
        /// </summary>
        private DOAppServiceForAutoDelivery doAppService = new DOAppServiceForAutoDelivery();

        //查询日跨度
        private int _queryDayRange;

        /// <summary>
        /// 构造函数
        /// </summary>
        public AutoDeliveryAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
            _branchSrv = new BranchService();
            // The range is read once, when the service is built, so a later change to the setting
            // is seen only by new instances.
            _queryDayRange = SysSettingSrv.ReportQueryDayRange();
        }

        /// <summary>
        /// Returns the day range captured in the constructor, not a fresh read of the setting.
        /// </summary>
        public int QueryDayRange
        {
            get { return _queryDayRange; }
        }

        /// <summary>
        /// 加载查询结果
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public List<AutoDeliveryItemDTO> LoadSelectItems(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total, ref string error)
        {
            // On success the caller gets this list with total set. On any exception the method
            // returns null instead and puts the message in error.
            var result = new List<AutoDeliveryItemDTO>();
            total = 0;
            try
            {
                //参数处理
                //当前登录人所属机器机构贸易类型
                var currentBranchTradeType = conditions.ContainsKey("currentBranchTradeType") ? conditions["currentBranchTradeType"].ToObject<String>() : "";
                //当前登录人所属分公司编码
                var currentAreaNo = conditions.ContainsKey("currentAreaNo") ? conditions["currentAreaNo"].ToObject<String>() : "";
                //当前登录人是否是分公司登录的
                bool isAreaLogin = conditions.ContainsKey("isAreaLogin") ? conditions["isAreaLogin"].ToObject<Boolean>() : false;
                // Row numbers start at 1, so the bounds rn >= 0 and rn <= Int32.MaxValue keep
                // every row. total is therefore the count of all rows fetched.
                Int32? iBeginRec = 0;
                Int32? iOffSet = Int32.MaxValue;
                //SQL字符处理
                DateTime? time = DateTime.Now;//获取同一时间,下方列表判断是否超过同一时间

                // The inner query is built from the conditions and the login context. It becomes
                // the det part of the CTE below.
                string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                //参数
                var ps = GetParams(conditions, time);


                //过滤值
                string defaultSort = GetDefaultSort();

                //where条件
                string filter = string.Empty;
                // The grid filter is passed through GridFilter.Checked and then appended after
                // AND. It is applied before the rows are numbered.
                if (conditions.ContainsKey("filter"))
                    filter = GridFilter.Checked(conditions["filter"].ToObject<string>());


                // An empty query throws here. The outer catch turns this into a null return with
                // error set.
                if (string.IsNullOrEmpty(sql))
                {
                    var ex = new ArgumentNullException("sql查询语句", Message.ArgNull);
                    throw ex;
                }

                var sortName = defaultSort;
                // With the default sort and no filter, the text reads: WITH det AS(inner), ret AS
                // (SELECT ROW_NUMBER() OVER(ORDER BY item_no ASC) AS rn, * FROM det WHERE 1=1)
                // SELECT * FROM ret WHERE 1=1 AND rn >= 0 AND rn <= 2147483647. ARITHABORT is
                // switched on for the batch and off at its end.
                string sqlSelect =
                    string.Format("set ARITHABORT ON;  WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ",
                                    sql,
                                    sortName,
                                    "ASC",
                                    !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                                    iBeginRec != null ? string.Format(" AND rn >= {0}", iBeginRec.Value) : "",
                                    iOffSet != null ? string.Format(" AND rn <= {0}", iOffSet.Value) : "");

                // The read runs at read-uncommitted isolation, so it can see rows that other
                // transactions have not yet committed. The list is materialised before the commit.
                using (var ts = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
                {
                    //获取结果集
                    try
                    {
                        var query = Repository.Database.SqlQuery<AutoDeliveryItemDTO>(sqlSelect, ps.ToArray());
                        result = query.ToList();
                        total = result.Count();
                        ts.Commit();
                    }
                    catch (Exception exi)
                    {
                        // On failure the transaction is rolled back and the exception passes on to
                        // the outer catch, which reports it through error.
                        ts.Rollback();
                        throw exi;
                    }
                }

            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
            return result;

        }

        /// <summary>
        /// 获取查询sql的参数集
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected virtual List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A parameter is added only when its key is present and its text is non-blank. SQL
            // Server rejects a query that names a parameter that was not supplied, so the query
            // text must use each parameter under the same condition.
            var ps = new List<SqlParameter>();
            DateTime? temp;
            //开始日期
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                // If the token converts to null, the start falls back to 1900-01-01, which keeps
                // the lower bound open.
                temp = conditions["beginDate"].ToObject<DateTime?>();
                var bd = new DateTime(1900, 01, 01);
                if (temp != null)
                    bd = (DateTime)temp;

                ps.Add(new SqlParameter("@beginDate", bd));
            }
            //结束日期
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                temp = conditions["endDate"].ToObject<DateTime?>();
                var ed =new DateTime(9999, 01, 01);
                if (temp != null)
                {
                    DateTime enddate = (DateTime) temp;
                    DateTime now = DateTime.Now;
                    // An end date of today or later becomes the moment captured in
                    // LoadSelectItems, so rows written after the query started are left out. An
                    // earlier end date, for example three days ago, becomes that day at 23:59:59.
                    // If time is null, the end-of-day branch is taken.
                    int result = DateTime.Compare(enddate, now.Date);
                    if (result >= 0 && time != null)
                    {
                        ed = (DateTime) time;
                    }
                    else
                    {
                        ed = ((DateTime)temp).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                ps.Add(new SqlParameter("@endDate", ed));
            }
            //叫货机构
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // The value is trimmed before it is bound, so " 0101 " is matched as "0101".
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim()));
            }
            //配送机构
            if (conditions.ContainsKey("apply_branch_no") &&
                !string.IsNullOrEmpty(conditions["apply_branch_no"].ToObject<String>().Trim()))
            {
                // Like branch_no, this value is trimmed and added only when it is non-blank.
                ps.Add(new SqlParameter("@apply_branch_no", conditions["apply_branch_no"].ToObject<String>().Trim()));
            }
            return ps;
        }

        /// <summary>
        /// This column orders ROW_NUMBER in LoadSelectItems. An override must return a column that
        /// exists in the inner query.
        /// </summary>
        protected virtual string GetDefaultSort()
        {
            return "item_no";
        }


        /// <summary>
        /// 商品分类过滤
        /// </summary>
        /// <returns></returns>
        protected virtual string GrantByClass(string tableAlias, string columnAlias, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Operator "1001" and super-granted operators get an empty fragment, which means no
            // restriction.
            var superGranted = _operGrant.SuperGrant_flag(currentOperId);
            var column = string.Format("{0}.{1}", tableAlias, columnAlias);
            var result = new StringBuilder();
            if (currentOperId != "1001" && !superGranted)
            {
                DataRightType type;
                string grantData;
                // Both values are read before the check. The restriction applies only when price
                // data authorization is switched on.
                bool usePriceDataAuthorization = UsePriceDataAuthorization();
                bool hasDataGrant = CheckDataGrant(currentOperId, out type, out grantData);
                if (usePriceDataAuthorization)
                {
                    if (hasDataGrant)
                    {
                        // The fragment is added only for a category grant. A grant of type 所有 or a
                        // brand grant adds nothing here.
                        if (type == DataRightType.商品品类)
                        {
                            // The column's first two or first one characters are matched against
                            // the quoted list. For example, a grant of '01','2' matches "0105"
                            // through left 2 and "2301" through left 1.
                            result.AppendFormat(" AND (left({0},2) IN({1}) OR left({0},1) IN({1})) ",
                                                    column,
                                                    grantData);
                        }

                    }
                    else
                        result.Append(" AND 1=2");
                }
            }
            return result.ToString();
        }


        /// <summary>
        /// 商品品牌过滤
        /// </summary>
        /// <returns></returns>
        protected virtual string GrantByBrand(string tableAlias, string columnAlias, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The flow is the same as GrantByClass, with the brand grant in place of the category
            // grant.
            var superGranted = _operGrant.SuperGrant_flag(currentOperId);
            var column = string.Format("{0}.{1}", tableAlias, columnAlias);
            var result = new StringBuilder();
            if (currentOperId != "1001" && !superGranted)
            {
                DataRightType type;
                string grantData;
                bool usePriceDataAuthorization = UsePriceDataAuthorization();
                bool hasDataGrant = CheckDataGrant(currentOperId, out type, out grantData);
                if (usePriceDataAuthorization)
                {
                    if (hasDataGrant)
                    {
                        if (type == DataRightType.商品品牌)
                        {
                            // When the setting is absent it reads as "0", so prefix matching is
                            // used.
                            string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                            if (brand_one_level_6bit == "1")
                            {
                                // With the setting at "1", the whole brand code must equal one
                                // granted value, so a grant of '01' no longer matches "0105".
                                result.AppendFormat(" AND ({0} IN({1})) ", column, grantData);
                            }
                            else
                            {
                                result.AppendFormat(" AND (left({0},2) IN({1}) OR  left({0},1) IN({1})) ", column, grantData);
                            }
                        }

                    }
                    else
                        result.Append(" AND 1=2");
                }
            }
            return result.ToString();
        }


        //价格授权校验
        protected virtual bool UsePriceDataAuthorization()
        {
            // This reads the switch that decides whether GrantByClass and GrantByBrand restrict
            // anything.
            return _sysSetSrv.UsePriceDataAuthorization();
        }
        /// <summary>
        /// It returns false only when the operator has no data rights at all. Any 所有 right returns
        /// true with type 所有 and empty grantData. Otherwise each brand or category entry with a
        /// non-empty list overwrites type and grantData, so the last such entry wins. If no entry
        /// has items, the result is true with type 所有, and the callers then add no fragment.
        /// </summary>
        protected virtual bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            //默认 所有
            type = DataRightType.所有;
            grantData = string.Empty;
            // 检查数据授权
            var datarights = _operGrant.GetDataRights(operId);
            if (!datarights.Any())
            {
                return false;
            }

            if (datarights.Any(e => e.dataRightType == DataRightType.所有))
                return true;

            // 分类
            foreach (var dr in datarights)
            {
                if (dr.dataRightType == DataRightType.商品品牌)
                {
                    if (dr.typeList.Count > 0)
                    {
                        type = DataRightType.商品品牌;
                        // Each value is quoted and its single quotes are doubled, so O'Neil
                        // becomes 'O''Neil' and a null entry becomes ''. The joined list goes
                        // straight into the IN clause.
                        var arr = dr.typeList.Select(e => String.Format("'{0}'", (e ?? string.Empty).Replace("'", "''"))).ToList();
                        grantData = string.Join(",", arr);
                    }

                }
                if (dr.dataRightType == DataRightType.商品品类)
                {
                    if (dr.typeList.Count > 0)
                    {
                        type = DataRightType.商品品类;
                        var arr = dr.typeList.Select(e => String.Format("'{0}'", (e ?? string.Empty).Replace("'", "''"))).ToList();
                        grantData = string.Join(",", arr);
                    }
                }

            }

            return true;
        }

        private List<AutoDeliveryEntityDTO> ConvertItemsToEntitys(string deliverytype, string out_branch_no, string currentOperId, string currentBranchNo, List<AutoDeliveryDetailDTO> list, bool takeIntege)
        {
            List<AutoDeliveryEntityDTO> ls = new List<AutoDeliveryEntityDTO>();


            if (list != null && list.Count > 0)
            {
                string memo = string.Empty;
                // A deliverytype of "1" gives the sales-quantity memo. Any other value, null
                // included, gives the stock-indicator memo.
                if (deliverytype == "1")
                {
                    memo = "按销售数量生成";
                }
                else
                {
                    memo = "按库存指标生成";
                }
                // One entity is built for each distinct branch_no in the input, in order of first
                // appearance.
                var laList = list.GroupBy(r => r.branch_no).Select(r1 => r1.Key).ToList();
                var headBranchNo = currentBranchNo;
                if (laList != null && laList.Count > 0)
                {
                    foreach (var branch in laList)
                    {
                        // The group's branch becomes d_branch_no of the master, and out_branch_no
                        // becomes its branch_no, matching the parameter order of
                        // CreateDoMasterDto.
                        var zybranch = _branchSrv.GetBranchInfo(branch);
                        string apply_branch_no = out_branch_no;
                        string branch_no = zybranch.branch_no;
                        // currentBranchNo is reset for each branch because the in/out block below
                        // may overwrite it. Without the reset, one branch's price branch would
                        // carry over to the next.
                        currentBranchNo = headBranchNo;

                        AutoDeliveryEntityDTO en = new AutoDeliveryEntityDTO();
                        // The master is built before currentBranchNo can change, so branch_flag is
                        // always the head branch. currentOperId fills both order_man and oper_id.
                        en.master = CreateDoMasterDto(branch_no, apply_branch_no, currentOperId, currentOperId, memo, currentBranchNo);

                        var v = list.FindAll(r => r.branch_no == branch);
                        // The lines are sorted by item_no so that row_id follows item order. For
                        // example, lines B then A become A as row 1 and B as row 2.
                        var laSortList = v.OrderBy(x => x.item_no);
                        var laSortReturn = new List<AutoDeliveryDetailDTO>();
                        if (laSortList != null && laSortList.Count() > 0)
                        {
                            laSortReturn = laSortList.ToList();
                        }
                        en.details = ConvertItemsToDTOs(laSortReturn);

                        foreach (var b in en.details)
                        {
                            var a = b;
                            a.memo = "";
                            // Each line's memo is cleared and its item data is filled in.
                            // takeIntege is passed on for every line of every branch.
                            doAppService.CompleteItemInfo(a, takeIntege);
                        }


                        var inoutFlag = false;
                        var dosrv = new DOSetting();

                        // The block runs only when the GarritixInOut setting is on and the head
                        // branch's first four characters are "0000". Each Substring(0, 4) needs at
                        // least four characters after trimming.
                        if (dosrv.GarritixInOut() && currentBranchNo.Trim().Substring(0, 4) == "0000")
                        {
                            // When the delivering branch's four-character prefix differs from the
                            // head's, the trade types of both prefixes decide the price branch.
                            // When the prefixes are the same, inoutFlag is set instead.
                            if (apply_branch_no.Trim().Substring(0, 4) != currentBranchNo.Trim().Substring(0, 4))
                            {
                                var branchtrade = _branchSrv.GetBranchInfo(branch_no.Trim().Substring(0, 4));
                                var apptrade = _branchSrv.GetBranchInfo(apply_branch_no.Trim().Substring(0, 4));

                                // The three trade-type checks can overlap, but each one sets the
                                // same value, the delivering branch's four-character prefix. If no
                                // pair matches, the head branch stays in place.
                                if ((branchtrade.trade_type == "2" && apptrade.trade_type == "2") || (branchtrade.trade_type == "3" && apptrade.trade_type == "3"))//配送店和订货店都是直营店
                                {
                                    currentBranchNo = apply_branch_no.Trim().Substring(0, 4);
                                }
                                if (branchtrade.trade_type == "0" && (apptrade.trade_type == "3" || apptrade.trade_type == "8"))//配送店是加盟店，订货店是物流配销
                                {
                                    currentBranchNo = apply_branch_no.Trim().Substring(0, 4);
                                }
                                if ((branchtrade.trade_type == "3" && apptrade.trade_type == "8") || (branchtrade.trade_type == "8" && apptrade.trade_type == "3"))
                                {
                                    currentBranchNo = apply_branch_no.Trim().Substring(0, 4);
                                }
                            }
                            else
                            {
                                // inoutFlag swaps the two branches passed to GetSchemePrice below.
                                inoutFlag = true;
                            }
                        }

                        foreach (var c in en.details)
                        {
                            var a1 = c;

                            // Prices are looked up one item at a time. Without inoutFlag the
                            // branch order is (branch_no, apply_branch_no); with it the order is
                            // reversed. currentBranchNo is the value chosen above.
                            var pList = doAppService.GetSchemePrice(new List<string>() { a1.item_no }, inoutFlag ? apply_branch_no : branch_no, inoutFlag ? branch_no : apply_branch_no, currentBranchNo);
                            //零售价
                            var pptList = doAppService.getItemPriceBase(new List<string>() { a1.item_no }, currentBranchNo, "2");
                            //预先加载配送价,配送金额
                            if (pList.Any())
                            {
                                // Only the first scheme price is used. The amount is price times
                                // quantity, for example 3.00 × 5 = 15.00. With no scheme price,
                                // both fields stay as CompleteItemInfo left them.
                                a1.price = pList.First().price;
                                a1.sub_amt = a1.price * a1.real_qty;
                            }
                            //填充零售价
                            if (pptList.Any())
                            {
                                // The retail price is likewise taken from the first base-price
                                // row, if there is one.
                                a1.sale_price = pptList.First().price;
                            }
                            // The group's raw branch key is passed here, not the trimmed price
                            // branch.
                            doAppService.CompletePriceInfoForPos(a1, branch);
                        }
                        ls.Add(en);
                    }
                }
            }


            return ls;
        }

        /// <summary>
        /// 构建一个single门店单主表
        /// </summary>
        /// <param name="d_branch_no">配送机构</param>
        /// <param name="branch_no">叫单机构</param>
        /// <param name="order_man">经办人</param>
        /// <param name="operId">操作员</param>
        /// <param name="memo">备注</param>
        /// <param name="branch_flag">入库区分</param>
        /// <returns></returns>
        private DOMasterDTO CreateDoMasterDto(string d_branch_no, string branch_no, string order_man, string operId, string memo, string branch_flag)
        {
            // The operation date is the server time when the master is built, and the voucher
            // number starts empty.
            var dto = new DOMasterDTO
            {
                branch_no = branch_no,
                d_branch_no = d_branch_no,
                order_man = order_man,
                oper_id = operId,
                oper_date = DateTime.Now, //操作日期使用服务器时间
                voucher_no = string.Empty, //单号自动生成
                memo = memo,
                branch_flag = branch_flag
            };
            return dto;
        }

        /// <summary>
        /// 将AutoDeliveryDetailDTO转换为DODetailDTO
        /// </summary>
        /// <param name="dtos"></param>
        /// <returns></returns>
        private List<DODetailDTO> ConvertItemsToDTOs(List<AutoDeliveryDetailDTO> dtos)
        {
            // Each line gets a 1-based row_id in list order, and its quantity comes from
            // garritix_qty.
            List<DODetailDTO> dtoList = new List<DODetailDTO>();
            int i = 0;
            foreach (var adv in dtos)
            {
                i++;
                var detail = new DODetailDTO
                {
                    item_no = adv.item_no,
                    real_qty = adv.garritix_qty,
                    item_name = adv.item_name,
                    unit_no = adv.unit_no,
                    item_barcode = adv.item_barcode
                };

                DateTime produce_date;
                // Dates go through ToString and TryParse. Any value whose text does not parse,
                // including an empty one, is stored as null and does not throw.
                if (DateTime.TryParse(adv.produce_date.ToString(), out produce_date))
                {
                    detail.produce_date = produce_date;
                }
                else
                {
                    detail.produce_date = null;
                }
                DateTime valid_date;
                if (DateTime.TryParse(adv.valid_date.ToString(), out valid_date))
                {
                    detail.valid_date = valid_date;
                }
                else
                {
                    detail.valid_date = null;
                }

                detail.row_id = i;
                dtoList.Add(detail);
            }
            return dtoList;
        }


        /// <summary>
        /// 查询当天启用自动叫货的设置
        /// </summary>
        /// <param name="branch_no"></param>
        /// <param name="CurrentOperId">用户ID</param>
        public List<ImAutoplanSetDTO> QueryAutoDeliverySettings(String branch_no, string CurrentOperId,out int total)
        {
            // Categories whose code is one or two characters long are left-joined to the branch's
            // plan rows.
            total = 0;
            StringBuilder sb = new StringBuilder();
            sb.Append(@"select
cls.item_clsno,cls.item_clsname,
isnull(s.monday,0) as monday,
isnull(s.tuesday,0) as tuesday,
isnull(s.wednesday,0) as wednesday,
isnull(s.thursday,0) as thursday,
isnull(s.friday,0) as friday,
isnull(s.saturday,0) as saturday,
isnull(s.sunday,0) as sunday
from t_bd_item_cls as cls
left join t_im_autoplan_set as s on cls.item_clsno = s.item_clsno and s.branch_no = @branch_no
where len(cls.item_clsno) in (1,2) ");

            //获取今天是星期几
            DateTime dateTime = DateTime.Now; 
            // The weekday is taken from the server clock. Because the day condition tests a column
            // of s, categories with no plan row for the branch are dropped too. On a Monday, for
            // example, only rows with monday = '1' remain.
            switch (dateTime.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    sb.Append(" and s.monday = '1' ");
                    break;
                case DayOfWeek.Tuesday:
                    sb.Append(" and s.tuesday = '1' ");
                    break;
                case DayOfWeek.Wednesday:
                    sb.Append(" and s.wednesday = '1' ");
                    break;
                case DayOfWeek.Thursday:
                    sb.Append(" and s.thursday = '1' ");
                    break;
                case DayOfWeek.Friday:
                    sb.Append(" and s.friday = '1' ");
                    break;
                case DayOfWeek.Saturday:
                    sb.Append(" and s.saturday = '1' ");
                    break;
                case DayOfWeek.Sunday:
                    sb.Append(" and s.sunday = '1' ");
                    break;
                default:
                    // None of the seven DayOfWeek values reaches this case. If it were reached,
                    // the condition would return no rows.
                    sb.Append(" and '2' = '1' ");
                    break;
            }
     
            using (var ts = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var ps = new List<SqlParameter>();
                    // A null branch is bound as an empty string, so the parameter is always given
                    // a value.
                    ps.Add(new SqlParameter("@branch_no", branch_no ?? string.Empty));
                    var q = Repository.Database.SqlQuery<ImAutoplanSetDTO>(sb.ToString(), ps.ToArray());

                    var result = q.ToList();
                    ts.Commit();
                    // total is the number of rows returned, and the query applies no paging.
                    total = result != null ? result.Count() : 0;
                    return result;
                }
                catch (Exception ex)
                {
                    ts.Rollback();
                    throw ex;
                }
            }
        }
    }
}
