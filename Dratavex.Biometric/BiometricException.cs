/*
 * Error raised for a negative result code of the native biometric SDK. The code is kept in the
 * exception's HResult and named in its message.
 */
using System;

namespace Dratavex.Biometric
{
    public class BiometricException : Exception
    {
        public BiometricException(int code) : base("Biometric SDK error " + code)
        {
            HResult = code;
        }

        /// <summary>
        /// Throws for a negative code; 0 and positive codes pass.
        /// </summary>
        public static void CheckError(int code)
        {
            if (code < 0)
                throw new BiometricException(code);
        }
    }
}
