/*
 * Exposes two POST routes over the tax API. The first binds an invoice request, generates a tax id
 * and sends it. The second looks a result up by uid. Both pass the caller's private key through
 * doActionUsingPrivateKey, which writes the key to a temp file and runs the work while holding a
 * lock on the shared tax service singleton. Only one request at a time therefore initializes and
 * uses that singleton. AutoMapper turns the request types into library DTOs and turns the send
 * result back into TaxReply.
 */
using AutoMapper;
using Nancy;
using Nancy.ModelBinding;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using TaxCollectData.Library.Business;
using TaxCollectData.Library.Dto.Content;
using TaxCollectData.Library.Dto.Transfer;

namespace tax
{
    public class HomeModule : NancyModule
    {
        public HomeModule()
        {
            // Members are mapped by matching names. Only Tprdis has its own rule, which rebuilds
            // the decimal from its string form.
            var config = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<Tax.TaxRequestHeader, InvoiceHeaderDto>()
                     .ForMember(x => x.Tprdis, opt => opt.MapFrom(src => decimal.Parse(src.Tprdis.ToString())));


                cfg.CreateMap<Tax.TaxRequestInvoice, InvoiceBodyDto>();

                cfg.CreateMap<Tax.TaxRequestPayment, PaymentDto>();

                cfg.CreateMap<PacketResponse, Tax.TaxReply>();


            });


            IMapper mapper = config.CreateMapper();
            // Any exception, including a missing Indatim, is logged and answered with a fixed
            // message string instead of a TaxReply.
            Post("/upload-tax", args =>
            {
                try
                {
                    Context.Trace.TraceLog.WriteLog(s => s.AppendLine("New packet has been arrived"));

                    var request = this.Bind<Tax.TaxRequest>();

                    
                    var result = doActionUsingPrivateKey(request.PrivateKey,
                         privateKeyFile =>
                         {
                             // Indatim holds Unix milliseconds, so 1000 is one second after the
                             // epoch, in UTC. A null Indatim yields an empty string, and
                             // long.Parse then throws.
                             var indatimAsString = request.Header.Indatim.ToString();
                             var indatim = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(indatimAsString)).UtcDateTime;
                             // GenerateTaxId also initializes the shared service with this client
                             // and key, and the Send call below relies on that, so it must run
                             // first. The id goes to both the header and the request so the reply
                             // can echo it.
                             request.Header.Taxid = request.Taxid = GenerateTaxId(request.ClientId, privateKeyFile, indatim).ToString();

                             var header = mapper.Map<InvoiceHeaderDto>(request.Header);
                             var payments = mapper.Map<IEnumerable<PaymentDto>>(request.Payments)?.ToList();
                             var bodies = mapper.Map<IEnumerable<InvoiceBodyDto>>(request.Invoices)?.ToList();
                             // The header, payments and items all go into a single InvoiceDto, so
                             // the logged count is 1.
                             var invoices = new List<InvoiceDto>() { new InvoiceDto() { Header = header, Payments = payments, Body = bodies } };

                             Context.Trace.TraceLog.WriteLog(s => s.AppendLine($"{invoices.Count} invoice(s) detected. Now, they are ready to sending ..."));
                             var result = Tax.TaxConnect.Send(request.ClientId, privateKeyFile, invoices, DateTime.Now);
                             Context.Trace.TraceLog.WriteLog(s => s.AppendLine($"{invoices.Count} invoice(s) has been sent successfully."));


                             var mappedResult = mapper.Map<Tax.TaxReply>(result);
                             // The send result has no tax id, so it is copied on after mapping.
                             mappedResult.Taxid = request.Taxid;
                             return mappedResult;
                         });
                    return result;
                }
                catch (Exception ex)
                {
                    Context.Trace.TraceLog.WriteLog(s => s.AppendLine($"An error occured. {ex.Message}"));
                    return "عدم اتصال به اینترنت";
                }

            });

            // Binding runs outside the try, so a binding failure is not logged here. Errors inside
            // are logged and rethrown.
            Post("/inquiry", args =>
            {
                var req = this.Bind<Tax.TaxInquiry>();
                try
                {
                    Context.Trace.TraceLog.WriteLog(s => s.AppendLine($"Inquirying UID={req.Uid}"));

                    var result = doActionUsingPrivateKey(req.PrivateKey, privateKeyFile => 
                    { 
                        var result = Tax.TaxConnect.InquiryByUid(req.ClientId,privateKeyFile , req.Uid);
                        // Pairs the inquiry list with the first entry's Data as a string. Both are
                        // null when InquiryByUid caught an error.
                        return new Tuple<List<InquiryResultModel>, string>(result, result?.FirstOrDefault()?.Data?.ToString());
                    });
                    return result;
                }catch(Exception ex)
                {
                    Context.Trace.TraceLog.WriteLog(s => s.AppendLine($"Error on inquirying UID={req.Uid}. {ex.Message}"));
                    throw;
                }
            });
        }
        /// <summary>
        /// Runs action with the path of a temp file holding privateKey, inside the service lock.
        /// The file is deleted in finally whether action returns or throws. A failed delete is
        /// ignored, so it cannot replace the action's result or exception.
        /// </summary>
        private T doActionUsingPrivateKey<T>(string privateKey, Func<string,T> action)
        {
            var tmpPrivateKey = GetTempFilePathWithExtension("txt");
            System.IO.File.WriteAllText(tmpPrivateKey, privateKey);

            T result;
            try
            {
                // the tax service is one instance for all requests: one client at a time initializes and uses it
                lock (TaxApiService.Instance)
                {
                    result = action(tmpPrivateKey);
                }
            }
            finally
            {
                try
                {
                    System.IO.File.Delete(tmpPrivateKey);
                }
                catch (Exception ex)
                {

                }
            }

            return result;
        }

        // Generates a file path for a temporary file with the specified extension.
        private string GetTempFilePathWithExtension(string extension)
        {
            var path = System.IO.Path.GetTempPath();
            var fileName = System.IO.Path.ChangeExtension(Guid.NewGuid().ToString(), extension);
            return System.IO.Path.Combine(path, fileName);
        }

        /// <summary>
        /// Reinitializes the shared service for clientId and builds an id from the client, the
        /// timestamp and a random local number from 0 to 999,999,998.
        /// </summary>
        public static string GenerateTaxId(string clientId, string privateKeyPath, DateTime timestamp )
        {
            Tax.TaxConnect.init(clientId, privateKeyPath);

            var random = new Random();
            long localInvoiceId = random.Next(999999999);

            var taxId = TaxApiService.Instance.TaxIdGenerator.GenerateTaxId(clientId, localInvoiceId, timestamp);

            return taxId;
        }



    }
}
