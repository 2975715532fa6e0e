namespace L10N
{
    // untyped view of a MadlibArg<T> so that a MadlibBlock can hold arguments of any type
    public interface MadlibArg
    {
        string Token { get; }
        MadlibArg Clone();
        string GetOptionBlock();
        string Format(string a_flags, int a_width = -1, int a_precision = 2);
    }
}
