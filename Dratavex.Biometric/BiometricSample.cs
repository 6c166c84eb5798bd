/*
 * Holds one fingerprint image both as a System.Drawing bitmap and as a byte buffer whose encoding
 * is named by the format field. The constructors that take a bitmap, and the SampleBitmap setter,
 * turn the bitmap into 8-bit greyscale bytes marked RAW. Convert hands the buffer to the native
 * library through BiometricSdkApi.VConvert and replaces buffer, width, height and resolution with
 * the result. LoadFromFileToRaw goes from file to native image, to bitmap bytes, to a Bitmap, and
 * back to raw, so the sample ends with both a decoded bitmap and a raw buffer.
 */
using System.Text;

using System.IO;

using System.Runtime.InteropServices;
using System;
using System.Drawing;
using U32 = System.UInt32;
using BYTE = System.Byte;
using U8 = System.Byte;
using S8 = System.SByte;
using CHAR = System.Char;
using PWSTR = System.String;
using System.Drawing.Imaging;

namespace Dratavex.Biometric
{
    public class BiometricSample
    {

        /// <summary>
        /// Multiplies pixels per centimetre by 2.54 to give the pixels per inch that
        /// Bitmap.SetResolution expects. For example, 197 px/cm becomes 500.38 dpi.
        /// </summary>
        internal const float CentimeterToInches = 2.54f;


        private BiometricModality _biometricModality;
        private BiometricDeviceType _scannerType;
        private float _resolution;
        private Bitmap _bitmap;
        public int height;
        public int width;
        public VImageFormat format;
        private int _channels;
        /// <summary>
        /// Holds bytes in the encoding named by format. After SetBuffer it holds one byte per
        /// pixel, row by row.
        /// </summary>
        public byte[] buffer;

        /// <summary>
        /// Create a new biometric sample
        /// </summary>
        /// <param name="sample">Template image</param>
        /// <param name="resolution">Sample resolution</param>
        public BiometricSample(Bitmap sample, float resolution)
        {
            // The bitmap is cloned so later changes to the caller's bitmap do not reach the
            // sample. A null bitmap gives a sample with no bitmap and no buffer, which
            // LoadFromFileToRaw then fills.
            if (sample != null)
            {
                _bitmap = (Bitmap)sample.Clone();

                _bitmap.SetResolution(resolution * CentimeterToInches, resolution * CentimeterToInches);
                // SetBuffer overwrites this with RAW, so a sample built from a bitmap always ends
                // up in RAW format.
                format = VImageFormat.BITMAP;
                width = sample.Width;
                height = sample.Height;
                _channels = 1;
                SetBuffer();
            }
            else
            {
                _bitmap = null;
            }
            _resolution = resolution;
            _biometricModality = BiometricModality.Unknown;
            _scannerType = BiometricDeviceType.Unknown;
        }

