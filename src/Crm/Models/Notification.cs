/*
 * Models a dismissable notification with title, text and url fields mapped through ItemField, and
 * value equality over dates, id and those three strings.
 */
namespace NorvoNia.Crm.Models
{
    public class Notification : DismissableItem
    {
        [ItemField("title")]
        public string Title { get; set; }

        [ItemField("text")]
        public string Text { get; set; }

        [ItemField("url")]
        public string Url { get; set; }

        public Notification() : base(ContentTypes.Notification) {}

        public override bool Equals(object obj)
        {
            if(obj == null) return false;

            if(obj is Notification)
            {
                var other = (Notification) obj;

                // Members not listed here do not affect the result. String comparison is by
                // content, and null equals null.
                return (other.StartDate == this.StartDate) &&
                       (other.EndDate == this.EndDate) &&
                       (other.Title == this.Title) &&
                       (other.Url == this.Url) &&
                       (other.Id == this.Id) &&
                       (other.Text == this.Text);
            }

            return false;
        }
    }
}
