/*
 * Supplies a download's content type, data stream and file name.
 */
using System.IO;

namespace jp.co.belnoria.ws.controller
{
  public interface IDownLoadableController
  {
    string GetContentType();
    Stream GetDownloadStream();
    string GetFileName();
  }
}
