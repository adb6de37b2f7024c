/*
 * Sends RestSharp requests to a configured base URL with a bearer token and folds each outcome
 * into an ApiResponse. ApiConfiguration holds the URL and token, and RequestApi copies both when
 * it is constructed. Each call builds a fresh RestClient and adds the Authorization header to the
 * caller's request. Transport errors are thrown as ApplicationException, and success is set from
 * the HTTP status code.
 */
using RestSharp;
using RestSharp.Serialization.Json;
using System;
using System.ComponentModel;

namespace LorlaDor
{
    public class ApiResponse
    {
        [Browsable(false)]
        public String message { get; set; }
        [Browsable(false)]
        public Boolean success { get; set; }
        [Browsable(false)]
        public Object data { get; set; }

    }
    /// <summary>
    /// The fields are protected so that subclasses can set them in their own constructors. With the
    /// parameterless constructor both stay empty, and new Uri("") then throws UriFormatException
    /// when a request runs.
    /// </summary>
    public class ApiConfiguration
    {
        protected string BaseUrl = "";

        protected string access_token = "";
       

        public ApiConfiguration()
        {

        }
        public ApiConfiguration(string base_url, string access_token)
        {
            BaseUrl = base_url;
            this.access_token = access_token;

        }

        public string getBaseUrl()
        {
            return BaseUrl;
        }

        public string getAccessToken()
        {
            return access_token;
        }

    }

    public class RequestApi
    {
        protected string BaseUrl = "";

        private string access_token = "";

     

        /// <summary>
        /// Values are read once here, so later changes to the config object do not reach this
        /// instance.
        /// </summary>
        public RequestApi(ApiConfiguration config)
        {
            BaseUrl = config.getBaseUrl();
            access_token = config.getAccessToken();
        }

        /// <summary>
        /// Parses the body as T into response.Data. On a non-OK status it also parses the body as
        /// ApiResponse to pick up the server's message.
        /// </summary>
        public ApiResponse Execute<T>(RestRequest request) where T : new()
        {
            ApiResponse ApiResult = new ApiResponse();


            var client = new RestClient();
            client.BaseUrl = new Uri(BaseUrl);

            // With an empty token the header value is just "Bearer ".
            request.AddParameter(
            "Authorization",
            string.Format("Bearer " + access_token),
            ParameterType.HttpHeader
                ); 
       
            IRestResponse<T> response = client.Execute<T>(request);

            if (response.ErrorException != null)
            {
                const string message = "Error retrieving response. Check inner details for more info.";
                throw new ApplicationException(message, response.ErrorException);
            }
            // Only 200 counts as success, so a 201 or 204 response takes the failure path.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
               

                JsonDeserializer deserial = new JsonDeserializer();

                // An empty or non-JSON error body leaves the failed result without a message.
                try
                {
                    // The null-coalescing keeps the fresh result object if the deserializer
                    // returns null, so the success assignment below cannot hit a null reference.
                    ApiResult = deserial.Deserialize<ApiResponse>(response) ?? ApiResult;
                }
                catch (Exception)
                {
                }

                ApiResult.success = false;
            }
            else
            {
                ApiResult.success = true;

            }

            // This runs on both paths, so a data field parsed from an error body is replaced by
            // response.Data.
            ApiResult.data = response.Data;

            return ApiResult;
   
        }

        /// <summary>
        /// The result has no typed payload, so data holds only what the deserialized body supplied.
        /// </summary>
        public ApiResponse ExecuteNonResult(RestRequest request)
        {
            ApiResponse ApiResult = new ApiResponse();

            var client = new RestClient();
            client.BaseUrl = new Uri(BaseUrl);

            request.AddParameter(
            "Authorization",
            string.Format("Bearer " + access_token),
            ParameterType.HttpHeader
                );

            IRestResponse response = client.Execute(request);

            // Transport-level failures are rethrown wrapped, as in Execute.
            if (response.ErrorException != null)
            {
                const string message = "Error retrieving response. Check inner details for more info.";
                throw new ApplicationException(message, response.ErrorException);
            }

            JsonDeserializer deserial = new JsonDeserializer();

            // The body is always deserialized as ApiResponse, even on OK, so message comes from
            // the server; success is then overwritten from the status code. An empty or non-JSON
            // body leaves the result without a message.
            try
            {
                ApiResult = deserial.Deserialize<ApiResponse>(response) ?? ApiResult;
            }
            catch (Exception)
            {
            }

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                ApiResult.success = false;
            }else
            {
                ApiResult.success = true;
            }

            return ApiResult;

        }

    }

}
