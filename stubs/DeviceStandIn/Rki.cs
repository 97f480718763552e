// Stand-in for a card reader: its side of remote key injection (what the SDK's RKI flows send it); used to run the SDK here, not part of the product.
// Symmetric (RevA as NGA frames "URKI0/1/2"+data, RevB as ViVOtech2 90 08/09/0A): the reader reports serial, current KSN and a nonce,
// answers the server's nonce with a MAC over both nonces, then takes KSN + key encrypted under a transport key made of both nonces,
// stores the key and answers KSN + key check value. PKI (ViVOtech2 92 00..04, 90 07): the reader's own RSA key and certificate (CN =
// serial), the host certificate, a signed key request, the key wrapped for the reader's public key, and its check value.
// Injected keys are kept in the configuration store "rki" (so -state: keeps them).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DeviceStandIn
{
    static partial class Program
    {
        static byte[] rkiDevNonce, rkiSrvNonce, rkiHostCert;

        static byte[] Serial10 => Ascii(serial.PadRight(10).Substring(0, 10));

        // RKI commands of the ViVOtech2 table; false for anything else.
        static bool Rki(Link l, byte cmd, byte sub, byte[] d)
        {
            byte[] reply;
            switch (cmd << 8 | sub)
            {
                case 0x9008: reply = SymIdentify(); break;
                case 0x9009: reply = SymKeyRequest(d); break;
                case 0x900A: reply = SymSetKey(d); break;
                case 0x9007: Log("RKI: secure task ended"); reply = new byte[0]; break; // end secure task
                case 0x9200: reply = noCert ? null : DeviceCert(); break;
                case 0x9201: // host certificate
                    try { new System.Security.Cryptography.X509Certificates.X509Certificate2(d); rkiHostCert = d; reply = new byte[0]; }
                    catch (Exception) { reply = null; }
                    break;
                case 0x9202: reply = PkiKeyRequest(d); break;
                case 0x9203: reply = PkiSetKey(d); break;
                case 0x9204: reply = Get("rki", "pki") == null ? null : Kcv(Get("rki", "pki")); break;
                default: return false;
            }
            Send(l, cmd, (byte)(reply == null ? 0x05 : 0), reply); // 05: the step failed
            return true;
        }

        // NGA frame body "URKIn" + data (RevA on readers that take NGA frames); the answer goes back in an NGA frame.
        static void HandleNga(Link l, byte[] body)
        {
            Log(l.Name + " <- NGA " + Hex(body));
            string c = Encoding.ASCII.GetString(body.Take(5).ToArray());
            byte[] d = body.Skip(5).ToArray(), reply = c == "URKI0" ? SymIdentify() : c == "URKI1" ? SymKeyRequest(d) : c == "URKI2" ? SymSetKey(d) : null;
            byte[] r = reply == null ? new byte[] { 0x15, 0x00, 0x0A } : new byte[] { 0x06 }.Concat(reply).ToArray(); // NAK + code, or ACK + data
            byte[] f = new byte[] { 0x02, (byte)r.Length, (byte)(r.Length >> 8) }.Concat(r)
                .Concat(new byte[] { r.Aggregate((byte)0, (a, b) => (byte)(a ^ b)), r.Aggregate((byte)0, (a, b) => (byte)(a + b)), 0x03 }).ToArray();
            Write(l, f);
        }

        // serial (10) + current KSN (10) + nonce (8)
        static byte[] SymIdentify()
        {
            rkiDevNonce = Random(8);
            rkiSrvNonce = null;
            byte[] k = Get("rki", "sym");
            return Serial10.Concat(k == null ? new byte[10] : k.Take(10)).Concat(rkiDevNonce).ToArray();
        }

        // server nonce (8) -> number of keys (2) + own nonce (8) + MAC (32) = SHA-256(own nonce, server nonce, serial)
        static byte[] SymKeyRequest(byte[] d)
        {
            if (rkiDevNonce == null || d.Length != 8)
                return null;
            rkiSrvNonce = d;
            return new byte[] { 0, 1 }.Concat(rkiDevNonce).Concat(Sha256(rkiDevNonce.Concat(d).Concat(Serial10).ToArray())).ToArray();
        }

        // KSN (10) + key (16) encrypted (3DES ECB) under SHA-256(server nonce, own nonce)[0..16] -> KSN + check value
        static byte[] SymSetKey(byte[] d)
        {
            if (rkiSrvNonce == null || d.Length != 26)
                return null;
            byte[] key = Des3(Sha256(rkiSrvNonce.Concat(rkiDevNonce).ToArray()).Take(16).ToArray(), d.Skip(10).ToArray(), false);
            Put("rki", "sym", d.Take(10).Concat(key).ToArray());
            rkiDevNonce = rkiSrvNonce = null;
            Log("RKI: symmetric key injected, KSN " + Hex(d.Take(10).ToArray()) + ", KCV " + Hex(Kcv(key)));
            return d.Take(10).Concat(Kcv(key)).ToArray();
        }

        // The reader's RSA key and self-signed certificate (CN = serial), made once and kept in the store.
        static RSACryptoServiceProvider DeviceKey(out byte[] cert)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
            byte[] xml = Get("rki", "rsa");
            cert = Get("rki", "cert");
            if (xml != null && cert != null)
            {
                rsa.FromXmlString(Encoding.ASCII.GetString(xml));
                return rsa;
            }
            Mono.Security.X509.X509CertificateBuilder b = new Mono.Security.X509.X509CertificateBuilder(3)
            {
                SerialNumber = Random(8), IssuerName = "CN=" + serial, SubjectName = "CN=" + serial, SubjectPublicKey = rsa,
                NotBefore = DateTime.UtcNow.AddDays(-1), NotAfter = DateTime.UtcNow.AddYears(10), Hash = "SHA256"
            };
            cert = b.Sign(rsa);
            Put("rki", "rsa", Ascii(rsa.ToXmlString(true)));
            Put("rki", "cert", cert);
            return rsa;
        }

        static byte[] DeviceCert()
        {
            byte[] cert;
            DeviceKey(out cert);
            return cert;
        }

        // server nonce (16) -> server nonce + own nonce (16) + RSA signature (SHA-256) over both
        static byte[] PkiKeyRequest(byte[] d)
        {
            if (rkiHostCert == null || d.Length != 16)
                return null;
            rkiDevNonce = Random(16);
            byte[] cert, both = d.Concat(rkiDevNonce).ToArray();
            return both.Concat(DeviceKey(out cert).SignData(both, "SHA256")).ToArray();
        }

        // the key wrapped (RSA OAEP) for the reader's public key
        static byte[] PkiSetKey(byte[] d)
        {
            try
            {
                byte[] cert, key = DeviceKey(out cert).Decrypt(d, true);
                Put("rki", "pki", key);
                Log("RKI: PKI key injected, KCV " + Hex(Kcv(key)));
                return new byte[0];
            }
            catch (CryptographicException)
            {
                return null;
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
    }
}
