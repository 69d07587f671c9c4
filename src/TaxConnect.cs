/*
 * Wraps the shared tax service singleton. init configures it with a client id, a PKCS#8 key file
 * and the API base URL, then fetches server information and a token, and the other calls assume
 * this has been done. Send posts invoices, runs two follow-up inquiries and writes each request
 * and reply as JSON into a per-call log folder. The inquiry helpers lock, reinitialize and return
 * null on any error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaxCollectData.Library.Dto.Transfer;
using TaxCollectData.Library.Dto.Content;
using TaxCollectData.Library.Business;
using TaxCollectData.Library.Enums;
using Newtonsoft.Json;
using TaxCollectData.Library.Dto.Config;
using TaxCollectData.Library.Dto;
using TaxCollectData.Library.Dto.Properties;

namespace Tax
{
    public static class TaxConnect
    {
        public static PacketResponse Send(string clientId, string privateKeyPath, List<InvoiceDto> invoices, DateTime timestamp)
       {
            // These milliseconds name the log folder, giving paths such as
            // ../logs/1700000000000/request.txt.
            long unixTimeMilliseconds = new DateTimeOffset(timestamp).ToUnixTimeMilliseconds();

            // send
            var http = TaxApiService.Instance.TaxApis.SendInvoices(invoices);
            log(unixTimeMilliseconds.ToString(), "request.txt", invoices);
            // Only the first packet result is used. An empty result makes First throw.
            var result = http.Body.Result.First();
            log(unixTimeMilliseconds.ToString(), "response.txt", result);

            // inquiry by uid
            var uid = result.Uid;
            var query1 = new UidAndFiscalId(uid, clientId);
            // Both follow-up inquiries are only logged, and their results are not returned.
            var result1 = TaxApiService.Instance.TaxApis.InquiryByUidAndFiscalId(new List<UidAndFiscalId>() { query1 });
            log(unixTimeMilliseconds.ToString(), "InquiryByUidAndFiscalId.txt", result1);

            // inquiry by referenceId
            var referenceNumber = result.ReferenceNumber;
            var result2 = TaxApiService.Instance.TaxApis.InquiryByReferenceId(new List<string>() { referenceNumber });
            log(unixTimeMilliseconds.ToString(), "InquiryByReferenceId.txt", result2);


            return result;
        }

        public static void init(string clientId, string privateKeyPath)
        {
            TaxApiService.Instance.Init(clientId,
                new Pkcs8SignatoryConfig(privateKeyPath),
                new NormalProperties(ClientType.Taxpayer, ""),
                "https://tp.tax.gov.ir/req/api/");

            TaxApiService.Instance.TaxApis.GetServerInformation();
            TaxApiService.Instance.TaxApis.RequestToken();
        }

        public static List<InquiryResultModel>? InquiryByUid(string clientId, string privateKeyPath, string uid)
        {
            try
            {
                // Monitor locks are reentrant, so this does not block when the calling thread
                // already holds the lock.
                lock (TaxApiService.Instance)
                {
                    init(clientId, privateKeyPath);
                    var query1 = new UidAndFiscalId(uid, clientId);
                    var result1 = TaxApiService.Instance.TaxApis.InquiryByUidAndFiscalId(new List<UidAndFiscalId>() { query1 });
                    return result1;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one inside init, yields null instead of an exception.
                return null;
            }
        }

        public static List<InquiryResultModel>? InquiryByRefrence(string clientId, string privateKeyPath, string Refrencenumber)
        {
            try
            {
                lock (TaxApiService.Instance)
                {
                    init(clientId, privateKeyPath);
                    var result2 = TaxApiService.Instance.TaxApis.InquiryByReferenceId(new List<string>() { Refrencenumber });
                    return result2;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        /// <summary>
        /// Serializes obj to JSON and writes it to ../logs/folder/name, relative to the working
        /// directory. It creates the folder when needed and replaces any existing file.
        /// </summary>
        private static void log(string folder, string name, object obj)
        {
            var jsonData = JsonConvert.SerializeObject(obj);
            var directory = System.IO.Path.Combine("..", "logs", folder);
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }
            System.IO.File.WriteAllText(System.IO.Path.Combine(directory, name), jsonData);
        }
    }
}
