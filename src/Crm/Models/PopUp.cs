/*
 * Models a dismissable pop-up with a headline, a description, an image and an action link, and
 * fetches its image on a background thread. Load starts a new thread running LoadImage, which
 * downloads ImageUrl into a MemoryStream, rewinds it and stores it in ImageMemoryStream. It then
 * raises Loaded through the application dispatcher, so handlers run on the UI thread. If any step
 * throws, the exception is caught, ImageMemoryStream stays null and Loaded is not raised.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;

namespace NorvoNia.Crm.Models
{
    public class PopUp : DismissableItem
    {
        [ItemField("headline")]
        public string Headline { get; set; }

        [ItemField("description")]
        public string Description { get; set; }

        [ItemField("imageURL")]
        public string ImageUrl { get; set; }

        [ItemField("action.url")]
        public string ActionUrl { get; set; }

        [ItemField("action.label")]
        public string ActionLabel { get; set; }

        public MemoryStream ImageMemoryStream { get; set; }
        public EventHandler Loaded;


        public PopUp() : base(ContentTypes.PopUp) { }

        public override bool Equals(object obj)
        {
            if(obj == null) return false;

            if(obj is PopUp)
            {
                var other = (PopUp) obj;

                // Equality covers the mapped fields only; the downloaded stream and the Loaded
                // handlers are ignored.
                return (other.StartDate == this.StartDate) &&
                       (other.EndDate == this.EndDate) &&
                       (other.Id == this.Id) &&
                       (other.Headline == this.Headline) &&
                       (other.Description == this.Description) &&
                       (other.ImageUrl == this.ImageUrl) &&
                       (other.ActionUrl == this.ActionUrl) &&
                       (other.ActionLabel == this.ActionLabel);
            }

            return false;
        }

        public void Load()
        {
            var thread = new Thread(this.LoadImage);

            thread.Start();
        }

        private void LoadImage()
        {
            // Cleared first so a failed reload leaves no image from an earlier call.
            this.ImageMemoryStream = null;

            try
            {
                var request = WebRequest.Create(this.ImageUrl);

                var memoryStream = new MemoryStream();

                // Disposing the response closes its stream and frees the connection.
                using (var response = request.GetResponse())
                {
                    response.GetResponseStream().CopyTo(memoryStream);
                }

                // CopyTo leaves the position at the end, so the stream is rewound for readers to
                // start at the first byte.
                memoryStream.Seek(0, SeekOrigin.Begin);

                this.ImageMemoryStream = memoryStream;

                Application.Current.Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        // Checked when the dispatcher runs the action, so handlers attached during
                        // the download still fire.
                        if (this.Loaded != null)
                        {
                            this.Loaded(this, EventArgs.Empty);
                        }
                    }));
            }
            catch
            {
            }
        }
    }
}
