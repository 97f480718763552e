// Stand-in for the Gen4 remote key injection (RKI) server that GardaTia.RKIWeb.WebAPIGen4 talks to; used to run the SDK here, not part of the product.
// Usage: mono RkiServer.exe -port:<p> [-keys:NAME=TYPE,...]   (HTTP on 127.0.0.1; any path, the body's first 9 characters say the step)
//   MILAREXKS<serial>;P|D;M|S;<certType>  key list: "OK;NAME=TYPE;..." of the keys for demo (D) or production (P); PKI keys only for a
//                                         reader with a certificate of that kind (1 demo, 2 production); S: one key of each type
//   MILAREX01/04<serial><device hex>[;name|;KSID]  symmetric identify: the device's serial, KSN, nonce -> Y + server nonce
//   MILAREX01<serial><certificate hex>[;CEK][;name]  PKI identify: the reader certificate (CN = serial) -> Y + nonce + host certificate
//   MILAREX02<serial><device hex>        key request: checks the device's MAC / signature over both nonces -> Y + the key for the device
//   MILAREX03<serial><device hex>        key check: compares the device's key check value with the key sent -> Y
// Each serial has its own session; a step out of order, an unknown serial/key or a wrong value is answered <token>N<reason>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace RkiServer
{
    class Session
    {
        public bool Pki;
        public int Step;
        public string KeyName = "";
        public byte[] DevNonce, SrvNonce, Ksn, Key;
        public RSA DevKey;
    }

    static class Program
    {
        static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        static readonly List<KeyValuePair<string, string>> keys = new List<KeyValuePair<string, string>>();
        static byte[] hostCert;

        static int Main(string[] args)
        {
            int port = 0;
            string keyList = "DEMO-REVA=REV_A_DEMO,DEMO-REVB=REV_B_DEMO,DEMO-PKI=PKI_DEMO,PROD-REVA=REV_A_PROD,PROD-REVB=REV_B_PROD,PROD-PKI=PKI_PROD";
            foreach (string a in args)
            {
                if (a.StartsWith("-port:"))
                    port = int.Parse(a.Substring(6));
                else if (a.StartsWith("-keys:"))
                    keyList = a.Substring(6);
            }
            if (port == 0)
            {
                Console.Error.WriteLine("usage: RkiServer -port:<p> [-keys:NAME=TYPE,...]");
                return 2;
            }
            foreach (string k in keyList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                keys.Add(new KeyValuePair<string, string>(k.Split('=')[0].Trim().ToUpper(), k.Split('=')[1].Trim().ToUpper()));
            RSACryptoServiceProvider hostKey = new RSACryptoServiceProvider(1024);
            hostCert = new Mono.Security.X509.X509CertificateBuilder(3)
            {
                SerialNumber = Random(8), IssuerName = "CN=RKI stand-in host", SubjectName = "CN=RKI stand-in host", SubjectPublicKey = hostKey,
                NotBefore = DateTime.UtcNow.AddDays(-1), NotAfter = DateTime.UtcNow.AddYears(10), Hash = "SHA256"
            }.Sign(hostKey);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Log("listening on http://127.0.0.1:" + port + "/, keys " + string.Join(",", keys.Select(k => k.Key + "=" + k.Value)));
            while (true)
            {
                HttpListenerContext c = listener.GetContext();
                string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                Log("<- " + c.Request.Url.AbsolutePath + " " + body);
                string answer;
                try
                {
                    answer = Answer(c.Request.Url.AbsolutePath.ToLower(), body);
                }
                catch (Exception e)
                {
                    answer = (body.Length >= 9 ? body.Substring(0, 9) : "MILAREX00") + "N" + e.Message;
                }
                Log("-> " + answer);
                byte[] b = Encoding.UTF8.GetBytes(answer);
                c.Response.ContentType = "text/plain";
                c.Response.ContentLength64 = b.Length;
                c.Response.OutputStream.Write(b, 0, b.Length);
                c.Response.Close();
            }
        }

        static void Log(string s) => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + s);

        static string Answer(string path, string body)
        {
            if (body.Length < 19 || !body.StartsWith("MILAREX"))
                return "ERROR;UNKNOWN REQUEST";
            string token = body.Substring(0, 9), serial = body.Substring(9, 10).Trim();
            string[] rest = body.Substring(19).Split(';');
            if (token == "MILAREXKS")
                return KeyList(rest);
            Session s;
            sessions.TryGetValue(serial, out s);
            switch (token)
            {
                case "MILAREX01":
                case "MILAREX04":
                    s = sessions[serial] = new Session();
                    X509Certificate2 cert = path.Contains("/lrki/") || path.Contains("/srki/") ? null : Cert(rest[0]);
                    if (cert != null)
                        return PkiIdentify(s, serial, cert, rest.Length > 1 ? rest.Last() : "");
                    return SymIdentify(s, token, serial, Unwrap(rest[0]), token == "MILAREX01" && rest.Length > 1 ? rest[1] : "");
                case "MILAREX02":
                    if (s == null || s.Step != 1)
                        return token + "NKEY REQUEST OUT OF ORDER FOR " + serial;
                    return s.Pki ? PkiKey(s, Unwrap(rest[0])) : SymKey(s, serial, Unwrap(rest[0]));
                case "MILAREX03":
                    if (s == null || s.Step != 2)
                        return token + "NKEY CHECK OUT OF ORDER FOR " + serial;
                    byte[] d = Unwrap(rest[0]), kcv = d.Skip(s.Pki ? 0 : 10).Take(3).ToArray();
                    s.Step = 0;
                    if (!s.Pki && !d.Take(10).SequenceEqual(s.Ksn))
                        return token + "NKSN " + Hex(d.Take(10).ToArray()) + " IS NOT THE ONE SENT";
                    if (!kcv.SequenceEqual(Kcv(s.Key)))
                        return token + "NKEY CHECK VALUE " + Hex(kcv) + " DOES NOT MATCH THE KEY SENT";
                    Log(serial + ": key " + (s.KeyName == "" ? "(default)" : s.KeyName) + " confirmed, KCV " + Hex(kcv));
                    return token + "Y" + (s.Pki ? "0" : "");
            }
            return token + "NUNKNOWN STEP";
        }

        // serial;P|D;M|S;certType (the serial is already taken off)
        static string KeyList(string[] f)
        {
            bool prod = f.Length > 1 && f[1] == "P", multi = f.Length > 2 && f[2] == "M";
            int certType = f.Length > 3 ? int.Parse(f[3]) : 0;
            IEnumerable<KeyValuePair<string, string>> list = keys.Where(k => k.Value.EndsWith(prod ? "_PROD" : "_DEMO")
                && (!k.Value.StartsWith("PKI") || certType == (prod ? 2 : 1)));
            if (!multi)
                list = list.GroupBy(k => k.Value).Select(g => g.First());
            return "OK" + string.Concat(list.Select(k => ";" + k.Key + "=" + k.Value));
        }

        // device data: serial (10) + KSN (10) + nonce (8)
        static string SymIdentify(Session s, string token, string serial, byte[] d, string keyName)
        {
            if (d.Length < 28)
                return token + "NDEVICE DATA TOO SHORT";
            if (Encoding.ASCII.GetString(d, 0, 10).Trim() != serial)
                return token + "NDEVICE SERIAL " + Encoding.ASCII.GetString(d, 0, 10) + " IS NOT " + serial;
            if (keyName != "" && !keys.Any(k => k.Key == keyName.ToUpper()))
                return token + "NNO KEY " + keyName.ToUpper() + " FOR " + serial;
            s.KeyName = keyName.ToUpper();
            s.DevNonce = d.Skip(20).Take(8).ToArray();
            s.SrvNonce = Random(8);
            s.Step = 1;
            return token + "Y" + Hex(s.SrvNonce);
        }

        // device data: number of keys (2) + its nonce (8) + SHA-256(its nonce, server nonce, serial)
        static string SymKey(Session s, string serial, byte[] d)
        {
            byte[] mac = Sha256(s.DevNonce.Concat(s.SrvNonce).Concat(Encoding.ASCII.GetBytes(serial.PadRight(10))).ToArray());
            if (d.Length < 42 || !d.Skip(2).Take(8).SequenceEqual(s.DevNonce) || !d.Skip(10).Take(32).SequenceEqual(mac))
                return "MILAREX02NKEY REQUEST DOES NOT MATCH THE SESSION";
            s.Key = NewKey();
            s.Ksn = new byte[] { 0xFF, 0xFF }.Concat(Sha256(Encoding.ASCII.GetBytes(serial + s.KeyName)).Take(5)).Concat(new byte[] { 0xE0, 0, 0 }).ToArray();
            s.Step = 2;
            byte[] tk = Sha256(s.SrvNonce.Concat(s.DevNonce).ToArray()).Take(16).ToArray();
            return "MILAREX02Y" + Hex(s.Ksn) + Hex(Des3(tk, s.Key, true));
        }

        static string PkiIdentify(Session s, string serial, X509Certificate2 cert, string keyName)
        {
            if (cert.GetNameInfo(X509NameType.SimpleName, false) != serial)
                return "MILAREX01NCERTIFICATE " + cert.Subject + " IS NOT FOR " + serial;
            if (keyName != "" && !keys.Any(k => k.Key == keyName.ToUpper()))
                return "MILAREX01NNO KEY " + keyName.ToUpper() + " FOR " + serial;
            s.Pki = true;
            s.KeyName = keyName.ToUpper();
            s.DevKey = (RSA)cert.PublicKey.Key;
            s.SrvNonce = Random(16);
            s.Step = 1;
            return "MILAREX01Y" + Hex(s.SrvNonce) + Hex(hostCert);
        }

        // device data: server nonce (16) + its nonce (16) + its signature over both
        static string PkiKey(Session s, byte[] d)
        {
            byte[] both = d.Take(32).ToArray(), sig = d.Skip(32).Take(s.DevKey.KeySize / 8).ToArray();
            if (d.Length < 32 || !both.Take(16).SequenceEqual(s.SrvNonce)
                || !s.DevKey.VerifyData(both, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                return "MILAREX02NKEY REQUEST SIGNATURE DOES NOT VERIFY";
            s.Key = NewKey();
            s.SrvNonce = Random(16);
            s.Step = 2;
            return "MILAREX02Y" + Hex(s.SrvNonce) + Hex(s.DevKey.Encrypt(s.Key, RSAEncryptionPadding.OaepSHA1));
        }

        static X509Certificate2 Cert(string hex)
        {
            try
            {
                return new X509Certificate2(Bytes(hex));
            }
            catch (Exception)
            {
                return null;
            }
        }

        // The device's answer: an NGA answer starts with ACK (06), ViVOtech2 data comes as it is.
        static byte[] Unwrap(string hex)
        {
            byte[] b = Bytes(hex);
            return b.Length > 0 && b[0] == 0x06 ? b.Skip(1).ToArray() : b;
        }

        static byte[] NewKey()
        {
            while (true)
            {
                byte[] k = Random(16);
                if (!TripleDES.IsWeakKey(k))
                    return k;
            }
        }

        static byte[] Kcv(byte[] key) => Des3(key, new byte[8], true).Take(3).ToArray();

        static byte[] Des3(byte[] key, byte[] data, bool encrypt)
        {
            using (TripleDES des = TripleDES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                des.Key = key;
                return (encrypt ? des.CreateEncryptor() : des.CreateDecryptor()).TransformFinalBlock(data, 0, data.Length);
            }
        }

        static byte[] Sha256(byte[] d)
        {
            using (SHA256 h = SHA256.Create())
                return h.ComputeHash(d);
        }

        static byte[] Random(int n)
        {
            byte[] b = new byte[n];
            using (RandomNumberGenerator r = RandomNumberGenerator.Create())
                r.GetBytes(b);
            return b;
        }

        static string Hex(byte[] b) => BitConverter.ToString(b).Replace("-", "");

        static byte[] Bytes(string hex) => Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
    }
}
