/*
 * Serves a file download for controllers that implement IDownLoadableController. MakeContent keeps
 * the controller and returns its stream, and the headers then ask it for the content type and file
 * name. MakeContent must therefore run before Header or GetHeader, which read the stored
 * controller.
 */
using System;
using System.IO;
using System.Net;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws.view.tag;

namespace jp.co.belnoria.impl.ios.view
{
    [Module(Name="Download")]
    public class DownLoadView : HttpView
    {
        
        private IDownLoadableController _controller;

        HttpStatusCode HttpView.StatusCode()
        {
            return HttpStatusCode.OK;
        }

        string HttpView.GetHeader(string name)
        {
            switch (name)
            {
                case "Content-Type":
                    return _controller.GetContentType();
                case "Content-Disposition":
                    string filename = _controller.GetFileName();
                    // For a file name of a.csv the value is attachment;filename=a.csv; the name is
                    // added without quotes.
                    return "attachment;filename=" + filename;
            }
            // Any other header name yields an empty string.
            return "";
        }

        WebHeaderCollection HttpView.Header()
        {
            return new WebHeaderCollection
            {
                {"Content-Type",((HttpView)this).GetHeader("Content-Type")},
                {"Content-Disposition",((HttpView)this).GetHeader("Content-Disposition")}
            };
        }

        Stream HttpView.MakeContent(HttpController controller)
        {
            // Any other controller type throws here.
            if(!(controller is IDownLoadableController))
                throw new Exception();
            _controller = (IDownLoadableController)controller;

            return _controller.GetDownloadStream();
        }
    }
}
