/*
 * Keeps all user preferences in one lazily created instance backed by HKCU\Software\CryptoClient.
 * Load reads the key once and caches the object. Forms then change its public fields directly and
 * call Save, which deletes the whole key and writes every field back through Write. Default
 * certificates are stored as raw DER bytes under numbered values and matched against the personal
 * store on read. TSA entries live in numbered subkeys that carry their display name as a value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using Routines20.SystemEx;

namespace CryptoClient
{
  /// <summary>
  /// Настройки программы: один общий экземпляр, загружаемый из реестра (HKCU\Software\CryptoClient) один раз.
  /// </summary>
  public class Settings
  {
    /// <summary>
    /// SettingsForm maps its combo box index straight to this enum, so member order must match its
    /// AutoUpdateTitles list. The value itself is saved by name.
    /// </summary>
    public enum AutoUpdateMode { Off, EveryDay, EveryWeek, EveryMonth }

    const string KeyName = @"Software\CryptoClient";

    /// <summary>
    /// Cached instance shared by every Load and Save call; it is never reset once created.
    /// </summary>
    static Settings m_Settings;

    /// <summary>
    /// The field initializers are what Load returns when the registry key does not exist.
    /// AttachedSign and the check and greeting flags start true, and the other Base64 flags start
    /// false.
    /// </summary>
    public bool Base64Encrypt, Base64Sign, AttachedSign = true, Base64AddSign, Base64CoSign, Base64DeleteSign;
    public bool CheckCertificatesVerify = true, CheckCertificatesCoSign = true, CheckCertificatesDeleteSign = true;
    public bool ShowGreetingEncrypt = true, ShowGreetingDecrypt = true, ShowGreetingSign = true, ShowGreetingVerify = true,
      ShowGreetingAddSign = true, ShowGreetingCoSign = true, ShowGreetingDeleteSign = true;
    public X509Certificate2Collection DefaultCertificatesEncrypt = new X509Certificate2Collection(),
      DefaultCertificatesDecrypt = new X509Certificate2Collection(), DefaultCertificatesSign = new X509Certificate2Collection(),
      DefaultCertificatesAddSign = new X509Certificate2Collection(), DefaultCertificatesCoSign = new X509Certificate2Collection();
    public AutoUpdateMode AutoUpdate = AutoUpdateMode.Off;
    public DateTime LastUpdateCheck = DateTime.MinValue;
    /// <summary>
    /// Keyed by the service's display name; ChooseTSA lists these keys.
    /// </summary>
    public Dictionary<string, ConnectionSettings> TSA = new Dictionary<string, ConnectionSettings>();
    /// <summary>
    /// StringDictionary stores keys in lower case, so names read back from it and written to the
    /// registry are lower-cased.
    /// </summary>
    public StringDictionary DefaultSignerLocation = new StringDictionary();

    /// <summary>
    /// Название программы для заголовков окон (AssemblyProduct).
    /// </summary>
    public string ProgramName
    {
      get { return SoftwareUpdateService.ProductName; }
    }

    /// <summary>
    /// The instance is assigned before Read runs, so if Read throws, later calls return the partly
    /// filled object. A missing key leaves all initializers in place.
    /// </summary>
    public static Settings Load()
    {
      if (m_Settings == null)
      {
        m_Settings = new Settings();
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName))
          if (key != null)
            m_Settings.Read(key);
      }
      return m_Settings;
    }

    /// <summary>
    /// Deleting the tree first drops any value that Write does not produce, and it gives the TSA
    /// subkey an empty start for its numbering. Load is called so that saving before any explicit
    /// load first picks up the stored values.
    /// </summary>
    public static void Save()
    {
      Settings s = Load();
      Registry.CurrentUser.DeleteSubKeyTree(KeyName, false);
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
        s.Write(key);
    }

    public static void Trace(string message)
    {
      System.Diagnostics.Trace.WriteLine(message);
    }

    /// <summary>
    /// Certificate lists and the signer-location and TSA dictionaries are added to, not cleared.
    /// This relies on Read running only once, on the fresh instance created in Load.
    /// </summary>
    void Read(RegistryKey key)
    {
      Base64Encrypt = key.Read("Base64Encrypt", Base64Encrypt);
      Base64Sign = key.Read("Base64Sign", Base64Sign);
      AttachedSign = key.Read("AttachedSign", AttachedSign);
      Base64AddSign = key.Read("Base64AddSign", Base64AddSign);
      Base64CoSign = key.Read("Base64CoSign", Base64CoSign);
      Base64DeleteSign = key.Read("Base64DeleteSign", Base64DeleteSign);
      CheckCertificatesVerify = key.Read("CheckCertificatesVerify", CheckCertificatesVerify);
      CheckCertificatesCoSign = key.Read("CheckCertificatesCoSign", CheckCertificatesCoSign);
      CheckCertificatesDeleteSign = key.Read("CheckCertificatesDeleteSign", CheckCertificatesDeleteSign);
      ShowGreetingEncrypt = key.Read("ShowGreetingEncrypt", ShowGreetingEncrypt);
      ShowGreetingDecrypt = key.Read("ShowGreetingDecrypt", ShowGreetingDecrypt);
      ShowGreetingSign = key.Read("ShowGreetingSign", ShowGreetingSign);
      ShowGreetingVerify = key.Read("ShowGreetingVerify", ShowGreetingVerify);
      ShowGreetingAddSign = key.Read("ShowGreetingAddSign", ShowGreetingAddSign);
      ShowGreetingCoSign = key.Read("ShowGreetingCoSign", ShowGreetingCoSign);
      ShowGreetingDeleteSign = key.Read("ShowGreetingDeleteSign", ShowGreetingDeleteSign);
      // Enum.Parse throws ArgumentException for a stored name that no longer matches an
      // AutoUpdateMode member.
      AutoUpdate = (AutoUpdateMode)Enum.Parse(typeof(AutoUpdateMode), key.Read("AutoUpdate", AutoUpdate.ToString()));
      LastUpdateCheck = key.Read("LastUpdateCheck", LastUpdateCheck);
      ReadCertificates(key, "DefaultCertificatesEncrypt", DefaultCertificatesEncrypt);
      ReadCertificates(key, "DefaultCertificatesDecrypt", DefaultCertificatesDecrypt);
      ReadCertificates(key, "DefaultCertificatesSign", DefaultCertificatesSign);
      ReadCertificates(key, "DefaultCertificatesAddSign", DefaultCertificatesAddSign);
      ReadCertificates(key, "DefaultCertificatesCoSign", DefaultCertificatesCoSign);
      using (RegistryKey sub = key.OpenSubKey("DefaultSignerLocation"))
        if (sub != null)
          foreach (string name in sub.GetValueNames())
            DefaultSignerLocation[name] = sub.Read(name, (string)null);
      using (RegistryKey sub = key.OpenSubKey("TSA"))
        if (sub != null)
          foreach (string name in sub.GetSubKeyNames())
            using (RegistryKey tsa = sub.OpenSubKey(name))
            {
              // One ConnectionSettings per numbered subkey; its AuthType values are parsed by
              // member name, like AutoUpdate.
              ConnectionSettings cs = new ConnectionSettings(tsa.Read("Uri", ""));
              cs.CertReq = tsa.Read("CertReq", cs.CertReq);
              cs.UseNonce = tsa.Read("UseNonce", cs.UseNonce);
              cs.AuthType = (ConnectionSettings.AuthTypes)Enum.Parse(typeof(ConnectionSettings.AuthTypes), tsa.Read("AuthType", cs.AuthType.ToString()));
              cs.Username = tsa.Read("Username", (string)null);
              cs.Password = tsa.Read("Password", (string)null);
              cs.ProxyUri = tsa.Read("ProxyUri", (string)null);
              cs.ProxyAuthType = (ConnectionSettings.AuthTypes)Enum.Parse(typeof(ConnectionSettings.AuthTypes), tsa.Read("ProxyAuthType", cs.ProxyAuthType.ToString()));
              cs.ProxyUsername = tsa.Read("ProxyUsername", (string)null);
              cs.ProxyPassword = tsa.Read("ProxyPassword", (string)null);
              // The dictionary key is the stored Name value, with the subkey name passed as the
              // alternative. When two subkeys hold the same Name, only the later one remains.
              TSA[tsa.Read("Name", name)] = cs;
            }
    }

    void Write(RegistryKey key)
    {
      key.Write("Base64Encrypt", Base64Encrypt);
      key.Write("Base64Sign", Base64Sign);
      key.Write("AttachedSign", AttachedSign);
      key.Write("Base64AddSign", Base64AddSign);
      key.Write("Base64CoSign", Base64CoSign);
      key.Write("Base64DeleteSign", Base64DeleteSign);
      key.Write("CheckCertificatesVerify", CheckCertificatesVerify);
      key.Write("CheckCertificatesCoSign", CheckCertificatesCoSign);
      key.Write("CheckCertificatesDeleteSign", CheckCertificatesDeleteSign);
      key.Write("ShowGreetingEncrypt", ShowGreetingEncrypt);
      key.Write("ShowGreetingDecrypt", ShowGreetingDecrypt);
      key.Write("ShowGreetingSign", ShowGreetingSign);
      key.Write("ShowGreetingVerify", ShowGreetingVerify);
      key.Write("ShowGreetingAddSign", ShowGreetingAddSign);
      key.Write("ShowGreetingCoSign", ShowGreetingCoSign);
      key.Write("ShowGreetingDeleteSign", ShowGreetingDeleteSign);
      // Enums are written by name so that Read can parse them back with Enum.Parse.
      key.Write("AutoUpdate", AutoUpdate.ToString());
      key.Write("LastUpdateCheck", LastUpdateCheck);
      WriteCertificates(key, "DefaultCertificatesEncrypt", DefaultCertificatesEncrypt);
      WriteCertificates(key, "DefaultCertificatesDecrypt", DefaultCertificatesDecrypt);
      WriteCertificates(key, "DefaultCertificatesSign", DefaultCertificatesSign);
      WriteCertificates(key, "DefaultCertificatesAddSign", DefaultCertificatesAddSign);
      WriteCertificates(key, "DefaultCertificatesCoSign", DefaultCertificatesCoSign);
      using (RegistryKey sub = key.CreateSubKey("DefaultSignerLocation"))
        foreach (string name in DefaultSignerLocation.Keys)
          if (DefaultSignerLocation[name] != null)
            sub.Write(name, DefaultSignerLocation[name]);
      // Numbered keys with the name as a value: key names lose their case (Mono) and cannot hold "\".
      using (RegistryKey sub = key.CreateSubKey("TSA"))
        foreach (KeyValuePair<string, ConnectionSettings> pair in TSA)
          using (RegistryKey tsa = sub.CreateSubKey(sub.SubKeyCount.ToString()))
          {
            // Subkeys are named by the current SubKeyCount, so they come out as 0, 1, 2 in
            // dictionary order, because Save removed the old TSA key first.
            tsa.Write("Name", pair.Key);
            ConnectionSettings cs = pair.Value;
            tsa.Write("Uri", cs.Uri ?? "");
            tsa.Write("CertReq", cs.CertReq);
            tsa.Write("UseNonce", cs.UseNonce);
            tsa.Write("AuthType", cs.AuthType.ToString());
            tsa.Write("ProxyAuthType", cs.ProxyAuthType.ToString());
            // Null credential and proxy fields are skipped rather than written. Uri is handled
            // differently and is stored as an empty string when null.
            foreach (KeyValuePair<string, string> value in new Dictionary<string, string> { { "Username", cs.Username }, { "Password", cs.Password },
              { "ProxyUri", cs.ProxyUri }, { "ProxyUsername", cs.ProxyUsername }, { "ProxyPassword", cs.ProxyPassword } })
              if (value.Value != null)
                tsa.Write(value.Key, value.Value);
          }
    }

    /// <summary>
    /// Reads values named 0, 1, 2 and so on until the first missing index, which matches the
    /// contiguous numbering WriteCertificates uses. For each one, the CurrentUser personal store is
    /// searched by thumbprint, including invalid certificates. The decoded certificate itself is
    /// kept when there is no match, and the store is opened and closed once per certificate.
    /// </summary>
    static void ReadCertificates(RegistryKey key, string name, X509Certificate2Collection certificates)
    {
      using (RegistryKey sub = key.OpenSubKey(name))
        if (sub != null)
          for (int i = 0; sub.GetValue(i.ToString()) != null; i++)
          {
            // The store's copy of a saved certificate carries its private key.
            X509Certificate2 certificate = new X509Certificate2(sub.Read(i.ToString(), (byte[])null));
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false);
            store.Close();
            certificates.Add(found.Count > 0 ? found[0] : certificate);
          }
    }

    static void WriteCertificates(RegistryKey key, string name, X509Certificate2Collection certificates)
    {
      // Values 0 to Count-1 hold each certificate's RawData. Save has already deleted the tree, so
      // no stale higher indexes remain to be read back.
      using (RegistryKey sub = key.CreateSubKey(name))
        for (int i = 0; i < certificates.Count; i++)
          sub.Write(i.ToString(), certificates[i].RawData);
    }
  }
}
