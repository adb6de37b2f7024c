/*
 * Fetches all factory records from the datasource service through RequestApi, using
 * DatasourceConfig's built-in endpoint and token.
 */
using RestSharp;
using System.Collections.Generic;

namespace LorlaDor.Datasource
{

    /// <summary>
    /// Fills the inherited protected fields, plus a name sent as the bearer-name header.
    /// </summary>
    class DatasourceConfig : ApiConfiguration
    {

        public string bearerName;
        public DatasourceConfig()
        {
            access_token = "YOUR_ACCESS_TOKEN";
            BaseUrl = "http://datasource.example";
            bearerName = "employee";
        }
    }

    public class Factory
    {
        public int id { get; set; }
        public string code { get; set; }
        public string description { get; set; }

    }

    public static class FactoryApi
    {
        private static DatasourceConfig config = new DatasourceConfig();

        /// <summary>
        /// Built from its own DatasourceConfig instance, which has the same defaults as config.
        /// </summary>
        private static RequestApi rq = new RequestApi(new DatasourceConfig());
        public static ApiResponse factories()
        {

            var request = new RestRequest(Method.POST);

            request.AddHeader("bearer-name", config.bearerName);
            request.Resource = "/api/factory/get/all";

      

            // The result's data holds a List<Factory> typed as object, so callers must cast it.
            return rq.Execute<List<Factory>>(request);
        }

    }
  
}
