/*
 * Shapes the JSON body bound by the upload endpoint: credentials, one invoice header, its line
 * items and its payments. The header, item and payment types map to the library DTOs by matching
 * member names. Renaming a member here therefore leaves the matching DTO member at its default.
 */
using System.Collections.Generic;

namespace Tax
{
    public class TaxRequest
    {
        public string ClientId { get; set; }

        /// <summary>
        /// Raw key text, written to a temp file for the length of the request and then deleted.
        /// </summary>
        public string PrivateKey { get; set; }

        /// <summary>
        /// Overwritten with the generated tax id before mapping, here and in Header, so a
        /// client-sent value is discarded.
        /// </summary>
        public string Taxid { get; set; }

        public TaxRequestHeader Header { get; set; }

        /// <summary>
        /// Mapped into the Body of the single InvoiceDto that is sent.
        /// </summary>
        public IEnumerable<TaxRequestInvoice> Invoices { get; set; }

        public IEnumerable<TaxRequestPayment> Payments { get; set; }
    }

    public class TaxRequestHeader
    {
        public string Taxid { get; set; }
        /// <summary>
        /// Unix time in milliseconds. It is nullable, but a missing value makes the upload fail.
        /// </summary>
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
        public string? Crn { get; set; }
        public string Sbc { get; set; }
        public string Bbc { get; set; }
        public string Bid { get; set; }
        public string Bpc { get; set; }
        public int? Inp { get; set; }
        public string Scc { get; set; }
        /// <summary>
        /// The only member with its own mapping rule, rebuilt from its string form.
        /// </summary>
        public decimal Tprdis { get; set; }
        public decimal Tdis { get; set; }
        public decimal Tadis { get; set; }
        public decimal? Tvam { get; set; }
        public decimal? Todam { get; set; }
        public int? Setm { get; set; }
        public decimal? Tbill { get; set; }
    }

    public class TaxRequestInvoice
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

    public class TaxRequestPayment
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
