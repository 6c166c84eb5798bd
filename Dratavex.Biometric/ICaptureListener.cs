/*
 * Implemented by the library's caller and given to BiometricCapture.StartSDK. EventFilter calls
 * one method for each event bit, from the SDK's own thread.
 */
namespace Dratavex.Biometric
{
    public interface ICaptureListener
    {
        void OnPlug(IBiometricCaptureDevice scanner);
        void OnUnplug(IBiometricCaptureDevice scanner);
        void OnBiometricFeatureDetected(IBiometricCaptureDevice scanner);
        void OnBiometricFeatureLost(IBiometricCaptureDevice scanner);
        void OnImageFrame(IBiometricCaptureDevice scanner, BiometricSample image);
        void OnSampleAcquired(IBiometricCaptureDevice scanner, BiometricSample image);
        void OnRequestUserRemoval(IBiometricCaptureDevice scanner);
        void OnAllDevicesEnumerated();
    }
}
