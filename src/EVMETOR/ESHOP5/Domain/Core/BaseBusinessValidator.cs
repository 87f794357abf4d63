using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Core
{
    /// <summary>
    /// Base of the validators of the business sheets (purchase, delivery, wholesale ...). It holds
    /// the checks every business sheet shares: a saved sheet is looked up again by its sheet_no
    /// and may only be changed, approved or deleted while it exists and is not yet approved, and
    /// only be stopped while it is still open. The sheet validators derive from it and add their
    /// own checks, calling these first.
    /// </summary>
    public abstract class BaseBusinessValidator<TMaster, TDetail> : ISheetValidator<TMaster, TDetail>
        where TMaster : class
        where TDetail : class
    {
        private static readonly PropertyInfo SheetNoProperty = typeof(TMaster).GetProperty("sheet_no");
        private static readonly PropertyInfo ApproveFlagProperty = typeof(TMaster).GetProperty("approve_flag");
        private static readonly PropertyInfo OrderStatusProperty = typeof(TMaster).GetProperty("order_status");

        public virtual bool ValidateBeforeNewSave(TMaster master, List<TDetail> details, ref string err, FocusHelper focus = null)
        {
            if (master == null)
            {
                err = "单据不能为空";
                return false;
            }
            if (string.IsNullOrWhiteSpace(GetSheetNo(master)))
            {
                err = "单据号为空！";
                SetFocus(focus, "sheet_no");
                return false;
            }
            return true;
        }

        public virtual bool ValidateBeforeUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails,
            List<TDetail> updatedDetails, List<TDetail> deletedDetails, ref string err, FocusHelper focus = null)
        {
            return CheckStoredOpen(master, "单据已审核，不能修改！", ref err, focus);
        }

        public virtual bool ValidateBeforeApprove(TMaster master, List<TDetail> details, ref string err, FocusHelper focus = null)
        {
            return CheckStoredOpen(master, "单据已审核，不能重复审核！", ref err, focus);
        }

        public virtual bool ValidateBeforeDelete(string sheetNo, ref string err)
        {
            if (string.IsNullOrWhiteSpace(sheetNo))
            {
                err = "单据号为空！";
                return false;
            }
            TMaster stored = FindStoredMaster(sheetNo);
            if (stored == null)
            {
                err = "单据已被删除，请刷新！";
                return false;
            }
            if (ReadString(ApproveFlagProperty, stored) == ApproveFlag.Approved)
            {
                err = "单据已被审核，不允许删除该单据！";
                return false;
            }
            return true;
        }

        public virtual bool ValidateBeforeStop(TMaster master, List<TDetail> details, ref string err)
        {
            if (master == null)
            {
                err = "单据不能为空";
                return false;
            }
            TMaster stored = FindStoredMaster(GetSheetNo(master));
            if (stored == null)
            {
                err = "单据已被删除，请刷新！";
                return false;
            }
            string status = ReadString(OrderStatusProperty, stored);
            if (status == OrderStatus.Stop)
            {
                err = "单据已被终止,无法进行操作！";
                return false;
            }
            if (status == OrderStatus.OK)
            {
                err = "单据已被处理，无法终止！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The sheet must still be stored, not approved and not stopped.
        /// </summary>
        protected bool CheckStoredOpen(TMaster master, string approvedMessage, ref string err, FocusHelper focus)
        {
            if (master == null)
            {
                err = "单据不能为空";
                return false;
            }
            string sheetNo = GetSheetNo(master);
            if (string.IsNullOrWhiteSpace(sheetNo))
            {
                err = "单据号为空！";
                SetFocus(focus, "sheet_no");
                return false;
            }
            TMaster stored = FindStoredMaster(sheetNo);
            if (stored == null)
            {
                err = "单据已被删除，请刷新！";
                return false;
            }
            if (ReadString(ApproveFlagProperty, stored) == ApproveFlag.Approved)
            {
                err = approvedMessage;
                return false;
            }
            if (ReadString(OrderStatusProperty, stored) == OrderStatus.Stop)
            {
                err = "单据已被终止,无法进行操作！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the stored master with this sheet_no, or null. The read is uncommitted, so a
        /// sheet service that already holds the row in its own transaction does not block it.
        /// </summary>
        protected virtual TMaster FindStoredMaster(string sheetNo)
        {
            if (SheetNoProperty == null || string.IsNullOrWhiteSpace(sheetNo))
                return null;
            var key = new SheetKey { Value = sheetNo.Trim() };
            ParameterExpression m = Expression.Parameter(typeof(TMaster), "m");
            Expression<Func<TMaster, bool>> bySheetNo = Expression.Lambda<Func<TMaster, bool>>(
                Expression.Equal(Expression.Property(m, SheetNoProperty),
                    Expression.Field(Expression.Constant(key), "Value")), m);
            using (var repository = new EvmetorRepository())
            using (var transaction = repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                TMaster stored = repository.Set<TMaster>().AsNoTracking().Where(bySheetNo).FirstOrDefault();
                transaction.Commit();
                return stored;
            }
        }

        protected static string GetSheetNo(TMaster master)
        {
            return ReadString(SheetNoProperty, master);
        }

        protected static void SetFocus(FocusHelper focus, string fieldName, int? rowIndex = null)
        {
            if (focus != null)
                focus.Focus(fieldName, rowIndex);
        }

        private static string ReadString(PropertyInfo property, object target)
        {
            if (property == null || target == null)
                return null;
            object value = property.GetValue(target, null);
            return value == null ? null : value.ToString().Trim();
        }

        /// <summary>
        /// Holds the sheet number so that the query sends it as a parameter.
        /// </summary>
        private sealed class SheetKey
        {
            public string Value;
        }
    }
}
