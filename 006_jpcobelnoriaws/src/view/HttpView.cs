/*
 * View contract giving a status code, headers singly or as a collection, and a content stream
 * built from a controller.
 */
using System;
using System.IO;
using System.Net;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.ws.view
{
  public interface HttpView
  {
    HttpStatusCode StatusCode();
    String GetHeader(String name);
    WebHeaderCollection Header();
    Stream MakeContent(HttpController controller);
  }
}
