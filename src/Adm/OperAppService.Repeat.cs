/*
 * Serves the admin shell for a signed-in operator: menu rights, login-page settings, notice and
 * approval tips, home-page sales figures, branch grants, a QR code image for the phone front end,
 * an hourly sales chart and a logout log entry. Most methods hand off to domain services created
 * in the constructor. The rest read settings through GetSystemValByVarId or run SQL on a
 * repository. The home-page data methods first check the operator's home_data_flag and return
 * empty results when it is "0". SetQcodeCreate reuses the image named by the sys_mobile2_name
 * setting and calls GetQrCode only when that file is missing; GetQrCode writes a new image and
 * stores its name back under that setting.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Adm
{
    public partial class OperAppService : BaseAppService
    {
        private IOperGrantService _operGrant;
        private ISysSettingService _sysSet;
        private ITipMessageService _tipMsg;
        private IHomeSheetService _homeSheet;
        private ILogOutService _logOut;
        private IOperService _operSrv;
        /// <summary>
        /// _rep is created with each service instance and is the context that InsertLog writes
        /// through.
        /// </summary>
        private EvmetorRepository _rep = new EvmetorRepository();

        /// <summary>
        /// 构造函数
        /// </summary>
        public OperAppService() 
        {
            _operGrant = new OperGrantService();
            _sysSet = new SysSettingService();
            _tipMsg = new TipMessageService();
            // _homeSheet is assigned a TipMessageService, so one concrete class serves both the
            // tip calls and the home-page statistics calls.
            _homeSheet = new TipMessageService();
            // The logout interface is backed by LoginService; RecordLastOperTime goes through it.
            _logOut = new LoginService();
            _operSrv = new OperService();
        }

        /// <summary>
        /// 根据操作员读取菜单信息
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="tradeType"></param>
        /// <returns></returns>
        public List<OperationRights> GetMenuById(string operId, string tradeType) 
        {
            // Returns the operator's granted menus for the trade type exactly as the rights
            // service builds them.
            return _operGrant.GetOperationRights(operId, tradeType);
        }

        public List<OperationRights> GetCustomizeMenuById(string operId, string tradeType)
        {
            return _operGrant.GetCustomizeRights(operId, tradeType);
        }

        /// <summary>
        /// 根据操作员和菜单读取该菜单对应权限的菜单链接
        /// </summary>
        /// <param name="menuIds"></param>
        /// <param name="operId"></param>
        /// <param name="tradeType"></param>
        /// <returns></returns>
        public List<OperationRights> GetMenuByMenuIds(List<string> menuIds, string operId, string tradeType)
        {
            // This is the rights-service overload that limits the result to the given menu ids.
            return _operGrant.GetOperationRights(menuIds, operId, tradeType);
        }

        /// <summary>
        /// 获取登录界面信息
        /// </summary>
        /// <returns></returns>
        public LoginInfoDOT GetLoginInfo()
        {
            // Each flag is true only when the stored value is exactly "1". connect_sissweb falls
            // back to "1" when it is missing or empty, so the web link is on unless it is switched
            // off. is_show_navlink has no fallback, so the nav link is off unless it is set.
            LoginInfoDOT dt = new LoginInfoDOT();
            dt.custLogoImgPath = GetSystemValByVarId("SysMainPageLogo");
            dt.openEvmetorWeb = GetSystemValByVarId("connect_sissweb", "1") == "1";
            dt.isShowNav = GetSystemValByVarId("is_show_navlink") == "1";
            dt.softwareVersion = GetSystemValByVarId("DataBase_Version");

            return dt;
        }

        public string GetQcodeUrl(string operId, string tradeType, string branch, bool isArea, string branchArea)
        {
            // The result depends only on operId and the stored settings.
            return SetQcodeCreate(operId);
        }

        #region 生成二维码
        public string SetQcodeCreate(string operId)
        {
            string FilePath = "../../PhoneWeb/image/";
            string sys_mobile2_file = GetSystemValByVarId("sys_mobile2_name");
            // An empty sys_mobile2_name setting falls back to the file name PhoneWeb2.png.
            string QrCodeFileName = sys_mobile2_file == "" ? "PhoneWeb2.png" : sys_mobile2_file;
            string ss = "";
            // MapPath resolves the relative folder against the current web request, so this only
            // works while an HttpContext is present.
            System.IO.FileInfo objFI = new System.IO.FileInfo(System.Web.HttpContext.Current.Server.MapPath(FilePath + QrCodeFileName));
            if (objFI.Exists)
            {
                // The returned path uses ../PhoneWeb/image/, while the disk check uses
                // ../../PhoneWeb/image/. Keep both in step if the image folder moves.
                ss = "../PhoneWeb/image/" + QrCodeFileName;
            }
            else
            {
                //自动生成二维码
                ss = "../PhoneWeb/image/" + GetQrCode(operId);
            }
            return ss;
        }

        public string GetQrCode(string operId)
        {
            // A configured sys_mobile2_rul is encoded as it is. Otherwise a URL is built from the
            // current request URI.
            string sys_mobile2_rul = GetSystemValByVarId("sys_mobile2_rul");
            if (string.IsNullOrEmpty(sys_mobile2_rul))
            {
                string baseUrl = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
                // Everything before the first "api" is taken, trimmed and lowercased, then
                // "phoneweb2/Index.html" is appended. A URI where "api" is at index 0 or absent
                // returns an empty name, and no image or setting is written.
                int endpos = baseUrl.IndexOf("api");
                if (endpos > 0)
                {
                    string connnUrl = baseUrl.Substring(0, endpos).Trim().ToLower();
                    sys_mobile2_rul = connnUrl.Substring(0, endpos).Trim().ToLower() + "phoneweb2/Index.html";
                }
                else
                {
                    return "";
                }
            }

            string sys_mobile2_file = GetSystemValByVarId("sys_mobile2_name");
            string QrCodeFileName = sys_mobile2_file == "" ? "PhoneWeb2.png" : sys_mobile2_file;
            string FilePath = "../../PhoneWeb/image/";
            System.IO.FileInfo objFI = new System.IO.FileInfo(System.Web.HttpContext.Current.Server.MapPath(FilePath + QrCodeFileName));
            // The image named by the current setting is deleted from disk before a new one is
            // generated.
            if (objFI.Exists)
            {
                System.IO.File.Delete(System.Web.HttpContext.Current.Server.MapPath(FilePath + QrCodeFileName));
            }

            // The name is operId, then a 17-digit timestamp down to milliseconds, then
            // PhoneWeb2.png, so repeated generations get distinct names.
            String FileName = operId + System.DateTime.Now.ToString("yyyyMMddHHmmssfff") + "PhoneWeb2.png";
            String ImagePath = System.Web.HttpContext.Current.Server.MapPath(FilePath + FileName); //指定存放二维码图片路径

            try
            {
                // The code is encoded at low error correction and rendered at 5 pixels per module
                // with a two-module quiet zone, black on white, as PNG.
                Gma.QrCodeNet.Encoding.QrEncoder qrEncoder = new Gma.QrCodeNet.Encoding.QrEncoder(Gma.QrCodeNet.Encoding.ErrorCorrectionLevel.L);
                Gma.QrCodeNet.Encoding.QrCode qrCode = new Gma.QrCodeNet.Encoding.QrCode();

                qrEncoder.TryEncode(sys_mobile2_rul, out qrCode); //将字符串生成二维码图片
                var render = new Gma.QrCodeNet.Encoding.Windows.Render.GraphicsRenderer(new Gma.QrCodeNet.Encoding.Windows.Render.FixedModuleSize(5, Gma.QrCodeNet.Encoding.Windows.Render.QuietZoneModules.Two), System.Drawing.Brushes.Black, System.Drawing.Brushes.White);
                using (var stream = new System.IO.FileStream(ImagePath, System.IO.FileMode.Create))
                    render.WriteToStream(qrCode.Matrix, System.Drawing.Imaging.ImageFormat.Png, stream);
            }
            catch (Exception e)
            {
                // On failure the name is cleared and the exception rethrown, so the setting update
                // below does not run.
                FileName = "";
                throw e;
            }

            // Saving the new name under sys_mobile2_name lets the next SetQcodeCreate find the
            // file and skip generation.
            t_sys_system model = new t_sys_system();
            model.sys_var_id = "sys_mobile2_name";
            model.sys_var_value = FileName;
            model.is_changed = "否";
            model.sys_ver_flag = "1";
            _sysSet.UpdateOrAddSystemValByVarId(model);
            return FileName;
        }
        #endregion

        /// <summary>
        /// 获取邮箱消息
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="tradeType"></param>
        /// <param name="branch"></param>
        /// <param name="isArea"></param>
        /// <param name="branchArea"></param>
        /// <returns></returns>
        public MailMsgData GetMailMsg(string operId, string tradeType, string branch, bool isArea, string branchArea)
        {
            // Passed unchanged to the tip service.
            return _tipMsg.GetMailMsgs(operId, tradeType, branch, isArea, branchArea);
        }
        /// <summary>
        /// 获取菜单提示
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="branch"></param>
        /// <param name="tradeType"></param>
        /// <param name="dataGrant"></param>
        /// <param name="dataItemClsv"></param>
        /// <param name="dataItemBrandv"></param>
        /// <param name="isArea"></param>
        /// <param name="branchAreav"></param>
        /// <returns></returns>
        public List<TipModData> GetNoticeTip(string operId, string branch, string tradeType, string dataGrant,
                                            string dataItemClsv, string dataItemBrandv, bool isArea, string branchAreav)
        {
            List<TipModData> item = _tipMsg.GetNoticeTip(operId, branch, tradeType, dataGrant, dataItemClsv, dataItemBrandv, isArea, branchAreav);

            return item;
        }

        public List<TipModData> GetNoticeTip(string operId)
        {
            List<TipModData> item = _tipMsg.GetNoticeTip(operId);
            return item;
        }

        public List<TipModData> GetNoticeTipMenuList(string operId)
        {
            // Calls the three-argument tip query with menu id "MENULIST" and an empty param.
            List<TipModData> item = _tipMsg.GetNoticeTip(operId, "MENULIST", "");
            return item;
        }

        public TipModData GetNoticeTip(string operId,string menu_id,string param)
        {
            TipModData item = new TipModData();
            List<TipModData> tipData = _tipMsg.GetNoticeTip(operId, menu_id, param);
            // menu_id must be non-null because Trim is called on it. Only menu "9405" narrows the
            // tips to those whose Param equals param; for any other menu the first tip is taken as
            // returned.
            if (menu_id.Trim() == "9405")
            {
                tipData = tipData.Where(x => x.Param == param).ToList();
            }

            // With no tip left, a placeholder carrying the menu id and IsShow false is returned,
            // so the caller gets an object in both cases.
            if (tipData!=null && tipData.Count>0)
            {
                item = tipData[0];
            }
            else
            {
                item.MenuID = menu_id;
                item.IsShow = false;
            }

            return item;
        }

        /// <summary>
        /// 读取待审核单据提示
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="branch"></param>
        /// <param name="tradeType"></param>
        /// <param name="dataGrant"></param>
        /// <param name="dataItemClsv"></param>
        /// <param name="dataItemBrandv"></param>
        /// <param name="isArea"></param>
        /// <param name="branchAreav"></param>
        /// <returns></returns>
        public List<TipModData> GetUnApproveSheetTip(string operId, string branch, string tradeType, string dataGrant,
                                                string dataItemClsv, string dataItemBrandv, bool isArea, string branchAreav)
        {
            List<TipModData> item = _tipMsg.GetUnApproveSheetTip(operId, branch, tradeType, dataGrant, dataItemClsv, dataItemBrandv, isArea, branchAreav);
            return item;
        }

        /// <summary>
        /// 读取待审核单据提示
        /// </summary>
        /// <returns></returns>
        public List<TipModData> GetUnApproveSheetTip(string operId)
        {
            List<TipModData> item = _tipMsg.GetUnApproveSheetTip(operId);
            return item;
        }

        /// <summary>
        /// 读取首页销售统计数据
        /// </summary>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public SaleStatistic GetHomeSaleSheet(DateTime beginDate, DateTime endDate, string branchNo)
        {
            // This date-range overload applies no operator check and no price masking.
            SaleStatistic item = _homeSheet.SaleStatistics(beginDate, endDate, branchNo);
            return item;
        }

        public SaleStatistic GetHomeSaleSheet(string operId, string dateFlag, string branchNo)
        {
            // A missing operator id or date flag gives an empty statistic without any lookup.
            if (string.IsNullOrEmpty(operId) || string.IsNullOrEmpty(dateFlag))
                return new SaleStatistic();
            var oObj = _operSrv.GetOperator(operId);

            // home_data_flag "0" hides all home-page data for this operator.
            if (oObj.home_data_flag == "0")
                return new SaleStatistic();

            SaleStatistic item = _homeSheet.SaleStatistics(operId, dateFlag, branchNo);
            OperGrantService gsrv = new OperGrantService();
            var priceGrant = gsrv.GetPriceRights(operId);
            // Profit is zeroed unless the operator holds ViewAllPrice or CostPirce, and the sales
            // amount is zeroed unless they hold ViewAllPrice or SalePirce. Example: rights holding
            // only SalePirce keep SaleAmt and zero SaleSaleProfitAmt.
            if (!priceGrant.Contains(PriceGrantType.ViewAllPrice) && !priceGrant.Contains(PriceGrantType.CostPirce))
            {
                item.SaleSaleProfitAmt = Math.Round(0m, 2);
            }
            if (!priceGrant.Contains(PriceGrantType.ViewAllPrice) && !priceGrant.Contains(PriceGrantType.SalePirce))
            {
                item.SaleAmt = Math.Round(0m, 2);
            }

            return item;
        }

        /// <summary>
        /// 报损订单
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="dateFlag"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public List<LossDTO> GetLossList(string operId, string dateFlag, string branchNo)
        {
            // Uses the same guards as GetHomeSaleSheet: empty arguments or a hidden home page give
            // an empty list.
            if (string.IsNullOrEmpty(operId) || string.IsNullOrEmpty(dateFlag))
                return new List<LossDTO>();

            var oObj = _operSrv.GetOperator(operId);

            if (oObj.home_data_flag == "0")
                return new List<LossDTO>();

            var item = _homeSheet.GetLossList(operId, dateFlag, branchNo);

            return item;
        }

        /// <summary>
        /// POS操作列表
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="dateFlag"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public List<PosOperateDTO> GetPosOperateList(string operId, string dateFlag, string branchNo)
        {
            // An empty id or date flag, or home_data_flag "0", returns an empty list before the
            // statistics service is called.
            if (string.IsNullOrEmpty(operId) || string.IsNullOrEmpty(dateFlag))
                return new List<PosOperateDTO>();

            var oObj = _operSrv.GetOperator(operId);

            if (oObj.home_data_flag == "0")
                return new List<PosOperateDTO>();

            var item = _homeSheet.GetPosOperateList(operId, dateFlag, branchNo);

            return item;
        }

        /// <summary>
        /// 获取权限机构
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="isAreaOper"></param>
        /// <param name="branchAreaNo"></param>
        /// <returns></returns>
        public GrantBranch GetGrantBranch(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            GrantBranch item = _operGrant.GetGrantBranch(operId, loginBranchNo, isAreaOper, branchAreaNo);
            return item;
        }

        public GrantBranch GetGrantBranch1(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo, string type = "-1")
        {
            // type defaults to "-1" and is passed to the rights service unchanged.
            GrantBranch item = _operGrant.GetGrantBranch1(operId, loginBranchNo, isAreaOper, branchAreaNo, type);
            return item;
        }

        public void RecordLastOperTime(string operId)
        {
            _logOut.RecordLastTime(operId);
        }

        public t_sys_customer GetRegisterCustomer()
        {
            // Returns the first customer row, or null when the table is empty.
            return Repository.t_sys_customer.FirstOrDefault();
        }

        /// <summary>
        /// 获取昨日与今日分时段销售图表数据
        /// </summary>
        /// <returns></returns>
        public ChartTimeSaleDTO GetTimeSaleForChart(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            var dto = new ChartTimeSaleDTO();
            // The {0} placeholder appears in both halves of the UNION ALL and is filled in one
            // string.Format call, so yesterday and today get the same branch filter. aHour is the
            // hour plus one, which gives 1 to 24. Column names come from the first SELECT, so the
            // second half's count column also maps to aCount.
            string sqlTimeSale = @"select aDay=-1, aHour = DATEPART(hh,oper_date)+1,aCount = count(distinct flow_no)
                        from   t_rm_saleflow
                        where
                        sell_way in ('A','C')
                        and (oper_date BETWEEN @ytbeginDate and @ytendDate )
                        {0}
                        group by DATEPART(hh,oper_date)
                        union all
                        select aDay=1, aHour = DATEPART(hh,oper_date)+1,count = count(distinct flow_no)
                        from   t_rm_saleflow
                        where
                        sell_way in ('A','C')
                        and (oper_date BETWEEN @tdbeginDate and @tdendDate )
                        {0}
                        group by DATEPART(hh,oper_date)";

            // Each window runs from midnight to 23:59:59 of its local day; the bounds are made by
            // formatting the date and parsing it back.
            var yesBeginDate = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 00:00:00"));
            var yesEndDate = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 23:59:59"));
            var toBeginDate = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
            var toEndDate = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));

            // Type "0" asks GetGrantBranch2 for its type-"0" branch scope.
            var grantBranch = GetGrantBranch2(operId, loginBranchNo, isAreaOper, branchAreaNo, "0");
            if (!grantBranch.IsAllBranch)
            {
                if (grantBranch.GrantBranchList.Count >1)
                {
                    // With several granted branches, the condition string is spliced into the SQL.
                    // With one branch, the number goes in as @grantBranchNo. In both cases the
                    // first four characters of the sale's branch_no are compared.
                    sqlTimeSale = string.Format(sqlTimeSale, " and left(branch_no,4) in (" + grantBranch.GrantBranchConditionStr("","branch_no") + ")");
                }
                else
                {
                    sqlTimeSale = string.Format(sqlTimeSale, " and left(branch_no,4)=@grantBranchNo");
                }
            }
            else
            {
                // "1=1" fills the placeholder so the SQL stays valid when no branch filter
                // applies.
                sqlTimeSale = string.Format(sqlTimeSale, " and 1=1 ");
            }

            var sqlParams = new List<System.Data.SqlClient.SqlParameter>
            {
                new System.Data.SqlClient.SqlParameter("@ytbeginDate", yesBeginDate),
                new System.Data.SqlClient.SqlParameter("@ytendDate", yesEndDate),
                new System.Data.SqlClient.SqlParameter("@tdbeginDate", toBeginDate),
                new System.Data.SqlClient.SqlParameter("@tdendDate", toEndDate)
            };
            // This condition must match the single-branch case above, the only SQL text that
            // references @grantBranchNo. A null branch number is sent as an empty string.
            if (!grantBranch.IsAllBranch && grantBranch.GrantBranchList.Count <= 1)
            {
                sqlParams.Add(new System.Data.SqlClient.SqlParameter("@grantBranchNo", (object)grantBranch.GrantBranchNoList()[0] ?? string.Empty));
            }
            // ReadUncommitted lets the chart read without waiting on locks from open sales
            // transactions. The transaction is disposed without a commit, which does not affect
            // this read-only query.
            using (DbContextTransaction tran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var arr = Repository.Database.SqlQuery<ChartTimeSaleRptDTO>(sqlTimeSale, sqlParams.ToArray());
                    var list = arr.ToList();
                    // Rows are split by aDay: -1 for yesterday, 1 for today.
                    var iYesterday = list.Where(t => t.aDay == -1).ToList();
                    var iToday = list.Where(t => t.aDay == 1).ToList();
                    if (iYesterday.Count > 0)
                        for (int i = 1; i < dto.YesterdaySale.Length; i++)
                        {
                            var temp = iYesterday.FirstOrDefault(t => t.aHour == i);
                            if (temp != null)
                            {
                                dto.YesterdaySale[i] = temp.aCount;
                            }
                        }
                    if (iToday.Count > 0)
                        for (int i = 1; i < dto.TodaySale.Length; i++)
                        {
                            var temp = iToday.FirstOrDefault(t => t.aHour == i);
                            if (temp != null)
                            {
                                dto.TodaySale[i] = temp.aCount;
                            }
                        }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return dto;
        }

        /// <summary>
        /// 获取指定系统参数值
        /// </summary>
        /// <param name="varId">变量ID</param>
        /// <returns></returns>
        public string GetSystemValByVarId(string varId, string defaultVal = null)
        {
            // A stored non-empty value wins, then a non-empty defaultVal, then an empty string.
            // Example: a missing connect_sissweb with default "1" returns "1"; a missing
            // is_show_navlink with no default returns "".
            var sett = GetSystemSettingByVarId(varId);
            if (sett != null && !string.IsNullOrEmpty(sett.sys_var_value))
                return sett.sys_var_value;

            if (string.IsNullOrEmpty(defaultVal)) 
                return string.Empty;
            return defaultVal;
        }




        /// <summary>
        /// 用户退出日志日志
        /// </summary>
        /// <param name="OperId"></param>
        /// <param name="LoginBranchNo"></param>
        /// <param name="msgLogin"></param>
        /// <param name="flag"></param>
        /// <param name="err"></param>
        public void InsertLog(string OperId, string LoginBranchNo, string msgLogin, bool flag, ref string err)
        {

            ISysSettingService _sysSrv = new SysSettingService();
            // Logging happens only when the open_sysfile_log switch is on. Otherwise the method
            // returns and err is left as it was.
            bool show_log = _sysSrv.ShowSysVarId("open_sysfile_log");

            if (!show_log)
                return;

            //插入操作日志
            var opter = string.Format("用户{0}，登录机构{1}在后台进行系统退出", OperId, LoginBranchNo);
            var strOpter = string.Format("退出:{0},{1}", flag?"成功":"失败", msgLogin);
            var table_name = "t_sys_operator";
            var strBuilder = new System.Text.StringBuilder();//记录操作日志
            // Column names and parameter names are listed in the same order. The values travel as
            // SQL parameters, not as part of the command text.
            strBuilder.AppendFormat(
                @"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");

            strBuilder.AppendFormat(") values (");
            strBuilder.Append("@oper_date,@oper_id,@computer_name,@trans_no,@branch_no,@description,@memo,@modify_type,@modify_values,@table_name");

            strBuilder.AppendFormat(") ");
            // A null operator or branch id is stored as an empty string. modify_values is cut to a
            // width of 30 by GetSubString.
            var logParams = new object[]
            {
                new System.Data.SqlClient.SqlParameter("@oper_date", DateTime.Now),
                new System.Data.SqlClient.SqlParameter("@oper_id", (object)OperId ?? string.Empty),
                new System.Data.SqlClient.SqlParameter("@computer_name", Environment.MachineName.ToUpper()),
                new System.Data.SqlClient.SqlParameter("@trans_no", "系统后台-退出"),
                new System.Data.SqlClient.SqlParameter("@branch_no", (object)LoginBranchNo ?? string.Empty),
                new System.Data.SqlClient.SqlParameter("@description", opter),
                new System.Data.SqlClient.SqlParameter("@memo", "后台数据库日志"),
                new System.Data.SqlClient.SqlParameter("@modify_type", "U"),
                new System.Data.SqlClient.SqlParameter("@modify_values", GetSubString(strOpter, 30)),
                new System.Data.SqlClient.SqlParameter("@table_name", table_name)
            };
            // Failures are not rethrown: err receives the full exception text and the insert is
            // rolled back.
            using (var tran = _rep.Database.BeginTransaction())
            {
                try
                {
                    _rep.Database.ExecuteSqlCommand(strBuilder.ToString(), logParams);
                    tran.Commit();
                }
                catch (Exception e)
                {
                    err = e.ToString();
                    tran.Rollback();
                }
            }
        }

        /// <summary>
        /// 取指定长度的字符串
        /// </summary>
        /// <param name="str">要取的字符串</param>
        /// <param name="length">指定长度</param>
        /// <returns>返回处理后的字符串</returns>
        private string GetSubString(string str, int length)
        {
            // CJK ideographs from U+4E00 to U+9FA5 count as width 2; every other character,
            // full-width punctuation included, counts 1. j counts the characters that fit. At the
            // first character that pushes the width past length, the method returns those j
            // characters plus "..". Example with length 30: "退出:成功," has width 10 over 6
            // characters, so 20 more ASCII characters fit, and the 21st returns 26 characters plus
            // "..".
            string result = str;
            int t = 0, j = 0;
            for (int i = 0; i < result.Length; i++)
            {
                // str must be non-null. A CJK character that would take the width from 29 to 31 is
                // dropped, leaving width 29 before the dots.
                if (System.Text.RegularExpressions.Regex.IsMatch(result.Substring(i, 1), @"[\u4e00-\u9fa5]+"))
                    t += 2;
                else
                    t++;
                if (t <= length)
                {
                    j++;
                }
                if (t > length)
                    return result.Substring(0, j) + "..";
            }
            // A string within the width limit comes back unchanged, with no dots.
            return result;
        }
    }
}
