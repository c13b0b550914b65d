// Stand-in for UnityEngine.Networking (UnityWebRequest, DownloadHandler, CertificateHandler) and WWWForm:
// real HTTP. When the environment variable WEB_SERVER_URL is set, every request goes to that base address,
// keeping its path (that is how the game reaches the stand-in server without changing its own URLs).
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        internal readonly List<(string name, byte[] data, string fileName, string mimeType)> files = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            files.Add((fieldName, contents, fileName, mimeType));
        }
    }
}

namespace UnityEngine.Networking
{
    public class CertificateHandler
    {
        protected virtual bool ValidateCertificate(byte[] certificateData)
        {
            return false;
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = new byte[0];
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        private string url;
        private WWWForm form;

        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest { url = uri, form = formData };
        }

        // The request is done by the time the operation is yielded: the frame loop does not advance while it runs.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                using (HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Post, Redirect(url)) { Content = Body() }))
                {
                    downloadHandler.data = response.Content.ReadAsByteArrayAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        result = Result.Success;
                    }
                    else
                    {
                        result = Result.ProtocolError;
                        error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host (" + e.Message + ")";
            }
            return new UnityWebRequestAsyncOperation { isDone = true, progress = 1f };
        }

        private static string Redirect(string uri)
        {
            string baseUrl = Environment.GetEnvironmentVariable("WEB_SERVER_URL");
            if (string.IsNullOrEmpty(baseUrl))
            {
                return uri;
            }
            Uri original = new Uri(uri);
            return baseUrl.TrimEnd('/') + original.PathAndQuery;
        }

        private HttpContent Body()
        {
            if (form.files.Count == 0)
            {
                return new FormUrlEncodedContent(form.fields);
            }
            MultipartFormDataContent multipart = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> field in form.fields)
            {
                multipart.Add(new StringContent(field.Value), field.Key);
            }
            foreach (var file in form.files)
            {
                ByteArrayContent content = new ByteArrayContent(file.data);
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(file.mimeType);
                multipart.Add(content, file.name, file.fileName);
            }
            return multipart;
        }

        /// <summary>
        /// Dispose does nothing in this stub, while Unity's Dispose releases the request's native
        /// resources, so code that reuses a request after disposing it is not caught here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
