/*
 * Maintains audit settings in three tables: one master row per sheet in t_au_project_master, audit
 * nodes in t_au_project_detail, and each node's operators in t_au_project_operlist. The base class
 * handles master CRUD through CreateEntity, CreateEntityDTO, the default ordering and the
 * AfterModify hook. The public methods read and write nodes and operators directly through
 * Repository. Saving a node replaces that node's whole operator list inside one transaction.
 * Candidate operators come from t_sys_operator, filtered by status and audit flag.
 */
namespace EVMETOR.ESHOP5.Application.Adm
{
    using EVMETOR.ESHOP5.Entity;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Application.Core;
    using System.Linq;
    using EVMETOR.ESHOP5.Domain;
    using System.Linq.Expressions;

    public class AuditBaseSetAppService : BaseDataAppService<AuditBaseSetDTO, t_au_project_master>
    {
        /// <summary>
        /// Builds a new master entity by copying every DTO field one-to-one; sheet_id is the value
        /// the node and operator queries later join on.
        /// </summary>
        protected override t_au_project_master CreateEntity(AuditBaseSetDTO dto)
        {
            return new t_au_project_master
            {
                sheet_id = dto.sheet_id,
                trans_type = dto.trans_type,
                sheet_name = dto.sheet_name,
                is_audited = dto.is_audited,
                max_cnt = dto.max_cnt,
                real_cnt = dto.real_cnt,
                is_amt = dto.is_amt,
                amt_type = dto.amt_type,
                table_name = dto.table_name

            };
        }

        protected override IQueryable<AuditBaseSetDTO> CreateEntityDTO(IQueryable<t_au_project_master> entities, string query)
        {
            var q = entities;
            // A null or empty query skips filtering; otherwise a row matches when either sheet_id
            // or sheet_name contains the text, e.g. "PO" keeps a sheet whose id contains PO even
            // if its name does not.
            if (!string.IsNullOrEmpty(query))
            {
                q = q.Where(e => e.sheet_id.Contains(query) || e.sheet_name.Contains(query));

            }
            // The TradeVersions system variable is read immediately on every call, while the
            // returned projections stay deferred.
            var tradeVersion = Repository.t_sys_system.FirstOrDefault(p => p.sys_var_id == "TradeVersions").sys_var_value;
            // Only a trimmed value of exactly "M" lists every sheet; any other value hides the row
            // whose sheet_id is "MM".
            if (tradeVersion.ToString().Trim() == "M")
            {
                // The projection remains an IQueryable, so nothing is read until the caller
                // enumerates it.
                return (from t in q
                        select new AuditBaseSetDTO
                        {
                            sheet_id = t.sheet_id,
                            trans_type = t.trans_type,
                            sheet_name = t.sheet_name,
                            is_audited = t.is_audited,
                            max_cnt = t.max_cnt,
                            real_cnt = t.real_cnt,
                            is_amt = t.is_amt,
                            amt_type = t.amt_type,
                            table_name = t.table_name
                        });
            }
            else
            {
                var tq = q.Where(t => t.sheet_id != "MM");
                return (from t in tq
                        select new AuditBaseSetDTO
                        {
                            sheet_id = t.sheet_id,
                            trans_type = t.trans_type,
                            sheet_name = t.sheet_name,
                            is_audited = t.is_audited,
                            max_cnt = t.max_cnt,
                            real_cnt = t.real_cnt,
                            is_amt = t.is_amt,
                            amt_type = t.amt_type,
                            table_name = t.table_name
                        });
            }
        }
        protected override Expression<Func<AuditBaseSetDTO, dynamic>> CreateDefaultOrderByExpression()
        {
            // Sorting on trans_type alone leaves the order of sheets sharing one trans_type
            // unspecified.
            return e => e.trans_type;
        }

        /// <summary>
        /// Does nothing, so a master update writes only the master row and never touches nodes or
        /// operators.
        /// </summary>
        protected override void AfterModify(t_au_project_master entity, string operId, string operName, string branchNo, string branchName)
        {

        }

        public List<AuditNodeSetDTO> LoadAuditNodeData(string sheetId)
        {
            // The inner join drops detail rows that have no master row, so a sheetId without a
            // master row yields an empty list.
            var q = from i in Repository.t_au_project_detail
                    join s in Repository.t_au_project_master on i.sheet_id equals s.sheet_id
                    where i.sheet_id == sheetId
                    select new AuditNodeSetDTO
                    {
                        sheet_id = i.sheet_id,
                        sheet_name = s.sheet_name,
                        au_id = i.au_id,
                        is_pointed = i.is_pointed,
                        memo = i.memo
                    };
            return q.ToList();
        }
        public AuditNodeSetDTO QueryNodeEntity(string sheetId, int auId)
        {
            // Returns null when no node matches both sheetId and auId.
            var q = from t in Repository.t_au_project_detail
                    join m in Repository.t_au_project_master on t.sheet_id equals m.sheet_id
                    where t.sheet_id == sheetId && t.au_id == auId
                    select new AuditNodeSetDTO
                    {
                        sheet_id = t.sheet_id,
                        sheet_name = m.sheet_name,
                        au_id = t.au_id,
                        is_pointed = t.is_pointed,
                        memo = t.memo
                    };
            return q.FirstOrDefault();
        }

