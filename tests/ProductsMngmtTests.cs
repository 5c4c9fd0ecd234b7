// The licence check of printer discovery: AddPrinter offers a printer only when GetKey reads
// pdfOutlook=1 from its .lic file. These tests show GetKey's refusals; they write only .lic files
// that cannot pass.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using OutlookAddIn;
using Xunit;

[Collection("AddIn statics")]
public class ProductsMngmtTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "LicTest" + Guid.NewGuid().ToString("N"));
    readonly ProductsMngmt mngmt;

    public ProductsMngmtTests()
    {
        Directory.CreateDirectory(folder);
        // the constructor needs WPF (List<ProductData>), so the instance is made without it
        mngmt = (ProductsMngmt)FormatterServices.GetUninitializedObject(typeof(ProductsMngmt));
        typeof(ProductsMngmt).GetField("StackFrame", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(mngmt, new StackFrame(true));
    }

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void GetKey_WithoutLicenceFile_GivesNoKey()
    {
        Assert.Null(mngmt.GetKey("NoSuchOem", folder));
    }

    // A valid payload under a wrong marker, then under an unknown version. The payload says
    // pdfOutlook=0, so the file cannot pass even if the marker check were broken; a broken check
    // shows as keys read from it.
    [Theory]
    [InlineData("XLIC#01")]
    [InlineData("SLIC#02")]
    public void GetKey_UnknownMarker_ReadsNoKeys(string marker)
    {
        string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes("pdfOutlook=0\nKLG=9\n"));
        File.WriteAllText(Path.Combine(folder, "Oem.lic"), marker + payload + "\r\n", Encoding.Unicode);
        var key = mngmt.GetKey("Oem", folder);
        Assert.NotNull(key);
        Assert.Empty(key);
    }
}
