using System.Configuration;

namespace Telvinia.AutoTranslation
{
    /// <summary>
    /// Base addresses of the translation services, from the appSettings keys of the same name;
    /// the services' own addresses are the defaults.
    /// </summary>
    public static class TranslationServiceAddresses
    {
        public static string DeepL = Setting("DeepLAddress", "https://api.deepl.com");
        public static string Google = Setting("GoogleAddress", "https://www.googleapis.com");
        public static string Microsoft = Setting("MicrosoftAddress", "https://api.microsofttranslator.com");
        public static string MicrosoftLanguages = Setting("MicrosoftLanguagesAddress", "http://api.microsofttranslator.com");

        private static string Setting(string key, string standard)
        {
            try
            {
                string v = ConfigurationManager.AppSettings[key];
                return string.IsNullOrEmpty(v) ? standard : v.TrimEnd('/');
            }
            catch (ConfigurationErrorsException)
            {
                return standard;
            }
        }
    }
}
