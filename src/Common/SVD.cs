/*
 * Copies managed float arrays into unmanaged COM task memory and calls the native svd_solve
 * routine with a fixed size of 3 unknowns and 5 samples. It then copies the 3-value result back
 * and frees the buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace CardMaker.Common
{
    /// <summary>
    /// ネイティブコードのSVD実行クラス
    /// </summary>
    public class SVD
    {
        public const string PluginName = "svd";

        [DllImport(PluginName)]
        extern static int svd_solve(
            int dim,
            int samples,
            IntPtr x,
            IntPtr a,
            IntPtr b);

        public static bool solve(float[] x, float[] a, float[] b)
        {
            const int N = 3;
            const int SizeOfN = sizeof(float) * N;
            IntPtr nativeX = Marshal.AllocCoTaskMem(SizeOfN);

            const int M = 5;
            const int SizeOfA = sizeof(float) * M * N;
            IntPtr nativeA = Marshal.AllocCoTaskMem(SizeOfA);

            const int SizeOfB = sizeof(float) * M;
            IntPtr nativeB = Marshal.AllocCoTaskMem(SizeOfB);

            // a must hold at least 15 floats (5 by 3), b at least 5 and x at least 3, or
            // Marshal.Copy throws.
            Marshal.Copy(a, 0, nativeA, M * N);
            Marshal.Copy(b, 0, nativeB, M);

            int result = svd_solve(N, M, nativeX, nativeA, nativeB);
            Marshal.Copy(nativeX, x, 0, N);

            Marshal.FreeCoTaskMem(nativeB);
            Marshal.FreeCoTaskMem(nativeA);
            Marshal.FreeCoTaskMem(nativeX);
            // Any non-negative native return counts as success.
            return 0 <= result;
        }
    }
}
