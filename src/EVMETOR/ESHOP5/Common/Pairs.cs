namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// A text and its value, as one entry of a drop-down list (a branch name and its number).
    /// </summary>
    public class dy<TText, TValue>
    {
        public dy(TText text, TValue value)
        {
            this.text = text;
            this.value = value;
        }

        public TText text { get; private set; }

        public TValue value { get; private set; }
    }

    /// <summary>
    /// A card (or other key) with the total of its spending.
    /// </summary>
    public class kse<TExpense, TAmount>
    {
        public kse(TExpense expense, TAmount expenseAmount)
        {
            Expense = expense;
            ExpenseAmount = expenseAmount;
        }

        public TExpense Expense { get; private set; }

        public TAmount ExpenseAmount { get; private set; }
    }
}
