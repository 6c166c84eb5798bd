/*
 * Checks that LicensingForm refuses both a key and a licence text with -1, stays unlicensed and
 * writes no vrlic.lic into a temporary current directory.
 */
using System;
using System.IO;
using Dratavex.Biometric;
using Xunit;

public class LicensingTests
{
    [Fact]
    public void EveryKeyIsRefusedAndNoLicenceFileIsWritten()
    {
        using (TempWorkingDirectory cwd = new TempWorkingDirectory())
        {
            using (LicensingForm form = new LicensingForm("ABCD-1234"))
            {
                Assert.Equal(-1, form.Licensing("ABCD-1234"));
                Assert.Equal(-1, form.Licensing("LICENSE TEXT\nline 2"));
                Assert.False(form.Licensed());
            }
            Assert.False(File.Exists(Path.Combine(cwd.Dir, "vrlic.lic")));
        }
    }
}
