/*
 * Holds the address, the certificate and nonce flags, and the server and proxy credentials for one
 * time-stamp or CAdES connection. The copy constructor gives SettingsForm independent objects to
 * edit.
 */
using System.ComponentModel;

namespace CryptoClient
{
  /// <summary>
  /// Параметры соединения со службой штампов времени (TSP) или сервером CAdES.
  /// Пустой адрес означает настройки по умолчанию.
  /// </summary>
  public class ConnectionSettings
  {
    /// <summary>
    /// Settings stores these values by member name and parses them back with Enum.Parse, so
    /// renaming a member makes saved values fail to load. The Description texts are shown through
    /// EnumRoutines.
    /// </summary>
    public enum AuthTypes
    {
      [Description("Нет")] None,
      [Description("Анонимная")] CADES_AUTH_ANONYMOUS,
      [Description("Basic")] CADES_AUTH_BASIC,
      [Description("Digest")] CADES_AUTH_DIGEST,
      [Description("NTLM")] CADES_AUTH_NTLM,
      [Description("Negotiate")] CADES_AUTH_NEGOTIATE
    }

    public string Uri { get; set; }
    public bool CertReq { get; set; }
    public bool UseNonce { get; set; }
    public AuthTypes AuthType { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string ProxyUri { get; set; }
    public AuthTypes ProxyAuthType { get; set; }
    public string ProxyUsername { get; set; }
    public string ProxyPassword { get; set; }

    public ConnectionSettings() : this("")
    {
    }

    /// <summary>
    /// CertReq and UseNonce start true, and both AuthType fields stay at None, the zero member.
    /// </summary>
    public ConnectionSettings(string Uri)
    {
      this.Uri = Uri;
      CertReq = true;
      UseNonce = true;
    }

    public ConnectionSettings(ConnectionSettings other)
    {
      Uri = other.Uri;
      CertReq = other.CertReq;
      UseNonce = other.UseNonce;
      AuthType = other.AuthType;
      Username = other.Username;
      Password = other.Password;
      ProxyUri = other.ProxyUri;
      ProxyAuthType = other.ProxyAuthType;
      ProxyUsername = other.ProxyUsername;
      ProxyPassword = other.ProxyPassword;
    }
  }
}
