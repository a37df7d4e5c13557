/*
 * Presents the premium expiry date and the first part of the premium-remaining label for the user
 * page, both computed at read time from stored values and the current language.
 */
using System;
using System.Runtime.CompilerServices;
using TranslationByMarkupExtension;

namespace NorvoNia.ViewModel
{
  public class UserPageViewModel : NorvoNiaBaseViewModel
  {
    #region Members

    private DateTime? _PremiumExpirationDate = null;

    #endregion

    #region Properties
    
    [Translation]
    public string PremiumExpirationDate
    {
      get
      {
        // Until a date has been parsed the property reads as an empty string.
        if (this._PremiumExpirationDate.HasValue == false)
        {
          return string.Empty;
        }
        else
        {
          // Formats with the current language's culture, so the month abbreviation follows the
          // chosen language.
          return this._PremiumExpirationDate.Value.ToString("dd MMM yyyy", TranslationManager.Instance.CurrentLanguage);
        }
      }
      set
      {
        DateTime expire = DateTime.MinValue;
        // Text that fails to parse is ignored: the previous date stays and no notification is
        // raised. Parsing uses the thread's current culture, not the display language.
        if (DateTime.TryParse(value, out expire))
        {
          this._PremiumExpirationDate = expire;
          this.OnPropertyChanged("PremiumExpirationDate");
        }
      }
    }

    /// <summary>
    /// Setting this raises no PropertyChanged, so bindings re-read PremiumLabelPart1 only when the
    /// base class refreshes translations.
    /// </summary>
    public double DaysOfPremium { get; set; }

    [Translation]
    public string PremiumLabelPart1
    {
      get
      {
        // Three bands: below 0.5 days gives Ver3, above 14 gives Ver1, and 0.5 to 14 inclusive
        // gives Ver2; for example 0.4 gives Ver3, 14 gives Ver2, 14.5 gives Ver1.
        if (this.DaysOfPremium < 0.5)
        {
          return TranslationManager.Instance.Translate("UserPage_PremiumLeft_Part1_Ver3").ToString();
        }
        else
        {
          if (this.DaysOfPremium > 14)
          {
            return TranslationManager.Instance.Translate("UserPage_PremiumLeft_Part1_Ver1").ToString();
          }
          else
          {
            return TranslationManager.Instance.Translate("UserPage_PremiumLeft_Part1_Ver2").ToString();
          }
        }
      }
    }
    #endregion
  }
}
