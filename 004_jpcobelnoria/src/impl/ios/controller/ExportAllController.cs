/*
 * Runs the export or repair action named in the request, renders the requested view, and can then
 * pass a file to a download action. The path of the file produced by an IExportAction is kept in a
 * static field, so it is shared by all instances and outlives the request. A later download
 * request, or GetDownloadStream, reads the last path any export stored. Service works in the order
 * action, then view, then download, so a download action runs after the view body is already in
 * the response.
 */
namespace jp.co.belnoria.impl.ios.controller
{
  using System;
  using System.Net;
  using System.Security.Principal;
  using System.IO;
  using System.Text;
  using jp.co.belnoria.ws;
  using jp.co.belnoria.ws.authorize;
  using jp.co.belnoria.ws.controller;
  using jp.co.belnoria.ws.view;
  
  [ModuleAttribute(Name="ExportAll")]
  public class ExportAllController : HttpController, IDownLoadableController
  {
    private RequestParser _parsed;
    private IPrincipal _user;
    /// <summary>
    /// Static: written by an export in one request and read by a download in a later one.
    /// </summary>
    private static string _filename;
    
    public RequestParser ParsedRequest
    {
      get
      {
        return this._parsed;
      }
    }
    
    public IPrincipal User
    {
      get
      {
        return this._user;
      }
    }
    
    HttpAction HttpController.GetAction(string ActionName)
    {
      // A null or empty name gives no action, and any other name is resolved by module name
      // through the plugin manager.
      if ((string.IsNullOrEmpty(ActionName) == false))
      {
        return PluginManager<HttpAction>.GetInstance(ActionName);
      }
      return null;
    }
    
    HttpView HttpController.GetView()
    {
      ViewFactory factory = ViewFactory.newFactory("Default");
      HttpView view = factory.CreateView(this._parsed.View);
      return view;
    }
    
    void HttpController.Service(RequestParser req, IPrincipal us, HttpListenerResponse response)
    {
      this._parsed = req;
      this._user = us;
      HttpAction action = ((HttpController)(this)).GetAction(this._parsed.Action);
      if ((action != null))
      {
        // Only IExportAction and RepairAction types run at this step; other actions, such as
        // DownloadAction, are left for later or skipped.
        if ((action is IExportAction))
        {
          action.Proceed(this.ParsedRequest, this.User, response);
          _filename = ((IExportAction)(action)).FileName;
        }
        if ((action is RepairAction))
        {
          action.Proceed(this.ParsedRequest, this.User, response);
        }
      }
      HttpView view = ((HttpController)(this)).GetView();
      if ((view != null))
      {
        Stream stream = view.MakeContent(((HttpController)(this)));
        if ((stream != null))
        {
          response.ContentEncoding = Encoding.UTF8;
          response.StatusCode = ((int)(view.StatusCode()));
          var headers = view.Header();
          // A null header collection from the view is not assigned, so the response keeps its own
          // headers.
          if(headers != null){
            response.Headers = headers;
          }
          stream.Position = 0;
          stream.CopyTo(response.OutputStream);
          stream.Close();
        }
        else
        {
          response.StatusCode = 404;
        }
      }
      // The download action receives the stored path before it proceeds, after the view output has
      // been written.
      if ((action != null && action is DownloadAction))
      {
        ((DownloadAction)(action)).FileName = _filename;
        action.Proceed(this.ParsedRequest, this.User, response);
      }
    }
    
    string IDownLoadableController.GetContentType()
    {
      return "application/octet-stream";
    }
    
    System.IO.Stream IDownLoadableController.GetDownloadStream()
    {
      Stream io = null;
      // Returns null when no export has stored a path or the file is gone. Otherwise the whole
      // file is copied into memory, and the stream is left at its end.
      if ((string.IsNullOrEmpty(_filename) == false))
      {
        if (File.Exists(_filename))
        {
          io = new MemoryStream();
          byte[] buffer = File.ReadAllBytes(_filename);
          io.Write(buffer, 0, buffer.Length);
        }
      }
      return io;
    }
    
    string IDownLoadableController.GetFileName()
    {
      // The name offered for download is the request's Option value, not the stored path.
      return this.ParsedRequest.Option;
    }
  }
}
