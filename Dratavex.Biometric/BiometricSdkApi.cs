/*
 * Exposes a native fingerprint library to managed code in two ways: fixed platform-invoke
 * declarations into VrBio.dll, and public static delegate fields whose names start with
 * "dratavex". The static constructor fills those fields at run time by looking up an export with
 * exactly the field's name. Before that, it loads helper libraries and the main biometric library,
 * picking file names by operating system and process bitness. The wrapper methods copy image
 * descriptions between managed objects and unmanaged memory with Marshal. VLoadFromFile and
 * VConvert expect an image block from InitializeBiometricImage, which is later released with
 * DestroyBiometricImage.
 */
using System;
using System.Runtime.InteropServices;
using U32 = System.UInt32;
using BYTE = System.Byte;
using U8 = System.Byte;
using S8 = System.SByte;
using CHAR = System.Char;
using PWSTR = System.String;
using System.IO;
using System.Reflection;



namespace Dratavex.Biometric
{
    internal static class BiometricSdkApi
    {
        #region Dll Imports
       
        /// <summary>
        /// Signature of the callback handed to VStartSDK. The delegate instance passed there has to
        /// stay referenced from managed code while the native side may call it; otherwise the
        /// garbage collector can reclaim it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CaptureEventDelegate(int eventType, IntPtr readerName, IntPtr biometricImage, IntPtr userData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int synchronousCapture_T(string readerName, int timeout, ref IntPtr biometricImage, ref IntPtr actualReaderName);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int getReaderString_T(IntPtr readerName, int code, ref IntPtr value);
        /// <summary>
        /// Bound by the static constructor only when the loaded library exports a symbol with this
        /// exact name. Otherwise the field stays null, so check it before invoking.
        /// </summary>
        public static getReaderString_T dratavexcap_getReaderString;
        /// <summary>
        /// The private imports are reached only through the wrapper methods further down, which
        /// first build the unmanaged image layout these functions read.
        /// </summary>
        [DllImport("VrBio.dll", EntryPoint = "VLoadImageFromFile", CallingConvention = CallingConvention.StdCall)]
        private static extern int VLoadImageFromFile(IntPtr _filename, int _resolution, ref IntPtr _image);
        [DllImport("VrBio.dll", EntryPoint = "VConvertImage", CallingConvention = CallingConvention.StdCall)]
        private static extern int VConvertImage(IntPtr _inImg, ref IntPtr _outImg);
        [DllImport("VrBio.dll", EntryPoint = "VInitializeBiometricImage", CallingConvention = CallingConvention.StdCall)]
        public static extern int VInitializeBiometricImage(ref IntPtr inImage);
        [DllImport("VrBio.dll", EntryPoint = "VDestroyBiometricImage", CallingConvention = CallingConvention.StdCall)]
        public static extern int VDestroyBiometricImage(ref IntPtr inImage);
        [DllImport("VrBio.dll", EntryPoint = "VStartSDK", CallingConvention = CallingConvention.StdCall)]
        public static extern int VStartSDK(CaptureEventDelegate _callback);
        [DllImport("VrBio.dll", EntryPoint = "VStopSDK", CallingConvention = CallingConvention.StdCall)]
        public static extern int VStopSDK();
        [DllImport("VrBio.dll", EntryPoint = "VStartReader", CallingConvention = CallingConvention.StdCall)]
        public static extern int VStartReader(IntPtr _readerName);
        [DllImport("VrBio.dll", EntryPoint = "VStopReader", CallingConvention = CallingConvention.StdCall)]
        public static extern int VStopReader(IntPtr _readerName);

        /// <summary>
        /// The template comes back through TptBuffer and TptSize. The format code is passed through
        /// unchanged from Extract.
        /// </summary>
        [DllImport("VrBio.dll", EntryPoint = "VExtract", CallingConvention = CallingConvention.StdCall)]
        private static extern int VExtract(Native_BiometricImageInternal biometricImage, ref IntPtr TptBuffer, ref int TptSize, int in_tpt_format);
        [DllImport("VrBio.dll", EntryPoint = "VMergeImage", CallingConvention = CallingConvention.StdCall)]
        private static extern int VMergeImage(IntPtr _context, ref IntPtr _image);

