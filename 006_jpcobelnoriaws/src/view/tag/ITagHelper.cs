/*
 * Tag helper contract that maps one object to another through Process.
 */
using System;

namespace jp.co.belnoria.ws.view.tag
{
  public interface ITagHelper
  {
    Object Process( Object obj );
  }
}
