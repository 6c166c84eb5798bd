/*
 * Wraps a native fingerprint capture library behind static calls and reports its events to one
 * listener. StartSDK stores the listener and registers EventFilter as the native callback, and a
 * GCHandle holds the delegate until StopSDK clears the listener and frees it. Each callback passes
 * a bitmask of events, a reader name, an optional image pointer and a handle. EventFilter maps the
 * name to one shared BiometricScannerImpl per name, turns any image into a gray Bitmap, and calls
 * the listener once per set bit. StartReader and StopReader need the listener stored by StartSDK,
 * while SynchronousSampleCapture lists readers and captures one sample from the first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dratavex.Biometric
{
    /// <summary>
    /// This class wraps the low level C API exposed by the BiometricSDK. 
    /// It proposes a set of C# native functionnalities to allow easy developement 
    /// of applications that use biometric scanners.
    /// </summary>
    public static class BiometricCapture
    {
        #region Scanners Implementation
        /// <summary>
        /// Private implementation of IBiometricCaptureDevice that wrappes common functions
        /// from the biometric sdk.
        /// </summary>
        private class BiometricScannerImpl : IBiometricCaptureDevice
        {
            /// <summary>
            /// The value is passed as an int to dratavexcap_getReaderString to choose which string
            /// the reader reports. GetName asks for FriendlyName, not UniqueName.
            /// </summary>
            private enum StringCodes
            {
                UniqueName = 0,
                FriendlyName = 1,
                VendorName = 2,
                ProductName = 3,
                SerialNumber = 4
            }
            /// <summary>
            /// List of existing scanners.
            /// </summary>
            private static Dictionary<string, IBiometricCaptureDevice> _scannerByName = new Dictionary<string, IBiometricCaptureDevice>();

            private string _name;
            private IntPtr _scannerHandle;

            /// <summary>
            /// Gets a scanner by unique name. If no implementation instance exists, the instance will be created.
            /// This function returns always instance of singleton of the implementation.
            /// </summary>
            /// <param name="name">Identifies the scanner.</param>
            /// <param name="scannerHandle">Scanner handle.</param>
            /// <returns>Implementation Instance. </returns>
            public static IBiometricCaptureDevice GetScannerByUniqueName(string name, IntPtr scannerHandle)
            {
                // The static _scannerByName makes every lookup of one name return the same
                // instance. For example, the first event for reader "A" with userData h1 creates
                // and stores an instance holding h1. A later event for "A" with h2 returns that
                // same instance, now holding h2.
                bool impl_alreadyInstantiated = false;

                if (!_scannerByName.ContainsKey(name))
                {
                    _scannerByName.Add(name, new BiometricScannerImpl(name, scannerHandle));
                }
                else
                {
                    impl_alreadyInstantiated = true;
                }

                IBiometricCaptureDevice impl;
                _scannerByName.TryGetValue(name, out impl);

                // It's one again this object
                if (impl_alreadyInstantiated)
                {
                    // Update the scanners handle to point to this new one
                    ((BiometricScannerImpl)impl).SetScannerHandle(scannerHandle);
                }

                return impl;
            }

            /// <summary>
            /// Protected constructor, ensures that there will be no duplicated implementation instances for the same
            /// scanner handle.
            /// </summary>
            /// <param name="scannerHandle">A sensor handle (BiometricSDK)</param>
            protected BiometricScannerImpl(string name, IntPtr scannerHandle)
            {
                _name = name;
                _scannerHandle = scannerHandle;
            }

            #region IBiometricScanner Members

            /// <summary>
            /// Compare this scanner with a given obj and return true if the passed object
            /// is a scanner object with the same name.
            /// </summary>
            /// <param name="obj">Object to compare with.</param>
            /// <returns>true if the object is the same, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                // Equality compares unique names, the same name GetHashCode below uses.
                if (!(obj is IBiometricCaptureDevice))
                    return false;

                IBiometricCaptureDevice scanner = (IBiometricCaptureDevice)obj;
                return this.GetUniqueName().Equals(scanner.GetUniqueName());
            }

            public string GetUniqueName()
            {
                return _name;
            }

            public string GetName()
            {
                return GetSensorString(StringCodes.FriendlyName);
            }

            public string GetVendor()
            {
                return GetSensorString(StringCodes.VendorName);
            }

            public string GetProductName()
            {
                return GetSensorString(StringCodes.ProductName);
            }

            public string GetSerialNumber()
            {
                return GetSensorString(StringCodes.SerialNumber);
            }

            /// <summary>
            /// Sets a new scanner handle.
            /// </summary>
            /// <param name="scannerHandle">New scanner handle.</param>
            void SetScannerHandle(IntPtr scannerHandle)
            {
                _scannerHandle = scannerHandle;
            }

            /// <summary>
            /// Explicitly starts the reader.
            /// </summary>
            public void StartReader(ICaptureListener _listener)
            {
                // The check is on the static listener stored by StartSDK with a non-null argument,
                // not on the parameter. Without a StartSDK call, or after StopSDK, this throws
                // ArgumentNullException.
                if (BiometricCapture.listener == null)
                    throw new ArgumentNullException("BiometricCapture.listener");

                // The name is copied into unmanaged ANSI memory for the native call and released
                // afterwards, also when the call fails.
                IntPtr namePtr = Marshal.StringToHGlobalAnsi(_name);
                try
                {
                    BiometricException.CheckError(BiometricSdkApi.VStartReader(namePtr));
                }
                finally
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }

            /// <summary>
            /// Explicitly stops the scanner.
            /// </summary>
            public void StopReader(ICaptureListener _listener)
            {
                // Same precondition and name marshalling as StartReader, calling VStopReader
                // instead.
                if (BiometricCapture.listener == null)
                    throw new ArgumentNullException("BiometricCapture.listener");

                IntPtr namePtr = Marshal.StringToHGlobalAnsi(_name);
                try
                {
                    BiometricException.CheckError(BiometricSdkApi.VStopReader(namePtr));
                }
                finally
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }

            /// <summary>
            /// Internal call to native library
            /// </summary>
            string GetSensorString(StringCodes code)
            {
                // The native side hands back its own string through stringPtr. That string is
                // copied into a managed string and released with dratavexutil_stringFree, and
                // namePtr is freed on both the normal path and the exception path.
                IntPtr namePtr = Marshal.StringToHGlobalAnsi(_name);
                IntPtr stringPtr = new IntPtr();
                string result;

                try
                {
                    BiometricException.CheckError(BiometricSdkApi.dratavexcap_getReaderString(namePtr, (int)code, ref stringPtr));

                    // A zero pointer yields "". Any exception, including an error code raised by
                    // CheckError, yields null instead.
                    if(stringPtr != IntPtr.Zero)
                    {
                        result = Marshal.PtrToStringAnsi(stringPtr);
                        BiometricException.CheckError(BiometricSdkApi.dratavexutil_stringFree(ref stringPtr));
                    }
                    else
                    {
                        result = "";
                    }
                }
                catch (Exception)
                {
                    Marshal.FreeHGlobal(namePtr);
                    return null;
                }

                Marshal.FreeHGlobal(namePtr);
                return result;
            }

            #endregion
            /// <summary>
            /// Gets the string representation of this scanner (unique name).
            /// </summary>
            /// <returns>Unique name</returns>
            public override string ToString()
            {
                return _name;
            }

            /// <summary>
            /// Gets a hash code for this scanner, computed from its unique name.
            /// </summary>
            /// <returns>Hash code for this scanner</returns>
            public override int GetHashCode()
            {
                // Hash follows _name, the same key used in _scannerByName.
                return _name.GetHashCode();
            }
        }

      
        #endregion

        #region Captured contents

        /// <summary>
        /// Internal class used to provide information about the kinf of event that occured during 
        /// capture.
        /// </summary>
        private enum CaptureEventType
        {
            /// <summary>
            /// Each member is a single bit because the native eventType is a bitmask that can carry
            /// several events at once; EventFilter tests every bit.
            /// </summary>
            DeviceUnplug = 0x01,
            DevicePlug = 0x02,
            BiometricFeatureLost = 0x04,
            BiometricFeatureDetected = 0x08,
            ImageFrame = 0x10,
            SampleAcquired = 0x20,
            RequestUserRemoval = 0x40,
            AllDevicesEnumerated = 0x80
        }

        /// <summary>
        /// Listener assigned to sdk event notification.
        /// </summary>
		private static ICaptureListener listener = null;

        /// <summary>
        /// Need to keep track of object to cehck allocated memory
        /// </summary>
        static GCHandle _eventDelegateGCHandle;

        #endregion

        #region Bitmap / BiometricImage conversion

        /// <summary>
        /// Converts a BiometricImage instance to a bitmap.
        /// </summary>
        /// <param name="biometricImage">An instance of BiometricImage</param>
        /// <returns>The bitmap that matches the image</returns>
        private static Bitmap NativeBiometricImageToBitmap(IntPtr biometricImage, out BiometricModality biometricType, out BiometricDeviceType scannerType)
        {
            // Reads the native image descriptor at biometricImage and builds a 24-bit gray Bitmap
            // from it. With a zero pointer no bitmap is made: null is returned, and the out values
            // come from the default-constructed descriptor.
            BiometricSdkApi.Native_BiometricImageInternal imageStruct = new BiometricSdkApi.Native_BiometricImageInternal();
            Bitmap map = null;

            // Retrieve the content of the buffer
            if (biometricImage != IntPtr.Zero)
            {
                // Convert it to a struct
                Marshal.PtrToStructure(biometricImage, imageStruct);

                // Allocate the image buffer
                byte[] buffer = new byte[imageStruct.width * imageStruct.height];
                // The image holds one byte per pixel, so the managed buffer has width*height
                // bytes. A bufferSize larger than that makes Marshal.Copy throw. The pixels are
                // copied out, so the bitmap no longer depends on the native buffer.
                Marshal.Copy(imageStruct.buffer, buffer, 0, imageStruct.bufferSize);

                // Create a map (The image is supposed to be grayscale only)
                map = new Bitmap(imageStruct.width, imageStruct.height, PixelFormat.Format24bppRgb);
                // Resolution is multiplied by 2.54 here, and callers divide HorizontalResolution
                // by 2.54. The sample therefore gets back about the native value: 200 becomes 508
                // here and 200 again in the caller.
                map.SetResolution(imageStruct.resolution * BiometricSample.CentimeterToInches, imageStruct.resolution * BiometricSample.CentimeterToInches);

                // Go thru imagebuffer and fill bitmap
                for (int j = 0, i = 0; j < map.Height; j++)
                {
                    for (int k = 0; k < map.Width; k++)
                    {
                        // The walk is row-major and i keeps counting across rows, so pixel (k, j)
                        // reads byte j*width+k. For width 3, pixel (1, 2) reads byte 7. Each gray
                        // byte fills R, G and B alike.
                        byte value = buffer[i++];
                        map.SetPixel(k, j, Color.FromArgb(value, value, value));
                    }
                }
            }

            // Set Type and device.
            biometricType = imageStruct.biometricModality;
            scannerType = imageStruct.scannerType;

            // return this etheral map
            return map;
        }

        #endregion

        #region StartSDK / Stop SDK
        /// <summary>
        /// Synchronously captures a sample. 
        /// </summary>
		public static BiometricSample SynchronousSampleCapture(int timeOut = 0)
        {
            // Request the list of devices
            IntPtr devicesPtr = new IntPtr();
            // The native call returns a reader count and a block of name pointers, which the
            // helper below turns into managed strings.
            string[] devices = null;
            int deviceCount = 0;

            // Check for error
            BiometricException.CheckError(BiometricSdkApi.VListDevices(ref devicesPtr, ref deviceCount));

            // Marshal devices
            MarshalUnmanagedStrArray2ManagedStrArray(devicesPtr, deviceCount,
                                                        out devices);

            // Check if we have atleast one device
            if (deviceCount < 1)
                return null;

            // Build a resulting image
            BiometricSdkApi.Native_BiometricImageInternal image = new BiometricSdkApi.Native_BiometricImageInternal();
            // With no readers the method has already returned null. Otherwise the capture always
            // uses the first listed reader, and timeOut is passed through unchanged.
            BiometricException.CheckError(BiometricSdkApi.VSyncCapture(devices[0], timeOut, ref image));

            BiometricModality biometricType;
            BiometricDeviceType scannerType;
            IntPtr biometricImage = new IntPtr();

            // Convert to a nativeBiometricImage
            biometricImage = Marshal.AllocHGlobal(Marshal.SizeOf(image));
            // The filled descriptor is copied into unmanaged memory because
            // NativeBiometricImageToBitmap reads from a pointer, the same form EventFilter
            // receives. The block is freed right after conversion because the bitmap holds its own
            // copy of the pixels.
            Marshal.StructureToPtr(image, biometricImage, true);

            Bitmap bmp = NativeBiometricImageToBitmap(biometricImage, out biometricType, out scannerType);
            Marshal.FreeHGlobal(biometricImage);
            // Dividing by 2.54 undoes the scaling applied by SetResolution.
            return new BiometricSample(bmp, bmp.HorizontalResolution / BiometricSample.CentimeterToInches, biometricType, scannerType);
        }

        /// <summary>
        /// Starts the BiometricSDK (re) notification events.
        /// </summary>
        public static void StartSDK(ICaptureListener _listener)
        {
            // Only a non-null listener replaces the stored one and registers EventFilter as the
            // native callback. A null argument starts the SDK with no callback and leaves any
            // previously stored listener in place.
            if (_listener != null)
            { 
                listener = _listener;

                // We have to build the delegate to get notification of events.
                BiometricSdkApi.CaptureEventDelegate evtDelegate = new BiometricSdkApi.CaptureEventDelegate(EventFilter);

                // Allocate memory for the event delegate.
                _eventDelegateGCHandle = GCHandle.Alloc(evtDelegate, GCHandleType.Normal);
                BiometricException.CheckError(BiometricSdkApi.VStartSDK(evtDelegate));
                return;
                
            }
            BiometricException.CheckError(BiometricSdkApi.VStartSDK(null));
        }

        /// <summary>
        /// Stops the sdk and free memory from allocated structures.
        /// </summary>
		public static void StopSDK(ICaptureListener listener)
        {
            // The parameter shadows the static field, hence the qualified name. Clearing the field
            // also makes StartReader and StopReader throw until StartSDK stores a listener again.
            BiometricCapture.listener = null;
            BiometricException.CheckError(BiometricSdkApi.VStopSDK());
            // IsAllocated prevents freeing a handle twice, or freeing one that was never
            // allocated, as when StopSDK runs twice or StartSDK only ran with a null listener.
            if (_eventDelegateGCHandle.IsAllocated)
                _eventDelegateGCHandle.Free();
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// This functions gathers that native sample and registers it.
        /// </summary>
        private static void EventFilter(int eventType, IntPtr readerName, IntPtr nativeBiometricImage, IntPtr userData)
        {
            // Runs as the native callback. The whole body sits in try/catch so that no exception,
            // including one thrown by a listener method, travels back into native code; errors
            // only reach the console.
            try
            {
                // Retrieve the scanner involved in the event using the readerName.
                IBiometricCaptureDevice scanner = BiometricScannerImpl.GetScannerByUniqueName(
                                                Marshal.PtrToStringAnsi(readerName), userData);

                // Output arguments and sample.
                BiometricModality biometricType;
                BiometricDeviceType scannerType;
                // A sample is built only when the event carries an image pointer. Otherwise
                // ImageFrame and SampleAcquired listeners receive null. When a sample is built,
                // every callback for this event shares it.
                BiometricSample sample = null;

                // Gather the biometric image.
                if (nativeBiometricImage != IntPtr.Zero)
                {
                    Bitmap bmp = NativeBiometricImageToBitmap(nativeBiometricImage, out biometricType, out scannerType);
                    sample = new BiometricSample(bmp, bmp.HorizontalResolution / BiometricSample.CentimeterToInches, biometricType, scannerType);
                }

                // Notify the listener as many time as needed.
                foreach (CaptureEventType evt in Enum.GetValues(typeof(CaptureEventType)))
                {
                    // Enum.GetValues returns members in ascending order, so bits are handled from
                    // 0x01 upward. An eventType of 0x28 calls OnBiometricFeatureDetected (0x08)
                    // and then OnSampleAcquired (0x20).
                    if ((eventType & (int)evt) != 0)
                    {
                        // A new member of CaptureEventType needs a matching case here to reach the
                        // listener.
                        switch (evt)
                        {
                            case CaptureEventType.DevicePlug:
                                listener.OnPlug(scanner);
                                break;
                            case CaptureEventType.DeviceUnplug:
                                listener.OnUnplug(scanner);
                                break;
                            case CaptureEventType.BiometricFeatureDetected:
                                listener.OnBiometricFeatureDetected(scanner);
                                break;
                            case CaptureEventType.BiometricFeatureLost:
                                listener.OnBiometricFeatureLost(scanner);
                                break;
                            case CaptureEventType.ImageFrame:
                                listener.OnImageFrame(scanner, sample);
                                break;
                            case CaptureEventType.SampleAcquired:
                                listener.OnSampleAcquired(scanner, sample);
                                break;
                            case CaptureEventType.RequestUserRemoval:
                                listener.OnRequestUserRemoval(scanner);
                                break;

                            case CaptureEventType.AllDevicesEnumerated:
                                // OnAllDevicesEnumerated takes no scanner, although the scanner
                                // lookup by readerName has already run for this event.
                                listener.OnAllDevicesEnumerated();
                                break;                                
                        }
                    }
                }
            }
            catch (Exception ex)
            {
               
                Console.WriteLine("Error" + ex.Message);
            }

        }

        /// <summary>
        /// Converts an unmanaged const string to a managed C# string.
        /// Note : This does not deallocate the unmannaged memory block.
        /// </summary>
        /// <param name="nativeStr">Pointer to native const char</param>
        private static string NativeStrToString(IntPtr nativeStr)
        {
            // A zero pointer gives an empty string rather than null, and the pointed-to memory is
            // not released here.
            string result = "";

            if (nativeStr != IntPtr.Zero)
            {
                result = Marshal.PtrToStringAnsi(nativeStr);
            }

            return result;
        }

        /// <summary>
        /// pUnmanagedStringArray is read as StringCount consecutive pointers, each to an ANSI
        /// string. The pointers are copied first, then each string is copied into the managed
        /// array; nothing is freed here.
        /// </summary>
        private static void MarshalUnmanagedStrArray2ManagedStrArray(IntPtr pUnmanagedStringArray, int StringCount,
                                                           out string[] ManagedStringArray)
        {
            IntPtr[] pIntPtrArray = new IntPtr[StringCount];
            ManagedStringArray = new string[StringCount];
            Marshal.Copy(pUnmanagedStringArray, pIntPtrArray, 0, StringCount);

            for (int i = 0; i < StringCount; i++)
                ManagedStringArray[i] = Marshal.PtrToStringAnsi(pIntPtrArray[i]);
        }
        #endregion
    }
}