        [DllImport("VrBio.dll", EntryPoint = "VGetMergeResult", CallingConvention = CallingConvention.StdCall)]
        public static extern int VGetMergeResult(IntPtr context, ref IntPtr tpt_buffer, ref int tpt_size, BiometricTemplateFormat in_tpt_format);

        [DllImport("VrBio.dll", EntryPoint = "VPrepareMerge", CallingConvention = CallingConvention.StdCall)]
        public static extern int VPrepareMerge(ref IntPtr _context, BiometricModality _modality);

        [DllImport("VrBio.dll", EntryPoint = "VTerminateMerge", CallingConvention = CallingConvention.StdCall)]
        public static extern int VTerminateMerge(ref IntPtr _context);
        [DllImport("VrBio.dll", EntryPoint = "VSyncCapture", CallingConvention = CallingConvention.StdCall)]
        public static extern int VSyncCapture(string _readerName, int _timeout,ref Native_BiometricImageInternal _outImage);
        [DllImport("VrBio.dll", EntryPoint = "VListDevices", CallingConvention = CallingConvention.StdCall)]
        public static extern int VListDevices(ref IntPtr _list, ref int _n);
        [DllImport("VrBio.dll", EntryPoint = "VStringListFree", CallingConvention = CallingConvention.StdCall)]
        public static extern int VStringListFree(ref IntPtr _list);
        [DllImport("VrBio.dll", EntryPoint = "VInstallLicense", CallingConvention = CallingConvention.StdCall)]
        public static extern int VInstallLicense(string _Key, string _Config);
        #endregion

        #region API
        
        
        
        /// <summary>
        /// The calling convention in each attribute must match the native export. On a 32-bit
        /// process a mismatch between StdCall and Cdecl corrupts the stack on return.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int HLAddTemplateToDatabase_T(string ID, string template_buffer,string databaseName);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int HLClearDatabase_T(string databaseName);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int HLEnroll_T(IntPtr templateBuffer, ref int templateSize, int mode, IntPtr parentWindow);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int HLLicensing_T(string license, int mode, IntPtr parentWindow);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int HLMatch_T(IntPtr ID,ref int IDSize, string databaseName, int mode, IntPtr parentWindow);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int getMergeResultEx_T(IntPtr context, ref IntPtr tpt_buffer,ref int tpt_size, int in_tpt_format);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int prepareMerge_T(ref IntPtr context, int biometryType);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int terminateMerge_T(ref IntPtr context);
       
        /// <summary>
        /// The managed-facing image description holds pixels as a byte array and ISO parameters as
        /// a nested object. Extract converts it into Native_BiometricImageInternal before calling
        /// native code. Pack = 1 lays the fields out with no padding, so their order and sizes must
        /// match the native structure exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Native_BiometricImage
        {
            public int width;
            public int height;
            public int resolution;
            public int channels;
            public BiometricModality biometricModality;
            public BiometricDeviceType scannerType;
            public VImageFormat imageFormat;
            public int bufferSize;
            public Compression compressionRate;
            public int fingerQuality;
            [MarshalAs(UnmanagedType.Struct)]
            public Native_IsoParameters isoParam;
            public byte[] buffer;
            public IntPtr reserved;
        }
        /// <summary>
        /// Same fields in the same order as Native_BiometricImage, but isoParam and buffer are raw
        /// unmanaged pointers. This lets the whole description be copied to and from native memory
        /// with StructureToPtr and PtrToStructure. It is a class because PtrToStructure can fill an
        /// existing instance only when that instance is a reference type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Native_BiometricImageInternal
        {
            public int width;
            public int height;
            public int resolution;
            public int channels;
            public BiometricModality biometricModality;
            public BiometricDeviceType scannerType;
            public VImageFormat imageFormat;
            public int bufferSize;
            public Compression compressionRate;
            public int fingerQuality;
            /// <summary>
            /// Points to a marshalled Native_IsoParameters block. VConvert and Extract allocate it
            /// with AllocHGlobal.
            /// </summary>
            public IntPtr isoParam;
            /// <summary>
            /// Points to bufferSize bytes of image data in the encoding named by imageFormat.
            /// </summary>
            public IntPtr buffer;
            public IntPtr reserved;
          


        }
        [StructLayout(LayoutKind.Sequential)]
        public class Native_LicenseRequest
        {
            public IntPtr ptrHost;
            public Int32 port;
            public IntPtr ptrPath;
            public IntPtr ptrBody;
        }




