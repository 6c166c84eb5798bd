/*
 * Gives the capture tests a folder of two grey BMP files with known values, named by the
 * DRATAVEX_READER_DIR variable, which the library reads as a reader. A listener records every
 * callback. The tests check the event order of StartSDK and StartReader, the samples delivered,
 * and SynchronousSampleCapture with and without the folder. Parallel runs are turned off because
 * the environment variable and the current directory changed here are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Dratavex.Biometric;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A reader folder for the native stand-in: two 24-bit BMP files whose grey values are known.
/// </summary>
public sealed class ReaderFolder : IDisposable
{
    public readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    /// <summary>
    /// Grey[0] is 4 by 3 pixels and Grey[1] is 5 by 2. Their values differ, so a test can tell
    /// which file a sample came from.
    /// </summary>
    public readonly byte[][] Grey = { Pixels(4, 3, 7), Pixels(5, 2, 90) };

    public ReaderFolder()
    {
        Directory.CreateDirectory(Dir);
        Save(Path.Combine(Dir, "a.bmp"), 4, 3, Grey[0]);
        Save(Path.Combine(Dir, "b.bmp"), 5, 2, Grey[1]);
        // Set only after both files are written, so the variable never names a folder with a file
        // missing.
        Environment.SetEnvironmentVariable("DRATAVEX_READER_DIR", Dir);
    }

    static byte[] Pixels(int w, int h, int seed)
    {
        byte[] grey = new byte[w * h];
        // The cast wraps: for seed 7 and i = 11, 7 + 253 = 260 is stored as 4.
        for (int i = 0; i < grey.Length; i++) grey[i] = (byte)(seed + 23 * i);
        return grey;
    }

    public static void Save(string file, int w, int h, byte[] grey)
    {
        using (Bitmap bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb))
        {
            // Index i maps to column i % w and row i / w, the same row order as RAW buffers. Equal
            // R, G and B keep each grey value exact.
            for (int i = 0; i < grey.Length; i++) bmp.SetPixel(i % w, i / w, Color.FromArgb(grey[i], grey[i], grey[i]));
            bmp.Save(file, ImageFormat.Bmp);
        }
    }

    public void Dispose()
    {
        // Clears the variable before deleting, so later captures find no reader; the last capture
        // test relies on that.
        Environment.SetEnvironmentVariable("DRATAVEX_READER_DIR", null);
        Directory.Delete(Dir, true);
    }
}

/// <summary>Makes a new temporary directory the current one, and restores and deletes on Dispose.</summary>
public sealed class TempWorkingDirectory : IDisposable
{
    public readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    /// <summary>
    /// Read when the object is built, before the constructor changes the current directory.
    /// </summary>
    readonly string previous = Environment.CurrentDirectory;

    public TempWorkingDirectory()
    {
        Directory.CreateDirectory(Dir);
        Environment.CurrentDirectory = Dir;
    }

    public void Dispose()
    {
        // Restoring first means the directory being deleted is no longer the current one.
        Environment.CurrentDirectory = previous;
        Directory.Delete(Dir, true);
    }
}

public class Recorder : ICaptureListener
{
    /// <summary>
    /// Callbacks arrive on the SDK's own thread, so both lists are changed and read only under a
    /// lock on Events.
    /// </summary>
    public readonly List<string> Events = new List<string>();
    public readonly List<BiometricSample> Samples = new List<BiometricSample>();
    public IBiometricCaptureDevice Device;

    void Add(string evt, BiometricSample sample = null)
    {
        lock (Events)
        {
            Events.Add(evt);
            if (sample != null) Samples.Add(sample);
        }
    }

    /// <summary>
    /// Polls up to 1000 times with 10 ms sleeps, about ten seconds, checking done under the same
    /// lock. Returns false on timeout.
    /// </summary>
    public bool WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 1000; i++)
        {
            lock (Events) if (done()) return true;
            Thread.Sleep(10);
        }
        return false;
    }

    public void OnPlug(IBiometricCaptureDevice scanner) { Device = scanner; Add("plug"); }
    public void OnUnplug(IBiometricCaptureDevice scanner) { Add("unplug"); }
    public void OnBiometricFeatureDetected(IBiometricCaptureDevice scanner) { Add("detected"); }
    public void OnBiometricFeatureLost(IBiometricCaptureDevice scanner) { Add("lost"); }
    public void OnImageFrame(IBiometricCaptureDevice scanner, BiometricSample image) { Add("frame"); }
    public void OnSampleAcquired(IBiometricCaptureDevice scanner, BiometricSample image) { Add("sample", image); }
    public void OnRequestUserRemoval(IBiometricCaptureDevice scanner) { Add("removal"); }
    public void OnAllDevicesEnumerated() { Add("enumerated"); }
}

public class CaptureTests
{
    [Fact]
    public void StartSdkReportsThePlugAndTheEndOfEnumeration()
    {
        using (new ReaderFolder())
        {
            Recorder recorder = new Recorder();
            BiometricCapture.StartSDK(recorder);
            Assert.True(recorder.WaitFor(() => recorder.Events.Contains("enumerated")));
            BiometricCapture.StopSDK(recorder);
            // One reader gives exactly a plug followed by the end of enumeration.
            Assert.Equal(new[] { "plug", "enumerated" }, recorder.Events);
        }
    }

    [Fact]
    public void ReaderFromPlugDeliversTheFolderImagesAsSamples()
    {
        using (ReaderFolder folder = new ReaderFolder())
        {
            Recorder recorder = new Recorder();
            BiometricCapture.StartSDK(recorder);
            Assert.True(recorder.WaitFor(() => recorder.Device != null));
            IBiometricCaptureDevice device = recorder.Device;
            Assert.Equal("Dratavex folder reader", device.GetName());
            Assert.Equal("Dratavex stand-in", device.GetVendor());
            Assert.Equal("BMP folder reader", device.GetProductName());
            Assert.Equal(folder.Dir, device.GetSerialNumber());

            device.StartReader(recorder);
            // Twelve events are plug and enumerated plus five per image (detected, frame, sample,
            // removal, lost) for each of the two files.
            Assert.True(recorder.WaitFor(() => recorder.Samples.Count == 2 && recorder.Events.Count == 12));
            device.StopReader(recorder);
            BiometricCapture.StopSDK(recorder);

            Assert.Equal(new[] { "plug", "enumerated", "detected", "frame", "sample", "removal", "lost" }, recorder.Events.GetRange(0, 7));
            Assert.Equal(folder.Grey[0], recorder.Samples[0].buffer);
            Assert.Equal(folder.Grey[1], recorder.Samples[1].buffer);
            Assert.Equal(5, recorder.Samples[1].width);
            // After StopSDK the device refuses to start again with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => device.StartReader(recorder));
        }
    }

    [Fact]
    public void SynchronousCaptureTakesTheNextImageAndNullWithoutReader()
    {
        using (ReaderFolder folder = new ReaderFolder())
        {
            byte[] first = BiometricCapture.SynchronousSampleCapture().buffer;
            byte[] second = BiometricCapture.SynchronousSampleCapture().buffer;
            byte[] third = BiometricCapture.SynchronousSampleCapture().buffer;
            Assert.Contains(first, folder.Grey);
            // Successive captures alternate between the two files, so the third returns the same
            // image as the first.
            Assert.NotEqual(first, second);
            Assert.Equal(first, third);
        }
        // Outside the using block the variable is cleared, so no reader exists and null comes
        // back.
        Assert.Null(BiometricCapture.SynchronousSampleCapture());
    }
}
