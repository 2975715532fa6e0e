/*
 * A Stat<BigFloat> that keeps its value in a SecureBigFloat wrapper instead of the base field. The
 * Value property and Add, Subtract and Set are overridden, because the base versions read the base
 * m_value field, which this class never fills. Persistence uses the base binding but writes the
 * wrapper's EncodedData bytes under the stat name. Loading accepts either a byte[] entry or a
 * BigFloat entry.
 */
using Platform.Security;

public class StatSecureBigFloat : Stat<BigFloat> {

    SecureBigFloat m_secureBigFloat;

    public StatSecureBigFloat(string a_name, BigFloat a_value) : base(a_name) {
        m_secureBigFloat = new SecureBigFloat(a_value);
    }

    public override BigFloat Value {
        get {
            // Creates the wrapper and an empty BigFloat lazily, so the getter never returns null.
            if (m_secureBigFloat == null) { m_secureBigFloat = new SecureBigFloat(); }
            if (m_secureBigFloat.Data == null) { m_secureBigFloat.SetData(new BigFloat()); }
            return m_secureBigFloat.Data;
        }
        protected set {
            // The old value is read through the getter, so it is never null. Then the whole
            // wrapper is replaced.
            BigFloat previous = Value;
            m_secureBigFloat = new SecureBigFloat(value);
            OnStatValueChanged(previous);
        }
    }

    public override void Add(BigFloat a_v) {
        Value = (BigFloat)StatMath.StatOperation.Perform<BigFloat>(
            StatMath.Operator.Addition, Value, a_v);
        Dirty = true;
        WriteToPersist();
    }

    public override void Subtract(BigFloat a_v) {
        Value = (BigFloat)StatMath.StatOperation.Perform<BigFloat>(
            StatMath.Operator.Subtraction, Value, a_v);
        Dirty = true;
        WriteToPersist();
    }

    public override void Set(BigFloat a_v) {
        Value = a_v;
        Dirty = true;
        WriteToPersist();
    }

    public override bool WriteToPersist() {
        PersistedKeyValueStore store = GetStore();
        if (store == null) { return false; }

        store.Set<byte[]>(Name, m_secureBigFloat.EncodedData);

        return true;
    }

    public override bool LoadFromPersist() {
        PersistedKeyValueStore store = GetStore();
        if (store == null) { return false; }

        // An absent key counts as success and leaves the current value as it is, just as in the
        // base class.
        if (!store.ContainsKey(Name)) { return true; }

        byte[] encodedData;
        // Tries to read the encoded bytes first and falls back to a plain BigFloat entry. The
        // field is replaced directly, so no change event fires.
        m_secureBigFloat = store.Get<byte[]>(Name, out encodedData) ?
            new SecureBigFloat { EncodedData = encodedData } :
            new SecureBigFloat(store.Get<BigFloat>(Name));

        Dirty = true;

        return true;
    }
}
