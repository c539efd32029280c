/*
 * Holds one account's data behind the IUserInfo interface, either empty or copied from a UsersUser
 * record read from the users XML. The copy constructor puts the record's stored password value
 * into the hashed-password slot and leaves the clear password unset, so code that compares a typed
 * password has to set Password and read HashedPassword as two separate values. Every member except
 * Default is an explicit interface implementation, so callers must hold the object as IUserInfo to
 * reach it.
 */
namespace jp.co.belnoria.impl.ios.account
{
  using System;
  using System.Xml.Serialization;
  using jp.co.belnoria.ws.account;
  
  public class DefaultUserInfo : jp.co.belnoria.ws.account.IUserInfo
  {
    private string _name;
    private string _id;
    private int _group;
    private string _password;
    /// <summary>
    /// Holds the value kept in the record's Password element, while _password holds a clear value
    /// set later through IUserInfo.Password.
    /// </summary>
    private string _hpassword;
    private DateTime _registered;
    private DateTime _modified;
    private string _comment;
    private bool _default;
    
    public DefaultUserInfo()
    {
      this._default = false;
    }
    
    public DefaultUserInfo(UsersUser user)
    {
      this._name = user.Name;
      // The record's Password goes into the hashed slot, and _password stays null after this
      // constructor.
      this._hpassword = user.Password;
      this._id = user.Id;
      this._group = user.Group;
      this._registered = user.Registered;
      this._modified = user.Modified;
      this._comment = user.Comment;
      this._default = user.Default;
    }
    
    string IUserInfo.Name
    {
      get
      {
        return this._name;
      }
      set
      {
        this._name = value;
      }
    }
    
    string IUserInfo.Id
    {
      get
      {
        return this._id;
      }
      set
      {
        this._id = value;
      }
    }
    
    int IUserInfo.Group
    {
      get
      {
        return this._group;
      }
      set
      {
        this._group = value;
      }
    }
    
    string IUserInfo.Password
    {
      get
      {
        return this._password;
      }
      set
      {
        this._password = value;
      }
    }
    
    string IUserInfo.HashedPassword
    {
      get
      {
        return this._hpassword;
      }
      set
      {
        this._hpassword = value;
      }
    }
    
    DateTime IUserInfo.Registered
    {
      get
      {
        return this._registered;
      }
      set
      {
        this._registered = value;
      }
    }
    
    DateTime IUserInfo.Modified
    {
      get
      {
        return this._modified;
      }
      set
      {
        this._modified = value;
      }
    }
    
    string IUserInfo.Comment
    {
      get
      {
        return this._comment;
      }
      set
      {
        this._comment = value;
      }
    }
    
    /// <summary>
    /// Has no setter, so the value is fixed by the constructor: false for a new empty account, or
    /// the record's Default flag.
    /// </summary>
    public bool Default
    {
      get
      {
        return this._default;
      }
    }
  }
}
