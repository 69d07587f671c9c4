// Stand-in for the data types of the tax system's client library, TaxCollectData.Library (see TaxApiService.cs):
// only those that the service uses, with the invoice fields under the names that its mapping gives them.
using System.Collections.Generic;
using TaxCollectData.Library.Dto.Transfer;

namespace TaxCollectData.Library.Dto
{
    public class HttpResponse<T>
    {
        public T Body { get; set; }
    }

    public class AsyncResponseModel
    {
        public List<PacketResponse> Result { get; set; }
    }

    public record UidAndFiscalId(string Uid, string FiscalId);
}

namespace TaxCollectData.Library.Dto.Config
{
    public record Pkcs8SignatoryConfig(string PrivateKeyPath);
}

namespace TaxCollectData.Library.Dto.Properties
{
    public record NormalProperties(TaxCollectData.Library.Enums.ClientType ClientType, string Value);
}

namespace TaxCollectData.Library.Enums
{
    public enum ClientType
    {
        Taxpayer
    }
}

namespace TaxCollectData.Library.Dto.Transfer
{
    public class PacketResponse
    {
        public string Uid { get; set; }
        public string ReferenceNumber { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDetail { get; set; }
    }

    public class InquiryResultModel
    {
        public string Uid { get; set; }
        public string ReferenceNumber { get; set; }
        public string Status { get; set; }
        // the JSON text of the server's answer
        public string Data { get; set; }
    }
}

namespace TaxCollectData.Library.Dto.Content
{
    public class InvoiceDto
    {
        public InvoiceHeaderDto Header { get; set; }
        public List<InvoiceBodyDto> Body { get; set; }
        public List<PaymentDto> Payments { get; set; }
    }

    public class InvoiceHeaderDto
    {
        public string Taxid { get; set; }
        public long? Indatim { get; set; }
        public long Indati2M { get; set; }
        public int? Ins { get; set; }
        public string Inno { get; set; }
        public int? Inty { get; set; }
        public string Irtaxid { get; set; }
        public string Tinb { get; set; }
        public string Tins { get; set; }
        public int? Tob { get; set; }
        public string Bpn { get; set; }
        public string Crn { get; set; }
        public string Sbc { get; set; }
        public string Bbc { get; set; }
        public string Bid { get; set; }
        public string Bpc { get; set; }
        public int? Inp { get; set; }
        public string Scc { get; set; }
        public decimal? Tprdis { get; set; }
        public decimal Tdis { get; set; }
        public decimal Tadis { get; set; }
        public decimal? Tvam { get; set; }
        public decimal? Todam { get; set; }
        public int? Setm { get; set; }
        public decimal? Tbill { get; set; }
    }

    public class InvoiceBodyDto
    {
        public string Sstid { get; set; }
        public string Sstt { get; set; }
        public string Mu { get; set; }
        public decimal? Am { get; set; }
        public decimal? Fee { get; set; }
        public decimal? Cfee { get; set; }
        public decimal? Prdis { get; set; }
        public decimal? Dis { get; set; }
        public decimal? Adis { get; set; }
        public decimal? Vra { get; set; }
        public decimal? Vam { get; set; }
        public string Odt { get; set; }
        public decimal? Odr { get; set; }
        public decimal? Odam { get; set; }
        public string Olt { get; set; }
        public decimal? Olr { get; set; }
        public decimal? Olam { get; set; }
        public decimal? Consfee { get; set; }
        public decimal? Spro { get; set; }
        public decimal? Bros { get; set; }
        public decimal? Tcpbs { get; set; }
        public decimal? Tsstam { get; set; }
        public decimal? Cop { get; set; }
        public string Bsrn { get; set; }
        public decimal? Vop { get; set; }
        public string Cut { get; set; }
        public decimal? Exr { get; set; }
        public decimal? Nw { get; set; }
        public decimal? Ssrv { get; set; }
        public decimal? Sscv { get; set; }
    }

    public class PaymentDto
    {
        public string Iinn { get; set; }
        public string Acn { get; set; }
        public string Trmn { get; set; }
        public string Trn { get; set; }
        public string Pcn { get; set; }
        public string Pid { get; set; }
        public long? Pdt { get; set; }
        public int? Pmt { get; set; }
        public long? Pv { get; set; }
    }
}
