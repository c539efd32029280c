/*
 * Serves a request in order: it stores the parsed request and the user, runs the action the
 * request names when a plugin exists, then renders the requested view and copies its stream into
 * the response. Views read ParsedRequest and User back from this controller, so both fields must
 * be set before GetView and MakeContent run.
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
    [Module(Name="Default")]
    public class DefaultController : HttpController
    {

        RequestParser _parsed;
        IPrincipal _user;

        public RequestParser ParsedRequest
        {
            get { return _parsed; }
        }

        public IPrincipal User
        {
            get { return _user; }
        }

        void HttpController.Service(RequestParser req, IPrincipal us, System.Net.HttpListenerResponse response)
        {
            _parsed = req;
            _user = us;
            HttpAction action=((HttpController)this).GetAction(_parsed.Action);
            if(action!=null)
            {
                // An action may write to the response itself, as GetConfAction does, before any
                // view content follows.
                action.Proceed(ParsedRequest,User, response);

            }

            HttpView view = ((HttpController)this).GetView();
            if (view != null)
            {
                Stream content = view.MakeContent(this);
                if (content!=null)
                {
                    response.StatusCode = (int)view.StatusCode();
                    WebHeaderCollection header = view.Header();
                    // A null collection keeps the response's existing headers.
                    if (header != null)
                    {
                        response.Headers = header;
                    }

                    content.Position = 0;
                    content.CopyTo(response.OutputStream);
                    content.Close();
                }
                else
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;//404
                }
            }
        }        

        HttpView HttpController.GetView()
        {
            ViewFactory viewfactory = ViewFactory.newFactory("Default");
            HttpView view = viewfactory.CreateView(_parsed.View);
            if (view == null)
            {
                // An unknown view name falls back to the view registered as Default.
                view = viewfactory.CreateView("Default");
            }
            return view;
        }

        HttpAction HttpController.GetAction(string ActionName)
        {
            HttpAction pt = null;

            // A null or empty name means no action; PluginManager may also return null for an
            // unknown name.
            if (!string.IsNullOrEmpty(ActionName))
            {
                pt = PluginManager<HttpAction>.GetInstance(ActionName);
            }

            return pt;
        }
    }
}