        /// <summary>
        /// Three integer ISO settings, all zero by default. VConvert uses this default when no
        /// parameters are given, and Extract always does.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class Native_IsoParameters
        {
            public Int32 compressionMode;
            public Int32 impressionType;
            public Int32 fingerPosition;

            public Native_IsoParameters()
            {
                compressionMode = impressionType = fingerPosition = 0;
            }
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int installLicenseText_T(string text, ref IntPtr key);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int makeLicenseRequest_T(string key, ref IntPtr ptr_request);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int installLicenseResponse_T(IntPtr request, string response);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int freeLicenseRequest_T(ref IntPtr request);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int getLicenseText_T(ref IntPtr licText);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int getLicenseTextEx_T(int code, ref IntPtr licText);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int isLicensed_T();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int imageFree_T(ref IntPtr img);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int stringFree_T(ref IntPtr str);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int templateFree_T(ref IntPtr tpt);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int getProductName_T(ref IntPtr productName);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int getVersion_T(ref int major, ref int minor, ref int rev, ref int build);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int getVersionDate_T(ref int year, ref int month, ref int day);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int match_T(IntPtr tpt1, int tpt1size, IntPtr tpt2, int tpt2size);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int matchEx_T(IntPtr tpt1, int tpt1size, IntPtr tpt1Format, IntPtr tpt2, int tpt2size, IntPtr tpt2Format);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int prepareIdentificationEx_T(ref IntPtr context, IntPtr tptProbe_buf, int tptProbe_size, IntPtr tptProbe_format);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int identifyEx_T(IntPtr context, IntPtr tptGallery_buf, int tptGallery_size, IntPtr tptGallery_format);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int terminateIdentification_T(ref IntPtr context);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int mergeImage_T(IntPtr context, ref Native_BiometricImage biometricImage);

        
        /// <summary>
        /// Each of these fields is bound by name in the static constructor. Renaming a field
        /// changes the symbol it is looked up by, and an unmatched name leaves the field null.
        /// </summary>
        public static match_T dratavexbio_match;
        public static matchEx_T dratavexbio_matchEx;
        public static prepareIdentificationEx_T dratavexbio_prepareIdentificationEx;
        public static identifyEx_T dratavexbio_identifyEx;
        public static terminateIdentification_T dratavexbio_terminateIdentification;
        public static terminateMerge_T dratavexbio_terminateMerge;
        public static installLicenseText_T dratavexutil_installLicenseTextEx;
        public static makeLicenseRequest_T dratavexutil_makeLicenseRequest;
        public static installLicenseResponse_T dratavexutil_installLicenseResponse;
        public static freeLicenseRequest_T dratavexutil_freeLicenseRequest;
        public static getLicenseText_T dratavexutil_getLicenseText;
        public static getLicenseTextEx_T dratavexutil_getLicenseTextEx;
        public static isLicensed_T dratavexutil_isLincensed;
        public static imageFree_T dratavexutil_imageFree;
        public static stringFree_T dratavexutil_stringFree;
        public static templateFree_T dratavexutil_templateFree;
        public static getProductName_T dratavexutil_getProductName;
        public static getVersion_T dratavexutil_getVersion;
        public static getVersionDate_T dratavexutil_getVersionDate;


        /// <summary>
        /// Writes _imgTemp's fields into the block at _out, so _out must point to memory at least
        /// the size of Native_BiometricImageInternal, such as a block from
        /// InitializeBiometricImage. The native loader then fills that block from the file. The
        /// block is read back into the same _imgTemp object, so the caller's instance receives the
        /// width, height, format and buffer pointer. The native result code is returned as is.
        /// </summary>
        public static int VLoadFromFile(ref IntPtr _out, IntPtr _fileName, int _resolution,ref Native_BiometricImageInternal _imgTemp)
        {
            Marshal.StructureToPtr(_imgTemp, _out, true);
            int code = (VLoadImageFromFile(_fileName,_resolution, ref _out));
            // Reads from _out after the call, which is the new block if the native function
            // replaced the pointer through ref.
            Marshal.PtrToStructure(_out, _imgTemp);
            return code;
        }
        /// <summary>
        /// Prepares three unmanaged pieces: an ISO parameter block, whose address overwrites
        /// _inTemp.isoParam; a fresh copy of the input description; and the caller's output
        /// settings written into _outPtr. _outPtr must already point to an image-sized block. The
        /// settings are written there first so the native conversion starts from values such as the
        /// target imageFormat. The result is then read into a new object that replaces the caller's
        /// _outTemp reference.
        /// </summary>
        public static int VConvert(ref Native_BiometricImageInternal _inTemp, ref  Native_BiometricImageInternal _outTemp, ref IntPtr _outPtr, Native_IsoParameters _isoParam = null)
        {
            IntPtr _in = new IntPtr();
            Native_IsoParameters isoParam = _isoParam != null ? _isoParam : new Native_IsoParameters();
            _inTemp.isoParam = Marshal.AllocHGlobal(Marshal.SizeOf(isoParam));
            Marshal.StructureToPtr(isoParam, _inTemp.isoParam, true);

            _in = Marshal.AllocHGlobal(Marshal.SizeOf(_inTemp));
            Marshal.StructureToPtr(_inTemp, _in, true);
            Marshal.StructureToPtr(_outTemp, _outPtr, true);
            int code = 0;
            try
            {
                code = VConvertImage(_in, ref _outPtr);
                // A result of -20 from the conversion is returned as 0, so callers treat it as
                // success.
                if (code == -20)
                    code = 0;
            }
            finally
            {
                // The input copy and its ISO block are released whether or not the call succeeded;
                // an exception from the call reaches the caller.
                Marshal.FreeHGlobal(_in);
                Marshal.FreeHGlobal(_inTemp.isoParam);
            }
            _outTemp = new Native_BiometricImageInternal();
            // Reads from _outPtr as it stands after the call, in case the native function replaced
            // the pointer.
            Marshal.PtrToStructure(_outPtr, _outTemp);
          
            return code;
        }
        /// <summary>
        /// The native library creates an image block and returns its address in outImg. Its initial
        /// field values are read into a new managed object that replaces _inImage, so a null
        /// _inImage is acceptable, as in LoadFromFileToRaw.
        /// </summary>
        public static int InitializeBiometricImage(ref IntPtr outImg,ref Native_BiometricImageInternal _inImage)
        {
            int code = 0;
            try
            {
                code = VInitializeBiometricImage(ref outImg);
                _inImage = new Native_BiometricImageInternal();
                Marshal.PtrToStructure(outImg, _inImage);
            }
            catch (Exception)
            {
                // Only an image that the native side refused is reported by its code; any other
                // error, such as a missing library, reaches the caller.
                if (code >= 0)
                    throw;
            }
            return code;
        }
        public static int DestroyBiometricImage(ref IntPtr _inImage)
        {
            int code = 0;
            try
            {
                // The pointer is passed by ref so the native function can update the caller's
                // handle when it releases the block.
                code = VDestroyBiometricImage(ref _inImage);
            }
            catch (Exception)
            {
            }
            return code;
        }
        /// <summary>
        /// Converts the managed description to pointer form field by field. It marshals zeroed ISO
        /// parameters into one HGlobal block and copies bufferSize bytes of pixels into another.
        /// biometricImage.buffer must hold at least bufferSize bytes, or Marshal.Copy throws
        /// ArgumentOutOfRangeException before any native call.
        /// </summary>
        public static int Extract(Native_BiometricImage biometricImage,ref IntPtr TptBuffer, ref int TptSize, int in_tpt_format)
        {
            Native_BiometricImageInternal _img = new Native_BiometricImageInternal();
            // The struct arrives by value, so replacing isoParam changes only this copy. Any ISO
            // values the caller set are not passed on.
            biometricImage.isoParam = new Native_IsoParameters();

            _img.biometricModality = biometricImage.biometricModality;
            _img.bufferSize = biometricImage.bufferSize;
            _img.channels = biometricImage.channels;
            _img.compressionRate = biometricImage.compressionRate;
            _img.fingerQuality = biometricImage.fingerQuality;
            _img.height = biometricImage.height;
            _img.imageFormat = biometricImage.imageFormat;
            _img.reserved = biometricImage.reserved;
            _img.resolution = biometricImage.resolution;
            _img.scannerType = biometricImage.scannerType;
            _img.width = biometricImage.width;
            _img.isoParam = Marshal.AllocHGlobal(Marshal.SizeOf(biometricImage.isoParam));
            Marshal.StructureToPtr(biometricImage.isoParam, _img.isoParam, false);
            _img.buffer = Marshal.AllocHGlobal(biometricImage.bufferSize);
            Marshal.Copy(biometricImage.buffer, 0, _img.buffer, biometricImage.bufferSize);
            int code = 0;
            try
            {
                code = VExtract(_img, ref TptBuffer, ref TptSize, in_tpt_format);
                
            }
            finally
            {
                Marshal.FreeHGlobal(_img.isoParam);
                Marshal.FreeHGlobal(_img.buffer);
            }
            return code;
        }
        /// <summary>
        /// Allocates a new unmanaged block, whose address overwrites _inPtr, and marshals _image
        /// into it before handing it to the merge context. On a negative result the method returns
        /// early, leaving _image as it was and _inPtr pointing at the block. Otherwise the block,
        /// possibly replaced by the native side, is read back into a new _image.
        /// </summary>
        public static int MergeImage(IntPtr _context, ref IntPtr _inPtr, ref Native_BiometricImageInternal _image)
        {

            _inPtr = Marshal.AllocHGlobal(Marshal.SizeOf(_image));
            Marshal.StructureToPtr(_image, _inPtr, true);
            int code = VMergeImage(_context, ref _inPtr);
            if (code < 0) return code;
          
                _image = new Native_BiometricImageInternal();
                Marshal.PtrToStructure(_inPtr, _image);
           
            return code;
        }
        #endregion 

        /// <summary>
        /// Handle used as the owner of native dialogs. It is zero on Unix-like systems; on Windows
        /// it is whichever window is in the foreground, which may belong to another process.
        /// </summary>
        public static IntPtr GetParentWindow()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                return IntPtr.Zero;
            }
            return GetForegroundWindow();
        }

