/*
 * Turns web-login user records into list and detail views, supplies the key-only entity used for
 * deletes, checks for a duplicate id before insert, and stores operator-web links. Both
 * projections left-join each user to supplier/customer info on login_supcust = supcust_no, so
 * users with no match still appear, with sup_name and sale_way left empty. The list view turns
 * flag codes into display text, while the detail view keeps the stored codes. The constructor
 * creates the setting and grant services and keeps them in fields.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Web
{
    public partial class WebUserManageAppService
    {
        public WebUserManageAppService()
        {
            this._sysSetSrv = new SysSettingService();
            this._operGrant = new OperGrantService();
        }




        /// <summary>
        /// Only web_id is set, so every other field of the returned entity keeps its default value.
        /// </summary>
        protected override t_sys_webuser CreateEntityForDelete(WebUserManageDTO dto)
        {
            t_sys_webuser t = new t_sys_webuser()
            {
                web_id=dto.web_id,
            };
            return t;
        }

        protected override IQueryable<WebUserManageDTO> CreateBaseEntityDTO(IQueryable<t_sys_webuser> entities)
        {
            // GroupJoin followed by SelectMany over DefaultIfEmpty forms a left outer join. A user
            // with no matching supcust_no gets t as null. A user whose login_supcust matches two
            // info rows appears twice.
            var temp = entities.GroupJoin(this.Repository.t_bd_supcust_info, e => e.login_supcust, a => a.supcust_no, (e, tmp) => new { e, tmp }
                        ).SelectMany(x => x.tmp.DefaultIfEmpty(), (x, t) => new WebUserManageDTO
                        {
                            web_id = x.e.web_id,
                            web_name = x.e.web_name,
                            web_pwd = x.e.web_pwd,
                            supcust_flag = x.e.supcust_flag == "1" ? "√" : "",
                            report_flag = x.e.report_flag == "1" ? "√" : "",
                            wholesale_flag = x.e.wholesale_flag == "1" ? "√" : "",
                            sheet_flag = x.e.sheet_flag == "1" ? "√" : "",
                            branch_flag = x.e.branch_flag == "1" ? "√" : "",
                            login_supcust = x.e.login_supcust,
                            login_report = x.e.login_report,
                            login_wholesale = x.e.login_wholesale,
                            login_branch = x.e.login_branch,
                            index_flag = x.e.index_flag,
                            user_ip = x.e.user_ip,
                            login_itme = x.e.login_itme,
                            login_sheet = x.e.login_sheet,
                            sheet_branch = x.e.sheet_branch,
                            web_status = x.e.web_status == "0" ? "正常" : "无效",
                            valid_date = x.e.valid_date,
                            sup_name = t.sup_name,
                            sale_way = t.sale_way,
                        });
            return temp;

        }
        protected override IQueryable<WebUserManageDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_sys_webuser> entities)
        {
            // Unlike the list projection, flags and web_status keep their stored codes here. The
            // join and its duplicate-row behaviour are the same.
            var temp = entities.GroupJoin(this.Repository.t_bd_supcust_info, e => e.login_supcust, a => a.supcust_no, (e, tmp) => new { e, tmp }
                        ).SelectMany(x => x.tmp.DefaultIfEmpty(), (x, t) => new WebUserManageDetailDTO
                        {
                            web_id = x.e.web_id,
                            web_name = x.e.web_name,
                            web_pwd = x.e.web_pwd,
                            supcust_flag = x.e.supcust_flag,
                            report_flag = x.e.report_flag,
                            wholesale_flag = x.e.wholesale_flag,
                            sheet_flag = x.e.sheet_flag,
                            branch_flag = x.e.branch_flag,
                            login_supcust = x.e.login_supcust,
                            login_report = x.e.login_report,
                            login_wholesale = x.e.login_wholesale,
                            login_branch = x.e.login_branch,
                            index_flag = x.e.index_flag,
                            user_ip = x.e.user_ip,
                            login_itme = x.e.login_itme,
                            login_sheet = x.e.login_sheet,
                            sheet_branch = x.e.sheet_branch,
                            web_status = x.e.web_status,
                            valid_date = x.e.valid_date,
                            sup_name = t.sup_name,
                            sale_way = t.sale_way,
                        });
            return temp;
        }


        protected override bool ValidateBeforeInsert(t_sys_webuser entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Only web_id is checked for a clash. If any row already has it, base validation is
            // skipped and the message shows the id, e.g. "[u01]".
            IQueryable<t_sys_webuser> userQuery = this.Repository.t_sys_webuser.Where(t => t.web_id.Equals(entity.web_id));
            if (userQuery.Count() > 0)
            {
                message = string.Format("已存在编码[{0}]！", entity.web_id);
                return false;
            }
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);

        }

        /// <summary>
        /// No extra checks are made before modify or delete; both defer fully to the base rules.
        /// </summary>
        protected override bool ValidateBeforeModify(t_sys_webuser entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            return base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);

        }

        protected override bool ValidateBeforeDelete(t_sys_webuser entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            return base.ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// The link row is added and saved at once, outside the insert validation above.
        /// </summary>
        public bool InsertWebUser(t_sys_oper_web user)
        {
            this.Repository.t_sys_oper_web.Add(user);
            int count = Repository.SaveChanges();
            // SaveChanges returns the number of rows written, so any count of one or more reports
            // success.
            return count > 0;
        }
    }

}
