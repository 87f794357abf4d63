namespace EVMETOR.ESHOP5.Domain.Core
{
    /// <summary>
    /// Passed to the sheet validators with a save or approve request. A validator that rejects
    /// the sheet records here which field failed, and on which detail line, so that the caller
    /// can put the cursor back on it. It stays empty when the sheet passes.
    /// </summary>
    public class FocusHelper
    {
        /// <summary>
        /// Name of the field that failed, such as "sheet_no" or "item_no".
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// Index of the failing line in the detail list, or null when the field is a master field.
        /// </summary>
        public int? RowIndex { get; set; }

        /// <summary>
        /// True once a validator has recorded a failing field.
        /// </summary>
        public bool HasFocus
        {
            get { return !string.IsNullOrEmpty(FieldName); }
        }

        /// <summary>
        /// Records the failing field; rowIndex is left null for a master field.
        /// </summary>
        public void Focus(string fieldName, int? rowIndex = null)
        {
            FieldName = fieldName;
            RowIndex = rowIndex;
        }
    }
}
