/*
 * Wraps one RestSharp client and one reusable request to call a JSON HTTP service, serializing
 * bodies and deserializing responses with Newtonsoft.Json. Public methods set the request's
 * resource, and sometimes its timeout, then hand off to private methods that set the HTTP verb,
 * attach the body, execute the request and check the result. A single request object is kept in a
 * field, so the resource, method, timeout and headers set by one call remain on it for the next.
 * Synchronous calls turn any response other than 200 OK into an exception whose message is the
 * JSON form of LordaliaExceptionDetails. The async calls ignore their responses.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;

namespace POSPrintingQueue.Communication
{
    public class CommunicationWrapper
    {
        private RestClient _client;
        private RestRequest _request;
        /// <summary>
        /// Fallback message for when no response came back at all. Delete throws it, and
        /// ValidateResponseStatus uses it as the nested message when RestSharp gives no error text.
        /// </summary>
        private string _UndefinedErrorText = "Unable to connect to Lordalia server";

        /// <summary>
        /// Creates an instance of communication wrapper with the provided URL
        /// </summary>
        public CommunicationWrapper(string pURL)
        {
            // A call with only a URL binds to this overload rather than the optional-header one
            // below, since C# prefers a candidate that needs no default arguments.
            _client = new RestClient(pURL);

            setClientTimeout(_client);

            _request = new RestRequest();
            // The content type and JSON format are set once here and stay on the shared request
            // for every later call.
            _request.AddHeader("Content-Type", "application/json; charset=utf-8");
            _request.RequestFormat = DataFormat.Json;
        }

        /// <summary>
        /// Creates an instance of communication wrapper with the provided URL and headers
        /// </summary>
        public CommunicationWrapper(string pURL, Dictionary<string, string> pCommonHeaders = null)
        {
            _client = new RestClient(pURL);

            setClientTimeout(_client);

            _request = new RestRequest();

            // A null dictionary means no extra headers. Each key's value is added to the shared
            // request, so it is sent with every call made through this instance.
            if (pCommonHeaders != null)
            {
                foreach (var lKey in pCommonHeaders.Keys)
                {
                    string lValue = string.Empty;

                    if (pCommonHeaders.TryGetValue(lKey, out lValue))
                    {
                        _request.AddHeader(lKey, lValue);
                    }
                }
            }

            _request.AddHeader("Content-Type", "application/json; charset=utf-8");
            _request.RequestFormat = DataFormat.Json;
        }

        private void setClientTimeout(RestClient pClient)
        {
            // Client-wide limit of 1,200,000 ms, which is 20 minutes. Per-request timeouts set
            // below are shorter, such as 100,000 ms (100 seconds) in Get and GetAsync.
            pClient.Timeout = 1200000;
        }

        #region Public Methods

        /// <summary>
        /// Calls a given endpoint
        /// </summary>
        public T Get<T>(string endpoint)
        {
            _request.Resource = endpoint;
            // Fixed 100-second timeout for this overload, replacing whatever a previous call left
            // on the shared request.
            _request.Timeout = 100000;

            return this.Get<T>();
        }

        /// <summary>
        /// Calls a given endpoint
        /// </summary>
        /// <param name="timeout">Timeout in milliseconds</param>
        public T Get<T>(string endpoint, int timeout)
        {
            _request.Resource = endpoint;
            // The caller's timeout stays on the shared request after this call, so a later Post
            // through the same instance inherits it.
            _request.Timeout = timeout;

            return this.Get<T>();
        }

        /// <summary>
        /// Leaves the request timeout as the previous call left it. The private Post serializes the
        /// body to JSON.
        /// </summary>
        public T Post<T>(string pEndpoint, object pData)
        {
            _request.Resource = pEndpoint;
            return Post<T>(pData);
        }

        public T Post<T>(string pEndpoint, object pData, int timeout)
        {
            _request.Resource = pEndpoint;
            _request.Timeout = timeout;
            return Post<T>(pData);
        }

        /// <summary>
        /// Binds to the private List&lt;object&gt; overload, which serializes the list as a JSON
        /// array.
        /// </summary>
        public T Post<T>(string pEndpoint, List<object> pData)
        {
            _request.Resource = pEndpoint;
            return this.Post<T>(pData);
        }

        /// <summary>
        /// Returns as soon as the request is started and gives the caller no result or error.
        /// </summary>
        public void GetAsync(string pEndpoint)
        {
            _request.Resource = pEndpoint;
            this.GetAsync();
        }

        public void PostAsync(string pEndpoint, object pData)
        {
            _request.Resource = pEndpoint;
            this.PostAsync(pData);
        }

        public void PostAsync(string pEndpoint, List<object> pData)
        {
            _request.Resource = pEndpoint;
            this.PostAsync(pData);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Sends the object as a JSON body with DELETE and checks only for status 0, which
        /// RestSharp reports when no HTTP response was received. Other error statuses are not
        /// raised here.
        /// </summary>
        private void Delete<T>(object toDelete)
        {
            this._request.Method = Method.DELETE;
            Parameter parameter = CreateParameter<object>(toDelete);
            this._request.AddParameter(parameter);

            IRestResponse response = _client.Execute(_request);

            if (response.StatusCode == 0)
            {
                throw new EntryPointNotFoundException(_UndefinedErrorText);
            }
        }

        /// <summary>
        /// Executes the prepared request as GET, validates the status, then deserializes the body
        /// into T.
        /// </summary>
        private T Get<T>()
        {
            _request.Method = Method.GET;
            IRestResponse response = _client.Execute(_request);

            ValidateResponseStatus(response);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        private T Post<T>(object toPost)
        {
            this._request.Method = Method.POST;
            Parameter parameter = CreateParameter<object>(toPost);
            this._request.AddParameter(parameter);

            IRestResponse response = _client.Execute(_request);

            ValidateResponseStatus(response);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        private T Post<T>(List<object> toPost)
        {
            this._request.Method = Method.POST;
            Parameter parameter = CreateParameter<List<object>>(toPost);
            this._request.AddParameter(parameter);

            IRestResponse response = _client.Execute(_request);

            ValidateResponseStatus(response);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        /// <summary>
        /// Works like Post but uses PUT and returns nothing. It validates the status and discards
        /// the body.
        /// </summary>
        private void Put<T>(object toPut)
        {
            this._request.Method = Method.PUT;
            Parameter parameter = CreateParameter<object>(toPut);
            this._request.AddParameter(parameter);

            IRestResponse response = _client.Execute(_request);

            ValidateResponseStatus(response);
        }

        private Parameter CreateParameter<T>(T paramObject)
        {
            // The serialized JSON goes out as the request body. For a RequestBody parameter,
            // RestSharp takes the parameter name as the body's content type.
            return new Parameter("application/json", JsonConvert.SerializeObject(paramObject), ParameterType.RequestBody);
        }

        /// <summary>
        /// Forces a 100-second timeout and starts the GET without waiting. The empty callback means
        /// the response, including any error status, is discarded.
        /// </summary>
        private void GetAsync()
        {
            _request.Method = Method.GET;
            _request.Timeout = 100000;

            _client.ExecuteAsync(_request, (response) =>
            {
                // No response in callback for now
            });
        }

        /// <summary>
        /// Unlike the list overload, this sets no timeout, so it uses whatever is already on the
        /// shared request.
        /// </summary>
        private void PostAsync(object toPost)
        {
            this._request.Method = Method.POST;
            Parameter parameter = CreateParameter<object>(toPost);
            this._request.AddParameter(parameter);

            _client.ExecuteAsync(_request, (response) =>
            {
                // No response in callback for now
            });
        }

        private void PostAsync(List<object> toPost)
        {
            _request.Method = Method.POST;
            _request.Timeout = 100000;

            Parameter parameter = CreateParameter<List<object>>(toPost);
            _request.AddParameter(parameter);

            _client.ExecuteAsync(_request, (response) =>
            {
                // No response in callback for now
            });
        }

        /// <summary>
        /// Error envelope thrown by ValidateResponseStatus. Type is the status name, Code is its
        /// number, and Exception holds the detail parsed from the body or built locally.
        /// </summary>
        public class LordaliaExceptionDetails
        {
            public LordaliaException Exception;
            public string Type;
            public int Code;
        }

        /// <summary>
        /// Field names match the JSON error body the server may return, so the body can be
        /// deserialized straight into it. InnerException nests the same shape.
        /// </summary>
        public class LordaliaException
        {
            public string Message;
            public string ExceptionMessage;
            public string ExceptionType;
            public string StackTrace;
            public LordaliaException InnerException;
        }

        /// <summary>
        /// Validates response
        /// </summary>
        private void ValidateResponseStatus(IRestResponse pResponse)
        {
            // Validate response
            if (pResponse.StatusCode == HttpStatusCode.OK && pResponse.IsSuccessful == true)
            {
                // Both checks must pass. A 201 Created response is IsSuccessful but not OK, so it
                // falls through and is thrown as an error.
                return;
            }

            LordaliaExceptionDetails lMainException = new LordaliaExceptionDetails();

            // Status 0 means no HTTP response arrived. It is reported as 400 BadRequest, with
            // RestSharp's ErrorMessage or, when that is empty, the fallback text.
            if (pResponse.StatusCode == 0)
            {
                LordaliaException lNestedException = new LordaliaException()
                {
                    Message = string.IsNullOrEmpty(pResponse.ErrorMessage) ? _UndefinedErrorText : pResponse.ErrorMessage
                };

                lMainException = new LordaliaExceptionDetails()
                {
                    Exception = lNestedException,
                    Type = HttpStatusCode.BadRequest.ToString(),
                    Code = (int)HttpStatusCode.BadRequest
                };
            }
            else if (pResponse.IsSuccessful == false || pResponse.StatusCode != HttpStatusCode.OK)
            {
                // Once the success check has failed and the status is non-zero, this branch always
                // runs. The nested detail stays empty unless the body contains the text Message.
                LordaliaException lNestedException = new LordaliaException();

                try
                {
                    // This is a plain substring test: any body mentioning Message is parsed as the
                    // error shape. A parse failure throws the raw body as the exception message
                    // instead of the envelope.
                    if (pResponse.Content.Contains("Message"))
                    {
                        lNestedException = JsonConvert.DeserializeObject<LordaliaException>(pResponse.Content);
                    }
                }
                catch (Exception)
                {
                    throw new Exception(pResponse.Content);
                }

                lMainException = new LordaliaExceptionDetails()
                {
                    Exception = lNestedException,
                    Type = pResponse.StatusCode.ToString(),
                    Code = (int)pResponse.StatusCode
                };
            }

            // The caller receives the envelope as JSON text. For example, a 404 with a parsed body
            // gives a message like {"Exception":{...},"Type":"NotFound","Code":404}.
            throw new Exception(JsonConvert.SerializeObject(lMainException));
        }
        #endregion
    }
}
