/*
 * License contract with an initialize step, a per-class access check that returns true when access
 * is allowed, and a check by option name.
 */
using System;

namespace jp.co.belnoria.ws.license
{
  public interface LicenseChecker
  {
    /// <summary>初期化</summary>
    void Initialize();
    /// <summary>ライセンスチェック</summary>
    /// <param name="t">チェック対象クラス</param>
    /// <returns>true=アクセス許可</returns>
    bool Check(Type t);

    /// <summary>オプション機能が使えるかどうか</summary>
    bool CheckOption(string t);
  }
}
