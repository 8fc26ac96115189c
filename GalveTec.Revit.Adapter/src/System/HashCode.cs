/*
 * Combines the hash codes of two to five values in argument order through `Mix`, counting null as
 * 0, so the same values in a different order usually hash differently.
 */
namespace System;

// .NET Core 2.1+'ın System.HashCode'u net48'de yok; burada 2 ila 5 argümanlı Combine karşılıkları var.
internal static class HashCode
{
    /// <summary>
    /// `unchecked` lets overflow wrap. For example, ints 1 and 2 give Mix(17,1)=528, then
    /// Mix(528,2)=16370.
    /// </summary>
    private static int Mix(int hash, int value) => unchecked(hash * 31 + value);

    public static int Combine<T1, T2>(T1 a, T2 b) => Mix(Mix(17, a?.GetHashCode() ?? 0), b?.GetHashCode() ?? 0);
    public static int Combine<T1, T2, T3>(T1 a, T2 b, T3 c) => Mix(Combine(a, b), c?.GetHashCode() ?? 0);
    public static int Combine<T1, T2, T3, T4>(T1 a, T2 b, T3 c, T4 d) => Mix(Combine(a, b, c), d?.GetHashCode() ?? 0);
    public static int Combine<T1, T2, T3, T4, T5>(T1 a, T2 b, T3 c, T4 d, T5 e) => Mix(Combine(a, b, c, d), e?.GetHashCode() ?? 0);
}