        /// <summary>
        /// Create a new biometric sample
        /// </summary>
        /// <param name="sample">Template image</param>
        /// <param name="resolution">Sample resolution</param>
        /// <param name="biometricModality">Modality</param>
        /// <param name="deviceType">Device type</param>
        public BiometricSample(Bitmap sample, float resolution, BiometricModality biometricModality, BiometricDeviceType deviceType)
        {
            if (sample != null)
            {
                _bitmap = (Bitmap)sample.Clone();

                _bitmap.SetResolution(resolution * CentimeterToInches, resolution * CentimeterToInches);
                format = VImageFormat.BITMAP;
                width = sample.Width;
                height = sample.Height;
                _channels = 1;
                SetBuffer();
            }
            else
            {
                _bitmap = null;
            }
            _resolution = resolution;
            _biometricModality = biometricModality;
            _scannerType = deviceType;
        }
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <param name="resolution">Resolution</param>
        /// <param name="channels">Number of channels</param>
        /// <param name="biometricModality">Modality</param>
        /// <param name="deviceType">Device type</param>
        public BiometricSample(int width, int height, float resolution, int channels, BiometricModality biometricModality, BiometricDeviceType deviceType)
        {
            // Creates a blank 24-bit bitmap at the given size. The buffer is left unset here;
            // setting SampleBitmap fills it.
            _bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            _bitmap.SetResolution(resolution * CentimeterToInches, resolution * CentimeterToInches);
            _resolution = resolution;
            _biometricModality = biometricModality;
            _scannerType = deviceType;
            _channels = channels;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Gets the biometric modality
        /// </summary>
        /// <returns>Biometric modality</returns>
        public BiometricModality GetBiometricModality()
        {
            return _biometricModality;
        }


        /// <summary>
        /// Gets the device type
        /// </summary>
        /// <returns>Device type</returns>
        public BiometricDeviceType GetDeviceType()
        {
            return _scannerType;
        }
        public int GetChannels()
        {
            return _channels;
        }
        /// <summary>
        /// Gets the resolution
        /// </summary>
        /// <returns>Resolution</returns>
        public float GetResolution()
        {
            return _resolution;
        }

        public override string ToString()
        {
            // Resolution is reported in pixels per centimetre, the same unit the constructors
            // take.
            return this._bitmap.Width + " x " + this._bitmap.Height + ", " + this._resolution + " pixels/cm";
        }
        private void SetBuffer()
        {
            // Allocates channels × width × height bytes. Only single-channel samples are
            // supported; any other channel count throws.
            byte[] rawBuffer = new byte[_channels * _bitmap.Width * _bitmap.Height];
            if (_channels == 1)
            {
                int count = 0;
                for (int y = 0; y < _bitmap.Height; y++)
                {
                    for (int x = 0; x < _bitmap.Width; x++)
                    {
                        Color c = _bitmap.GetPixel(x, y);
                        // Grey is the integer mean of the three colour components. For example,
                        // (200, 100, 50) gives 350 / 3 = 116, stored at index y × Width + x.
                        byte val = (byte)((c.R + c.G + c.B) / 3);
                        rawBuffer[count] = val;
                        count++;
                    }
                }

            }
            else
            {
                throw new Exception("Not Supported");
            }
            buffer = rawBuffer;
            format = VImageFormat.RAW;
        }
        /// <summary>
        /// Gets and sets the underlying bitmap of this sample
        /// </summary>
        public Bitmap SampleBitmap
        {
            get { return _bitmap; }
            set
            {
                // Stores the caller's bitmap without cloning it. SetBuffer uses the current
                // _channels, so the setter throws unless that value is 1.
                _bitmap = value;
                format = VImageFormat.BITMAP;
                SetBuffer();
                height = value.Height;
                width = value.Width;
            }
        }

        public void Convert(VImageFormat outFormat, Compression _compressionRate = Compression.DEFAULT)
        {
            // Same source and target format returns at once, without any native call.
            if (this.format == outFormat) return;
            IntPtr inImagePtr = new IntPtr();
            BiometricSdkApi.Native_BiometricImageInternal tempImg = new BiometricSdkApi.Native_BiometricImageInternal();

            try
            {
                // A failure here is ignored, and tempImg keeps the fresh managed object created
                // above.
                BiometricException.CheckError(BiometricSdkApi.InitializeBiometricImage(ref inImagePtr, ref tempImg));
            }
            catch (Exception)
            {
                //COntinue
            }
            tempImg.width = width;
            tempImg.height = height;
            // Resolution is truncated to an integer, so 19.7 becomes 19.
            tempImg.resolution = (int)_resolution;
            tempImg.channels = 1;
            tempImg.biometricModality = _biometricModality;
            tempImg.scannerType = _scannerType;
            tempImg.bufferSize = this.buffer.Length;
            tempImg.imageFormat = format;
            // Copies the managed bytes into unmanaged memory for the native side to read. This
            // block is freed once conversion has finished or failed.
            IntPtr inBuffer = Marshal.AllocHGlobal(tempImg.bufferSize);
            Marshal.Copy(buffer, 0, inBuffer, tempImg.bufferSize);
            tempImg.buffer = inBuffer;


            IntPtr outImagePtr = new IntPtr();
            Exception error = null;
            BiometricSdkApi.Native_BiometricImageInternal outTemp = new BiometricSdkApi.Native_BiometricImageInternal();

            try
            {
                BiometricException.CheckError(BiometricSdkApi.InitializeBiometricImage(ref outImagePtr, ref outTemp));

               
                // Only the target format is set on the output. VConvert writes it into outImagePtr
                // before the native call.
                outTemp.imageFormat = outFormat;
            }
            catch (Exception)
            {
                // If the output image cannot be prepared, the input copy and the native input image
                // are freed and the exception is rethrown, leaving the sample unchanged.
                Marshal.FreeHGlobal(inBuffer);
                BiometricSdkApi.DestroyBiometricImage(ref inImagePtr);
                throw;
            }
            try
            {
                int code = (BiometricSdkApi.VConvert(ref tempImg, ref outTemp, ref outImagePtr, null));
                BiometricException.CheckError(code);
                format = outFormat;

                // The new buffer takes the size reported by the native result, which can differ
                // from the input length.
                buffer = new byte[outTemp.bufferSize];
                Marshal.Copy(outTemp.buffer, this.buffer, 0, outTemp.bufferSize);
                width = outTemp.width;
                height = outTemp.height;
                _resolution = outTemp.resolution;

            }
            catch (Exception ex)
            {
                // On a failed conversion the original bytes are copied back (same length, since
                // bufferSize was taken from buffer.Length) and the dimensions are restored. The
                // format stays unchanged and the error reaches the caller once the native images
                // are released.
                Marshal.Copy(tempImg.buffer, this.buffer, 0, tempImg.bufferSize);
                width = tempImg.width;
                height = tempImg.height;
                _resolution = tempImg.resolution;
                error = ex;
            }


            Marshal.FreeHGlobal(inBuffer);

            try
            {
                // Both native image blocks are released, and errors from that step are ignored.
                BiometricException.CheckError(BiometricSdkApi.DestroyBiometricImage(ref inImagePtr));
                BiometricException.CheckError(BiometricSdkApi.DestroyBiometricImage(ref outImagePtr));

            }
            catch (Exception)
            {
            }
            if (error != null)
                throw error;





        }

        /// <param name="resolution">Resolution of image</param>
        /// <returns>Uncompressed biometric sample</returns>
        public static BiometricSample LoadFromFileToRaw(string fileName, float resolution)
        {
            BiometricSample res = new BiometricSample(null, resolution);

            IntPtr imagePtr = new IntPtr();
            IntPtr fileNamePtr = Marshal.StringToHGlobalAnsi(fileName);
            BiometricSdkApi.Native_BiometricImageInternal temp = null;
            try
            {
                // temp starts as null; InitializeBiometricImage replaces it with a new object
                // filled from the native block.
                BiometricException.CheckError(BiometricSdkApi.InitializeBiometricImage(ref imagePtr, ref temp));

                // The float resolution is truncated to an integer for the native loader.
                BiometricException.CheckError(BiometricSdkApi.VLoadFromFile(ref imagePtr, fileNamePtr, (int)resolution, ref temp));
            }
            catch (Exception)
            {
                // A file that can't be loaded is reported to the caller, after the native image is
                // released.
                BiometricSdkApi.DestroyBiometricImage(ref imagePtr);
                throw;
            }
            finally
            {
                Marshal.FreeHGlobal(fileNamePtr);
            }


            try
            {
                res.height = temp.height;
                res.width = temp.width;
                res.format = temp.imageFormat;
                res._biometricModality = temp.biometricModality;

                res._scannerType = temp.scannerType;
                res._channels = temp.channels;
                res.buffer = new byte[temp.bufferSize];
                // Copies the native pixel bytes into a managed array. The source pointer remains part
                // of the native image released at the end.
                Marshal.Copy(temp.buffer, res.buffer, 0, temp.bufferSize);
                // Converting to BITMAP yields encoded image bytes that Image.FromStream can decode.
                res.Convert(VImageFormat.BITMAP, Compression.DEFAULT);
                using (MemoryStream ms = (new MemoryStream(res.buffer)))
                {
                    
                    Bitmap bmp = (Bitmap)Image.FromStream(ms);
                   
                    // Copying into a new Bitmap detaches the result from the MemoryStream, which GDI+
                    // otherwise needs open for the image's whole lifetime.
                    res._bitmap = new Bitmap(bmp);
                    bmp.Dispose();
                }
                // Converts back so that buffer holds raw pixels while _bitmap holds the decoded image.
                res.Convert(VImageFormat.RAW, Compression.DEFAULT);
            }
            finally
            {
                try
                {
                    BiometricException.CheckError(BiometricSdkApi.DestroyBiometricImage(ref imagePtr));
                }
                catch (Exception)
                {
                }
            }
            return res;
        }


       
        public void SaveToFile(string fileName, VImageFormat format)
        {
            // Converts the sample in place, so it keeps the requested format afterwards. If the
            // conversion fails, its error is thrown and nothing is written.
            Convert(format);

            System.IO.File.WriteAllBytes(fileName, buffer);
        }
    }
}
