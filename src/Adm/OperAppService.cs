/*
 * Serves the admin shell for one operator: menu rights and usage counts, desktop shortcuts, login
 * settings, notice and approval tips, home-page statistics, branch-scope rules, a QR code image,
 * an hourly sales chart, logout logging and the operator's supplier link. Domain services built in
 * the constructor handle rights, tips, statistics and logout, while _rep backs the direct entity
 * queries and writes. GetGrantBranch2 decides which branches an operator may see, and
 * GetTimeSaleForChart turns that list into a parameterized SQL filter. Settings are read through
 * GetSystemValByVarId, which GetQrCode also uses to find and then replace the sys_mobile2_name
 * image.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Web;
using System.IO;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Drawing.Imaging;

namespace EVMETOR.ESHOP5.Application.Adm
{
    /*
     * 操作员相关
     */
    public class OperAppService : BaseAppService
    {
        #region 变量

        private IOperGrantService _operGrant;
        private ISysSettingService _sysSet;
        private ITipMessageService _tipMsg;
        private IHomeSheetService _homeSheet;
        private ILogOutService _logOut;
        private IOperService _operSrv;
        /// <summary>
        /// _rep lives as long as the service and backs the menu, usage, branch, setting, log and
        /// supplier queries. The desktop methods open their own repository instead.
        /// </summary>
        private EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository _rep = new EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository();
        #endregion

        public OperAppService()
        {
            _operGrant = new OperGrantService();
            _sysSet = new SysSettingService();
            _tipMsg = new TipMessageService();
            // _homeSheet is also a TipMessageService, so tips and home-page statistics come from
            // one class.
            _homeSheet = new TipMessageService();
            // The logout contract is fulfilled by LoginService.
            _logOut = new LoginService();
            _operSrv = new OperService();
        }

        /// <summary>
        /// 获取菜单列表
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="tradeType"></param>
        /// <returns></returns>
        public List<OperationRights> GetMenuById(string operId, string tradeType)
        {
            // Returns the operator's granted menus for the trade type as the rights service builds
            // them.
            return _operGrant.GetOperationRights(operId, tradeType);
        }

        /// <summary>
        /// 操作员常用菜单
        /// </summary>
        /// <param name="operId"></param>
        /// <returns></returns>
        public List<t_sys_menu_usual> GetMenuUsual(string operId)
        {
            // Sorted by use_num descending, so the most used menus come first. An operator with no
            // rows gets an empty list.
            var query = _rep.t_sys_menu_usual.Where(m => m.oper_id == operId)
                .OrderByDescending(m => m.use_num);

            return query.ToList();
        }

        /// <summary>
        /// 菜单模块常用次数增加
        /// </summary>
        /// <param name="menu_id">菜单id</param>
        /// <param name="oper_id">操作员</param>
        public void UsualAdd(string menu_id, string oper_id)
        {
            // The existing rows for this operator and menu are read before the transaction opens.
            var list = _rep.t_sys_menu_usual.Where(m => m.oper_id == oper_id && m.menu_id == menu_id).ToList();
            int useNum = 0;
            using (var transaction = _rep.Database.BeginTransaction())
            {
                try
                {
                    // The existing row is removed and a new one added instead of being updated in
                    // place, which replaces it with use_num one higher. If duplicates exist, only
                    // the first is replaced. Example: use_num 4 becomes 5; a menu used for the
                    // first time is stored with 1.
                    if (list.Count > 0)
                    {
                        useNum = list[0].use_num;
                        _rep.t_sys_menu_usual.Remove(list[0]);
                    }
                    var item = new t_sys_menu_usual()
                    {
                        oper_id = oper_id,
                        menu_id = menu_id,
                        use_num = useNum + 1
                    };

                    _rep.t_sys_menu_usual.Add(item);
                    // The removal and the insert reach the database together in this one
                    // SaveChanges, inside the transaction.
                    _rep.SaveChanges();
                    transaction.Commit();
                }
                catch (Exception)
                {
                    // The exception is swallowed after the rollback, so a failed count update is
                    // invisible to the caller and the old count stays.
                    transaction.Rollback();
                }
            }
        }
        /// <summary>
        /// 获取个性化菜单列表
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="tradeType"></param>
        /// <returns></returns>
        public List<OperationRights> GetCustomizeMenuById(string operId, string tradeType)
        {
            // The rights service supplies the operator's personalised menu set for the trade type.
            return _operGrant.GetCustomizeRights(operId, tradeType);
        }

        /// <summary>
        /// 根据菜单ID返回菜单
        /// </summary>
        /// <param name="menuIds">菜单ID</param>
        /// <returns></returns>
        public List<OperationRights> GetMenuByMenuIds(List<string> menuIds, string operId, string tradeType)
        {
            // Limits the operator's granted menus to the given ids.
            return _operGrant.GetOperationRights(menuIds, operId, tradeType);
        }

        /// <summary>
        /// 查询菜单
        /// </summary>
        /// <param name="menuIds"></param>
        /// <returns></returns>
        public List<MenuDTO> GetMenus(List<string> menuIds)
        {
            // Contains on the id list becomes an SQL IN clause, so an empty list returns no menus.
            // Only five columns are projected into MenuDTO.
            var query = _rep.t_sys_menu.Where(m => menuIds.Contains(m.menu_id))
                .Select(m => new MenuDTO
                 {
                     menu_id = m.menu_id,
                     menu_name = m.menu_name,
                     menu_code = m.menu_code,
                     menu_type = m.menu_type,
                     m_order = m.m_order
                 });

            return query.ToList();
        }

        /// <summary>
        /// 根据菜单顺序字段查询菜单
        /// </summary>
        /// <returns>菜单List</returns>
        public List<MenuDTO> GetMenusByOrder()
        {
            // Only menus of type MODU are loaded. Sorting by m_order happens in memory after the
            // query has run.
            var query = (from m in _rep.t_sys_menu
                         where m.menu_type == "MODU"
                         select new MenuDTO
                         {
                             menu_id = m.menu_id,
                             menu_name = m.menu_name,
                             menu_code = m.menu_code,
                             menu_type = m.menu_type,
                             m_order = m.m_order
                         }).ToList();

            return query.OrderBy(c => c.m_order).ToList();
        }

        /// <summary>
        /// 登录前，获取登录其他信息
        /// </summary>
        /// <returns></returns>
        public LoginInfoDOT GetLoginInfo()
        {
            // A flag is true only for a stored "1". connect_sissweb counts as "1" when unset,
            // while is_show_navlink counts as off when unset.
            var model = new LoginInfoDOT
            {
                custLogoImgPath = this.GetSystemValByVarId("SysMainPageLogo"),
                openEvmetorWeb = this.GetSystemValByVarId("connect_sissweb", "1") == "1",
                isShowNav = this.GetSystemValByVarId("is_show_navlink") == "1",
                softwareVersion = GetSystemValByVarId("DataBase_Version")
            };

            return model;
        }
        /// <summary>
        /// 获取前台二维码图片系统参数
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="tradeType"></param>
        /// <param name="branch"></param>
        /// <param name="isArea"></param>
        /// <param name="branchArea"></param>
        /// <returns></returns>
        public string GetQcodeUrl(string operId, string tradeType, string branch, bool isArea, string branchArea)
        {
           // The QR path depends only on operId and stored settings; the other arguments do not
           // affect it.
           String qCode= SetQcodeCreate(operId);
           return qCode;
        }

        public string SetQcodeCreate(string operId)
        {
            string path = "../../PhoneWeb/image/";
            string str_sys_mobile2_name = this.GetSystemValByVarId("sys_mobile2_name");
            // An empty setting falls back to the file name PhoneWeb2.png.
            string str_sys_mobile2_name1 = str_sys_mobile2_name == "" ? "PhoneWeb2.png" : str_sys_mobile2_name;//手机版前台资源默认名称

            string imgPath = "";
            // MapPath needs the current web request to resolve the relative image folder.
            FileInfo fi = new FileInfo(HttpContext.Current.Server.MapPath(path + str_sys_mobile2_name1));
            if (fi.Exists == true)
            {
                imgPath = "../PhoneWeb/image/" + str_sys_mobile2_name1;
            }
            else
            {
                // A new image is generated and recorded only when the recorded file is missing. An
                // empty name from GetQrCode leaves just the folder prefix.
                imgPath = "../PhoneWeb/image/" + this.GetQrCode(operId);

            }
            return imgPath;
        }
        /// <summary>
        /// 生成前台二维码编码
        /// </summary>
        /// <param name="operId">操作员</param>
        /// <returns>图片名称</returns>
        public string GetQrCode(string operId)
        {

            // A stored sys_mobile2_rul is what gets encoded; the request URI is used only when it
            // is empty.
            String webUrl = this.GetSystemValByVarId("sys_mobile2_rul");
            if (string.IsNullOrEmpty(webUrl))
            {
                #region 检查二维码系统路由是否为空 如为空启用默认的本地路由
                String AbsoluteUri = HttpContext.Current.Request.Url.AbsoluteUri;
                // The text before the first "api" is trimmed and lowercased, and
                // "phoneweb2/Index.html" is appended to it.
                int isH = AbsoluteUri.IndexOf("api");
                if (isH > 0)
                {
                    String str = AbsoluteUri.Substring(0, isH).Trim().ToLower();
                    webUrl = str.Substring(0, isH).Trim().ToLower() + "phoneweb2/Index.html";
                }
                else
                {
                    // With "api" absent or at index 0 there is nothing to encode, so no file is
                    // deleted, written or recorded.
                    return "";
                }
                #endregion
            }

            string str_sys_mobile2_name = this.GetSystemValByVarId("sys_mobile2_name");
            string str_sys_mobile2_name1 = str_sys_mobile2_name == "" ? "PhoneWeb2.png" : str_sys_mobile2_name;//手机版前台资源默认名称

            string path = "../../PhoneWeb/image/";
            FileInfo fi = new FileInfo(HttpContext.Current.Server.MapPath(path + str_sys_mobile2_name1));
            if (fi.Exists == true)
            {
                // The previously recorded image is removed before the replacement is written.
                File.Delete(HttpContext.Current.Server.MapPath(path + str_sys_mobile2_name1));//删除原来二维码
            }
            // The name is operId, then a millisecond timestamp, then PhoneWeb2.png, which keeps
            // successive images apart.
            string imagePath = operId + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "PhoneWeb2.png";

            var filepath = HttpContext.Current.Server.MapPath(path + imagePath);
            try
            {
                #region 创建二维码
                // The encoder uses low error correction. The renderer draws 5-pixel modules with a
                // two-module quiet zone, black on white.
                QrEncoder qrEncoder = new QrEncoder(ErrorCorrectionLevel.L);
                QrCode qrCode = new QrCode();
                qrEncoder.TryEncode(webUrl, out qrCode);
                GraphicsRenderer render = new GraphicsRenderer(new FixedModuleSize(5, QuietZoneModules.Two),
                    System.Drawing.Brushes.Black, System.Drawing.Brushes.White);
                // FileMode.Create overwrites a file of the same name.
                using (FileStream stream = new FileStream(filepath, FileMode.Create))
                {
                    render.WriteToStream(qrCode.Matrix, ImageFormat.Png, stream);
                }
                #endregion
            }
            catch (Exception ex)
            {
                imagePath = "";//清空图片名称后抛出异常
                // The rethrow skips the setting update below, so sys_mobile2_name is only changed
                // after the image has been written.
                throw ex;
            }

            // The new name is stored under sys_mobile2_name with is_changed "否" and sys_ver_flag
            // "1", so SetQcodeCreate finds the file next time.
            t_sys_system newSystemItem = new t_sys_system();
            newSystemItem.sys_var_id = "sys_mobile2_name";
            newSystemItem.sys_var_value = imagePath;
            newSystemItem.is_changed = "否";
            newSystemItem.sys_ver_flag = "1";

            //设置当前定制化图片信息
            this._sysSet.UpdateOrAddSystemValByVarId(newSystemItem);

            return imagePath;
        }

        /// <summary>
        /// 获取邮箱相关信息
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="tradeType"></param>
        /// <returns></returns>
        public MailMsgData GetMailMsg(string operId, string tradeType, string branch, bool isArea, string branchArea)
        {
            // Mail data comes straight from the tip service with all filters passed through.
            return this._tipMsg.GetMailMsgs(operId, tradeType, branch, isArea, branchArea);
        }

        /// <summary>
        /// 获取公告信息
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="tradeType"></param>
        /// <returns></returns>
        public List<TipModData> GetNoticeTip(string operId, string branch, string tradeType, string dataGrant, string dataItemClsv, string dataItemBrandv, bool isArea, string branchAreav)
        {
            // Notice tips are produced by the tip service from the branch, data-grant and area
            // arguments.
            List<TipModData> list = this._tipMsg.GetNoticeTip(operId, branch, tradeType, dataGrant, dataItemClsv, dataItemBrandv, isArea, branchAreav);
            return list;
        }

        public System.Collections.Generic.List<EVMETOR.ESHOP5.Domain.Admin.Contract.TipModData> GetNoticeTip(string operId)
        {
            List<TipModData> list = this._tipMsg.GetNoticeTip(operId);
            return list;
        }

        public System.Collections.Generic.List<EVMETOR.ESHOP5.Domain.Admin.Contract.TipModData> GetNoticeTipMenuList(string operId)
        {
            // Asks the tip service for menu id "MENULIST" with an empty param.
            List<TipModData> list = this._tipMsg.GetNoticeTip(operId, "MENULIST", "");
            return list;
        }

        public EVMETOR.ESHOP5.Domain.Admin.Contract.TipModData GetNoticeTip(string operId,string menu_id, string param)
        {
            TipModData item = new TipModData();
            List<TipModData> list = this._tipMsg.GetNoticeTip(operId,menu_id,param);
            // menu_id must be non-null because Trim is called on it. Other menus keep every tip
            // the service returned and use the first one.
            if (menu_id.Trim() == "9405")
            {
                list = list.Where(x => x.Param == param).ToList();  //现金回款查询要根据顾客id进行判断
            }

            // With nothing left, a placeholder holding the menu id and IsShow false is returned,
            // so the caller never gets null from this method.
            if (list != null && list.Count > 0)
            {
                item = list[0];
            }
            else
            {
                item.MenuID = menu_id;
                item.IsShow = false;
            }
            return item;
        }
        


        /// <summary>
        /// 获取待审批单据信息
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="tradeType"></param>
        /// <returns></returns>
        public List<TipModData> GetUnApproveSheetTip(string operId, string branch, string tradeType, string dataGrant, string dataItemClsv, string dataItemBrandv, bool isArea, string branchAreav)
        {
            List<TipModData> list = this._tipMsg.GetUnApproveSheetTip(operId, branch, tradeType, dataGrant, dataItemClsv, dataItemBrandv, isArea, branchAreav);
            return list;
        }

        public System.Collections.Generic.List<EVMETOR.ESHOP5.Domain.Admin.Contract.TipModData> GetUnApproveSheetTip(string operId)
        {
            List<TipModData> list = this._tipMsg.GetUnApproveSheetTip(operId);
            return list;
        }

        /// <summary>
        /// 获取首页销售统计信息
        /// </summary>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public SaleStatistic GetHomeSaleSheet(DateTime beginDate, DateTime endDate, string branchNo)
        {
            // No operator check or price masking is applied on this date-range path.
            SaleStatistic sale = this._homeSheet.SaleStatistics(beginDate, endDate, branchNo);
            return sale;
        }

        /// <summary>
        /// 获取首页销售统计信息
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="dateFlag"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public SaleStatistic GetHomeSaleSheet(string operId, string dateFlag, string branchNo)
        {
            // Without an operator id or date flag, an empty statistic is returned before any
            // lookup.
            if (string.IsNullOrEmpty(operId) || string.IsNullOrEmpty(dateFlag))
            {
                return new SaleStatistic();
            }

            //        0不显示，1全部显示，2显示销售利润，3显示销售金额，5显示批发金额
            //配置成不显示整个框架，或显示全部
            //t_sys_operator表，home_data_flag 0不显示，1显示部分（由参与部分定制化调整）
            t_sys_operator oper = _operSrv.GetOperator(operId);
            // home_data_flag "0" hides the home-page figures entirely.
            if (oper.home_data_flag == "0")
            {
                return new SaleStatistic();
            }

            var sale = this._homeSheet.SaleStatistics(operId, dateFlag, branchNo);

            var srv = new OperGrantService();
            // Profit is zeroed unless All or SaleP is granted, and the sales amount unless All or
            // Sale is granted. Example: an operator holding only Sale keeps SaleAmt while
            // SaleSaleProfitAmt becomes 0.
            List<PriceGrantType> prices = srv.GetPriceRights(operId);

            //根据授权进行 显示框架
            if (!prices.Contains(PriceGrantType.All) && !prices.Contains(PriceGrantType.SaleP))
            {
                sale.SaleSaleProfitAmt = Math.Round(0M, 2);
            }
            if (!prices.Contains(PriceGrantType.All) && !prices.Contains(PriceGrantType.Sale))
            {
                sale.SaleAmt = Math.Round(0M, 2);
            }
            
            return sale;
        }

        /// <summary>
        /// 获取预警
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="dateFlag"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public List<LossDTO> GetLossList(string operId, string dateFlag, string branchNo)
        {
            // Empty arguments short-circuit to an empty list.
            if (string.IsNullOrEmpty(operId) || string.IsNullOrEmpty(dateFlag))
            {
                return new List<LossDTO>();
            }

            //        0不显示，1全部显示，2显示销售利润，3显示销售金额，5显示批发金额
            //配置成不显示整个框架，或显示全部
            //t_sys_operator表，home_data_flag 0不显示，1显示部分（由参与部分定制化调整）
            t_sys_operator oper = _operSrv.GetOperator(operId);
            // An operator whose home page is hidden gets no loss rows.
            if (oper.home_data_flag == "0")
            {
                return new List<LossDTO>();
            }

            var sale = this._homeSheet.GetLossList(operId, dateFlag, branchNo);

            return sale;
        }

        /// <summary>
        /// 获取员工销售情况排名
        /// </summary>
        /// <param name="operId">操作员编号</param>
        /// <param name="dateFlag">查询日期标记</param>
        /// <param name="branchNo">门店编号</param>
        /// <returns></returns>
        public List<PosOperateDTO> GetPosOperateList(string operId, string dateFlag, string branchNo)
        {
            // Empty arguments short-circuit to an empty list.
            if (string.IsNullOrEmpty(operId) || string.IsNullOrEmpty(dateFlag))
            {
                return new List<PosOperateDTO>();
            }

            //        0不显示，1全部显示，2显示销售利润，3显示销售金额，5显示批发金额
            //配置成不显示整个框架，或显示全部
            //t_sys_operator表，home_data_flag 0不显示，1显示部分（由参与部分定制化调整）
            t_sys_operator oper = _operSrv.GetOperator(operId);
            // home_data_flag "0" suppresses the ranking as well.
            if (oper.home_data_flag == "0")
            {
                return new List<PosOperateDTO>();
            }

            var sale = this._homeSheet.GetPosOperateList(operId, dateFlag, branchNo);

            return sale;
        }

        /// <summary>
        /// 获取授权范围类机构列表
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="isAreaOper"></param>
        /// <param name="branchAreaNo"></param>
        /// <returns></returns>
        public GrantBranch GetGrantBranch(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            // Branch scope as computed by the rights service.
            GrantBranch grantBranch = _operGrant.GetGrantBranch(operId, loginBranchNo, isAreaOper, branchAreaNo);
            return grantBranch;
        }

        public GrantBranch GetGrantBranch1(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo, string type = "-1")
        {
            // type defaults to "-1" and is handed on unchanged.
            GrantBranch grantBranch = _operGrant.GetGrantBranch1(operId, loginBranchNo, isAreaOper, branchAreaNo, type);
            return grantBranch;
        }

        /// <summary>
        /// Builds the operator's visible branches as one composed query: start from every branch
        /// except trade types "5" and "6", narrow it by the rules below, drop closed branches, then
        /// run it once at the end. Operator "1001" gets IsAllBranch true and every open,
        /// non-excluded branch listed. When branch data grants are switched on for the operator,
        /// only granted branches remain. Otherwise the login branch, the area and type decide.
        /// </summary>
        public GrantBranch GetGrantBranch2(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo, string type = "-1")
        {
            GrantBranch grantBranch = new EVMETOR.ESHOP5.Domain.Admin.Contract.GrantBranch();

            // Branches with trade_type "5" or "6" never appear in the result on any path.
            string[] tradeTypeArr = new string[] { "5", "6" };
            var operGrants = _rep.t_bd_branch_info.Where(t => !tradeTypeArr.Contains(t.trade_type));//过滤批发分部

            //若超级权限 master_flag=1
            bool masterFlag = this._grantSrv.SuperGrant_flag(operId);

            // 已进行过单独授权的，不考虑是否进行分部过滤，能够查询的机构仅为授权的机构
            if (operId == "1001")
            {
                //管理员除外
                grantBranch.IsAllBranch = true;
            }
            else
            {
                #region 是否授权数据授权
                //判断是否使用了数据授权一二期开关，都存在登录机构和授权机构，但要检查二期授权项的机构是否存在
                if (this._sysSetSrv.GetSystemValByVarId("branch_data_grant") == "1" && this._grantSrv.BranchDataGrantFlag(operId))
                {
                    // The operator's rows in t_sys_oper_branch_data_grant act as a subquery.
                    // IsAllBranch is not assigned on this path.
                    var branchGrant = _rep.t_sys_oper_branch_data_grant.Where(g => g.oper_id == operId).Select(g => g.branch_no);
                    operGrants = operGrants.Where(e => branchGrant.Contains(e.branch_no));
                }
                else
                {
                    //登录分享的机构
                    grantBranch.IsAllBranch = false;
                    // The area rules apply only to an area operator who supplied an area number.
                    if (isAreaOper && !string.IsNullOrEmpty(branchAreaNo))
                    {
                        //区域登录，sysflag=0
                        if (loginBranchNo == "0000")
                        {
                            // For an area login at "0000", branches whose branch_clsno starts with
                            // the trimmed area number are kept. Masters stop here.
                            if (masterFlag)
                            {
                                operGrants = operGrants.Where(t => t.branch_clsno.StartsWith(branchAreaNo.Trim()));
                            }
                            else
                            {
                                operGrants = operGrants.Where(t => t.branch_clsno.StartsWith(branchAreaNo.Trim()));
                                #region 查看运营管理-ERP口令查看，连锁门店设置，查询出来的门店中连锁门店谁都看不到
                                // For non-masters, type "0" keeps branches headed by "0000" that
                                // are not trade_type "1". Type "1" drops branches whose header is
                                // a trade_type "1" branch. Any other value adds no filter.
                                if (type != "-1" && type != null)
                                {
                                    // The trade_type "1" branch numbers are loaded into memory and
                                    // sent back as an IN list when the main query runs.
                                    var chainStoreBranch = _rep.t_bd_branch_info.Where(e => e.trade_type == "1")
                                                         .Select(e => e.branch_no).ToList();
                                    switch (type)
                                    {
                                        case "0":
                                            //ERP口令查询隔离开，不显示到查询框
                                            operGrants = operGrants.Where(t => t.branch_header == "0000" && t.trade_type != "1");
                                            break;
                                        case "1":
                                            operGrants = operGrants.Where(t => !chainStoreBranch.Contains(t.branch_header));
                                            break;
                                    }
                                }
                                #endregion
                            }
                        }
                        //区域管理构且操作员属于此区域才允许进项 则权限切换至区域
                        else
                        {
                            // An area operator logged in at a specific branch sees only that
                            // branch.
                            operGrants = operGrants.Where(t => t.branch_no == loginBranchNo);
                        }
                    }
                    else
                    {
                        //增加判断登录机构是否是点加盟机构
                        if (loginBranchNo != "0000")
                        {
                            //根据门店标志 只列出自己
                            //操作员挂的门店是驳点加盟店
                            var branch = _rep.t_bd_branch_info.Where(e => e.branch_no == loginBranchNo).FirstOrDefault();
                            // A login branch of trade_type "1" sees itself plus every branch whose
                            // branch_header names it. A missing or other branch sees only itself.
                            // Example: login B with trade_type "1" and child C headed by B gives
                            // {B, C}.
                            if (branch != null && branch.trade_type == "1")
                            {
                                operGrants = operGrants.Where(t => (t.branch_header != "0000" && t.branch_header == loginBranchNo) || t.branch_no == loginBranchNo);
                            }
                            else
                            {
                                operGrants = operGrants.Where(t => t.branch_no == loginBranchNo);
                            }
                        }
                        else
                        {
                            //启用 “区分连锁门店” 和 “隔离外卖门店” 开关，连锁门店那些门店数据都查看不到，
                            //帮登录机构是总部，需要区分门店，区分 运货前台，ERP口令用户，AD柜组用户
                            if (type != "-1" && type != null)
                            {
                                var chainStoreBranch = _rep.t_bd_branch_info.Where(e => e.trade_type == "1")
                                                     .Select(e => e.branch_no).ToList();
                                // For a head-office login without an area, only type "1" for a
                                // non-master narrows the list, to branches headed by "0000" that
                                // are not trade_type "1". Type "0", as GetTimeSaleForChart passes,
                                // keeps every branch.
                                switch (type)
                                {
                                    case "0":
                                        break;
                                    case "1":
                                        //区分连锁门店
                                        if (!masterFlag)
                                        {
                                            operGrants = operGrants.Where(t => t.branch_header == "0000"
                                                                                   && t.trade_type != "1");
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }

                    
                    }
                }
                #endregion
            }
            //去除已经关闭的门店
            operGrants = operGrants.Where(a => a.IsClose == "0" || a.IsClose == null);
            // Rows with IsClose "0" or null are kept, and the composed query executes here.
            grantBranch.GrantBranchList = operGrants.ToList();
            return grantBranch;
        }



        /// <summary>
        /// 验证机构的上级机构是否为加盟店
        /// </summary>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        public bool IsBelongJiameng(string branch_no)
        {
            // A self-join links each branch to the branch named in its branch_header. The method
            // is true when branch_no's header branch has trade_type "1", and false when no such
            // header row exists.
            var query = _rep.t_bd_branch_info.Join(_rep.t_bd_branch_info,
                          b1 => b1.branch_header,
                          b2 => b2.branch_no,
                          (b1, b2) => new { b1, b2 })
                          .Where(a => a.b1.branch_no == branch_no && a.b2.trade_type == "1").Select(a => a.b1);

            // Count runs in SQL, so no rows are loaded.
            return query.Count() > 0;

        }

        /// <summary>
        /// 记录最后操作时间
        /// </summary>
        public void RecordLastOperTime(string operId)
        {
            this._logOut.RecordLastTime(operId);
        }

        /// <summary>
        /// 锁定退出记录操作日志
        /// </summary>
        /// <param name="operGuid"></param>
        /// <param name="serverIP"></param>
        /// <param name="branchNo"></param>
        /// <param name="operId"></param>
        /// <param name="tradeVersion"></param>
        public void LockLogOut(string operGuid, string serverIP, string branchNo, string operId, string tradeVersion, ref string msg)
        {
            // msg is passed by ref so the logout service can hand its message back to the caller.
            this._logOut.LockLogOut(operGuid, serverIP, branchNo, operId, tradeVersion, ref msg);
        }

        /// <summary>
        /// 加载桌面列表
        /// </summary>
        public List<ShootMenuDTO> GetDeskTopList(string operId, string tradeType)
        {
            // The rights list is already in memory, so this join runs in memory against all of the
            // operator's desktop rows. Only menus that are both granted and pinned come back,
            // named from the rights list; a pinned menu whose right was withdrawn drops out.
            var query = _operGrant.GetOperationRights(operId, tradeType);
            var repEvmetor = new EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository();
            return query.Join(repEvmetor.t_sys_oper_desktop.Where(t=>t.oper_id==operId),
                g => g.menuId,
                d => d.menu_id,
                (g, d) => new ShootMenuDTO
                {
                    menuId = d.menu_id,
                    menuName = g.menuName,
                }).ToList(); 
        }

        /// <summary>
        /// 设置授权项
        /// </summary>
        /// <param name="menuIds"></param>
        public bool SetDeskTopList(string operId, List<string> menuIds)
        {
            var repEvmetor = new EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository();
            // The stored desktop rows are compared with menuIds. Example: stored {A, B} and
            // requested {B, C} deletes A and adds C.
            var curList = repEvmetor.t_sys_oper_desktop.Where(t => t.oper_id == operId).ToList();
            List<string> allDList = curList.Select(t => t.menu_id).ToList();

            #region 1. 删除已经取消显示的
            List<t_sys_oper_desktop> delList = curList.Where(t => !menuIds.Contains(t.menu_id)).ToList();
            #endregion

            #region 2. 添加新选择的
            List<t_sys_oper_desktop> newList = new List<t_sys_oper_desktop>();
            // An id repeated in menuIds and not yet stored is added once per repeat.
            List<string> addList = menuIds.Where(t => !allDList.Contains(t)).ToList();
            foreach (var item in addList)
            {
                newList.Add(new EVMETOR.ESHOP5.Entity.t_sys_oper_desktop
                {
                    menu_id = item,
                    oper_id = operId,
                });
            }
            #endregion

            #region 保存 添加 和 删除
            // When there is nothing to change, no transaction is opened and true is returned.
            if (delList.Count > 0 || newList.Count > 0)
            {
                using (var transaction = repEvmetor.Database.BeginTransaction())                                                      //使用事务
                {
                    try
                    {
                        if (delList.Count > 0)
                        {
                            repEvmetor.t_sys_oper_desktop.RemoveRange(delList);
                        }
                        if (newList.Count > 0)
                        {
                            repEvmetor.t_sys_oper_desktop.AddRange(newList);
                        }
                        // Deletes and inserts are saved together, so either both apply or the
                        // rollback below undoes them.
                        repEvmetor.SaveChanges();
                        transaction.Commit();
                        return true;
                    }
                    catch (Exception)
                    {
                        // The caller learns of the failure only through the false result.
                        transaction.Rollback();  //如果添加过程中发生错误，则回滚事务。
                        return false;
                    }
                }
            }
            #endregion

            return true;
        }

        /// <summary>
        /// 获取注册信息
        /// </summary>
        /// <returns></returns>
        public t_sys_customer GetRegisterCustomer()
        {
            // Returns the first registration row, or null when the table is empty.
            return Repository.t_sys_customer.FirstOrDefault();
        }

        /// <summary>
        /// 获取首页销售统计信息(趋势图)
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="isAreaOper"></param>
        /// <param name="branchAreaNo"></param>
        /// <returns></returns>
        public ChartTimeSaleDTO GetTimeSaleForChart(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            ChartTimeSaleDTO chart = new ChartTimeSaleDTO();
            // The same {0} branch filter is placed in both halves of the UNION ALL. aHour is the
            // hour plus one (1 to 24). The second half's count column takes the name aCount from
            // the first SELECT.
            string sSql = @"select aDay=-1, aHour = DATEPART(hh,oper_date)+1,aCount = count(distinct flow_no)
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

            // Each window runs from local midnight to 23:59:59, made by formatting the date and
            // parsing it back.
            DateTime ybeginDate = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 00:00:00"));		//昨天开始时间
            DateTime yendDate = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 23:59:59"));    		//昨天结束时间
            DateTime tbeginDate = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));             		//当前的日期
            DateTime tendDate = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));
            // Type "0" gives the chart the type-"0" branch scope from GetGrantBranch2.
            GrantBranch grantBranch = this.GetGrantBranch2(operId, loginBranchNo, isAreaOper, branchAreaNo, type: "0");
            List<string> grantBranchNos = new List<string>();
            if (!grantBranch.IsAllBranch)
            {
                // Each granted branch number gets its own parameter. Example: three branches give
                // "in (@branchNo0,@branchNo1,@branchNo2)", and one branch gives "=@branchNo0". The
                // sale's branch_no is compared by its first four characters.
                grantBranchNos = grantBranch.GrantBranchNoList().ToList();
                if (grantBranch.GrantBranchList.Count > 1)
                {
                    sSql = string.Format(sSql, " and left(branch_no,4) in (" + string.Join(",", grantBranchNos.Select((no, idx) => "@branchNo" + idx)) + ")");
                }
                else
                {
                    sSql = string.Format(sSql, " and left(branch_no,4)=@branchNo0");
                }
            }
            else
            {
                // "1=1" keeps the SQL valid when all branches are visible.
                sSql = string.Format(sSql, " and 1=1 ");
            }
            List<System.Data.SqlClient.SqlParameter> listSqlParameter = new List<System.Data.SqlClient.SqlParameter>
                            {   
                                new System.Data.SqlClient.SqlParameter("@ytbeginDate",ybeginDate),
                                new System.Data.SqlClient.SqlParameter("@ytendDate",yendDate),
                                new System.Data.SqlClient.SqlParameter("@tdbeginDate",tbeginDate),
                                new System.Data.SqlClient.SqlParameter("@tdendDate",tendDate)
                            };
            // Adds one parameter per branch number, sending a null as an empty string. The loop
            // does not run when IsAllBranch leaves the list empty.
            for (int idx = 0; idx < grantBranchNos.Count; idx++)
            {
                listSqlParameter.Add(new System.Data.SqlClient.SqlParameter("@branchNo" + idx, grantBranchNos[idx] ?? string.Empty));
            }

            // ReadUncommitted keeps the chart from waiting on locks held by open sales. The
            // transaction is never committed, which does not matter for a read.
            using (var transaction = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var queryBySql = Repository.Database.SqlQuery<ChartTimeSaleRptDTO>(sSql, listSqlParameter.ToArray());
                    var query = queryBySql.ToList();
                    // aDay -1 marks yesterday's rows and 1 marks today's.
                    List<ChartTimeSaleRptDTO> listY = query.Where(t => t.aDay == -1).ToList();
                    List<ChartTimeSaleRptDTO> listT = query.Where(t => t.aDay == 1).ToList();

                    if (listY.Count > 0)
                    {
                        // The array index equals aHour, so index 0 is not filled. Example: an
                        // order at 09:10 has hour 9, aHour 10, and goes to index 10. Hours without
                        // rows keep the array's existing value.
                        for (int i = 1; i < chart.YesterdaySale.Length; i++)
                        {
                            var item = listY.FirstOrDefault(t => t.aHour == i);
                            if (item != null)
                            {
                                chart.YesterdaySale[i] = item.aCount;
                            }
                        }
                    }

                    if (listT.Count > 0)
                    {
                        for (int i = 1; i < chart.TodaySale.Length; i++)
                        {
                            var item = listT.FirstOrDefault(t => t.aHour == i);
                            if (item != null)
                            {
                                chart.TodaySale[i] = item.aCount;
                            }
                        }
                    }
                }
                catch (Exception e1)
                {
                    throw e1;
                }
            }
            return chart;
        }

        /// <summary>
        /// Returns the first setting row with this id, or null when there is none.
        /// </summary>
        private t_sys_system GetSystemSettingByVarId(string varId)
        {
            return this._rep.t_sys_system.FirstOrDefault(e => e.sys_var_id == varId);
        }

        /// <summary>
        /// 获取参数值
        /// </summary>
        /// <param name="varId"></param>
        /// <param name="defaultVal"></param>
        /// <returns></returns>
        public string GetSystemValByVarId(string varId, string defaultVal=null)
        {
            // A non-empty stored value wins; otherwise a non-empty defaultVal; otherwise an empty
            // string, never null.
            t_sys_system sysModel = this.GetSystemSettingByVarId(varId);
            if (sysModel != null && !string.IsNullOrEmpty(sysModel.sys_var_value))
                return sysModel.sys_var_value;
            else  if (string.IsNullOrEmpty(defaultVal))
                return string.Empty;            
            else
                return defaultVal;
        }

        /// <summary>
        /// 插入退出日志记录
        /// </summary>
        /// <param name="OperId"></param>
        /// <param name="LoginBranchNo"></param>
        /// <returns></returns>
        public void InsertLog(string OperId, string LoginBranchNo,string msgLogin,bool flag, ref string err)
        {
            // This local hides the _sysSet field for the rest of the method. Logging stops here
            // unless open_sysfile_log is on, leaving err untouched.
            ISysSettingService _sysSet = new SysSettingService();
            bool ret = _sysSet.ShowSysVarId("open_sysfile_log");
            if (!ret)//检查日志是否启动如果未启动则打断逻辑
            {
                return;
            }

            // inSrcTable is appended to the "系统后台-" prefix to form trans_no.
            string inSrcTable = "退出";
            string inDescription = string.Format("用户{0}，登录机构{1}在后台进行系统退出", OperId, LoginBranchNo);
            string inNote = string.Format("退出:{0},{1}", flag ? "成功" : "失败", msgLogin); 
            string strTableName = "t_sys_operator";
            string computerName = Environment.MachineName.ToUpper();

            StringBuilder strSql = new StringBuilder();
            // The column list and the parameter list must stay in the same order. All values are
            // passed as parameters.
            strSql.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");

            strSql.AppendFormat(@") values (");
            strSql.AppendFormat(@"@oper_date,@oper_id,@computer_name,@trans_no,@branch_no,@description,@memo,@modify_type,@modify_values,@table_name");

            strSql.AppendFormat(@") ");
            // Null ids are stored as empty strings, and the note is cut to a width of 30 by
            // GetSubString.
            System.Data.SqlClient.SqlParameter[] sqlParameters = new System.Data.SqlClient.SqlParameter[]
            {
                new System.Data.SqlClient.SqlParameter("@oper_date", DateTime.Now),
                new System.Data.SqlClient.SqlParameter("@oper_id", OperId ?? string.Empty), //操作员代码
                new System.Data.SqlClient.SqlParameter("@computer_name", computerName), //工作站名
                new System.Data.SqlClient.SqlParameter("@trans_no", "系统后台-" + inSrcTable), //业务流程描述
                new System.Data.SqlClient.SqlParameter("@branch_no", LoginBranchNo ?? string.Empty), //门店编码
                new System.Data.SqlClient.SqlParameter("@description", inDescription), //描述
                new System.Data.SqlClient.SqlParameter("@memo", "后台数据库日志"), //备注
                new System.Data.SqlClient.SqlParameter("@modify_type", "U"), //修改类型
                new System.Data.SqlClient.SqlParameter("@modify_values", GetSubString(inNote, 30)), //修改说明
                new System.Data.SqlClient.SqlParameter("@table_name", strTableName)
            };
            using (var transaction = this._rep.Database.BeginTransaction())//使用事务
            {
                try
                {
                    this._rep.Database.ExecuteSqlCommand(strSql.ToString(), sqlParameters);
                    transaction.Commit();
                }
                catch (Exception exe)
                {
                    // Errors are reported only through err, as the full exception text, and
                    // nothing is inserted.
                    err = exe.ToString();

                    transaction.Rollback();  //如果添加过程中发生错误，则回滚事务。
                }
            }
        }

        /// <summary>
        /// CJK ideographs (U+4E00 to U+9FA5) count as width 2 and every other character as 1. At
        /// the first character that pushes the width past length, the k characters that fit are
        /// returned plus "..". Example with length 10: "成功abcdefg" reaches width 4 after the two
        /// ideographs, fits "abcdef" to reach 10, and returns "成功abcdef..". str must be non-null.
        /// </summary>
        private string GetSubString(string str, int length)
        {
            string temp = str;
            int j = 0, k = 0;
            for (int i = 0; i < temp.Length; i++)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(temp.Substring(i, 1), @"[\u4e00-\u9fa5]+"))
                {
                    j += 2;
                }
                else
                {
                    j++;
                }

                if (j <= length)
                {
                    //记录截止下标
                    k++;
                }


                if (j > length)  //当截取的长度超过定义的长度时 返回截取后的字符串
                {
                    return temp.Substring(0, k) + "..";
                }
            }
            // A string within the limit comes back unchanged.
            return temp;
        }


        /// <summary>
        /// 获取操作员上级供应商
        /// </summary>
        /// <param name="oper_id"></param>
        /// <returns></returns>
        public string GetOper_Supcust(string oper_id,out string sup_name)
        {            
             // Joins the operator's supplier links to supplier info. No order is applied, so with
             // several links the row the database returns first is used.
             var queryRet = (from m in _rep.t_sys_oper_supcust
                                join n in _rep.t_bd_supcust_info
                              on m.supcust_no equals n.supcust_no
                              where m.oper_id == oper_id
                              select new { supcust_no= m.supcust_no, sup_name = n.sup_name });

             var rets = queryRet.FirstOrDefault();
             if (rets != null)
             {
                 sup_name = rets.sup_name;
                 return rets.supcust_no;
             }
             else
             {
                 // Without a link, both the return value and sup_name are empty strings, not null.
                 sup_name =string.Empty;
                 return string.Empty;
             }

        }
    }
}
