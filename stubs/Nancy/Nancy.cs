// Stand-in for the Nancy web framework, which no registry here serves: only the members that the
// service calls, with the self-host served by System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Nancy
{
    public abstract class NancyModule
    {
        // "METHOD /path" -> handler
        internal readonly Dictionary<string, Func<dynamic, object>> Routes = new(StringComparer.OrdinalIgnoreCase);

        public NancyContext Context { get; internal set; }

        /// <summary>
        /// Here a route matches only the exact path after the base, and the handler gets an empty
        /// ExpandoObject as its parameters. Nancy itself also matches patterns such as {name}
        /// segments and passes their captured values.
        /// </summary>
        public void Post(string path, Func<dynamic, object> action)
        {
            Routes["POST " + path] = action;
        }
    }

    public class NancyContext
    {
        internal string Body;

        public RequestTrace Trace { get; } = new RequestTrace();
    }

    public class RequestTrace
    {
        public TraceLog TraceLog { get; } = new TraceLog();
    }

    public class TraceLog
    {
        /// <summary>
        /// This stub writes the built text to the console, whereas Nancy appends it to the
        /// request's trace log.
        /// </summary>
        public void WriteLog(Action<StringBuilder> logDelegate)
        {
            var builder = new StringBuilder();
            logDelegate(builder);
            Console.Write(builder);
        }
    }
}

namespace Nancy.ModelBinding
{
    public static class ModuleExtensions
    {
        /// <summary>
        /// Only the request body, read as JSON with Newtonsoft, is bound here; Nancy's binder also
        /// takes values from form fields.
        /// </summary>
        public static T Bind<T>(this NancyModule module)
        {
            return JsonConvert.DeserializeObject<T>(module.Context.Body);
        }
    }
}

namespace Nancy.Hosting.Self
{
    public class HostConfiguration
    {
        public UrlReservations UrlReservations { get; set; }
    }

    public class UrlReservations
    {
        public bool CreateAutomatically { get; set; }
    }

    public class NancyHost : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string basePath;
        private Type[] modules;

        public NancyHost(Uri baseUri)
        {
            listener.Prefixes.Add(baseUri.ToString());
            basePath = baseUri.AbsolutePath.TrimEnd('/');
        }

        // URL reservations belong to Windows' HTTP.sys; the HttpListener here needs none, so the configuration asks nothing of it.
        public NancyHost(HostConfiguration configuration, Uri baseUri) : this(baseUri)
        {
        }

        public void Start()
        {
            modules = FindModules();
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = await listener.GetContextAsync();
                        _ = Task.Run(() => Handle(context));
                    }
                    catch (Exception)
                    {
                        // the listener was closed, or the request was dropped
                    }
                }
            });
        }

        public void Dispose()
        {
            listener.Close();
        }

        // The modules are the NancyModule subclasses of the assemblies beside the application that reference Nancy.
        private static Type[] FindModules()
        {
            var nancy = typeof(NancyModule).Assembly.GetName().Name;
            return Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Select(Load)
                .Where(assembly => assembly != null && assembly.GetReferencedAssemblies().Any(name => name.Name == nancy))
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => type.IsSubclassOf(typeof(NancyModule)) && !type.IsAbstract).ToArray();
        }

        private static Assembly Load(string file)
        {
            try
            {
                return Assembly.Load(AssemblyName.GetAssemblyName(file));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void Handle(HttpListenerContext http)
        {
            var response = http.Response;
            object result;
            try
            {
                var route = http.Request.HttpMethod + " " + http.Request.Url.AbsolutePath.Substring(basePath.Length);
                var body = new StreamReader(http.Request.InputStream, http.Request.ContentEncoding).ReadToEnd();
                var module = modules.Select(type => (NancyModule)Activator.CreateInstance(type))
                    .FirstOrDefault(candidate => candidate.Routes.ContainsKey(route));
                if (module == null)
                {
                    response.StatusCode = 404;
                    result = "Not found: " + route;
                }
                else
                {
                    module.Context = new NancyContext { Body = body };
                    result = module.Routes[route](new ExpandoObject());
                }
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                result = ex.Message;
            }

            response.ContentType = result is string ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
            var bytes = Encoding.UTF8.GetBytes(result as string ?? JsonConvert.SerializeObject(result));
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes);
            response.Close();
        }
    }
}
