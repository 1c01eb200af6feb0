/*
 * Reports whether the code runs on Mono by checking whether the Mono.Runtime type can be loaded.
 */
using System;

namespace GARMEREL.Response.HardwareShims.Easirespond.Helpers
{
    public static class MonoHelpers
    {
        public static bool IsMono
        {
            get { return Type.GetType("Mono.Runtime") != null; }
        }
    }
}
