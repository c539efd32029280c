/*
 * Hosts the HTTP front end: Main fixes the working directory, picks the port, starts an
 * HttpListener and then parks the main thread. Each request first passes the authentication
 * selector, which asks for Basic credentials unless the request looks static. OnContext re-arms
 * the listener and hands the context to Serve, which redirects the root, checks the user through
 * the access-control plugin and dispatches to the controller named by the request's controller
 * parameter. Serve closes every response it handles in a finally block.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using jp.co.belnoria.ws.access;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws.view;

namespace jp.co.belnoria.ws
{
    /// <summary>
    /// The program's start: serves http://localhost:PORT/ with HttpListener. The port is the first
    /// argument, else Port in [Config] of conf\config.ini.
    /// </summary>
    public class WebServer : IAuthSwitch, IStartPage
    {
        private readonly HttpListener listener = new HttpListener();

        public static void Main(string[] args)
        {
            // From here on, relative paths such as the config.ini below and the conf files used
            // elsewhere resolve against the program folder.
            Directory.SetCurrentDirectory(Util.Application.GetProgramDirectory());
            // The port must parse as an integer; with no argument and no Port entry, the empty
            // string makes int.Parse throw before anything listens.
            int port = int.Parse(args.Length > 0 ? args[0] : Util.Ini.Read("Config", "Port", @".\conf\config.ini"));
            var server = new WebServer();
            server.Start(port);
            Console.WriteLine(((IStartPage)server).StartPage(port));
            // Requests are served on listener callbacks, so the main thread only has to stay
            // alive.
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            // Called for each incoming request to choose Anonymous or Basic before the request
            // reaches OnContext.
            listener.AuthenticationSchemeSelectorDelegate = ((IAuthSwitch)this).GetAuthSchemes;
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        /// <summary>Static files (a View no module serves, with no action or controller) are anonymous; all else is Basic.</summary>
        AuthenticationSchemes IAuthSwitch.GetAuthSchemes(HttpListenerRequest req)
        {
            string path = req.Url.AbsolutePath.TrimStart('/');
            string view = Uri.UnescapeDataString(path.Split('/')[0]);
            // Example: /html/index asks for Basic if an HttpView is found for "html"; a plain file
            // path with no such view, no action or controller and no body is anonymous.
            bool isStatic = req.Url.PathAndQuery == "/"
                || (PluginManager<HttpView>.GetInstance(view) == null && req.QueryString["action"] == null && req.QueryString["controller"] == null && !req.HasEntityBody);
            return isStatic ? AuthenticationSchemes.Anonymous : AuthenticationSchemes.Basic;
        }

        Uri IStartPage.StartPage(int port)
        {
            return new Uri(string.Format("http://localhost:{0}/html/index", port));
        }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return;
            }
            finally
            {
                // Re-armed even when EndGetContext failed, so one bad context does not stop
                // accepting; skipped once the listener has stopped.
                if (listener.IsListening)
                {
                    listener.BeginGetContext(OnContext, null);
                }
            }
            Serve(context);
        }

        private void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                if (context.Request.Url.PathAndQuery == "/")
                {
                    response.Redirect(((IStartPage)this).StartPage(context.Request.Url.Port).ToString());
                    return;
                }
                var request = new RequestParser(context.Request);
                // The scheme is recomputed to learn whether credentials were demanded;
                // context.User is null for anonymous requests.
                bool basic = ((IAuthSwitch)this).GetAuthSchemes(context.Request) == AuthenticationSchemes.Basic;
                if (basic && (context.User == null || AccessControlManager.newManager().Access(request, context.User) != 0))
                {
                    response.StatusCode = (int)HttpStatusCode.Unauthorized;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"WebServer\"");
                    return;
                }
                HttpController controller = PluginManager<HttpController>.GetInstance(request.GetParameter("controller"));
                if (controller == null)
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    return;
                }
                controller.Service(request, context.User, response);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("{0} {1}: {2}", DateTime.Now, context.Request.Url, e);
            }
            finally
            {
                // Close has its own try, so a failure here, for instance a client that has gone
                // away, is only logged.
                try
                {
                    response.Close();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }
    }
}
