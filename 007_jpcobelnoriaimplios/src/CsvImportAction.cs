/*
 * Handles a CSV list import request and reports the outcome through the response content type,
 * without writing a body. It reads the "filepath" and "listname" parameters and checks that the
 * file exists. It then asks a newly built checker to load the file under that name. On failure it
 * copies the checker's failing row and column into ErrorRow and ErrorColumn headers and maps its
 * ImportError to a dedicated content type.
 */
using System.Linq;
using System.IO;
using System.Net;
using jp.co.belnoria.impl.ios.checker;
using jp.co.belnoria.ios;
using jp.co.belnoria.ios.check;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws;
using System.Security.Principal;

namespace jp.co.belnoria.impl.ios
{
    [Module(Name = "CsvImport")]
    public class CsvImportAction : HttpAction
    {
        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {

            var parameter = request.Parameter;
            // First throws InvalidOperationException when no "filepath" parameter exists at all.
            // Only an empty or null value reaches the silent return below, which leaves the
            // content type unset.
            var path = parameter.First(n => n.Key == "filepath").Value;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            var name = parameter.First(n => n.Key == "listname").Value;

            XPathNamer.Init();

            if (File.Exists(path))
            {
                var managerFactory = CheckerManagerFactory.newFactory();
                var checker = managerFactory.newChecker();

                if (checker.Load(path,name))
                {
                    response.ContentType = "application/x-inspector-import-complete";
                    return;
                }

                // The failure details are read through a cast to CollationManager, so the factory
                // must build that type or the cast throws InvalidCastException.
                int row = ((CollationManager)checker).Row;
                int column = ((CollationManager)checker).Column;
                response.Headers.Add("ErrorRow", row.ToString());
                response.Headers.Add("ErrorColumn", column.ToString());
                // ImportError.InvalidEnum has no case of its own, so it falls through to the
                // generic error type in the default branch.
                switch (((CollationManager)checker).ImportError)
                {
                    case ImportError.NotFound:
                        response.ContentType = "application/x-inspector-import-error-notfound";
                        break;
                    case ImportError.NoHeader:
                        response.ContentType = "application/x-inspector-import-error-noheader";
                        break;
                    case ImportError.DuplicateHeader:
                        response.ContentType = "application/x-inspector-import-error-duplicateheader";
                        break;
                    case ImportError.InvalidHeader:
                        response.ContentType = "application/x-inspector-import-error-invalidheader";
                        break;
                    case ImportError.Count:
                        response.ContentType = "application/x-inspector-import-error-count";
                        break;
                    case ImportError.DuplicateKey:
                        response.ContentType = "application/x-inspector-import-error-duplicatekey";
                        break;
                    case ImportError.InvalidFormat:
                        response.ContentType = "application/x-inspector-import-error-invalidformat";
                        break;
                    default:
                        response.ContentType = "application/x-inspector-import-error";
                        break;
                }

            }
            else
            {
                // A missing file reports the same content type as ImportError.NotFound, but
                // without the ErrorRow and ErrorColumn headers.
                response.ContentType = "application/x-inspector-import-error-notfound";
            }
        }
    }
}
