/*
 * Checks the Entity Framework model and change tracking of EvmetorRepository through its
 * underlying ObjectContext. One test reflects over every t_ class beside t_bd_item_info and
 * compares EF's key with the [Key] properties. Another calls UpdateProperties and reads the
 * modified columns from the ObjectStateManager. The last renders a sorted query to SQL text with
 * ToString instead of running it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Infrastructure
{
    /// <summary>
    /// The EF model of the repository and the change tracking behind its update helpers. Needs the
    /// connection string issESHOP5 in the test configuration; no server is contacted for these.
    /// </summary>
    public class EvmetorRepositoryTests
    {
        /// <summary>
        /// Selects the parameterless generic CreateObjectSet&lt;T&gt;(). MakeGenericMethod closes
        /// it over each table type below.
        /// </summary>
        private static readonly MethodInfo CreateObjectSet =
            typeof(ObjectContext).GetMethods().Single(m => m.Name == "CreateObjectSet" && m.GetParameters().Length == 0);

        [Fact]
        public void EveryTableClassIsMappedOnItsOwnWithItsDeclaredKey()
        {
            using (EvmetorRepository repository = new EvmetorRepository())
            {
                ObjectContext context = ((IObjectContextAdapter)repository).ObjectContext;
                List<Type> tables = typeof(t_bd_item_info).Assembly.GetTypes()
                    .Where(t => t.Namespace == typeof(t_bd_item_info).Namespace && t.IsClass && t.Name.StartsWith("t_", StringComparison.Ordinal))
                    .ToList();
                // Without this floor, an empty type list would let the loop pass without checking
                // anything.
                Assert.True(tables.Count > 250);
                foreach (Type table in tables)
                {
                    object set = CreateObjectSet.MakeGenericMethod(table).Invoke(context, null);
                    // EntitySet is read by reflection because the set's generic type is only known
                    // at run time.
                    EntityType entityType = ((EntitySet)set.GetType().GetProperty("EntitySet").GetValue(set, null)).ElementType;
                    // Both key lists are sorted by name, so a composite key's declaration order
                    // does not matter. A null BaseType means the class is mapped as its own type,
                    // not as part of a hierarchy.
                    string[] declared = table.GetProperties().Where(p => p.IsDefined(typeof(KeyAttribute), true)).Select(p => p.Name).OrderBy(n => n).ToArray();
                    Assert.Equal(declared, entityType.KeyMembers.Select(k => k.Name).OrderBy(n => n).ToArray());
                    Assert.Null(entityType.BaseType);
                }
                // The store-side (SSpace) types show how columns are generated: time_stamp is
                // computed by the database, and flow_id is an identity column with scale 0.
                EntityType master = context.MetadataWorkspace.GetItem<EntityType>("CodeFirstDatabaseSchema.t_pm_sheet_master", DataSpace.SSpace);
                Assert.Equal(StoreGeneratedPattern.Computed, master.Properties["time_stamp"].StoreGeneratedPattern);
                Assert.Contains("sheet_amt", master.Properties.Select(p => p.Name));
                EntityType detail = context.MetadataWorkspace.GetItem<EntityType>("CodeFirstDatabaseSchema.t_pm_sheet_detail", DataSpace.SSpace);
                Assert.Equal(StoreGeneratedPattern.Identity, detail.Properties["flow_id"].StoreGeneratedPattern);
                Assert.Equal((byte)0, detail.Properties["flow_id"].Scale);
            }
        }

        [Fact]
        public void UpdatePropertiesMarksOnlyTheNamedColumnsAlsoOnAnAlreadyLoadedRow()
        {
            List<Expression<Func<t_pm_sheet_master, object>>> columns = new List<Expression<Func<t_pm_sheet_master, object>>>
            {
                e => e.approve_flag,
                e => e.work_date
            };
            using (EvmetorRepository repository = new EvmetorRepository())
            {
                ObjectStateManager states = ((IObjectContextAdapter)repository).ObjectContext.ObjectStateManager;
                t_pm_sheet_master detached = new t_pm_sheet_master { sheet_no = "PI0001", approve_flag = "1", memo = "kept", work_date = new DateTime(2020, 1, 2) };
                repository.UpdateProperties(detached, columns);
                Assert.Equal(new[] { "approve_flag", "work_date" }, states.GetObjectStateEntry(detached).GetModifiedProperties().OrderBy(n => n).ToArray());

                t_pm_sheet_master loaded = new t_pm_sheet_master { sheet_no = "PI0002", approve_flag = "0", memo = "old" };
                // Attaching first gives a tracked row with the same key. The update must copy only
                // the named columns onto that tracked instance, so approve_flag becomes 1 while
                // memo stays old.
                repository.t_pm_sheet_master.Attach(loaded);
                repository.UpdateProperties(new t_pm_sheet_master { sheet_no = "PI0002", approve_flag = "1", memo = "new" }, columns);
                Assert.Equal("1", loaded.approve_flag);
                Assert.Equal("old", loaded.memo);
                Assert.Equal(new[] { "approve_flag", "work_date" }, states.GetObjectStateEntry(loaded).GetModifiedProperties().OrderBy(n => n).ToArray());
            }
        }

        [Fact]
        public void QuerySortsByABoxedKeyInTheDatabase()
        {
            using (EvmetorRepository repository = new EvmetorRepository())
            {
                // The key is boxed to object. ToString renders the SQL without executing it, and
                // the asserts require the sort to appear there as ORDER BY.
                string sql = repository.Query<t_pm_sheet_detail, object>(d => d.sheet_no == "PI0001", d => d.flow_id, false).ToString();
                Assert.Contains("FROM [dbo].[t_pm_sheet_detail] AS [Extent1]", sql);
                Assert.Contains("[Extent1].[sheet_no]", sql);
                Assert.Contains("ORDER BY [Extent1].[flow_id] DESC", sql);
            }
        }
    }
}
