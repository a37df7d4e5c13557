/*
 * Sends analytics events as JSON POST bodies to an events resource of a fixed project, with the
 * write key as the api_key query parameter. Requests run asynchronously, and the empty callback
 * discards each response, so callers get no result or error back.
 */
namespace NorvoNia.Logging
{
    using RestSharp;


    public class KeenLogger
    {
        public static readonly KeenLogger Instance = new KeenLogger();

        private readonly RestClient _restClient = new RestClient("https://api.keen.io/3.0/");
        private readonly string _projectId = "YOUR_KEEN_PROJECT_ID";
        private readonly string _apiKey = "YOUR_KEEN_WRITE_KEY";

         public void TrackEvent(string collection, object eventInfo)
        {
                        var request = new RestRequest(Method.POST);
                        request.Resource = "projects/" + _projectId + "/events/" + collection;
                        request.RequestFormat = DataFormat.Json;
                        request.AddQueryParameter("api_key", _apiKey);
                        request.AddBody(eventInfo);

                        this._restClient.ExecuteAsync(request, (res) => { });
        }

        /// <summary>
        /// Records a connection failure as an event in the "connectionError" collection, carrying a
        /// single StatusCode field.
        /// </summary>
        public void TrackConnectionErrorCode(int statusCode)
        {
            this.TrackEvent("connectionError", new
            {
                StatusCode = statusCode,
            });
        }
    }
}
