using System;
using System.IO;
using Dratavex.Biometric;
using Xunit;

public class LicensingTests
{
    [Fact]
    public void EveryKeyIsRefusedAndNoLicenceFileIsWritten()
    {
        string previous = Environment.CurrentDirectory;
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        Environment.CurrentDirectory = dir;
        try
        {
            using (LicensingForm form = new LicensingForm("ABCD-1234"))
            {
                Assert.Equal(-1, form.Licensing("ABCD-1234"));
                Assert.Equal(-1, form.Licensing("LICENSE TEXT\nline 2"));
                Assert.False(form.Licensed());
            }
            Assert.False(File.Exists(Path.Combine(dir, "vrlic.lic")));
        }
        finally
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(dir, true);
        }
    }
}
