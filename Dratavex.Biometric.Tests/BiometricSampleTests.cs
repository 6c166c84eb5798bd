/*
 * Checks BiometricSample's conversions. A System.Drawing bitmap becomes RAW grey bytes. A BMP file
 * from ReaderFolder keeps its grey values and its resolution through saving, reloading and
 * converting back to RAW.
 */
using System;
using System.IO;
using System.Drawing;
using Dratavex.Biometric;
using Xunit;

public class BiometricSampleTests
{
    [Fact]
    public void SampleFromBitmapHoldsGreyMeanPerPixelInRowOrderAsRaw()
    {
        Bitmap bmp = new Bitmap(3, 2);
        bmp.SetPixel(0, 0, Color.FromArgb(200, 100, 50));
        bmp.SetPixel(2, 0, Color.FromArgb(255, 255, 255));
        bmp.SetPixel(1, 1, Color.FromArgb(30, 60, 90));

        BiometricSample sample = new BiometricSample(bmp, 197);

        Assert.Equal(VImageFormat.RAW, sample.format);
        // Row order gives pixels (0,0),(1,0),(2,0),(0,1),(1,1),(2,1). (200+100+50)/3 is 116.67 and
        // is expected as 116, (30+60+90)/3 is 60, and pixels never set are 0.
        Assert.Equal(new byte[] { 116, 0, 255, 0, 60, 0 }, sample.buffer);
        Assert.Equal(3, sample.width);
        Assert.Equal(2, sample.height);
    }
}

public class SampleFileTests
{
    [Fact]
    public void LoadedFileConvertsToABitmapThatOpensAsTheSamePicture()
    {
        using (ReaderFolder folder = new ReaderFolder())
        {
            BiometricSample sample = BiometricSample.LoadFromFileToRaw(Path.Combine(folder.Dir, "a.bmp"), 197);
            Assert.Equal(VImageFormat.RAW, sample.format);
            Assert.Equal(folder.Grey[0], sample.buffer);
            // The RAW sample still exposes a bitmap of the file's 4-pixel width.
            Assert.Equal(4, sample.SampleBitmap.Width);

            string saved = Path.Combine(folder.Dir, "saved.bmp");
            sample.SaveToFile(saved, VImageFormat.BITMAP);
            Assert.Equal(VImageFormat.BITMAP, sample.format);
            using (Bitmap bmp = new Bitmap(saved))
            {
                Assert.Equal(3, bmp.Height);
                // Pixel (1,1) of a 4-wide image is raw index 1*4+1 = 5, and in a grey BMP its
                // green channel equals that grey value.
                Assert.Equal(folder.Grey[0][5], bmp.GetPixel(1, 1).G);
            }
            BiometricSample reloaded = BiometricSample.LoadFromFileToRaw(saved, 197);
            Assert.Equal(folder.Grey[0], reloaded.buffer);

            sample.Convert(VImageFormat.RAW);
            Assert.Equal(folder.Grey[0], sample.buffer);
            Assert.Equal(197, sample.GetResolution());

            // Marking the RAW buffer as BITMAP means the next save is expected to throw and to
            // leave no file behind.
            sample.format = VImageFormat.BITMAP;
            string raw = Path.Combine(folder.Dir, "saved.raw");
            Assert.Throws<BiometricException>(() => sample.SaveToFile(raw, VImageFormat.RAW));
            Assert.False(File.Exists(raw));
        }
    }

    [Fact]
    public void LoadingAMissingFileFails()
    {
        Assert.Throws<BiometricException>(() => BiometricSample.LoadFromFileToRaw(Path.Combine(Path.GetTempPath(), "no-such-file.bmp"), 197));
    }
}
