/*
 * Shows the list of languages; clicking one makes it current, persists that choice, and then
 * raises LanguageChanged from a callback scheduled with Util.SetTimeout and a delay of 100.
 */
namespace NorvoNia.LocationSelector
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Input;
    using NorvoNia.Localization;

    public partial class LanguageSelectorPage : Page
    {
        public EventHandler LanguageChanged;

        public LanguageSelectorPage()
        {
            this.InitializeComponent();
            this.languageList.ItemsSource = NorvoNia.Localization.Language.Languages;
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from bubbling up to parent elements.
            e.Handled = true;
            ((Language)((TextBlock)sender).DataContext).SetAsCurrent();
            TranslationByMarkupExtension.TranslationManager.Instance.PersistCurrentLanguage();
            
            Util.SetTimeout(()=>{
                // The null check runs when the callback fires, not at click time, so a handler
                // detached in between is not called.
                if (this.LanguageChanged != null)
                    this.LanguageChanged(this, EventArgs.Empty);
            }, 100);
        }

        private void LanguageSelectorPageName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Swallows mouse-down on this element so that it does not bubble to parent elements.
            e.Handled = true;
        }
    }
}
