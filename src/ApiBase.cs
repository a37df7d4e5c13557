using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RestSharp;
using RestSharp.Deserializers;

namespace NorvoNia
{
    /// <summary>
    /// Sends requests to one server and hands each response, JSON turned into plain dictionaries
    /// and arrays, to a callback on the caller's synchronization context.
    /// </summary>
    public class ApiBase
    {
        protected ApiRestClient restClient;

        public static string ApiWindowsVersion = "Windows " + Environment.OSVersion.Version + (Environment.Is64BitOperatingSystem ? " x64" : " x86");

        public ApiBase(string baseUrl)
        {
            restClient = new ApiRestClient(baseUrl);
            restClient.ClearHandlers();
            restClient.AddHandler("*", new SanityJsonDeserializer());
        }

        /// <summary>
        /// RestSharp client whose server host can be replaced.
        /// </summary>
        public class ApiRestClient : RestClient
        {
            public ApiRestClient(string baseUrl) : base(baseUrl) { }

            public string OverrideHost
            {
                get { return BaseUrl.Host; }
                set { BaseUrl = new UriBuilder(BaseUrl) { Host = value }.Uri; }
            }
        }

        private class SanityJsonDeserializer : IDeserializer
        {
            public string RootElement { get; set; }
            public string Namespace { get; set; }
            public string DateFormat { get; set; }

            public T Deserialize<T>(IRestResponse response)
            {
                object parsed;
                if (!SimpleJson.TryDeserializeObject(response.Content, out parsed) || parsed == null)
                    return default(T);
                object value = SanityTypeCheck(parsed);
                return value is T ? (T)value : (T)Activator.CreateInstance(typeof(T), value);
            }
        }

        /// <summary>
        /// Turns parsed JSON into Dictionary&lt;string, object&gt; objects, Dictionary&lt;string, object&gt;[]
        /// for arrays of objects only, object[] for other arrays and long for integers.
        /// </summary>
        public static object SanityTypeCheck(object value)
        {
            var dictionary = value as IDictionary<string, object>;
            if (dictionary != null)
                return dictionary.ToDictionary(pair => pair.Key, pair => SanityTypeCheck(pair.Value));
            if (value is int || value is short || value is byte)
                return Convert.ToInt64(value);
            if (value is string || !(value is IEnumerable))
                return value;
            object[] items = ((IEnumerable)value).Cast<object>().Select(SanityTypeCheck).ToArray();
            if (items.All(item => item is Dictionary<string, object>))
                return items.Cast<Dictionary<string, object>>().ToArray();
            return items;
        }

        /// <summary>
        /// query goes to the query string; getOrPost to the query of a GET or the form body
        /// otherwise. The callback runs once, also when the request fails.
        /// </summary>
        public void InvokeAsync<T>(string resource, Method method, Dictionary<string, string> query, Dictionary<string, string> getOrPost, Action<IRestResponse<T>> callback)
        {
            var request = new RestRequest(resource, method);
            if (query != null)
            {
                foreach (var parameter in query)
                    request.AddQueryParameter(parameter.Key, parameter.Value);
            }
            if (getOrPost != null)
            {
                foreach (var parameter in getOrPost)
                    request.AddParameter(parameter.Key, parameter.Value);
            }
            SynchronizationContext context = SynchronizationContext.Current;
            restClient.ExecuteAsync<T>(request, (response, handle) =>
            {
                if (context != null)
                    context.Post(state => callback(response), null);
                else
                    callback(response);
            });
        }
    }
}
