// Stand-in for ServiceStack's WebServiceException (ServiceStack.Client is not served): the error
// a service answered with. ErrorMessage is read from the answer's JSON
// {"ResponseStatus":{"ErrorCode":..,"Message":..}} (the shape the stand-in server writes), else
// the HTTP status description.
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;

namespace ServiceStack
{
    public class WebServiceException : Exception
    {
        public WebServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public string ErrorMessage { get; private set; }

        internal static WebServiceException From(HttpWebResponse response, WebException cause)
        {
            string errorMessage = response.StatusDescription;
            try
            {
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var status = JObject.Parse(reader.ReadToEnd())["ResponseStatus"];
                    if (status != null && status["Message"] != null)
                        errorMessage = (string)status["Message"];
                }
            }
            catch (Exception)
            {
                // Not JSON: the status description stays the message.
            }
            int statusCode = (int)response.StatusCode;
            response.Close();
            return new WebServiceException(statusCode + " " + errorMessage, cause)
            {
                ErrorMessage = errorMessage
            };
        }
    }
}
