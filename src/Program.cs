/*
 * Self-hosts the Nancy modules at a fixed local URL and lets Nancy create the URL reservation. It
 * then tries to open that URL in a browser and ignores any failure. The host runs until a key is
 * pressed and stops when disposed.
 */
using System;
using Nancy.Hosting.Self;

namespace tax
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var uri = "http://localhost:60606/tax/";

            var config = new HostConfiguration()
            {
                UrlReservations = new UrlReservations() { CreateAutomatically = true }
            };

            using (var host = new NancyHost(config, new Uri(uri)))
            {
                host.Start();
                Console.WriteLine("Nancy now listening - navigating to " +uri+". Press enter to stop");

                try //opens browser on host machine
                {
                    System.Diagnostics.Process.Start(uri);
                }
                catch
                {
                    //suppress exception
                }

                Console.ReadKey();
            }
            Console.WriteLine("Stopped. Good bye!");
        }
    }
}
