/*
 * Application service for TV display item slots that reads the items to show and reads and writes
 * settings in the t_sys_system key/value table. QueryItems runs a stored procedure and maps its
 * columns by name onto ItemShowListDTO. SetSystemValue upserts one setting: it inserts when no row
 * matches the id, and otherwise updates the row and evicts two HttpRuntime cache entries keyed on
 * the id. GetSystemValue reads a setting and falls back to "vip_price" for the vip_price_show
 * entry. The entity-creation overrides return null.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 展示电视机栏位的应用服务
    /// </summary>
    public partial class ItemTVShowSetAppService : BaseInfoAppService<ItemShowListDTO, ItemShowDTO, t_bd_tv_show_item>
    {
        protected override t_bd_tv_show_item CreateEntity(ItemShowDTO dto, string operId)
        {
            return null;
        }
        protected override t_bd_tv_show_item CreateEntityForDelete(ItemShowListDTO dto)
        {
            return null;
        }
        /// <summary>
        /// Lists item_no as the only property selected for detail updates.
        /// </summary>
        private List<Expression<Func<t_bd_tv_show_item, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_bd_tv_show_item, object>>>
            {
              e=>e.item_no
            };
        }


        /// <summary>
        /// The procedure receives branchNo and groupId as parameters. Each result column must match
        /// an ItemShowListDTO property name, such as item_no or vip_price, for SqlQuery to fill it.
        /// </summary>
        public List<ItemShowListDTO> QueryItems(decimal groupId, string branchNo)
        {

            List<ItemShowListDTO> result= this.Repository.Database.SqlQuery<ItemShowListDTO>("exec pr_tv_item @branch_no,@group_id",
              new SqlParameter("@branch_no", branchNo),
              new SqlParameter("@group_id", groupId)).ToList();
            return result;
        }

        /// <summary>
        /// 设置系统参数
        /// </summary>
        public bool SetSystemValue(string sys_var_id, string sys_var_value)
        {
            try
            {
                // The existence check goes through this newly created repository, while the insert
                // or update below goes through this.Repository.
                EvmetorRepository repository = new EvmetorRepository();
                string sqlStr = null;
                object obj = null;
               
                sqlStr = @"SELECT count(1) FROM t_sys_system WHERE sys_var_id =@sys_var_id";
                // A null id is sent as an empty string, so checks and writes for null and "" hit
                // the same row.
                obj = repository.Database.SqlQuery<int>(sqlStr.ToString(), new SqlParameter("@sys_var_id", sys_var_id ?? "")).ToList().First();

                // A count of 0 selects the insert. For example, a new id "x" gives a row with the
                // given value and an empty sys_var_name.
                if (Convert.ToInt16(obj) <= 0)
                {
                    sqlStr = "Insert into t_sys_system (sys_var_id, sys_var_value,sys_var_name) values (@sys_var_id, @sys_var_value,'')";
                }
                else
                {
                    sqlStr = "Update t_sys_system set sys_var_value = @sys_var_value WHERE sys_var_id =@sys_var_id";
                    // Both the "Model_"-prefixed key and the bare id are evicted, so later cached
                    // reads do not return the old value.
                    System.Web.HttpRuntime.Cache.Remove("Model_" + sys_var_id);
                    System.Web.HttpRuntime.Cache.Remove(sys_var_id);
                }

                // Both parameters are passed to either statement, and a null value is stored as an
                // empty string.
                Repository.Database.ExecuteSqlCommand(sqlStr,
                    new SqlParameter("@sys_var_id", sys_var_id ?? ""),
                    new SqlParameter("@sys_var_value", sys_var_value ?? ""));




            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Returns true once the statement has run; any exception is rethrown rather than
            // reported as false.
            return true;
        }

        /// <summary>
        /// 获取系统参数
        /// </summary>
        public string GetSystemValue(string systemId)
        {
            
            string sys_var_value = "";

            StringBuilder sql = new StringBuilder();
            // An empty id skips the query and returns "". A null id passes this check and queries
            // with an empty string.
            if (systemId != "")
            {
                sql.Append(" SELECT sys_var_value ");
                sql.Append(" FROM t_sys_system    ");
                sql.Append(" WHERE sys_var_id =@sys_var_id ");


                List<string> list = this.Repository.Database.SqlQuery<string>(sql.ToString(), new SqlParameter("@sys_var_id", systemId ?? "")).ToList();

                if (list != null && list.Count > 0)
                {
                    object obj = list.First();

                    // A matching row whose value is NULL yields "vip_price".
                    if (obj != null)
                        sys_var_value = obj.ToString();
                    else
                    {
                       sys_var_value = "vip_price";
                    }
                }
                else if (systemId == "vip_price_show")
                {
                    // When the vip_price_show row is missing, it is inserted with "vip_price",
                    // which is returned; any other missing id returns an empty string.
                    string sqlStr = null;

                    sqlStr = "Insert into t_sys_system (sys_var_id, sys_var_value,sys_var_name) values ('vip_price_show', 'vip_price','')";
                    this.Repository.Database.ExecuteSqlCommand(sqlStr);

                    sys_var_value = "vip_price";
                }

            }

            return sys_var_value;


        }
    }
    /// <summary>
    /// Row shape for pr_tv_item results; property names follow the column names so SqlQuery can map
    /// them.
    /// </summary>
    public class ItemShowListDTO : BaseEntityDTO
    {
        public decimal group_id { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_picture { get; set; }
        public string unit_no { get; set; }
        public decimal? sale_price { get; set; }
        public string vip_priceid { get; set; }
        public decimal vip_price { get; set; }
    }
    /// <summary>
    /// Input DTO with the same item fields as the list row but without the vip price fields.
    /// </summary>
    public class ItemShowDTO : BaseEntityDTO
    {
        public decimal group_id { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_picture { get; set; }
        public string unit_no { get; set; }
        public decimal? sale_price { get; set; }
    }


}