        public AuditOperSetDTO QueryOper(string sheetId, int auId, string operId)
        {
            // The inner join with t_sys_operator means a list entry whose oper_id is missing from
            // t_sys_operator is not found, giving null.
            var q = from t in Repository.t_au_project_operlist
                    join o in Repository.t_sys_operator on t.oper_id equals o.oper_id
                    where t.sheet_id == sheetId && t.au_id == auId && t.oper_id == operId
                    select new AuditOperSetDTO
                    {
                        sheet_id = t.sheet_id,
                        au_id = t.au_id,
                        oper_id = t.oper_id,
                        oper_name = o.oper_name,
                        check_amt = t.check_amt
                    };
            return q.FirstOrDefault();
        }

        public List<AuditOperSetDTO> LoadAuditOpers(string sheetId, int auId)
        {
            // Operators absent from t_sys_operator are left out of the list for the same join
            // reason.
            var q = from t in Repository.t_au_project_operlist
                    join o in Repository.t_sys_operator on t.oper_id equals o.oper_id
                    where t.sheet_id == sheetId && t.au_id == auId
                    select new AuditOperSetDTO
                    {
                        sheet_id = t.sheet_id,
                        au_id = t.au_id,
                        oper_id = t.oper_id,
                        oper_name = o.oper_name,
                        check_amt = t.check_amt
                    };
            return q.ToList();
        }

        public List<ValidAuditOperDTO> LoadValidOpers()
        {
            // Keeps only operators whose audit_flag is "1" and whose oper_status differs from the
            // one excluded status text.
            var q2 = from o in Repository.t_sys_operator
                     where o.oper_status != "停用" && o.audit_flag == "1"
                     select new ValidAuditOperDTO
                     {
                         oper_id = o.oper_id,
                         oper_name = o.oper_name
                     };
            return q2.ToList();
        }

        public bool ModifyAuditNode(AuditNodeSetDTO node, List<AuditOperSetDTO> lstOper, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null node throws, because the check sits outside the try; a null lstOper instead
            // fails inside it and returns false.
            if (node == null)
                throw new ArgumentNullException("node");
            try
            {
                var nodeEntity = CreateAuditNodeEntity(node);
                var lstOperEntity = lstOper.Select(e => CreateAuditOperEntity(e)).ToList();
                // The node update, operator delete and operator insert share this transaction; if
                // any step throws, Commit is skipped and disposing the transaction rolls back,
                // leaving the node and its operators unchanged.
                using (var trans = Repository.Database.BeginTransaction())
                {
                    Repository.Update(nodeEntity);
                    // The node is saved first, then AfterModifyAuditNode rewrites the operator
                    // rows using the node's is_pointed value.
                    Repository.Save();
                    AfterModifyAuditNode(nodeEntity, lstOperEntity, operId, operName, branchNo, branchName);
                    trans.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are turned into a false return with the message in error, so callers
                // must check the result.
                error = ex.Message;
                return false;
            }
        }

        public AuditOperSetDTO ModifyAuditOper(AuditOperSetDTO oper, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (oper == null)
                throw new ArgumentNullException("oper");
            try
            {
                // Updates one operator row outside any transaction and returns the same DTO passed
                // in, not a reloaded row; null means failure with error set.
                var entity = CreateAuditOperEntity(oper);
                Repository.Update(entity);
                Repository.Save();

                return oper;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        private t_au_project_detail CreateAuditNodeEntity(AuditNodeSetDTO data)
        {
            return new t_au_project_detail()
            {
                sheet_id = data.sheet_id,
                au_id = data.au_id,
                is_pointed = data.is_pointed,
                memo = data.memo
            };
        }

        private t_au_project_operlist CreateAuditOperEntity(AuditOperSetDTO data)
        {
            return new t_au_project_operlist()
            {
                sheet_id = data.sheet_id,
                au_id = data.au_id,
                oper_id = data.oper_id,
                check_amt = data.check_amt
            };
        }

        private void AfterModifyAuditNode(t_au_project_detail entity, List<t_au_project_operlist> lstOperEntity, string operId, string operName, string branchNo, string branchName)
        {
            // Deletes every operator row of the node regardless of lstOperEntity, so the supplied
            // list replaces the old one rather than merging with it.
            var sql = "DELETE FROM t_au_project_operlist WHERE sheet_id=@sheet_id AND au_id=@au_id";
            Repository.Database.ExecuteSqlCommand(sql, new SqlParameter("@sheet_id", entity.sheet_id), new SqlParameter("@au_id", entity.au_id));

            // When is_pointed is "0" the node is left with no operators, even if the list had
            // entries; any other value inserts the whole list.
            if (entity.is_pointed == "0")
                return;

            Repository.Add(lstOperEntity);
            Repository.Save();
        }

        public bool GetAuGrantBySheetId(string sheet_id)
        {
            bool isExist = false;
            // Returns true only when the first matching master row has is_audited "1"; a missing
            // sheet gives false.
            var dtoes = Repository.t_au_project_master.Where(c => c.sheet_id == sheet_id);
            if (dtoes != null && dtoes.Count() > 0)
            {
                isExist = dtoes.FirstOrDefault().is_audited == "1";
            }
            return isExist;
        }
    }
}
