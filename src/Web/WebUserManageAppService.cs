/*
 * Manages web user accounts through the generic BaseInfoAppService, overriding its hooks so
 * passwords are handled differently on each path. On insert and modify, web_pwd is AES-encrypted
 * with a fixed key, IV and UTF-8 encoding before the base hook runs. Paged list results come back
 * with web_pwd cleared, while a single-record query decrypts it back to readable text.
 * CreateEntity maps the detail DTO onto the t_sys_webuser entity, and the default sort is by
 * web_id. The file also declares the list DTO, which has computed text labels, the detail DTO and
 * a separate operator/web permission DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Web
{
    public partial class WebUserManageAppService : BaseInfoAppService<WebUserManageDTO, WebUserManageDetailDTO, t_sys_webuser>
    {
        private ISysSettingService _sysSetSrv;

        private IOperGrantService _operGrant;

        /// <summary>
        /// Replaces web_pwd with its AES ciphertext before the base hook runs, so the base insert
        /// logic receives the encrypted value.
        /// </summary>
        protected override void BeforeInsert(t_sys_webuser entity, string operId, string operName, string branchNo, string branchName)
        {
            // Md5只做单向加密，无法解密，故采用AES加密方式
            entity.web_pwd = SignatureTool.AESEncrypt(entity.web_pwd, "UTF-8", "<AES_KEY>", "<AES_IV>");
            // The base call comes after the encryption so that any persistence or auditing in the
            // base sees the stored form of the password.
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
        }

        /// <summary>
        /// Encrypts whatever web_pwd holds when this hook runs, using the same key, IV and encoding
        /// as BeforeInsert and QueryEntity; the three must stay identical or stored passwords no
        /// longer decrypt.
        /// </summary>
        protected override void BeforeModify(t_sys_webuser entity, string operId, string operName, string branchNo, string branchName)
        {
            // Md5只做单向加密，无法解密，故采用AES加密方式
            entity.web_pwd = SignatureTool.AESEncrypt(entity.web_pwd, "UTF-8", "<AES_KEY>", "<AES_IV>");
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
        }

        /// <summary>
        /// Copies the detail DTO field by field into a new entity. web_pwd is copied exactly as
        /// received, and encryption is applied later in BeforeInsert or BeforeModify. The detail
        /// DTO's sup_name and sale_way are not mapped onto the entity.
        /// </summary>
        protected override t_sys_webuser CreateEntity(WebUserManageDetailDTO dto, string operId)
        {
            t_sys_webuser entity = new t_sys_webuser()
            {
                web_id = dto.web_id,
                web_name = dto.web_name,
                web_pwd = dto.web_pwd,
                supcust_flag= dto.supcust_flag,
                report_flag = dto.report_flag,
                wholesale_flag = dto.wholesale_flag,
                sheet_flag = dto.sheet_flag,
                branch_flag = dto.branch_flag,
                login_supcust = dto.login_supcust,
                login_report = dto.login_report,
                login_wholesale = dto.login_wholesale,
                login_branch = dto.login_branch,
                index_flag = dto.index_flag,
                user_ip=dto.user_ip,
                login_itme=dto.login_itme,
                login_sheet = dto.login_sheet,
                sheet_branch = dto.sheet_branch,
                web_status = dto.web_status,
                valid_date = dto.valid_date,
            };
            return entity;
        }


        /// <summary>
        /// Leaves filtering, paging, sorting and the total count to the base implementation, then
        /// post-processes the returned page. The out total is whatever the base reports and does
        /// not change here.
        /// </summary>
        public override System.Collections.Generic.List<WebUserManageDTO> LoadData(System.Collections.Generic.List<System.Linq.Expressions.Expression<Func<WebUserManageDTO, bool>>> whereExpressions, int? pageIndex, int? pageSize, System.Linq.Expressions.Expression<Func<WebUserManageDTO, object>> orderBy, bool? asc, out int total)
        {
            //表格显示时不返回密码，
            var list = base.LoadData(whereExpressions, pageIndex, pageSize, orderBy, asc, out total);
            foreach (var dto in list)
            {
                // Cleared to null rather than decrypted, so grid rows carry neither the ciphertext
                // nor the readable password.
                dto.web_pwd = null;
            }
            return list;
        }

        /// <summary>
        /// Fetches one detail DTO through the base query, then reverses the AES encryption applied
        /// on save, so the detail view gets the readable password for editing.
        /// </summary>
        public override WebUserManageDetailDTO QueryEntity(System.Collections.Generic.List<System.Linq.Expressions.Expression<Func<t_sys_webuser, bool>>> lstWhere)
        {
            //详情显示时解密，
            var dto = base.QueryEntity(lstWhere);
            // Decryption must use exactly the key, IV and encoding used in BeforeInsert and
            // BeforeModify to reproduce the original text.
            dto.web_pwd = SignatureTool.AESDecrypt(dto.web_pwd, "UTF-8", "<AES_KEY>", "<AES_IV>");
            return dto;
        }

        /// <summary>
        /// Supplies web_id as the sort key that the base class uses by default.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<WebUserManageDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<WebUserManageDTO, object>> orderBy = t => t.web_id;
            return orderBy;
        }

    }

    /// <summary>
    /// Links a branch and an ERP operator code to a web permission flag, a report flow number and a
    /// server IP.
    /// </summary>
    public class SysOperWebDTO : BaseEntityDTO
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public decimal flow_id { get; set; }

        /// <summary>
        /// 店号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 操作员代码(ERP)
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 权限标志
        /// </summary>
        public string web_repflag { get; set; }

        /// <summary>
        /// 对应辅助工具的流水号
        /// </summary>
        public decimal report_flowid { get; set; }

        /// <summary>
        /// 服务器ip
        /// </summary>
        public string web_serverip { get; set; }
    }

    /// <summary>
    /// Row shape for the user list returned by LoadData. Besides the stored codes, it exposes
    /// computed *_Text labels for display, and its web_pwd comes back null from LoadData.
    /// </summary>
    public class WebUserManageDTO : BaseEntityDTO
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string web_id { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string web_name { get; set; }
        /// <summary>
        /// 用户密码
        /// </summary>
        public string web_pwd { get; set; }
        /// <summary>
        /// 供应商授权标志
        /// </summary>
        public string supcust_flag { get; set; }
        /// <summary>
        /// 授权标志报表系统
        /// </summary>
        public string report_flag { get; set; }
        /// <summary>
        /// 授权标志批发系统
        /// </summary>
        public string wholesale_flag { get; set; }
        /// <summary>
        /// 授权标志审批平台
        /// </summary>
        public string sheet_flag { get; set; }
        /// <summary>
        /// 授权标志加盟店
        /// </summary>
        public string branch_flag { get; set; }
        /// <summary>
        /// 登陆供应商标志
        /// </summary>
        public string login_supcust { get; set; }
        /// <summary>
        /// 登陆报表系统标志
        /// </summary>
        public string login_report { get; set; }
        /// <summary>
        /// 登陆批发系统标志
        /// </summary>
        public string login_wholesale { get; set; }
        /// <summary>
        /// 登陆加盟店标志
        /// </summary>
        public string login_branch { get; set; }
        /// <summary>
        /// 登陆后跳转标志
        /// </summary>
        public string index_flag { get; set; }
        /// <summary>
        /// 报表系统登陆后跳转销售报表
        /// </summary>
        public string index_flag_Text
        {
            // Maps the landing-page code to a display name; for example "3" gives 供应商系统首页. Null or
            // any code outside "1" to "4" yields an empty string.
            get
            {
                string str = "";
                switch (index_flag)
                {
                    case "1": str = "综合报表系统首页"; break;
                    case "2": str = "批发业务系统首页"; break;
                    case "3": str = "供应商系统首页"; break;
                    case "4": str = "加盟店业务系统首页"; break;
                    default: break;
                }
                return str;
            }
            set
            {
                //没有任何作用，只是为了序列化的时候也会对这个属性进行赋值
            }
        }
        /// <summary>
        /// 投放服务器地址用于供应商访问报表系统
        /// </summary>
        public string user_ip { get; set; }
        /// <summary>
        /// 登录时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? login_itme { get; set; }
        /// <summary>
        /// 审批平台登陆后跳转审批平台　OFF,未统计，ON已统计（计算出结果）
        /// </summary>
        public string login_sheet { get; set; }
        /// <summary>
        /// 授权门店
        /// </summary>
        public string sheet_branch { get; set; }
        /// <summary>
        /// 用户状态
        /// </summary>
        public string web_status { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        /// <summary>
        /// 账号有效日期
        /// </summary>
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 当前登录供应商的经营方式
        /// </summary>
        public string sale_way { get; set; }
        public string sale_way_Text
        {
            get
            {
                string str = "";
                // Reading this label also rewrites sale_way in place: null or blank becomes "",
                // and " F " becomes "F", which then maps to 扣率代销.
                sale_way = (string.IsNullOrWhiteSpace(sale_way) ? "" : sale_way.Trim());
                switch (sale_way)
                {
                    case "A": str = "购销"; break;
                    case "C": str = "联营"; break;
                    case "F": str = "扣率代销"; break;
                    // Codes other than A, C and F yield an empty label.
                    default: break;
                }
                return str;
            }
            set
            {
                //没有任何作用，只是为了序列化的时候也会对这个属性进行赋值
            }
        }
    }

    /// <summary>
    /// Detail and edit shape for a single user. It has the same stored fields as the list DTO,
    /// without the computed labels. CreateEntity reads it, and QueryEntity returns it with web_pwd
    /// already decrypted.
    /// </summary>
    public class WebUserManageDetailDTO : BaseEntityDTO
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string web_id { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string web_name { get; set; }
        /// <summary>
        /// 用户密码
        /// </summary>
        public string web_pwd { get; set; }
        /// <summary>
        /// 供应商授权标志
        /// </summary>
        public string supcust_flag { get; set; }
        /// <summary>
        /// 授权标志报表系统
        /// </summary>
        public string report_flag { get; set; }
        /// <summary>
        /// 授权标志批发系统
        /// </summary>
        public string wholesale_flag { get; set; }
        /// <summary>
        /// 授权标志审批平台
        /// </summary>
        public string sheet_flag { get; set; }
        /// <summary>
        /// 授权标志加盟店
        /// </summary>
        public string branch_flag { get; set; }
        /// <summary>
        /// 登陆供应商标志
        /// </summary>
        public string login_supcust { get; set; }
        /// <summary>
        /// 登陆报表系统标志
        /// </summary>
        public string login_report { get; set; }
        /// <summary>
        /// 登陆批发系统标志
        /// </summary>
        public string login_wholesale { get; set; }
        /// <summary>
        /// 登陆加盟店标志
        /// </summary>
        public string login_branch { get; set; }
        /// <summary>
        /// 登陆后跳转标志
        /// </summary>
        public string index_flag { get; set; }
        /// <summary>
        /// 投放服务器地址用于供应商访问报表系统
        /// </summary>
        public string user_ip { get; set; }
        /// <summary>
        /// 登录时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? login_itme { get; set; }
        /// <summary>
        /// 审批平台登陆后跳转审批平台　OFF,未统计，ON已统计（计算出结果）
        /// </summary>
        public string login_sheet { get; set; }
        /// <summary>
        /// 授权门店
        /// </summary>
        public string sheet_branch { get; set; }
        /// <summary>
        /// 用户状态
        /// </summary>
        public string web_status { get; set; }
        /// <summary>
        /// 账号有效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 当前登录供应商的经营方式
        /// </summary>
        public string sale_way { get; set; }
    }
}
