/*
 * Abstract base that fixes an iOS or Android platform at construction; subclasses implement Check,
 * and only subclasses can set IsValid.
 */
using Platform.Logging;
using UnityEngine;

public abstract class OSData
{

    public enum OSType
    {
        iOS,
        Android
    }

    public abstract void Check();

    public OSData( OSType a_platform )
    {
        this.Platform = a_platform;
    }

    public OSType   Platform   { get; private set; }

    public bool IsValid
    {
        get;
        protected set;
    }
}
