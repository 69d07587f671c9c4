/*
 * Bound from the inquiry request body; ClientId, PrivateKey and Uid drive the lookup.
 */
namespace Tax
{
    public class TaxInquiry
    {
        public string PrivateKey { get; set; }

        public string ClientId { get; set; }

        public string CrivateKey { get; set; }

        public string Uid { get; set; }
        public string ReferenceNumber { get; set; }
    }
}
