/*
 * Installs a licence through the SDK's licence functions. A licence text is installed as it is;
 * anything the SDK does not take as a licence text is taken as a key: the SDK makes a licence
 * request for it, the request is sent to the host it names, and the answer is installed. Every
 * result code goes through BiometricException.CheckError.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace Dratavex.Biometric
{
    public static class DratavexLicense
    {
        /// <summary>
        /// Returns the licence text the SDK holds after the install.
        /// </summary>
        public static string InstallLicense(string keyOrLic)
        {
            IntPtr key = IntPtr.Zero;
            if (BiometricSdkApi.dratavexutil_installLicenseTextEx(keyOrLic, ref key) < 0)
            {
                IntPtr requestPtr = IntPtr.Zero;
                BiometricException.CheckError(BiometricSdkApi.dratavexutil_makeLicenseRequest(keyOrLic, ref requestPtr));
                try
                {
                    BiometricSdkApi.Native_LicenseRequest request = new BiometricSdkApi.Native_LicenseRequest();
                    Marshal.PtrToStructure(requestPtr, request);
                    string url = "http://" + Marshal.PtrToStringAnsi(request.ptrHost) + ":" + request.port + Marshal.PtrToStringAnsi(request.ptrPath);
                    string response;
                    using (WebClient client = new WebClient())
                    {
                        response = client.UploadString(url, Marshal.PtrToStringAnsi(request.ptrBody));
                    }
                    BiometricException.CheckError(BiometricSdkApi.dratavexutil_installLicenseResponse(requestPtr, response));
                }
                finally
                {
                    BiometricSdkApi.dratavexutil_freeLicenseRequest(ref requestPtr);
                }
            }
            else
            {
                BiometricSdkApi.dratavexutil_stringFree(ref key);
            }
            IntPtr text = IntPtr.Zero;
            BiometricException.CheckError(BiometricSdkApi.dratavexutil_getLicenseText(ref text));
            string result = Marshal.PtrToStringAnsi(text);
            BiometricSdkApi.dratavexutil_stringFree(ref text);
            return result;
        }
    }
}
