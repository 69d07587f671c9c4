/*
 * Runs the service's routes end to end. xUnit makes a new instance for each test, so every test
 * gets its own NancyHost on the fixed base URI: the constructor starts it and Dispose closes it.
 * Tests post JSON to upload-tax and inquiry through HttpClient. The inquiry tests expect to find
 * packets that an earlier upload in the same process sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Nancy.Hosting.Self;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tax.Tests
{
    // Starts the service's own modules on a loopback port of its own and posts JSON to them, as a caller does.
    public class ServiceTests : IDisposable
    {
        private const string BaseUri = "http://localhost:60616/tax/";
        private const string ClientId = "A1B2C3";
        private const string NoConnection = "عدم اتصال به اینترنت";
        /// <summary>
        /// One RSA key is made once and shared by every test, exported as PKCS#8 PEM, the form that
        /// ImportFromPem in TaxApiService.Init reads.
        /// </summary>
        private static readonly string PrivateKey = RSA.Create(2048).ExportPkcs8PrivateKeyPem();

        private readonly NancyHost host = new NancyHost(new Uri(BaseUri));
        private readonly HttpClient client = new HttpClient();

        public ServiceTests()
        {
            host.Start();
        }

        public void Dispose()
        {
            host.Dispose();
        }

        /// <summary>
        /// Blocks until the reply arrives and returns its body text whatever the status code, so
        /// error replies come back as text too.
        /// </summary>
        private string Post(string route, object body)
        {
            var content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            return client.PostAsync(BaseUri + route, content).Result.Content.ReadAsStringAsync().Result;
        }

        private string Upload(string privateKey, long? indatim, string clientId = ClientId)
        {
            var header = new { Indatim = indatim, Tprdis = 1000, Tbill = 1100 };
            var invoices = new[] { new { Sstid = "2720000114542", Am = 1, Fee = 1000, Vam = 100 } };
            return Post("upload-tax", new { ClientId = clientId, PrivateKey = privateKey, Header = header, Invoices = invoices });
        }

        private JObject Upload()
        {
            return JObject.Parse(Upload(PrivateKey, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
        }

        [Fact]
        public void UploadTax_RepliesWithTaxidUidAndReferenceNumber()
        {
            var reply = Upload();

            // 22 characters come from the 6 of ClientId, 5 hex digits of days since 1970, 10 hex
            // digits of serial and 1 check character, as GenerateTaxId lays them out.
            Assert.Equal(22, ((string)reply["Taxid"]).Length);
            Assert.StartsWith(ClientId, (string)reply["Taxid"]);
            Assert.NotEmpty((string)reply["Uid"]);
            Assert.NotEmpty((string)reply["ReferenceNumber"]);
        }

        [Fact]
        public void UploadTax_FromTwoClientsAtOnce_SendsEachWithItsOwnClient()
        {
            var indatim = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            // Init replaces TaxApis on the single TaxApiService.Instance, so a taxid made for one
            // client but sent under the other's TaxApis would come back as INVALID_TAXID. 40
            // uploads, run 8 at a time with alternating clients, must therefore all reply without
            // an ErrorCode.
            var replies = Enumerable.Range(0, 40).AsParallel().WithDegreeOfParallelism(8)
                .Select(i => Upload(PrivateKey, indatim, i % 2 == 0 ? ClientId : "D4E5F6")).ToList();

            Assert.All(replies, reply => Assert.Null((string)JObject.Parse(reply)["ErrorCode"]));
        }

        [Fact]
        public void Inquiry_OfAnUploadedUid_ReturnsItsStatusAndTaxid()
        {
            var reply = Upload();

            var inquiry = JObject.Parse(Post("inquiry", new { ClientId, PrivateKey, Uid = reply["Uid"] }));

            // The test reads Item2 as JSON text with a taxid field, the form that SendInvoices
            // stores as Data for a valid packet.
            Assert.Equal("SUCCESS", (string)inquiry["Item1"][0]["Status"]);
            Assert.Equal((string)reply["Taxid"], (string)JObject.Parse((string)inquiry["Item2"])["taxid"]);
        }

        [Fact]
        public void InquiryByRefrence_FindsTheUploadedPacket()
        {
            var reply = Upload();
            var keyFile = Path.GetTempFileName();
            File.WriteAllText(keyFile, PrivateKey);

            var result = TaxConnect.InquiryByRefrence(ClientId, keyFile, (string)reply["ReferenceNumber"]);
            File.Delete(keyFile);

            Assert.Equal((string)reply["Uid"], Assert.Single(result).Uid);
            Assert.Equal("SUCCESS", result[0].Status);
        }

        [Fact]
        public void UploadTax_WithoutAKeyOrIndatim_AnswersTheCodesMessage()
        {
            // A text with no PEM key would make Init throw, and a null Indatim goes out as JSON
            // null; both are expected to get this one plain-text message rather than JSON.
            Assert.Equal(NoConnection, Upload("not a key", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
            Assert.Equal(NoConnection, Upload(PrivateKey, null));
        }

        [Fact]
        public void Inquiry_OfAUidNeverSent_AnswersNotFound()
        {
            var inquiry = JObject.Parse(Post("inquiry", new { ClientId, PrivateKey, Uid = Guid.NewGuid() }));

            Assert.Equal("NOT_FOUND", (string)inquiry["Item1"][0]["Status"]);
        }
    }
}
