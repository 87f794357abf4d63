// Shared asserts of the module validator tests: a sheet is refused with a message and a focused
// field, or accepted, by ValidateBeforeNewSave (which reads no database).
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Core;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.DomainModules
{
    internal static class SheetCheck
    {
        public static void Refused<TMaster, TDetail>(ISheetValidator<TMaster, TDetail> validator, TMaster master,
            List<TDetail> details, string message, string field, int? row = null)
        {
            string err = null;
            var focus = new FocusHelper();
            Assert.False(validator.ValidateBeforeNewSave(master, details, ref err, focus));
            Assert.Equal(message, err);
            Assert.Equal(field, focus.FieldName);
            Assert.Equal(row, focus.RowIndex);
        }

        public static void Accepted<TMaster, TDetail>(ISheetValidator<TMaster, TDetail> validator, TMaster master, List<TDetail> details)
        {
            string err = null;
            var focus = new FocusHelper();
            Assert.True(validator.ValidateBeforeNewSave(master, details, ref err, focus), err);
            Assert.False(focus.HasFocus);
        }

        public static List<T> Lines<T>(params T[] lines)
        {
            return new List<T>(lines);
        }
    }
}
