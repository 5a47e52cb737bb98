using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Obnofen.SoftwareLicenseUtility
{
    /// <summary>
    /// Provides HTTP client implementation for making GET and POST requests with form data and cookie support, 
    /// encapsulating server connection parameters and error handling capabilities.
    /// </summary>
    public class HttpRequest
    {
        /// <summary>
        /// Gets the CookieContainer instance that stores cookies from HTTP requests and responses, 
        /// enabling session persistence across multiple requests.
        /// </summary>
        public CookieContainer CookieContainer
        {
            get { return m_CookieContainer; }
        }
        /// <summary>
        /// Gets or sets the error message string that describes HTTP communication failures or 
        /// exceptions encountered during send operations.
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// One container per instance, so cookies set by any response, such as a session cookie,
        /// are sent on later Get and Post calls through the same instance.
        /// </summary>
        private CookieContainer m_CookieContainer= new CookieContainer();
        private string m_ServerHost;
        private string m_Protocol;
        private string m_ServerHTTPPort;
        private string m_ServerSSLPort;


        /// <summary>
        /// Initializes a new instance of the HttpRequest class with the specified server host, protocol and ports.
        /// </summary>
        /// <param name="_ServerHost">The server host name or IP address.</param>
        /// <param name="_Protocol">The protocol prefix used to build request URLs.</param>
        /// <param name="_ServerHTTPPort">The server HTTP port.</param>
        /// <param name="_ServerSSLPort">The server SSL port used to build request URLs.</param>
        public HttpRequest(string _ServerHost, string _Protocol, string _ServerHTTPPort, string _ServerSSLPort)
        {
            m_ServerHost= _ServerHost;
            m_Protocol= _Protocol;
            m_ServerHTTPPort= _ServerHTTPPort;
            m_ServerSSLPort= _ServerSSLPort;
        }

        public string Get(string uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(m_Protocol + m_ServerHost + ":" + m_ServerSSLPort + uri));
            // Versioned media type the server expects; the response format depends on it.
            request.Accept = "application/vnd.ems.v12";
            request.CookieContainer = m_CookieContainer;
            request.Method = "GET";

            //set the content type of the data being sent.
            request.ContentType = "application/x-www-form-urlencoded";
            HttpWebResponse response = null;
            StreamReader readStream = null;
            string result = string.Empty;
            // Only WebException is caught; other exceptions reach the caller. A non-success HTTP
            // status also throws WebException here, so it yields an empty result. ErrorMessage is
            // not cleared on success, so test the returned string.
            try
            {
                response = (HttpWebResponse)request.GetResponse();

                // Pipes the stream to a higher level stream reader with the required encoding format. 
                Encoding encode = System.Text.Encoding.UTF8;
                readStream = new StreamReader(response.GetResponseStream(), encode);
                result = readStream.ReadToEnd();
            }
            catch (WebException e)
            {
                ErrorMessage = "Error: " + e.Message;
                result = string.Empty;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (readStream != null)
                    readStream.Close();
            }
            return result;
        }
        /// <summary>
        /// Sends an HTTP POST request to the specified URI with the provided data.
        /// </summary>
        /// <param name="uri">The URI endpoint to send the POST request to.</param>
        /// <param name="postData">The data to be sent in the POST request body.</param>
        /// <returns>The HTTP response containing the result of the POST request. Returns an empty string if the operation fails.</returns>
        public string Post(string uri, string postData)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(m_Protocol +  m_ServerHost + ":" + m_ServerSSLPort + uri));

            request.Accept = "application/vnd.ems.v12";
            request.CookieContainer = m_CookieContainer;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] postArray = Encoding.UTF8.GetBytes(postData);
            // Must be the UTF-8 byte count, not the character count; they differ as soon as the
            // body holds non-ASCII text.
            request.ContentLength = postArray.Length;

            Stream dataStream = null;
            try
            {
                // The body must be fully written and the stream closed before GetResponse is
                // called.
                dataStream = request.GetRequestStream();
                dataStream.Write(postArray, 0, postArray.Length);
            }
            catch (WebException e)
            {
                ErrorMessage = "Error: " + e.Message;
                // A failure while sending returns at once, before any response is read.
                return string.Empty;
            }
            finally
            {
                if (dataStream!=null)
                    dataStream.Close();
            }

            HttpWebResponse response = null;
            StreamReader readStream = null;
            string result = string.Empty;
            try
            {

                response = (HttpWebResponse)request.GetResponse();

                // Pipes the stream to a higher level stream reader with the required encoding format. 
                Encoding encode = System.Text.Encoding.UTF8;
                readStream = new StreamReader(response.GetResponseStream(), encode);
                result = readStream.ReadToEnd();
            }
            catch (WebException e)
            {
                ErrorMessage = "Error: " + e.Message;
                result =string.Empty;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (readStream != null)
                    readStream.Close();
            }
            return result;
        }
    }
}
