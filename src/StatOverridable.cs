/*
 * A stat that can be redirected to another stat. While an override is set, reads return the
 * override's value and Add, Subtract, Set and the Value setter all go to the override, leaving
 * this stat's own value untouched. GetRawValue always reads the stat's own value. Setting the
 * override to null returns to normal behaviour.
 */
using Platform.Security;

public class StatOverridable<T> : Stat<T> {

    private Stat<T> m_override;

    public StatOverridable(string n) : base(n) { }
    public StatOverridable(string n, T v) : base(n, v) { }

    public override T Value {
        get {
            if (m_override != null) {
                return m_override.Value;
            }
            return base.Value;
        }
        protected set {
            if (m_override != null) {
                m_override.Set(value);
            }
            else {
                base.Value = value;
            }
        }
    }

    public override void Add(T a_v) {
        // Only this stat is marked Dirty so its observers hear about the change. The write itself
        // happens on the override, which persists through its own store if it has one.
        if (m_override != null) {
            m_override.Add(a_v);
            Dirty = true;
        }
        else {
            base.Add(a_v);
        }
    }

    public override void Subtract(T a_v) {
        if (m_override != null) {
            m_override.Subtract(a_v);
            Dirty = true;
        }
        else {
            base.Subtract(a_v);
        }
    }

    public override void Set(T a_v) {
        if (m_override != null) {
            m_override.Set(a_v);
            Dirty = true;
        }
        else {
            base.Set(a_v);
        }
    }

    /// <summary>
    /// ReferenceEquals makes setting the same stat again a no-op, so observers aren't told twice.
    /// Passing null clears the override.
    /// </summary>
    public virtual void SetOverride(Stat<T> a_stat) {
        if (!ReferenceEquals(m_override, a_stat)) {
            m_override = a_stat;
            Dirty = true;
        }
    }

    public virtual Stat<T> GetOverride() {
        return m_override;
    }

    public T GetRawValue() {
        return base.Value;
    }
}
