using System;

namespace Platform.CSR
{
    /// <summary>
    /// Marks a method as a console command. m_command names it (the method name when empty) and
    /// m_description is the help text; one method may carry several.
    /// </summary>
    [AttributeUsage( AttributeTargets.Method, AllowMultiple = true, Inherited = true )]
    public class CSRCommandAttribute : Attribute
    {
        public string m_command;
        public string m_description;
    }
}
