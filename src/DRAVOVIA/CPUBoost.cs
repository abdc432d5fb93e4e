/*
 * Both the constructor and Dispose are empty, so an instance holds no state and has no effect.
 */
using System;

namespace DRAVOVIA
{
    public class CPUBoost : IDisposable
    {
        /// <summary>
        /// CPUブースト
        /// </summary>
        public CPUBoost()
        {
        }

        public void Dispose()
        {
        }
    }
}
