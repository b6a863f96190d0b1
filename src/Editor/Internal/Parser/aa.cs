/*
 * Gives each accessor of the nested class a the same body: a static method with no arguments that
 * returns string.Empty. No state is kept and nothing is computed, so every call is independent of
 * the order and of every other call.
 */
namespace FigmaToUnityUiToolKit.Editor.Internal.Parser
{
    /// <summary>
    /// Blank placeholder for the package's hidden strings: each accessor returns an empty string.
    /// </summary>
    internal static class aa
    {
        /// <summary>
        /// The accessors are static methods rather than constants, so a caller gets the value
        /// through a call each time, and each call returns the same empty string.
        /// </summary>
        internal static class a
        {
            /// <summary>
            /// The result is never null, so callers can read Length or call string methods on it;
            /// its Length is 0.
            /// </summary>
            internal static string og() => string.Empty;
            internal static string vn() => string.Empty;
            internal static string vo() => string.Empty;
            internal static string vp() => string.Empty;
            internal static string vq() => string.Empty;
            internal static string vr() => string.Empty;
            internal static string vs() => string.Empty;
            internal static string vt() => string.Empty;
            internal static string vu() => string.Empty;
            internal static string vv() => string.Empty;
            internal static string vw() => string.Empty;
            internal static string vx() => string.Empty;
            internal static string vy() => string.Empty;
            internal static string vz() => string.Empty;
            internal static string wa() => string.Empty;
            internal static string wb() => string.Empty;
            internal static string wc() => string.Empty;
            internal static string wd() => string.Empty;
            internal static string we() => string.Empty;
            internal static string wf() => string.Empty;
            internal static string wg() => string.Empty;
            internal static string wh() => string.Empty;
            internal static string wi() => string.Empty;
            internal static string wj() => string.Empty;
            internal static string wk() => string.Empty;
            internal static string wl() => string.Empty;
            internal static string wm() => string.Empty;
            internal static string wn() => string.Empty;
            internal static string wo() => string.Empty;
            internal static string wp() => string.Empty;
            internal static string wq() => string.Empty;
            internal static string wr() => string.Empty;
            internal static string ws() => string.Empty;
            internal static string wt() => string.Empty;
            internal static string wz() => string.Empty;
            internal static string xa() => string.Empty;
            internal static string xb() => string.Empty;
            internal static string xc() => string.Empty;
            internal static string xd() => string.Empty;
            internal static string xe() => string.Empty;
            internal static string xf() => string.Empty;
            internal static string xg() => string.Empty;
            internal static string xh() => string.Empty;
            internal static string xi() => string.Empty;
            internal static string xj() => string.Empty;
            internal static string xk() => string.Empty;
            internal static string xl() => string.Empty;
            internal static string xm() => string.Empty;
            internal static string xn() => string.Empty;
            internal static string xo() => string.Empty;
            internal static string xp() => string.Empty;
            internal static string xq() => string.Empty;
        }
    }
}
