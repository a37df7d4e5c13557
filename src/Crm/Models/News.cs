/*
 * Models a news item, with showBadge and text mapped through ItemField, and value equality over
 * its dates, badge, id and text.
 */
namespace NorvoNia.Crm.Models
{
    public class News : Item
    {
        [ItemField("showBadge")]
        public bool ShowBadge { get; set; }

        [ItemField("text")]
        public string Text { get; set; }

        public News() : base(ContentTypes.News) { }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            // Instances of subclasses of News also pass this check.
            if(obj is News)
            {
                var newsObj = (News) obj;

                // String members compare by content through ==, so two null texts count as equal.
                return (newsObj.StartDate == this.StartDate) && 
                       (newsObj.EndDate == this.EndDate) &&
                       (newsObj.ShowBadge == this.ShowBadge) &&
                       (newsObj.Id == this.Id) &&
                       (newsObj.Text == this.Text);
            }

            return false;
        }
    }
}
