/*
 * Base for the page view models: supplies INotifyPropertyChanged and, on every TranslationManager
 * language change, re-raises PropertyChanged for each public property marked with the Translation
 * attribute, found by reflection on the runtime type, plus CurrentLanguage. It also exposes the
 * language list and reads and sets the current language.
 */
using System;
using System.ComponentModel;
using System.Linq;
using TranslationByMarkupExtension;
using System.Reflection;
using NorvoNia.Localization;

namespace NorvoNia.ViewModel
{
    /// <summary>
    /// The Viewmodel is more or less an empty class which relies on data bindings to work with the view 
    /// (it doesn't do anything on its own)
    /// </summary>
    public class NorvoNiaBaseViewModel : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
      protected void OnPropertyChanged(string propertyName)
      {
        // Copying the delegate first means a handler unsubscribing between the null check and the
        // call cannot cause a null invocation.
        var handler = this.PropertyChanged;
        if (handler != null)
        {
          handler(this, new PropertyChangedEventArgs(propertyName));
        }
      }

        public NorvoNiaBaseViewModel()
        {
            // Each derived instance subscribes when constructed, so the refresh applies to every
            // subclass with no extra code.
            TranslationManager.Instance.LanguageChanged += new EventHandler(Instance_LanguageChanged);
        }

        void Instance_LanguageChanged(object sender, EventArgs e)
        {
            // GetProperties returns only public properties, so a non-public property marked
            // Translation is not refreshed.
            var propertyNames = (from a in this.GetType().GetProperties() where Attribute.IsDefined(a, typeof(Translation)) select a.Name).ToArray();
            foreach (var name in propertyNames)
            {
                this.OnPropertyChanged(name);
            }
            this.OnPropertyChanged("CurrentLanguage");
            
        }

        #region Languages
        
        public Language[] Languages { get { return Language.Languages; } }
      

        public Language CurrentLanguage
        {
            get
            {
                // Matches by Name; yields null when the translator's current language is not in
                // Language.Languages.
                return Language.Languages.Where(a => a.Name == TranslationManager.Instance.CurrentLanguage.Name).FirstOrDefault();
            }
            set
            {
                // A null assignment is ignored instead of clearing or changing the language.
                if (value == null)
                {
                    return;
                }

                //activate language
                value.SetAsCurrent();

                //save language
                TranslationManager.Instance.PersistCurrentLanguage();
            }
        }
        #endregion
    }
}
