/*
 * A Stat<long> that keeps its value in a SecureLong wrapper. Unlike the BigFloat and BigInteger
 * versions, its setter also assigns base.Value, so the plain base field follows each change and
 * the base setter raises the change event. Persistence writes the wrapper's EncodedData under the
 * stat name. Loading accepts either the byte form or a plain long.
 */
using Platform.Security;
using Platform;

public class StatSecureLong : Stat<long> {

    SecureLong m_secureLong;

    public StatSecureLong(string a_name, long a_value) : base(a_name) {
        m_secureLong = new SecureLong(a_value);
    }

    public override long Value {
        get {
            // Reads come only from the wrapper, and give 0 when there is none.
            return m_secureLong == null ? 0 : m_secureLong.Data;
        }
        protected set {
            m_secureLong = new SecureLong(value);
            // The base setter fires OnStatValueChangedEvent, so this class needs no call of its
            // own.
            base.Value = value;
        }
    }

    public override void Add(long a_v) {
        Value = (long)StatMath.StatOperation.Perform<long>(
            StatMath.Operator.Addition, Value, a_v);
        Dirty = true;
        WriteToPersist();
    }

    public override void Subtract(long a_v) {
        Value = (long)StatMath.StatOperation.Perform<long>(
            StatMath.Operator.Subtraction, Value, a_v);
        Dirty = true;
        WriteToPersist();
    }

    public override void Set(long a_v) {
        Value = a_v;
        Dirty = true;
        WriteToPersist();
    }

    public override bool WriteToPersist() {
        PersistedKeyValueStore store = GetStore();
        if (store == null) { return false; }

        store.Set<byte[]>(Name, m_secureLong.EncodedData);

        return true;
    }

    public override bool LoadFromPersist() {
        PersistedKeyValueStore store = GetStore();
        if (store == null) { return false; }

        // A missing key is not an error. The current value stays as it is.
        if (!store.ContainsKey(Name)) { return true; }

        byte[] encodedData;
        // Replaces only the wrapper, directly, so no change event fires and the base field is not
        // updated.
        m_secureLong = store.Get<byte[]>(Name, out encodedData) ?
            new SecureLong { EncodedData = encodedData } :
            new SecureLong(store.Get<long>(Name));

        Dirty = true;

        return true;
    }
}
