namespace SwarmS3MAUI.Resources.Strings {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder",
        "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal class AppResource {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance",
            "CA1811:AvoidUncalledPrivateCode")]
        internal AppResource() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState
            .Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (ReferenceEquals(resourceMan, null)) {
                    var temp = new System.Resources.ResourceManager("SwarmS3MAUI.Resources.Strings.AppResource",
                        typeof(AppResource).Assembly);
                    resourceMan = temp;
                }

                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState
            .Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        /// <summary>
        ///   Looks up a localized string similar to First name.
        /// </summary>
        internal static string FirstName {
            get => ResourceManager.GetString("FirstName", resourceCulture);
        }

        /// <summary>
        ///   Looks up a localized string similar to Already have account.
        /// </summary>
        internal static string HasAccount {
            get => ResourceManager.GetString("HasAccount", resourceCulture);
        }

        /// <summary>
        ///   Looks up a localized string similar to Last name.
        /// </summary>
        internal static string LastName {
            get => ResourceManager.GetString("LastName", resourceCulture);
        }

        /// <summary>
        ///   Looks up a localized string similar to Mount successfully.
        /// </summary>
        internal static string MountSuccess {
            get => ResourceManager.GetString("MountSuccess", resourceCulture);
        }

        /// <summary>
        ///   Looks up a localized string similar to The window will shift to the logon screen in .
        /// </summary>
        internal static string RedirectLogin {
            get => ResourceManager.GetString("RedirectLogin", resourceCulture);
        }

        /// <summary>
        ///   Looks up a localized string similar to Ensure you receive continuous support, which is crucial in the event
        ///   of technical issues..
        /// </summary>
        internal static string SupportContact {
            get => ResourceManager.GetString("SupportContact", resourceCulture);
        }

        /// <summary>
        ///   Looks up a localized string similar to Storage upgrades needed.
        /// </summary>
        internal static string UpgradeStorage {
            get => ResourceManager.GetString("UpgradeStorage", resourceCulture);
        }

        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        internal static string ProductName {
            get => ResourceManager.GetString("ProductName", resourceCulture);
        }

        /// <summary>
        ///   Looks up a localized string similar to Type.
        /// </summary>
        internal static string ProductType {
            get => ResourceManager.GetString("ProductType", resourceCulture);
        }

        /// <summary>
        ///   Looks up a localized string similar to Price.
        /// </summary>
        internal static string ProductPrice {
            get => ResourceManager.GetString("ProductPrice", resourceCulture);
        }

        /// <summary>
        ///   Looks up a localized string similar to Storage GB.
        /// </summary>
        internal static string ProductStorage {
            get => ResourceManager.GetString("ProductStorage", resourceCulture);
        }

        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        internal static string ProductDescription {
            get => ResourceManager.GetString("ProductDescription", resourceCulture);
        }

        /// <summary>
        ///   Looks up a localized string similar to Action.
        /// </summary>
        internal static string ProductAction {
            get => ResourceManager.GetString("ProductAction", resourceCulture);
        }

        /// <summary>
        ///   Looks up a localized string similar to ZipCode.
        /// </summary>
        internal static string ZipCode {
            get => ResourceManager.GetString("ZipCode", resourceCulture);
        }

        /// <summary>
        ///   Looks up a localized string similar to City.
        /// </summary>
        internal static string City {
            get => ResourceManager.GetString("City", resourceCulture);
        }

        /// <summary>
        ///   Looks up a localized string similar to Country.
        /// </summary>
        internal static string Country {
            get => ResourceManager.GetString("Country", resourceCulture);
        }

        /// <summary>
        /// Looks up a localized string similar to VAT №.
        /// </summary>
        internal static string Vat
        {
            get => ResourceManager.GetString("Vat", resourceCulture);
        }
    }
}
