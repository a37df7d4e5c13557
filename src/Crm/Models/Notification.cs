namespace NorvoNia.Crm.Models
{
    /// <summary>
    /// A dismissable notification whose equality covers the dates, Id, Title, Text and Url.
    /// </summary>
    public class Notification : DismissableItem
    {
        [ItemField("title")]
        public string Title { get; set; }

        [ItemField("text")]
        public string Text { get; set; }

        [ItemField("url")]
        public string Url { get; set; }

        public Notification() : base(ContentTypes.Notification) {}

        /// <summary>
        /// Returns false for null and for any object that is not a Notification.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj == null) return false;

            if(obj is Notification)
            {
                var newsObj = (Notification) obj;

                return (newsObj.StartDate == this.StartDate) &&
                       (newsObj.EndDate == this.EndDate) &&
                       (newsObj.Title == this.Title) &&
                       (newsObj.Url == this.Url) &&
                       (newsObj.Id == this.Id) &&
                       (newsObj.Text == this.Text);
            }

            return false;
        }
    }
}
