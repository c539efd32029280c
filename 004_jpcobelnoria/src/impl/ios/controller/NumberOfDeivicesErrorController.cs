/*
 * Renders an error page for every request without running any action. GetView always picks the
 * Error view and sets MessageFile to .\htdocs\license-msg2.html, which the view can read back
 * through this controller. Service stores the request and user first, then copies the view's
 * status, headers and stream into the response, or sets 404 when the view yields no stream.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.IO;
using System.Net;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws.view;

namespace jp.co.belnoria.impl.ios.controller
{
    [Module(Name = "NumberOfDeivicesError")]
    public class NumberOfDeivicesErrorController : HttpController
    {
        RequestParser _parsed;
        IPrincipal _user;

        private string _errormessagefile;

        public RequestParser ParsedRequest
        {
            get { return _parsed; }
        }
        public IPrincipal User
        {
            get { return _user; }
        }
        public string MessageFile
        {
            get { return _errormessagefile; }
        }


        void HttpController.Service(RequestParser req, IPrincipal us, System.Net.HttpListenerResponse response)
        {
            _parsed = req;
            _user = us;
            HttpView view = ((HttpController)this).GetView();
            if (view != null)
            {
                Stream content = view.MakeContent(this);
                if (content != null)
                {
                    response.StatusCode = (int)view.StatusCode();
                    response.Headers = view.Header();

                    content.Position = 0;
                    content.CopyTo(response.OutputStream);
                    content.Close();
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
        }

        HttpAction HttpController.GetAction(string ActionName)
        {
            // No action is ever run for this controller.
            return null;
        }

        HttpView HttpController.GetView()
        {
            ViewFactory viewfactory = ViewFactory.newFactory("Default");
            HttpView view = viewfactory.CreateView("Error");
            // MessageFile is set only here, so it stays null until GetView has run.
            _errormessagefile = ".\\htdocs\\license-msg2.html";

            return view;
        }
    }
}
