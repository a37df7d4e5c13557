/*
 * Renders a small markup string as formatted inlines in tbText. Regex passes first rewrite a
 * Markdown-like subset (**bold**, *italic*, [text](target), ![target](source)) into bracket tags.
 * The tagged string is then cut into plain runs, styled runs and inline images. Any change to
 * Text, from code or from a binding through TextProperty, triggers this rebuild. Link runs and
 * images keep their target in Tag and raise ItemClicked when clicked.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WpfAnimatedGif;

namespace NorvoNia.Crm
{
    /// <summary>
    /// Interaction logic for CrmTextUserControl.xaml
    /// </summary>
    public partial class CrmTextUserControl : UserControl
    {
        /// <summary>
        /// Carries what was clicked: the visible text and target for a link, or only the target for
        /// an image. Both callers in this class leave ImageUrl null.
        /// </summary>
        public class ItemClickedEventArgs : EventArgs
        {
            public string Text { get; set; }
            public string Url { get; set; }
            public string ImageUrl { get; set; }

            public ItemClickedEventArgs(string text, string imageUrl, string url)
            {
                this.Text = text;
                this.ImageUrl = imageUrl;
                this.Url = url;
            }
        }

        /// <summary>
        /// Registered as a dependency property so it can be bound. It defaults to an empty string
        /// and routes each change through textChangedCallback.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(CrmTextUserControl),
            new UIPropertyMetadata(String.Empty, textChangedCallback));

        public CrmTextUserControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Feeds the new value back through the CLR setter, so ProcessText runs whether the change
        /// came from a binding or from code. The SetValue inside sees an equal value, so this
        /// callback does not fire again.
        /// </summary>
        private static void textChangedCallback(DependencyObject property,
            DependencyPropertyChangedEventArgs args)
        {
            ((CrmTextUserControl)property).Text = (string)args.NewValue;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }

            set
            {
                this.SetValue(TextProperty, value);
                this.ProcessText();
            }
        }

        public TextAlignment TextAlignment
        {
            get { return this.tbText.TextAlignment; }
            set { this.tbText.TextAlignment = value; }
        }

        public Brush TextColor
        {
            get { return this.tbText.Foreground; }
            set { this.tbText.Foreground = value; }
        }

        private void ProcessText()
        {
            // Old inlines are dropped, so each call renders the whole text from scratch.
            this.tbText.Inlines.Clear();

            // A null Text renders as empty.
            string tempString = (string)(this.Text ?? String.Empty).Clone();

            // Bold must be rewritten before italic, or the italic pattern would take the "**" of
            // "**hi**" as an empty italic span. Example: "**hi** now" becomes "[b]hi[/b] now".
            string boldRex = "\\*\\*([^\\*]*)\\*\\*";
            tempString = Regex.Replace(tempString, boldRex, m => {
                return m.Groups.Count < 2 ? String.Empty : "[b]" + m.Groups[1].Value + "[/b]";
            });

            // Only single-asterisk spans with no asterisk inside remain at this point; for
            // example, "*a* b" becomes "[i]a[/i] b".
            string italicRex = "\\*([^\\*]*)\\*";
            tempString = Regex.Replace(tempString, italicRex, m => {
                return m.Groups.Count < 2 ? String.Empty : "[i]" + m.Groups[1].Value + "[/i]";
            });

            // A link may start the text or follow another link. One preceded by '!' is image
            // syntax and is left for the next pass.
            string urlRex = "(?<!!)\\[([^\\]]*)\\]\\(([^\\)]*)\\)";
            // Example: "[Docs](u)" becomes "[url=u]Docs[/url]". The target moves into the tag and
            // the label becomes the content.
            tempString = Regex.Replace(tempString, urlRex, m => {
                if (m.Groups.Count >= 3)
                {
                    string textString = m.Groups[1].Value;
                    string urlString = m.Groups[2].Value;

                    return String.Format("[url={0}]{1}[/url]", urlString, textString);
                }
                return String.Empty;
            });

            string imageUrlRex = "!\\[([^\\]]*)\\]\\(([^\\)]*)\\)";
            // The bracketed part goes into the tag and later becomes the click target, while the
            // parenthesized part becomes the content used as the image source; "![a](b)" turns
            // into "[imgurl=a]b[/imgurl]".
            tempString = Regex.Replace(tempString, imageUrlRex, m => {
                if (m.Groups.Count >= 3)
                {
                    string imagePath = m.Groups[1].Value;
                    string urlString = m.Groups[2].Value;

                    return String.Format("[imgurl={0}]{1}[/imgurl]", imagePath, urlString);
                }
                return String.Empty;
            });

            // Matches an opening tag, content without '[', and any closing tag, whose name is not
            // compared with the opening one. Because content cannot hold '[', only the inner pair
            // of "[b][i]x[/i][/b]" matches, and "[b]" and "[/b]" stay as literal text.
            string tagRex = "\\[([^\\]]*)\\]([^\\[]*)\\[\\/[^\\]]*\\]";

            MatchCollection matches = Regex.Matches(tempString, tagRex);
            if (matches.Count > 0)
            {
                // Match indexes refer to the full string, but tempString loses its front after
                // each step, and count holds how many characters have been cut. Example: in
                // "ab[b]c[/b]d" the match sits at index 2, so "ab" becomes a plain run and count
                // is 2. The match follows and count becomes 10, leaving "d" for the run after the
                // loop.
                int count = 0;
                foreach (Match match in matches)
                {
                    int beginTextIndex = match.Index - count;
                    if (beginTextIndex > 0)
                    {
                        string tmpStr = tempString.Substring(0, beginTextIndex);
                        Run tmpRun = new Run();
                        tmpRun.Text = tmpStr;
                        this.tbText.Inlines.Add(tmpRun);
                        tempString = tempString.Substring(tmpStr.Length);
                        count += tmpStr.Length;
                    }

                    if (match.Groups.Count == 3)
                    {
                        // The tag name is matched in any case, but a link target keeps its case.
                        string rawTag = match.Groups[1].Value.Trim();
                        string tag = rawTag.ToLower();
                        string txt = match.Groups[2].Value;

                        Uri imageUri;
                        // The source must be an absolute URI; a relative or malformed one is
                        // shown as plain text, like an unknown tag.
                        if (tag.StartsWith("imgurl=") && Uri.TryCreate(txt, UriKind.Absolute, out imageUri))
                        {
                            // The source is set through WpfAnimatedGif's ImageBehavior so GIF
                            // sources animate, and inline images are capped at 30 units high.
                            var image = new BitmapImage(imageUri);
                            Image imageC = new Image();
                            ImageBehavior.SetAnimatedSource(imageC, image);
                            imageC.MaxHeight = 30;
                            imageC.Visibility = Visibility.Visible;
                            imageC.Tag = rawTag.Substring("imgurl=".Length);
                            imageC.Cursor = Cursors.Hand;
                            imageC.MouseUp += this.LinkRun_MouseUp;
                            InlineUIContainer inUIC = new InlineUIContainer(imageC);
                            this.tbText.Inlines.Add(inUIC);
                        }
                        else
                        {
                            Run tmpRun = new Run();
                            // Unknown tags fall through with no style, so "[x]hi[/x]" shows just
                            // "hi" without its brackets.
                            switch (tag)
                            {
                                case "b":
                                    tmpRun.FontWeight = FontWeights.Bold;
                                    break;

                                case "i":
                                    tmpRun.FontStyle = FontStyles.Italic;
                                    break;

                                case "u":
                                    tmpRun.TextDecorations = TextDecorations.Underline;
                                    break;

                                case "s":
                                    tmpRun.TextDecorations = TextDecorations.Strikethrough;
                                    break;
                            }

                            // A url tag matches no case above, so its run gets only the blue,
                            // hand-cursor link look.
                            if (tag.StartsWith("url="))
                            {
                                tmpRun.Foreground = Brushes.Blue;
                                tmpRun.Tag = rawTag.Substring("url=".Length);
                                tmpRun.Cursor = Cursors.Hand;
                                tmpRun.MouseUp += this.LinkRun_MouseUp;
                            }

                            tmpRun.Text = txt;
                            this.tbText.Inlines.Add(tmpRun);
                        }
                        // Cuts the handled match off the front, keeping tempString in step with
                        // count.
                        tempString = tempString.Substring(match.Length);
                        count += match.Length;
                    }
                }

                // Any text after the last match becomes a final plain run.
                if (!string.IsNullOrEmpty(tempString))
                {
                    Run tmpRun = new Run();
                    tmpRun.Text = tempString;
                    this.tbText.Inlines.Add(tmpRun);
                }
            }
            else
            {
                // With no tags at all, the whole rewritten text becomes one plain run; an empty
                // Text also ends up here.
                Run tmpRun = new Run();
                tmpRun.Text = tempString;
                this.tbText.Inlines.Add(tmpRun);
            }


            // When the text is nothing but a single image, the image may grow past the inline
            // 30-unit cap, up to 100 by 320.
            if(this.tbText.Inlines.Count == 1)
            {
                var inlineUI = this.tbText.Inlines.First() as InlineUIContainer;
                if (inlineUI != null && inlineUI.Child is Image)
                {
                    Image image = inlineUI.Child as Image;
                    image.MaxHeight = 100;
                    image.MaxWidth = 320;
                }
            }
        }

        /// <summary>
        /// Raised through the application dispatcher from LinkRun_MouseUp, so handlers run after
        /// the mouse event has finished.
        /// </summary>
        public event EventHandler<ItemClickedEventArgs> ItemClicked;

        /// <summary>
        /// Handles clicks on both link runs and images, and the Tag set in ProcessText becomes the
        /// event's Url.
        /// </summary>
        private void LinkRun_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if(sender is Run)
            {
                var run = sender as Run;
                if (this.ItemClicked != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => this.ItemClicked.Invoke(this, new ItemClickedEventArgs(run.Text, null, run.Tag != null ? run.Tag.ToString() : null))));
                    e.Handled = true;
                }
            }

            if(sender is Image)
            {
                var image = sender as Image;
                if (this.ItemClicked != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => this.ItemClicked.Invoke(this, new ItemClickedEventArgs(null, null, image.Tag != null ? image.Tag.ToString() : null))));
                    e.Handled = true;
                }
            }

            // The click is marked handled even with no ItemClicked subscriber, so it does not
            // bubble to parent elements.
            e.Handled = true;
        }
    }
}
