/*
 * Integration tests run FactoryApi and RequestApi against a Python script that serves fixed JSON
 * over HTTP. DatasourceStub writes the factory list to a temporary file and starts the script on a
 * free port with that file and an access token. It then routes HTTP traffic to the script through
 * proxy environment variables. xUnit shares one stub across all ApiTests and disposes it after the
 * last test, which kills the process and deletes the file. The tests check parsed data, server
 * error messages and the exception raised when nothing answers.
 */
using LorlaDor.Datasource;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace LorlaDor.Tests
{
    /// <summary>
    /// Starts stubs/datasource.py on a free loopback port and points .NET's HTTP proxy at it, so
    /// that FactoryApi's requests to its configured address reach the stand-in.
    /// </summary>
    public class DatasourceStub : IDisposable
    {
        /// <summary>
        /// The script serves this body for the factory list, and the first test expects exactly
        /// these two entries in this order.
        /// </summary>
        public const string Factories = "[{\"id\": 7, \"code\": \"F-7\", \"description\": \"Seventh\"}, {\"id\": 9, \"code\": \"F-9\", \"description\": \"Ninth\"}]";
        public readonly string Url;
        private readonly string factoriesPath = Path.GetTempFileName();
        private readonly Process server;

        public DatasourceStub()
        {
            File.WriteAllText(factoriesPath, Factories);
            int port = FreePort();
            // Climbs four directories from the test output directory to reach the script.
            string stub = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/datasource.py");
            var start = new ProcessStartInfo("python3") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string argument in new[] { stub, port.ToString(), "YOUR_ACCESS_TOKEN", factoriesPath })
                start.ArgumentList.Add(argument);
            server = Process.Start(start);
            // Blocks until the script writes its first output line, so no test sends a request
            // before the script has printed it.
            server.StandardOutput.ReadLine();
            Url = "http://127.0.0.1:" + port;
            Environment.SetEnvironmentVariable("http_proxy", Url);
            Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1");
        }

        /// <summary>
        /// Binding port 0 lets the OS choose an unused loopback port, and stopping the listener
        /// frees that number for the script or for a test that needs silence.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            server.Kill();
            File.Delete(factoriesPath);
        }
    }

    public class ApiTests : IClassFixture<DatasourceStub>
    {
        private readonly DatasourceStub stub;

        public ApiTests(DatasourceStub stub)
        {
            this.stub = stub;
        }

        [Fact]
        public void FactoriesReturnsTheServersFactories()
        {
            ApiResponse result = FactoryApi.factories();

            Assert.True(result.success);
            var factories = Assert.IsType<List<Factory>>(result.data);
            Assert.Equal(new[] { "7 F-7 Seventh", "9 F-9 Ninth" },
                factories.ConvertAll(f => f.id + " " + f.code + " " + f.description));
        }

        [Fact]
        public void ExecuteWithWrongTokenReturnsTheServersMessage()
        {
            var rq = new RequestApi(new ApiConfiguration(stub.Url, "wrong"));

            ApiResponse result = rq.Execute<List<Factory>>(new RestRequest("/api/factory/get/all", Method.POST));

            Assert.False(result.success);
            Assert.Equal("Invalid access token", result.message);
            // The stand-in answers HEAD with a bodiless 501.
            Assert.False(rq.Execute<List<Factory>>(new RestRequest("/api/factory/get/all", Method.HEAD)).success);
        }

        [Fact]
        public void ExecuteWithNothingListeningThrows()
        {
            // Nothing listens on the port FreePort just released, so the connection fails and
            // Execute raises an ApplicationException carrying the cause.
            var rq = new RequestApi(new ApiConfiguration("http://127.0.0.1:" + DatasourceStub.FreePort(), "YOUR_ACCESS_TOKEN"));

            var error = Assert.Throws<ApplicationException>(() => rq.Execute<List<Factory>>(new RestRequest("/api/factory/get/all", Method.POST)));
            Assert.NotNull(error.InnerException);
            Assert.Throws<ApplicationException>(() => rq.ExecuteNonResult(new RestRequest("/api/factory/get/all", Method.POST)));
        }

        [Fact]
        public void ExecuteNonResultOnUnservedPathReturnsTheServersMessage()
        {
            var rq = new RequestApi(new ApiConfiguration(stub.Url, "YOUR_ACCESS_TOKEN"));

            // The script serves no handler for this path, and its error text reaches the result's
            // message.
            ApiResponse result = rq.ExecuteNonResult(new RestRequest("/api/factory/delete", Method.POST));

            Assert.False(result.success);
            Assert.Equal("No such resource: /api/factory/delete", result.message);
            // An OK body that is no ApiResponse object still makes a successful result.
            Assert.True(rq.ExecuteNonResult(new RestRequest("/api/factory/get/all", Method.POST)).success);
        }
    }
}
