/*
 * Holds one currency's identity, default amount and balance, and is where that balance changes.
 * Add and Subtract take the absolute value of the amount, apply it to the balance, record non-Real
 * currencies in the Ledger, then raise the static BalanceChanged and CurrencyLog events shared by
 * every Currency instance. LoadFromStorage and SetToDefault overwrite the balance directly, and
 * neither raises those events.
 */
using Platform.Security;
using System;

namespace Accounting
{
    [ETLObject("resource_default_amount")]
    public class Currency
    {
        public enum TenderType
        {
            Basic,
            Premium,
            Real,
            Resource,
            Count,
            Unknown
        }

        public delegate void OnBalanceChanged(string id, decimal change);

        public delegate void CurrencyLogDelegate(Currency currency, decimal change, PurchaseInfo purchaseInfo);

        [ETLData(Name = "currency_type")]
        protected string m_id = String.Empty;
        protected string m_name = String.Empty;

        protected SecureDecimal m_balance = new SecureDecimal(0.0M);

        [ETLData(Name = "default_amount")]
        private Decimal m_defaultAmount;

        public Currency(TenderType a_type, int a_index, string a_name, decimal a_defaultAmount)
        {
            Type = a_type;
            // IDs read Exchange.gameID at construction time, so it must be set before currencies
            // are built; for gameID "demo", Type Premium and index 2 the ID is
            // "KI-DEMO-PREMIUM-2".
            m_id = "KI-" + Exchange.gameID.ToUpper() + "-" + Type.ToString().ToUpper() + "-" + a_index.ToString();
            m_name = a_name;
            m_defaultAmount = a_defaultAmount;
        }

        /// <summary>
        /// Static, so a handler registered through BalanceChanged hears about every currency, told
        /// apart by the id argument.
        /// </summary>
        private static event OnBalanceChanged BalanceChangedEvent;
        public static event OnBalanceChanged BalanceChanged
        {
            add
            {
                BalanceChangedEvent += value;
            }

            remove
            {
                BalanceChangedEvent -= value;
            }
        }

        private static event CurrencyLogDelegate CurrencyLogEvent;
        public static event CurrencyLogDelegate CurrencyLog
        {
            add
            {
                CurrencyLogEvent += value;
            }

            remove
            {
                CurrencyLogEvent -= value;
            }
        }

        /// <summary>
        /// Restores a saved balance without touching the Ledger or raising events.
        /// </summary>
        public void LoadFromStorage(decimal a_balance)
        {
            Balance = a_balance;
        }

        /// <summary>
        /// <para>Balance represents the total amount of this currency held.</para>
        /// <para>*** External modifications to this property are not allowed. ***</para>
        /// </summary>
        public decimal Balance
        {
            get { return m_balance.Data; }
            private set { m_balance.Data = value; }
        }

        public TenderType Type { get; private set; }

        public string ID
        {
            get { return m_id; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public decimal DefaultAmount
        {
            get { return m_defaultAmount; }
        }

        /// <summary>
        /// Resets the balance and, for non-Real types, logs a credit of the default as both change
        /// and new balance; the (long) casts drop fractions, so a default of 12.7 is logged as 12.
        /// </summary>
        public void SetToDefault()
        {
            Balance = m_defaultAmount;

            if (Type != TenderType.Real) {
                Ledger.Credit(ID, (long)m_defaultAmount, (long)m_defaultAmount, new PurchaseInfo(Ledger.Reason.Default));
            }
        }

        public void Add(decimal a_value, PurchaseInfo a_purchaseInfo)
        {
            if (a_purchaseInfo == null) {
                throw new InvalidOperationException("PurchaseInfo is required!");
            }

            // The sign of a_value is ignored, so Add(-5) and Add(5) both raise the balance by 5.
            decimal change = Math.Abs(a_value);
            Balance += change;

            if (Type != TenderType.Real) {
                // Change and new balance go to the Ledger as longs with fractions truncated; a
                // value outside the long range throws OverflowException after the balance has
                // already changed.
                Ledger.Credit(ID, (long)change, (long)Balance, a_purchaseInfo);
            }

            if (BalanceChangedEvent != null) {
                BalanceChangedEvent(m_id, change);
            }
            if (CurrencyLogEvent != null) {
                CurrencyLogEvent(this, change, a_purchaseInfo);
            }
        }

        public void Subtract(decimal a_value, PurchaseInfo a_purchaseInfo)
        {
            if (a_purchaseInfo == null) {
                throw new InvalidOperationException("PurchaseInfo is required!");
            }

            // Always negative whatever the sign of a_value, and nothing stops the balance going
            // below zero: a balance of 3 minus 5 becomes -2.
            decimal change = -Math.Abs(a_value);
            Balance += change;

            if (Type != TenderType.Real) {
                Ledger.Debit(ID, (long)change, (long)Balance, a_purchaseInfo);
            }

            if (BalanceChangedEvent != null) {
                BalanceChangedEvent(m_id, change);
            }
            if (CurrencyLogEvent != null) {
                CurrencyLogEvent(this, change, a_purchaseInfo);
            }
        }
    }
}
