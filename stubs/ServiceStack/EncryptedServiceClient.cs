// Stand-in for ServiceStack's encrypted-messaging client (ServiceStack.Client is not served).
// THERE IS NO ENCRYPTION HERE. The key DataService passes is a hidden placeholder and is not
// used; no crypto of the product is invented. The call path is kept: the request is wrapped in an
// envelope {"RequestName": <request DTO type name>, "Body": <request JSON>} and sent in plain
// JSON to {baseUrl}/json/reply/EncryptedMessage; the answer is the plain response JSON.
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceStack
{
    public interface IEncryptedClient
    {
        TResponse Send<TResponse>(object request);
        Task<TResponse> SendAsync<TResponse>(object request);
        Task SendAsync(object request);
    }

    class EncryptedServiceClient : IEncryptedClient
    {
        readonly JsonServiceClient client;

        public EncryptedServiceClient(JsonServiceClient client)
        {
            this.client = client;
        }

        public TResponse Send<TResponse>(object request)
        {
            return SendAsync<TResponse>(request).Result;
        }

        public Task<TResponse> SendAsync<TResponse>(object request)
        {
            var envelope = new JObject
            {
                ["RequestName"] = request.GetType().Name,
                ["Body"] = JsonConvert.SerializeObject(request)
            };
            return client.PostAsync<TResponse>("EncryptedMessage", envelope.ToString(Formatting.None));
        }

        public Task SendAsync(object request)
        {
            return SendAsync<JToken>(request);
        }
    }
}
