namespace Scout.Common14 {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    ///   French is the neutral culture; English comes from the en-US satellite.
    /// </summary>
    public class Localization {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Localization() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Scout.Common14.Localization", typeof(Localization).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Adaptateur.
        /// </summary>
        public static string Adapter {
            get {
                return ResourceManager.GetString("Adapter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Annuler.
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Fermer.
        /// </summary>
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Quitter.
        /// </summary>
        public static string Exit {
            get {
                return ResourceManager.GetString("Exit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Aide.
        /// </summary>
        public static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Langue.
        /// </summary>
        public static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Table miroir.
        /// </summary>
        public static string MirrorTable {
            get {
                return ResourceManager.GetString("MirrorTable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Adaptateur PDV.
        /// </summary>
        public static string Module {
            get {
                return ResourceManager.GetString("Module", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ouvrir.
        /// </summary>
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PDV.
        /// </summary>
        public static string POS {
            get {
                return ResourceManager.GetString("POS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Jumeler.
        /// </summary>
        public static string Pair {
            get {
                return ResourceManager.GetString("Pair", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Jumelage.
        /// </summary>
        public static string Pairing {
            get {
                return ResourceManager.GetString("Pairing", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Clé de jumelage.
        /// </summary>
        public static string PairingKey {
            get {
                return ResourceManager.GetString("PairingKey", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Restock.
        /// </summary>
        public static string Platform {
            get {
                return ResourceManager.GetString("Platform", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reconfigurer.
        /// </summary>
        public static string Reconfigure {
            get {
                return ResourceManager.GetString("Reconfigure", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to L'adaptateur est déjà jumelé. Remplacer la clé ?.
        /// </summary>
        public static string ReconfigureWarning {
            get {
                return ResourceManager.GetString("ReconfigureWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Redémarrer.
        /// </summary>
        public static string Restart {
            get {
                return ResourceManager.GetString("Restart", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enregistrer.
        /// </summary>
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Recherche de l'adaptateur….
        /// </summary>
        public static string SearchingAdapter {
            get {
                return ResourceManager.GetString("SearchingAdapter", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to État.
        /// </summary>
        public static string Status {
            get {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Inconnue.
        /// </summary>
        public static string Unknown_Feminine {
            get {
                return ResourceManager.GetString("Unknown_Feminine", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Inconnu.
        /// </summary>
        public static string Unknown_Masculine {
            get {
                return ResourceManager.GetString("Unknown_Masculine", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Version.
        /// </summary>
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
    }
}
