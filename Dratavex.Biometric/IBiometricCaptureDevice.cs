/*
 * A fingerprint reader reported by the SDK. BiometricCapture hands one to the ICaptureListener
 * callbacks.
 */
namespace Dratavex.Biometric
{
    public interface IBiometricCaptureDevice
    {
        string GetUniqueName();
        string GetName();
        string GetVendor();
        string GetProductName();
        string GetSerialNumber();
        void StartReader(ICaptureListener _listener);
        void StopReader(ICaptureListener _listener);
    }
}
