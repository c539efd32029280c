using System;
using System.Xml.Serialization;

[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class Users
{
  private UsersUser[] userField;
  
  [System.Xml.Serialization.XmlElementAttribute("User")]
  public UsersUser[] User {
    get {
      return this.userField;
    }
    set {
      this.userField = value;
    }
  }
}

[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class UsersUser {
  
  private string nameField;
  
  private string passwordField;
  
  private int groupField;
  
  private string idField;
  
  private System.DateTime registeredField;
  
  private System.DateTime modifiedField;
  
  private string commentField;
  
  private bool defaultField;
  
  private string codeField;
  
  public string Name {
    get {
      return this.nameField;
    }
    set {
      this.nameField = value;
    }
  }
  
  public string Password {
    get {
      return this.passwordField;
    }
    set {
      this.passwordField = value;
    }
  }
  
  public int Group {
    get {
      return this.groupField;
    }
    set {
      this.groupField = value;
    }
  }
  
  public string Id {
    get {
      return this.idField;
    }
    set {
      this.idField = value;
    }
  }
  
  public System.DateTime Registered {
    get {
      return this.registeredField;
    }
    set {
      this.registeredField = value;
    }
  }
  
  public System.DateTime Modified {
    get {
      return this.modifiedField;
    }
    set {
      this.modifiedField = value;
    }
  }
  
  public string Comment {
    get {
      return this.commentField;
    }
    set {
      this.commentField = value;
    }
  }
  
  public bool Default {
    get {
      return this.defaultField;
    }
    set {
      this.defaultField = value;
    }
  }
  
  public string Code {
    get {
      return this.codeField;
    }
    set {
      this.codeField = value;
    }
  }
}

/// <summary>Hashes a password as it is kept in Users.xml: the hex of its UTF-8 SHA-256.</summary>
public static class PasswordEncoder
{
  public static string Encode(string password)
  {
    using (var sha = System.Security.Cryptography.SHA256.Create())
    {
      byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password ?? ""));
      return System.BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
    }
  }
}