        [DllImport("dl", EntryPoint = "dlopen", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr dlopen(string filename, int flags);
        [DllImport("dl", EntryPoint = "dlsym", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string lpFileName);
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);

        /// <summary>
        /// Uses dlopen on Unix-like platforms and LoadLibrary on Windows. Both return a zero handle
        /// when the library cannot be loaded.
        /// </summary>
        private static IntPtr loadDLL(String name)
        {

            if (Environment.OSVersion.Platform == PlatformID.Unix ||
                 Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                return dlopen(name, 0x102);
            }
            return LoadLibrary(name);
        }

        /// <summary>
        /// Uses dlsym or GetProcAddress. Both return zero for a missing symbol, which the static
        /// constructor treats as "leave the field unbound".
        /// </summary>
        private static IntPtr loadMethod(IntPtr DLL, String name)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix ||
                 Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                return dlsym(DLL, name);
            }
            return GetProcAddress(DLL, name);
        }

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Writes data to folder/file and returns the full path. A null data throws IOException
        /// naming the target before anything is written.
        /// </summary>
        private static String extract(String folder, String file, byte[] data)
        {
            String target = Path.Combine(folder, file);
            if (data == null)
                throw new IOException("Missing resource " + target);
            Stream w = File.OpenWrite(target);
            w.Write(data, 0, data.Length);
            w.Close();
            return target;
        }

