/*
 * Carries the description, URL and line of one page script error, as passed to ScriptError
 * handlers.
 */
namespace NorvoNia
{
    public class ScriptErrorDetails
    {
        /// <summary>
        /// Setters are internal, so code outside this assembly can only read the values.
        /// </summary>
        public string Description
        {
            get;
            internal set;
        }
        
        public int LineNumber
        {
            get;
            internal set;
        }

        public string Url
        {
            get;
            internal set;
        }

        public ScriptErrorDetails(string description, string url, int lineNumber)
        {
            this.Description = description;
            this.Url = url;
            this.LineNumber = lineNumber;
        }
    }
}
