/*
 * Adds a dismissed flag to an item that is kept in LocalStorage under a key built from the item's
 * Id, so dismissal outlives this object; an item with a null Id never reads as dismissed and
 * cannot be marked.
 */
using System;
using System.Collections.Generic;

namespace NorvoNia.Crm.Models
{
    // NOTIFICATIONS
    public class DismissableItem : Item
    {
        public bool IsDismissed
        {
            get
            {
                if (Id == null)
                {
                    return false;
                }
                return (LocalStorage.Instance["Notif_Dismissed_" + this.Id] != null);
            }
            set
            {
                if (this.Id != null)
                {
                    if (value == true)
                    {
                        LocalStorage.Instance["Notif_Dismissed_" + this.Id] = System.DateTime.Now;
                    }
                    else
                    {
                        LocalStorage.Instance.Remove("Notif_Dismissed_" + this.Id);
                    }
                    // Saved after each set, whether the flag is being marked or cleared.
                    LocalStorage.Instance.Save();
                }
            }
        }

        public DismissableItem(int priority) : base(priority)
        {
        }
    }
}
