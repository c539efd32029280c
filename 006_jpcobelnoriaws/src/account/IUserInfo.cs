/*
 * Account contract holding name, id, an int group, plain and hashed passwords, registered and
 * modified times, and a view comment; Default is read-only, unlike every other property.
 */
using System;

namespace jp.co.belnoria.ws.account {
  public interface IUserInfo {
    string Name { get; set; }
    string Id { get; set; }
    int Group { get; set; }
    string Password { get; set; }

    // for storing password in database
    string HashedPassword { get; set; }
    DateTime Registered { get; set; }
    DateTime Modified { get; set; }

    // for view
    string Comment { get; set; }
    bool Default { get; }
  }
}
