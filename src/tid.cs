using System;
using UnityEngine;

[Serializable]
public class tid {
    /// <summary>
    /// Null ID.
    /// </summary>
    public const int NULL = 0;
    #region Fields
    // Unique ID for the templates so the template ID doesn't currently act as a value to check in some way or the other.
    // This will ensure each template is uniquely identifyable.
    [HideInInspector]
    [Tooltip("The actual unique ID for this template.")]
    [SerializeField]
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    private int m_uniqueID;
    #endregion

    #region Accesors/Mutators
    public int TID {
        get { return m_uniqueID; }
    }

    public uint UTID {
        // Reinterprets the bits, so a negative stored value would read as a large unsigned one,
        // e.g. -1 becomes 4294967295.
        get { return (uint)TID; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Returns if the ID is null.
    /// </summary>
    /// <returns></returns>
    public bool IsNull() {
        return IsNull(m_uniqueID);
    }

    /// <summary>
    /// Returns if the ID is null.
    /// </summary>
    /// <param name="a_nTemplateID"></param>
    /// <returns></returns>
    public static bool IsNull(int a_nTemplateID) {
        return a_nTemplateID == tid.NULL;
    }

    /// <summary>
    /// Returns if the ID is null.
    /// </summary>
    /// <returns></returns>
    public static bool IsNull(uint a_nTemplateID) {
        // The cast keeps the bits, so only 0 counts as null.
        return IsNull((int)a_nTemplateID);
    }

    /// <summary>
    /// Returns if the ID is null.
    /// </summary>
    public static bool IsNull(tid a_templateID) {
        // A missing tid counts as a null ID.
        return a_templateID == null || a_templateID.IsNull();
    }

    /// <summary>
    /// Meant for easier debugging.
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
        // Printed unsigned, so a negative stored value shows no minus sign.
        return UTID.ToString();
    }

    /// <summary>
    /// Returns the string representation of the tid with the "TID:" prefix attached to it.
    /// </summary>
    /// <returns></returns>
    public string GetTIDWithPrefix() {
        return "TID:" + this.ToString();
    }

    /// <summary>
    /// Clears the ID.
    /// </summary>
    public void Clear() {
        tid.Clear(out m_uniqueID);
    }

    /// <summary>
    /// Clears the ID.
    /// </summary>
    public static void Clear(out int a_nTemplateID) {
        a_nTemplateID = tid.NULL;
    }

    /// <summary>
    /// Generates a new unique template ID.
    /// </summary>
    public void Generate() {
        // Clear if for some reason there's a previous ID set.
        this.Clear();

        // Generate a new ID.
        m_uniqueID = GenerateTemplateID();
    }

    /// <summary>
    /// Generates a new unique template ID.
    /// </summary>
    public static int GenerateTemplateID() {
        int newID = tid.NULL;
        System.Guid newGUID;

        // Loop until an ID was properly found.
        do {
            // Generate a new GUID and compute a hash out of it.
            newGUID = System.Guid.NewGuid();
            if(newGUID != System.Guid.Empty) {
                // The mask clears the sign bit, so IDs stay in 0..int.MaxValue and TID and UTID
                // give the same number. A hash that masks to zero makes the loop try another GUID.
                newID = (int)HashAlgorithms.DJBHash(newGUID.ToString()) & 0x7FFFFFFF;
            }
        } while(tid.IsNull(newID));

        // Return it.
        return newID;
    }
    #endregion

    #region Operators
	public static explicit operator int(tid a_templateID) {
        // A null tid converts to NULL instead of throwing.
        return !tid.IsNull(a_templateID) ? a_templateID.TID : tid.NULL;
    }

	public static explicit operator uint(tid a_templateID) {
        return !tid.IsNull(a_templateID) ? a_templateID.UTID : tid.NULL;
    }
    #endregion
}
