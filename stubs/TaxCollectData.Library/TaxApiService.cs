// Stand-in for the tax system's client library, TaxCollectData.Library, and for the tax system's server behind it,
// which can't be reached from here: no network call is made, and the server's part keeps the packets that were sent
// in memory for the life of the process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using TaxCollectData.Library.Dto;
using TaxCollectData.Library.Dto.Config;
using TaxCollectData.Library.Dto.Content;
using TaxCollectData.Library.Dto.Properties;
using TaxCollectData.Library.Dto.Transfer;

namespace TaxCollectData.Library.Business
{
    public class TaxApiService
    {
        public static TaxApiService Instance { get; } = new TaxApiService();

        public TaxApis TaxApis { get; private set; }

        public TaxIdGenerator TaxIdGenerator { get; } = new TaxIdGenerator();

        // Throws when the signatory's file holds no private key; TaxApis then stays unset.
        public void Init(string clientId, Pkcs8SignatoryConfig signatoryConfig, NormalProperties properties, string baseUrl)
        {
            TaxApis = null;
            var key = RSA.Create();
            key.ImportFromPem(File.ReadAllText(signatoryConfig.PrivateKeyPath));
            TaxApis = new TaxApis(clientId, key, TaxIdGenerator);
        }
    }

    public class TaxApis
    {
        // the server's packets by uid, each with the client that sent it
        private static readonly ConcurrentDictionary<string, (string ClientId, InquiryResultModel Packet)> Packets = new();

        private readonly string clientId;
        private readonly RSA key;
        private readonly TaxIdGenerator taxIdGenerator;

        internal TaxApis(string clientId, RSA key, TaxIdGenerator taxIdGenerator)
        {
            this.clientId = clientId;
            this.key = key;
            this.taxIdGenerator = taxIdGenerator;
        }

        // the server's time, in milliseconds since 1970-01-01
        public long GetServerInformation()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public string RequestToken()
        {
            var claims = clientId + "." + GetServerInformation();
            var signature = key.SignData(Encoding.UTF8.GetBytes(claims), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return claims + "." + Convert.ToBase64String(signature);
        }

        /// <summary>
        /// Only the header's taxid is checked, and neither the key nor the invoice's other fields
        /// are used. No packet is signed or sent, whereas the tax system's server receives packets
        /// signed with the client's key and checks them.
        /// </summary>
        public HttpResponse<AsyncResponseModel> SendInvoices(List<InvoiceDto> invoices)
        {
            var result = invoices.Select(invoice =>
            {
                var taxid = invoice.Header?.Taxid;
                var valid = taxIdGenerator.BelongsTo(taxid, clientId);
                var response = new PacketResponse { Uid = Guid.NewGuid().ToString(), ReferenceNumber = Guid.NewGuid().ToString() };
                if (!valid)
                {
                    response.ErrorCode = "INVALID_TAXID";
                    response.ErrorDetail = $"Taxid '{taxid}' does not belong to client '{clientId}'";
                }
                var data = valid ? JsonSerializer.Serialize(new { taxid }) : JsonSerializer.Serialize(new { error = response.ErrorCode, detail = response.ErrorDetail });
                Packets[response.Uid] = (clientId, new InquiryResultModel
                {
                    Uid = response.Uid,
                    ReferenceNumber = response.ReferenceNumber,
                    Status = valid ? "SUCCESS" : "FAILED",
                    Data = data
                });
                return response;
            }).ToList();
            return new HttpResponse<AsyncResponseModel> { Body = new AsyncResponseModel { Result = result } };
        }

        public List<InquiryResultModel> InquiryByUidAndFiscalId(List<UidAndFiscalId> queries)
        {
            return queries.Select(query => Packets.TryGetValue(query.Uid, out var sent) && sent.ClientId == query.FiscalId
                ? sent.Packet
                : new InquiryResultModel { Uid = query.Uid, Status = "NOT_FOUND" }).ToList();
        }

        public List<InquiryResultModel> InquiryByReferenceId(List<string> referenceIds)
        {
            return referenceIds.Select(referenceId =>
                Packets.Values.FirstOrDefault(sent => sent.ClientId == clientId && sent.Packet.ReferenceNumber == referenceId).Packet
                ?? new InquiryResultModel { ReferenceNumber = referenceId, Status = "NOT_FOUND" }).ToList();
        }
    }

    public class TaxIdGenerator
    {
        // Verhoeff's tables: the dihedral group's multiplication, the permutations and the inverses
        private static readonly string[] Multiplication =
        {
            "0123456789", "1234067895", "2340178956", "3401289567", "4012395678",
            "5987604321", "6598710432", "7659821043", "8765932104", "9876543210"
        };
        private static readonly string[] Permutation =
        {
            "0123456789", "1576283094", "5803796142", "8916043527",
            "9453126870", "4286573901", "2793806415", "7046913258"
        };
        private const string Inverse = "0432156789";

        public string GenerateTaxId(string memoryId, long serial, DateTime date)
        {
            var days = (date - DateTime.UnixEpoch).Days;
            var digits = string.Concat(memoryId.Select(c => char.IsDigit(c) ? c.ToString() : ((int)c).ToString()))
                + days.ToString("D6") + serial.ToString("D12");
            var check = 0;
            for (var i = 0; i < digits.Length; i++)
            {
                check = Multiplication[check][Permutation[(i + 1) % 8][digits[digits.Length - 1 - i] - '0'] - '0'] - '0';
            }
            return $"{memoryId}{days:X5}{serial:X10}{Inverse[check]}";
        }

        // A tax id belongs to the client when it is the one generated from the client id and its own day and serial.
        internal bool BelongsTo(string taxid, string clientId)
        {
            try
            {
                var days = Convert.ToInt32(taxid.Substring(clientId.Length, 5), 16);
                var serial = Convert.ToInt64(taxid.Substring(clientId.Length + 5, 10), 16);
                return taxid == GenerateTaxId(clientId, serial, DateTime.UnixEpoch.AddDays(days));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
