/*
 * A Stat<BigInteger> that keeps its value in a SecureBigInteger wrapper instead of the base field,
 * so Value, Add, Subtract and Set are all replaced to read and write the wrapper. Each change
 * still fires the change event, marks the stat Dirty and persists. Persistence stores the
 * wrapper's EncodedData under the stat name. Loading accepts either the byte form or a plain
 * BigInteger entry.
 */
using Platform.Security;

public class StatSecureBigInteger : Stat<BigInteger> {

    SecureBigInteger m_secureBigInteger;

    public StatSecureBigInteger(string a_name, BigInteger a_value) : base(a_name) {
        m_secureBigInteger = new SecureBigInteger(a_value);
    }

    public override BigInteger Value {

        get {
            // A missing wrapper or missing data is filled with zero, so reads always get a value.
            if (m_secureBigInteger == null) { m_secureBigInteger = new SecureBigInteger(); }
            if (m_secureBigInteger.Data == null) { m_secureBigInteger.SetData(BigInteger.CreateWithValueZero); }
            return m_secureBigInteger.Data;
        }
        protected set {
            // The old value is read straight from the wrapper, not through the getter, and then
            // the wrapper is replaced by a new one.
            BigInteger previous = m_secureBigInteger.Data;
            m_secureBigInteger = new SecureBigInteger(value);
            OnStatValueChanged(previous);
        }
    }

    public override void Add(BigInteger a_v) {
        // Goes through Value, not the base field. For example, 10 plus 5 in BigInteger gives 15,
        // which is stored in a new wrapper and then written out.
        Value = (BigInteger)StatMath.StatOperation.Perform<BigInteger>(
            StatMath.Operator.Addition, Value, a_v);
        Dirty = true;
        WriteToPersist();
    }

    public override void Subtract(BigInteger a_v) {
        Value = (BigInteger)StatMath.StatOperation.Perform<BigInteger>(
            StatMath.Operator.Subtraction, Value, a_v);
        Dirty = true;
        WriteToPersist();
    }

    public override void Set(BigInteger a_v) {
        Value = a_v;
        Dirty = true;
        WriteToPersist();
    }

    public override bool WriteToPersist() {
        PersistedKeyValueStore store = GetStore();
        if (store == null) { return false; }

        store.Set<byte[]>(Name, m_secureBigInteger.EncodedData);

        return true;
    }

    public override bool LoadFromPersist() {
        PersistedKeyValueStore store = GetStore();
        if (store == null) { return false; }

        // An absent key leaves the value unchanged and still reports success.
        if (!store.ContainsKey(Name)) { return true; }

        byte[] encodedData;
        // Prefers the encoded bytes and falls back to a stored BigInteger. The field is assigned
        // directly, so OnStatValueChangedEvent is not raised.
        m_secureBigInteger = store.Get<byte[]>(Name, out encodedData) ?
            new SecureBigInteger { EncodedData = encodedData } :
            new SecureBigInteger(store.Get<BigInteger>(Name));

        Dirty = true;

        return true;
    }
}
