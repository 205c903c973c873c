namespace Lorvevo.Core.Resources {
    using System;
    
    
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Errors {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Errors() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Lorvevo.Core.Resources.Errors", typeof(Errors).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Action non autorisée.
        /// </summary>
        public static string error_102 {
            get {
                return ResourceManager.GetString("error_102", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Votre abonnement a expiré.
        /// </summary>
        public static string error_18 {
            get {
                return ResourceManager.GetString("error_18", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Lien déjà utilisé.
        /// </summary>
        public static string error_205 {
            get {
                return ResourceManager.GetString("error_205", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un mot-clé portant ce nom existe déjà.
        /// </summary>
        public static string error_207 {
            get {
                return ResourceManager.GetString("error_207", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un mot-clé portant ce nom n&apos;existe pas.
        /// </summary>
        public static string error_208 {
            get {
                return ResourceManager.GetString("error_208", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur technique est survenue, merci de réessayer.
        /// </summary>
        public static string error_25 {
            get {
                return ResourceManager.GetString("error_25", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur technique est survenue.
        /// </summary>
        public static string error_311 {
            get {
                return ResourceManager.GetString("error_311", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Votre session a expiré.
        /// </summary>
        public static string error_609 {
            get {
                return ResourceManager.GetString("error_609", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ce carnet de contacts ne vous appartient pas.
        /// </summary>
        public static string error_621 {
            get {
                return ResourceManager.GetString("error_621", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le nom de ce contact existe déjà.
        /// </summary>
        public static string error_622 {
            get {
                return ResourceManager.GetString("error_622", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le nom de ce contact n&apos;existe pas.
        /// </summary>
        public static string error_623 {
            get {
                return ResourceManager.GetString("error_623", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Contact supprimé.
        /// </summary>
        public static string error_624 {
            get {
                return ResourceManager.GetString("error_624", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cet album ne vous appartient pas.
        /// </summary>
        public static string error_630 {
            get {
                return ResourceManager.GetString("error_630", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vous ne pouvez pas envoyer plus de 50 photos par mail.
        /// </summary>
        public static string error_631 {
            get {
                return ResourceManager.GetString("error_631", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur d&apos;envoi de mail.
        /// </summary>
        public static string error_632 {
            get {
                return ResourceManager.GetString("error_632", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ce fichier n&apos;existe pas ou vous n&apos;avez pas les droits suffisants pour y accéder.
        /// </summary>
        public static string error_633 {
            get {
                return ResourceManager.GetString("error_633", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vous n&apos;avez pas l&apos;autorisation d&apos;utiliser cette fonctionnalité.
        /// </summary>
        public static string error_634 {
            get {
                return ResourceManager.GetString("error_634", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le nom de ce dossier existe déjà.
        /// </summary>
        public static string error_635 {
            get {
                return ResourceManager.GetString("error_635", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le nom de ce dossier n&apos;existe pas.
        /// </summary>
        public static string error_636 {
            get {
                return ResourceManager.GetString("error_636", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le nom de cet album existe déjà.
        /// </summary>
        public static string error_637 {
            get {
                return ResourceManager.GetString("error_637", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le nom de cet album n&apos;existe pas.
        /// </summary>
        public static string error_638 {
            get {
                return ResourceManager.GetString("error_638", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le nom de ce groupe existe déjà.
        /// </summary>
        public static string error_639 {
            get {
                return ResourceManager.GetString("error_639", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le nom de ce groupe n&apos;existe pas.
        /// </summary>
        public static string error_640 {
            get {
                return ResourceManager.GetString("error_640", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un fichier son portant ce nom existe déjà.
        /// </summary>
        public static string error_641 {
            get {
                return ResourceManager.GetString("error_641", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un fichier son portant ce nom n&apos;existe pas.
        /// </summary>
        public static string error_642 {
            get {
                return ResourceManager.GetString("error_642", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Type de fichier invalide.
        /// </summary>
        public static string error_643 {
            get {
                return ResourceManager.GetString("error_643", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ce contact ne vous appartient pas.
        /// </summary>
        public static string error_644 {
            get {
                return ResourceManager.GetString("error_644", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ce groupe ne vous appartient pas.
        /// </summary>
        public static string error_645 {
            get {
                return ResourceManager.GetString("error_645", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur est survenue lors de l&apos;envoi. Veuillez réessayer dans quelques instants.
        /// </summary>
        public static string error_649 {
            get {
                return ResourceManager.GetString("error_649", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ce space ne vous appartient pas.
        /// </summary>
        public static string error_660 {
            get {
                return ResourceManager.GetString("error_660", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ce space n&apos;existe pas.
        /// </summary>
        public static string error_661 {
            get {
                return ResourceManager.GetString("error_661", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un space avec ce nom existe déjà.
        /// </summary>
        public static string error_662 {
            get {
                return ResourceManager.GetString("error_662", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vous n&apos;avez pas les droits suffisants pour faire ça.
        /// </summary>
        public static string error_663 {
            get {
                return ResourceManager.GetString("error_663", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le compte est déjà lié.
        /// </summary>
        public static string error_664 {
            get {
                return ResourceManager.GetString("error_664", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur de connexion.
        /// </summary>
        public static string error_78 {
            get {
                return ResourceManager.GetString("error_78", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les informations sont manquantes, merci d&apos;essayer de nouveau.
        /// </summary>
        public static string error_81 {
            get {
                return ResourceManager.GetString("error_81", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur de connexion.
        /// </summary>
        public static string error_82 {
            get {
                return ResourceManager.GetString("error_82", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Informations insuffisantes.
        /// </summary>
        public static string error_83 {
            get {
                return ResourceManager.GetString("error_83", resourceCulture);
            }
        }
    }
}