        private static String extract(String folder, String file)
        {
            return file;
        }
        /// <summary>
        /// Loads the library by the plain file name returned by the two-argument extract, so the
        /// platform's library search decides which copy is loaded.
        /// </summary>
        private static IntPtr extractAndLoad(String folder, String file)
        {
            return loadDLL(extract(folder, file));
        }
        /// <summary>
        /// Writes the embedded bytes first, then loads from the written path.
        /// </summary>
        private static IntPtr extractAndLoad(String folder, String file, byte[] data)
        {
            return loadDLL(extract(folder, file, data));
        }

        /// <summary>
        /// Runs once, before the first use of any member of this class. If it throws, the runtime
        /// wraps the error in TypeInitializationException, and every later access to the class
        /// fails the same way.
        /// </summary>
        static BiometricSdkApi()
        {

            /** Load native biometric library */
            String tempFile = Path.GetTempFileName();
            // GetTempFileName creates an empty file with a unique name. Deleting it and creating a
            // directory under the same name yields a fresh, uniquely named folder.
            File.Delete(tempFile);
            Directory.CreateDirectory(tempFile);

            IntPtr VBio;
            if (Environment.OSVersion.Platform == PlatformID.Unix ||
               Environment.OSVersion.Platform == PlatformID.MacOSX)
            {

                // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so the library build
                // is chosen to match the running process.
                if (IntPtr.Size == 4)
                {
                    VBio = extractAndLoad(tempFile, "libdratavexbiometric.so");
                }
                else
                {
                    VBio = extractAndLoad(tempFile, "libdratavexbiometric.so");
                }
            }
            else
            {
                if (IntPtr.Size == 4)
                {

                    // Helper libraries are loaded first so they are already in the process when
                    // VrBio.dll is loaded and resolves its imports. Their handles are not kept.
                    extractAndLoad(tempFile, "pthreadGC2-w32.dll");
                    VBio = extractAndLoad(tempFile, "VrBio.dll");
                }
                else
                {

                    extractAndLoad(tempFile, "pthreadGC2-w64.dll");
                    extractAndLoad(tempFile, "UFScanner.dll");
                    VBio = extractAndLoad(tempFile, "VrBio.dll");
                }

            }
            // The libraries are loaded by plain file name, so the folder stays empty and is removed.
            Directory.Delete(tempFile);
            /** Iterate over functions for loading */
            FieldInfo field;
            // GetFields() with no arguments returns only public fields. The delegate fields must
            // stay public, and static because SetValue is called with a null target, or they are
            // never bound.
            FieldInfo[] fields = typeof(BiometricSdkApi).GetFields();
            for (int i = 0; i < fields.Length; i++)
            {
                field = fields[i];

                // The prefix only selects which fields to bind. The full field name is used as the
                // symbol name.
                if (field.Name.StartsWith("dratavex"))
                {
                    IntPtr native_method = loadMethod(VBio, field.Name);
                    // A missing export leaves the field null without raising an error.
                    if (native_method != IntPtr.Zero)
                    {
                        // Builds a delegate of the field's own type. The calling convention comes
                        // from the UnmanagedFunctionPointer attribute on that delegate type.
                        field.SetValue(null, Marshal.GetDelegateForFunctionPointer(native_method, field.FieldType));
                    }
                }
            }
            /** End loading  */

        }


    }
}
