using System;
using System.Globalization;
using Newtonsoft.Json;

using Scout.Common14;

namespace Scout.App14
{
    /// <summary>
    /// The tray app's settings, saved per user. Setting a new Language raises CultureChanged with
    /// the matching culture: French is fr-CA and English is en-US.
    /// </summary>
    public class AppConfig : Config
    {
        // French until another language is saved.
        private eLanguage _Language = eLanguage.French;

        public eLanguage Language
        {
            get { return _Language; }
            set
            {
                if (value != _Language)
                {
                    _Language = value;
                    if (CultureChanged != null)
                        CultureChanged(Culture);
                }
            }
        }

        [JsonIgnore]
        public CultureInfo Culture
        {
            get { return new CultureInfo(Language == eLanguage.English ? "en-US" : "fr-CA"); }
        }

        public event Action<CultureInfo> CultureChanged;
    }
}
