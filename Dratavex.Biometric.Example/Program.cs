/*
 * Example caller of Dratavex.Biometric: listens to the reader's events, captures a sample
 * synchronously and saves it, then loads a BMP file, converts it and saves it.
 *   mono Dratavex.Biometric.Example.exe [file.bmp]
 * or opens the library's licence form with a key or licence text:
 *   mono Dratavex.Biometric.Example.exe license KEY
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Dratavex.Biometric;

namespace Dratavex.Biometric.Example
{
    /// <summary>
    /// Serves both as the entry point and as the capture listener, so the callbacks below fill the
    /// fields that Main reads.
    /// </summary>
    class Program : ICaptureListener
    {
        /// <summary>
        /// Starts unset; OnAllDevicesEnumerated sets it from the SDK's thread, and Main blocks on
        /// it once after StartSDK.
        /// </summary>
        readonly ManualResetEvent enumerated = new ManualResetEvent(false);
        /// <summary>
        /// Stays null until OnPlug runs; with several readers, the last one plugged is kept.
        /// </summary>
        IBiometricCaptureDevice device;

        public void OnPlug(IBiometricCaptureDevice scanner)
        {
            device = scanner;
            Console.WriteLine("Plug: " + scanner.GetName() + ", " + scanner.GetVendor() + ", " + scanner.GetProductName() + ", " + scanner.GetSerialNumber());
        }
        public void OnUnplug(IBiometricCaptureDevice scanner) { Console.WriteLine("Unplug"); }
        public void OnBiometricFeatureDetected(IBiometricCaptureDevice scanner) { Console.WriteLine("Finger detected"); }
        public void OnBiometricFeatureLost(IBiometricCaptureDevice scanner) { Console.WriteLine("Finger lost"); }
        public void OnImageFrame(IBiometricCaptureDevice scanner, BiometricSample image) { Console.WriteLine("Image frame: " + image); }
        public void OnSampleAcquired(IBiometricCaptureDevice scanner, BiometricSample image) { Console.WriteLine("Sample acquired: " + image + ", " + image.buffer.Length + " bytes"); }
        public void OnRequestUserRemoval(IBiometricCaptureDevice scanner) { Console.WriteLine("Remove the finger"); }
        /// <summary>
        /// Setting the event here is what lets Main stop waiting before its timeout.
        /// </summary>
        public void OnAllDevicesEnumerated() { Console.WriteLine("All devices enumerated"); enumerated.Set(); }

        static void Main(string[] args)
        {
            // Only exactly two arguments with "license" first open the form; any other argument
            // list runs the capture demo.
            if (args.Length == 2 && args[0] == "license")
            {
                Application.Run(new LicensingForm(args[1]));
                return;
            }
            Program listener = new Program();
            BiometricCapture.StartSDK(listener);
            // Waits at most 5000 ms. The return value is ignored, so Main goes on even when
            // enumeration never finished.
            listener.enumerated.WaitOne(5000);
            if (listener.device != null)
            {
                listener.device.StartReader(listener);
                // The reader runs for one second, during which the callbacks above print detected,
                // frame and sample events.
                Thread.Sleep(1000);
                listener.device.StopReader(listener);
            }
            BiometricCapture.StopSDK(listener);

            // Returns null when no reader is found, which is the branch below.
            BiometricSample sample = BiometricCapture.SynchronousSampleCapture();
            if (sample == null)
            {
                Console.WriteLine("No reader");
            }
            else
            {
                sample.SaveToFile("captured.bmp", VImageFormat.BITMAP);
                Console.WriteLine("Synchronous sample " + sample + " saved to captured.bmp");
            }

            if (args.Length > 0)
            {
                // Loads the file as one grey byte per pixel with 197 as the resolution; a missing
                // file throws BiometricException.
                BiometricSample loaded = BiometricSample.LoadFromFileToRaw(args[0], 197);
                Console.WriteLine("Loaded " + args[0] + ": " + loaded + ", " + loaded.buffer.Length + " raw bytes");
                // Convert replaces the buffer with a BMP encoding, so the length printed next is
                // that file's size, not width times height.
                loaded.Convert(VImageFormat.BITMAP);
                loaded.SaveToFile("converted.bmp", VImageFormat.BITMAP);
                Console.WriteLine("Converted to " + loaded.buffer.Length + " bitmap bytes, saved to converted.bmp");
            }
        }
    }
}
