/*
 * Describes one server location with flags for the connection types it offers. Identity rests on
 * CountryCode alone: Equals and GetHashCode compare only it, the favorite flag is stored in
 * LocalStorage under a key built from it, and the translated name is looked up from it. Tag and
 * IsFavorite raise PropertyChanged for bindings. UpdateTranslations lets a caller refresh the
 * translated name after a language switch.
 */
using System;
using System.Linq;
using TranslationByMarkupExtension;
using System.ComponentModel;

namespace NorvoNia.Model
{
    [Serializable]
    public class NorvoNiaLocation : INotifyPropertyChanged
    {

        #region Properties

        public string Location { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public bool Preferred { get; set; }
        public bool Available { get; set; }
        public bool VpnAvailable { get; set; }
        public bool MobileVpnAvailable { get; set; }
        public bool DesktopVpnAvailable { get; set; }
        public bool ProxyAvailable { get; set; }
        public string VpnProfileTimestamp { get; set; }
        public string IpsecProfileTimestamp { get; set; }
        public string IpsecHostname { get; set; }
        public bool PremiumOnly { get; set; }

        private object _Tag;
        public object Tag
        {
            get { return _Tag; }
            set
            {
                _Tag = value;
                if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("Tag")); }
            }
        }

      
      /// <summary>
      /// Sets or gets whether this location has been added as a favorite by the user
      /// </summary>
      public bool IsFavorite
      {
        get
        {
          // A missing entry reads as null and counts as not favorite; two locations with the same
          // CountryCode share one flag.
          object isFavorite = LocalStorage.Instance["FavoriteCountryCode_" + this.CountryCode];
            return isFavorite != null && (bool)isFavorite;
        }
        set
        {
          // Every set writes and saves storage at once, even when the value is unchanged.
          LocalStorage.Instance["FavoriteCountryCode_" + this.CountryCode] = value;
            LocalStorage.Instance.Save();

            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs("IsFavorite")); }
        }
      }

      /// <summary>
      /// Returns the current translation of the location name (when not translated returns the one from the server)
      /// </summary>
      public string TranslatedLocation
      {
        get
        {
          // The key is "Country_" plus the lowercased code, so a code of "DE" looks up
          // "Country_de"; CountryCode must not be null here.
          return TranslationManager.Instance.Translate("Country_" + this.CountryCode.ToLower()).ToString();
        }
      }


        /// <summary>
        /// The field-targeted attribute keeps subscribed handlers out of the serialized form, since
        /// the backing delegate field would otherwise be serialized with the location.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;


        public void UpdateTranslations()
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("TranslatedLocation"));
            }
        }
        #endregion


        public override bool Equals(object obj)
        {
            var other = obj as NorvoNiaLocation;
            if (other == null) return false;
            // Object.Equals treats two null codes as equal, which matches GetHashCode returning 0
            // for a null code.
            return Object.Equals(this.CountryCode, other.CountryCode);
        }
        public override int GetHashCode()
        {
            if (this.CountryCode == null)
            {
                return 0;
            }
            return this.CountryCode.GetHashCode();
        }

    }
}
