/*
 * Upload reply: fields copied by name from the send result, plus the generated Taxid.
 */
namespace Tax
{
    public class TaxReply
    {
        public string Taxid { get; set; }
        public string Uid 
        {
            get ; set; 
        }
        public string ReferenceNumber { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDetail { get; set; }
    }
}
