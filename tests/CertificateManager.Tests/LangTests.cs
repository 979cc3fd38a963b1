/*
 * Checks that Lang.Translate falls back to the current culture's language when AppControl.ini
 * stores none. The test lays out a fresh install and writes, in UTF-16, an empty [localisation]
 * section and a langpt.ini holding one V15 entry. It then switches the culture to pt-BR and
 * expects the Portuguese text back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Xunit;

namespace CertificateManager.Tests
{
    /// <summary>
    /// CertificateManager's translations, read in this process from an install of its own.
    /// </summary>
    public class LangTests
    {
        [Fact]
        public void TranslatesIntoTheSystemLanguageWhenNoneIsStored()
        {
            string folder = Path.Combine(Path.GetTempPath(), "certificatemanager-lang-" + Guid.NewGuid().ToString("N"));
            var install = new Install(folder, Path.Combine(folder, "www"));
            // Before this process first reads the registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
            File.WriteAllText(Path.Combine(install.Files, "AppControl.ini"), "[localisation]\r\n", Encoding.Unicode);
            File.WriteAllText(Path.Combine(install.Files, "langpt.ini"), "[V15]\r\nErrorLoadingConfiguration=Erro ao carregar a configuração\r\n", Encoding.Unicode);
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("pt-BR");

                Assert.Equal("Erro ao carregar a configuração", Lang.Translate("V15", "ErrorLoadingConfiguration"));
            }
            finally
            {
                // CurrentCulture belongs to the thread, so it is restored in finally; otherwise
                // later tests on this thread would run under pt-BR.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
