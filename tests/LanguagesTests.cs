// Translations: Languages as ProductsMngmt.AddPrinter builds it (oem id, major version, the
// licence's language list), reading the translation file where the installer puts it
// (%ProgramFiles%\Prilaria\Office Add-In <major>\; under Mono with MONO_IOMAP=all that is
// /Prilaria/Office Add-In <major>/) and the language from HKCU\SOFTWARE\Prilaria\novaPDF <major>\<oem id>.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using OutlookAddIn;
using Xunit;

[Collection("AddIn statics")]
public class LanguagesTests : IDisposable
{
    const string FileName = "novaPDFOfficeAddinAll.lng";
    readonly string oemID = "LangTest" + Guid.NewGuid().ToString("N");
    readonly string productKey;
    readonly string folder;
    readonly string target;

    public LanguagesTests()
    {
        productKey = "SOFTWARE\\Prilaria\\" + ProductsMngmt.NOVAPDF + " " + ThisAddIn.MajorVersion;
        folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Prilaria\\Office Add-In " + ThisAddIn.MajorVersion;
        if (Path.DirectorySeparatorChar == '/')
            folder = folder.Replace('\\', '/');
        target = Path.Combine(folder, FileName);
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        File.Delete(target);
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(productKey, true))
            key?.DeleteSubKeyTree(oemID, false);
    }

    /// <summary>The translation file as shipped, from the build output.</summary>
    static string Shipped() => File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
        "Prilaria", "Office Add-In " + ThisAddIn.MajorVersion, FileName));

    /// <summary>The shipped file plus a German (7) and a Swiss German (2055, de-CH) section.</summary>
    static string WithGerman() => Shipped().Replace("\n[LanguageInfo]", "\n[LanguageInfo]\nGermanLanguageId=7\nSwissLanguageId=2055")
        + "\n[German]\n301=Als PDF speichern\n4300=%d von %s: &%s %d\n"
        + "\n[Swiss]\n301=Als PDF speichern (CH)\n";

    /// <summary>Puts the file and the registry language in place and builds Languages as AddPrinter does.</summary>
    Languages Make(string file, int lcid, string licenceLanguages)
    {
        File.WriteAllText(target, file);
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(productKey + "\\" + oemID))
        {
            key.SetValue("RegionalSettingLanguage", "0");
            key.SetValue("Language", lcid.ToString());
        }
        return new Languages(oemID, ThisAddIn.MajorVersion, licenceLanguages);
    }

    [Fact]
    public void ShippedFile_GivesEnglishTexts()
    {
        Languages lng = Make(Shipped(), 9, "<all>");
        Assert.Equal("Save as PDF", lng.GetTranslation("301"));
        Assert.Equal("Collecting bookmarks...", lng.GetTranslation("4114"));
    }

    [Fact]
    public void RegistryLanguage_IsUsed_MissingIdFallsBackToEnglish_ThenEmpty()
    {
        Languages lng = Make(WithGerman(), 7, "<all>");
        Assert.Equal("Als PDF speichern", lng.GetTranslation("301"));
        Assert.Equal("Settings", lng.GetTranslation("303"));   // not in [German]
        Assert.Equal("", lng.GetTranslation("99999"));          // in no language
    }

    [Fact]
    public void LicenceList_LimitsLanguages_OthersFallBackToEnglish()
    {
        Assert.Equal("Save as PDF", Make(WithGerman(), 7, "9").GetTranslation("301"));
        Assert.Equal("Als PDF speichern", Make(WithGerman(), 7, "9, 7").GetTranslation("301"));
        // a regional language is admitted through its neutral parent (de-CH through 7)
        Assert.Equal("Als PDF speichern (CH)", Make(WithGerman(), 2055, "9, 7").GetTranslation("301"));
    }

    [Fact]
    public void Parameters_FillEarliestPlaceholder_AmpersandBecomesUnderscore()
    {
        Languages lng = Make(WithGerman(), 7, "<all>");
        // '&' of the text becomes '_' (not a parameter's), %d / %s filled in text order, a surplus
        // placeholder stays
        Assert.Equal("1 von 5: _A&B %d", lng.GetTranslation("4300", new List<string> { "1", "5", "A&B" }));
        // the English fallback is filled too; parameters beyond the placeholders are ignored
        Assert.Equal("Save the e-mail as PDF with the PDF A printer.", lng.GetTranslation("541", new List<string> { "PDF A", "x" }));
        Assert.Equal("_Preferences...", lng.GetTranslation("224"));
    }
}
