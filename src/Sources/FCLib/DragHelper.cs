/*
 * Provides an internal type whose static setup method and both constructors do nothing when
 * called.
 */
namespace FCLib
{
    using System.Runtime.CompilerServices;

    internal class DragHelper
    {
        private static bool enabled;

        /// <summary>
        /// NoInlining makes the JIT keep each call distinct.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DragHelper()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static DragHelper()
        {
        }
    }
}
