/*
 * Defines a dismissable item carrying a url, built with priority 4, whose equality compares
 * StartDate, EndDate, Id and Url.
 */
namespace NorvoNia.Crm.Models
{
    public class TabSpawn : DismissableItem
    {
        [ItemField("url")]
        public string Url { get; set; }

        public TabSpawn() : base(4)
        {
        }

        /// <summary>
        /// Any other type, including other Item subclasses, is never equal, even with matching
        /// fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj is TabSpawn)
            {
                TabSpawn item = (TabSpawn)obj;

                return (item.StartDate == this.StartDate
                        && item.EndDate == this.EndDate
                        && this.Id == item.Id
                        && item.Url == this.Url);
            }
            return false;
        }
    }
}
