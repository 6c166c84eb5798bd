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
        Assert.Equal(new byte[] { 116, 0, 255, 0, 60, 0 }, sample.buffer);
        Assert.Equal(3, sample.width);
        Assert.Equal(2, sample.height);
    }
}
