// Stand-in for a card reader: what it answers to each ViVOtech2 command; used to run the SDK here, not part of the product.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace DeviceStandIn
{
    static partial class Program
    {
        // Stored configuration: "store|key" -> hex of what was written.
        static readonly SortedDictionary<string, string> cfg = new SortedDictionary<string, string>();

        static string BootVersion => fw.Split(' ')[0] + " Boot-BL-" + bl;

        static void Handle(Link l, byte[] f)
        {
            Log(l.Name + " <- " + Hex(f));
            byte cmd = f[10], sub = f[11], c1 = f[f.Length - 2], c2 = f[f.Length - 1];
            ushort crc = Crc(f, f.Length - 2);
            if (!(c1 == (byte)(crc >> 8) && c2 == (byte)crc) && !(c1 == (byte)crc && c2 == (byte)(crc >> 8)))
            {
                Send(l, cmd, 0x04, null); // CRC error
                return;
            }
            byte[] d = f.Skip(14).Take(f.Length - 16).ToArray();
            switch (cmd << 8 | sub)
            {
                case 0x2900: Send(l, cmd, 0, Ascii(inBoot ? BootVersion : fw)); return; // firmware version
                case 0x2901: Send(l, cmd, 0, Ascii(hw)); return;                       // hardware information
                case 0x2902: Send(l, cmd, 0, Ascii(bl)); return;                       // USB bootloader version
                case 0x2903: Send(l, cmd, 0, Ascii(BootVersion)); return;              // bootloader version
                case 0x2904: Send(l, cmd, 0, Ascii(rt1050)); return;                   // RT1050 firmware version
                case 0x1201: Send(l, 0x12, 0, Ascii(serial)); return;                  // serial number
                case 0xD111:
                case 0xD11B: Send(l, cmd, 0, Bytes(mac)); return;                      // [option] MAC address (one for all interfaces)
                case 0x4C4C: SyslogList(l, d); return;                                 // [is1050][recursive][getFileSize]
                case 0x4C52: SyslogRead(l, d); return;                                 // [is1050][name]
                case 0x6201: CapturePin(l, d); return;
                case 0x0205 when card != null: // VP8800 contactless start
                case 0x0240 when card != null: TapCard(l, 0x02); return;
                case 0x6010 when card != null: Send(l, 0x60, 0, null); TapCard(l, 0x60); return; // EMV start: started, then the card's result
                case 0xF0FC:
                case 0xF0FD: // LCD line 1 / line 2
                    Console.WriteLine("LCD line " + (sub == 0xFC ? 1 : 2) + ": " + Encoding.ASCII.GetString(d));
                    Send(l, 0xF0, 0, null);
                    return;
                case 0x04F0: // USB interface mode [01 keyboard, 00 HID]; the reader re-enumerates
                    usbMode = d.Length > 0 && d[0] == 0x01 ? "KB" : "HID";
                    Log("USB interface mode " + usbMode);
                    SaveState();
                    Send(l, cmd, 0, null);
                    Reboot(l);
                    return;
                case 0x7705: // reboot (and the VP3300 resets)
                case 0xD130:
                case 0xD127:
                    Send(l, cmd, 0, null);
                    Reboot(l);
                    return;
                case 0xC741: // to the bootloader
                    Send(l, cmd, 0, null);
                    inBoot = true;
                    image.Clear();
                    Reboot(l);
                    return;
                case 0xC743: // firmware block [address LE 4][data]; address FFFFFFFF is the last one, then the reader reboots
                    image.AddRange(d.Skip(4));
                    Send(l, cmd, 0, null);
                    if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xFF || d[2] != 0xFF || d[3] != 0xFF)
                        return;
                    string v = VersionIn(image.ToArray(), fw);
                    Log(v == null ? "no version string in the image, keeping " + fw : "new firmware " + v);
                    fw = v ?? fw;
                    inBoot = false;
                    image.Clear(); // the next update (maybe sent from the bootloader, without C7 41) starts a new image
                    SaveState();
                    Reboot(l);
                    return;
                case 0xC748:
                case 0xC745: // RT1050 image start [type][length LE 4]; type 10 firmware, 11 device tree
                    rtImage.Clear();
                    rtType = d.Length > 0 ? d[0] : 0;
                    Send(l, cmd, 0, null);
                    return;
                case 0xC746: // RT1050 block [type][0][block LE 2][data]
                    rtImage.AddRange(d.Skip(4));
                    Send(l, cmd, 0, null);
                    return;
                case 0xC747: // RT1050 apply; 10/11 reboot
                    Send(l, cmd, 0, null);
                    if (rtType == 0x10)
                    {
                        string rv = VersionIn(rtImage.ToArray(), rt1050);
                        Log(rv == null ? "no version string in the RT1050 image, keeping " + rt1050 : "new RT1050 firmware " + rv);
                        rt1050 = rv ?? rt1050;
                        SaveState();
                    }
                    if (d.Length > 0 && (d[0] == 0x10 || d[0] == 0x11))
                        Reboot(l);
                    return;
            }
            if (Rki(l, cmd, sub, d))
                return;
            byte[] reply;
            int status = Config(cmd, sub, d, out reply);
            Send(l, cmd, (byte)Math.Max(status, 0), reply); // anything else: status 00, no data
        }

        // The first printable run in the image holding a version "vN.N.N", preferring one that starts with the old model name.
        static string VersionIn(byte[] img, string old)
        {
            string text = new string(img.Select(b => b >= 0x20 && b < 0x7F ? (char)b : '\0').ToArray());
            Match m = Regex.Match(text, Regex.Escape(old.Split(' ')[0]) + @"[ -~]{0,40}?[vV]\d+\.\d+\.\d+");
            if (!m.Success)
                m = Regex.Match(text, @"[A-Za-z0-9][ -~]{0,40}?[vV]\d+\.\d+\.\d+");
            return m.Success ? m.Value : null;
        }

        // The files of the -syslog folder, "NAME:SIZE,..." (names only without getFileSize).
        static void SyslogList(Link l, byte[] d)
        {
            bool sizes = d.Length < 3 || d[2] != 0;
            FileInfo[] files = syslogDir != null && Directory.Exists(syslogDir) ? new DirectoryInfo(syslogDir).GetFiles().OrderBy(f => f.Name).ToArray() : new FileInfo[0];
            Send(l, 0x4C, 0, Ascii(string.Join(",", files.Select(f => sizes ? f.Name + ":" + f.Length : f.Name))));
        }

        // Answers, then streams the file in 83 frames [00][ASCII total size][type][00][chunk]:
        // type '3' for a single chunk, else '2' first, '0' middle, '1' last (what MilaRexComm.DataReceived takes).
        static void SyslogRead(Link l, byte[] d)
        {
            string path = syslogDir == null || d.Length < 2 ? null : Path.Combine(syslogDir, Path.GetFileName(Encoding.ASCII.GetString(d, 1, d.Length - 1)));
            if (path == null || !File.Exists(path))
            {
                Send(l, 0x4C, 0x0A, null);
                return;
            }
            byte[] file = File.ReadAllBytes(path);
            Send(l, 0x4C, 0, null);
            const int chunk = 2048;
            int count = Math.Max(1, (file.Length + chunk - 1) / chunk);
            for (int i = 0; i < count; i++)
            {
                char type = count == 1 ? '3' : i == 0 ? '2' : i == count - 1 ? '1' : '0';
                byte[] head = Ascii("\0" + file.Length + type + "\0");
                Send(l, 0x83, 0, head.Concat(file.Skip(i * chunk).Take(chunk)).ToArray());
            }
        }

        // Activate transaction with -card: no answer until the customer taps, 1.5 s later; then 02 00 with the card's TLV
        // (the EMV start, 60 10, gets 60 00 with it).
        static void TapCard(Link l, byte cmd)
        {
            new Thread(() =>
            {
                Thread.Sleep(1500);
                Log("card tapped");
                Send(l, cmd, 0, Bytes(card));
            }) { IsBackground = true }.Start();
        }

        #region PIN

        // Answers 62 01 at once, then ~1 s later sends the unsolicited result:
        // 62 00 [00] + KSN (20 hex chars) + PIN block (16 hex chars), or 62 0A [01] (cancelled) with -pincancel.
        static void CapturePin(Link l, byte[] d)
        {
            string pan = d.Length > 1 ? Encoding.ASCII.GetString(d, 2, Math.Min(d[1], d.Length - 2)) : "";
            Send(l, 0x62, 0, null);
            new Thread(() =>
            {
                Thread.Sleep(1000);
                if (pinCancel)
                {
                    Log("PIN entry cancelled by the customer");
                    Send(l, 0x62, 0x0A, new byte[] { 0x01 });
                    return;
                }
                byte[] ksn;
                lock (stateLock)
                    ksn = Ksn(++ksnCounter);
                SaveState();
                string text = Hex(ksn).ToUpper() + Hex(PinBlock(pin, pan, ksn)).ToUpper();
                Log("PIN entered for PAN " + pan + ", KSN and PIN block " + text);
                Send(l, 0x62, 0, new byte[] { 0x00 }.Concat(Ascii(text)).ToArray());
            }) { IsBackground = true }.Start();
        }

        // Demo DUKPT (ANSI X9.24, TDES): base derivation key 0123456789ABCDEFFEDCBA9876543210 (the published test key),
        // KSN FFFF9876543210E00000 with the capture counter in its last 21 bits. Nothing here is a real key.
        static readonly byte[] Bdk = Bytes("0123456789ABCDEFFEDCBA9876543210");
        static readonly byte[] KeyMask = Bytes("C0C0C0C000000000C0C0C0C000000000");

        static byte[] Ksn(int counter)
        {
            byte[] k = Bytes("FFFF9876543210E00000");
            k[7] = (byte)((k[7] & 0xE0) | ((counter >> 16) & 0x1F));
            k[8] = (byte)(counter >> 8);
            k[9] = (byte)counter;
            return k;
        }

        // ISO 9564 format 0 block of the PIN and PAN, encrypted under the DUKPT PIN key of this KSN.
        static byte[] PinBlock(string pinDigits, string pan, byte[] ksn)
        {
            string p = ("0" + pinDigits.Length.ToString("X") + pinDigits).PadRight(16, 'F');
            string digits = (pan.Length > 0 ? pan.Substring(0, pan.Length - 1) : "").PadLeft(12, '0');
            byte[] pinKey = Xor(SessionKey(ksn), Bytes("00000000000000FF00000000000000FF"));
            return TripleDes(pinKey, Xor(Bytes(p), Bytes("0000" + digits.Substring(digits.Length - 12))));
        }

        static byte[] SessionKey(byte[] ksn)
        {
            byte[] k8 = ksn.Take(8).ToArray();
            k8[7] &= 0xE0;
            byte[] key = TripleDes(Bdk, k8).Concat(TripleDes(Xor(Bdk, KeyMask), k8)).ToArray(); // initial key
            byte[] reg = ksn.Skip(2).ToArray();
            int counter = (ksn[7] & 0x1F) << 16 | ksn[8] << 8 | ksn[9];
            reg[5] &= 0xE0;
            reg[6] = reg[7] = 0;
            for (int bit = 0x100000; bit > 0; bit >>= 1)
            {
                if ((counter & bit) == 0)
                    continue;
                reg[5] |= (byte)(bit >> 16);
                reg[6] |= (byte)(bit >> 8);
                reg[7] |= (byte)bit;
                key = NextKey(Xor(key, KeyMask), reg).Concat(NextKey(key, reg)).ToArray();
            }
            return key;
        }

        static byte[] NextKey(byte[] key, byte[] reg)
        {
            byte[] right = key.Skip(8).ToArray();
            using (DES des = DES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                des.Key = key.Take(8).ToArray();
                return Xor(des.CreateEncryptor().TransformFinalBlock(Xor(reg, right), 0, 8), right);
            }
        }

        static byte[] TripleDes(byte[] key, byte[] block)
        {
            using (TripleDES t = TripleDES.Create())
            {
                t.Mode = CipherMode.ECB;
                t.Padding = PaddingMode.None;
                t.Key = key;
                return t.CreateEncryptor().TransformFinalBlock(block, 0, block.Length);
            }
        }

        static byte[] Xor(byte[] a, byte[] b) => a.Select((x, i) => (byte)(x ^ b[i])).ToArray();

        #endregion

        #region configuration

        // Configuration writes are stored and the matching reads return them (so WRITE_VERIFY reads back).
        // Returns the status (0A when a read finds nothing), or -1 for a command that is not a configuration command.
        static int Config(byte cmd, byte sub, byte[] d, out byte[] reply)
        {
            reply = null;
            switch (cmd << 8 | sub)
            {
                case 0x0400: Put("ctls-term", "", MergeTlv(Get("ctls-term", ""), d)); return 0; // ctls terminal TLV, merged by tag
                case 0x0302: reply = Get("ctls-term", ""); return 0;
                case 0x0403: Put("ctls-group", Group(d), d); return 0;  // FFE4 01 gg / DFEE2D 01 gg + TLV
                case 0x0306: return Found(reply = Get("ctls-group", Group(d)));
                case 0x0307: reply = All("ctls-group"); return 0;
                case 0x0405: Remove("ctls-group", Group(d)); return 0;
                case 0x0402: Put("ctls-aid", TagValue(d, "9f06"), d); return 0; // ctls AID TLV
                case 0x0305: reply = All("ctls-aid"); return 0;
                case 0x0404: Remove("ctls-aid", TagValue(d, "9f06")); return 0;
                case 0xD003: Put("capk", Hex(d.Take(6).ToArray()), d); return 0; // CAPK: RID(5) index(1) ...
                case 0xD001: return Found(reply = Get("capk", Hex(d)));
                case 0xD004: Remove("capk", Hex(d.Take(6).ToArray())); return 0;
                case 0xD005: Remove("capk", null); return 0;
                case 0xD006: reply = Keys("capk").Select(k => k.Substring(0, 10)).Distinct().SelectMany(Bytes).ToArray(); return 0; // RIDs
                case 0xD007: reply = d.Concat(Keys("capk").Where(k => k.StartsWith(Hex(d))).Select(k => Bytes(k)[5])).ToArray(); return 0; // RID + indexes
                case 0x6006: Put("emv-term", "", MergeTlv(Get("emv-term", ""), d.Skip(2).ToArray())); return 0; // [count][00] TLV
                case 0x6004:
                    byte[] t = Get("emv-term", "") ?? new byte[0];
                    reply = new byte[] { (byte)SplitTlv(t).Count, 0 }.Concat(t).ToArray();
                    return 0;
                case 0x6005: Remove("emv-term", null); return 0;
                case 0x6003: Put("emv-aid", Hex(d.Skip(2).Take(d[0]).ToArray()), d.Skip(2 + d[0]).ToArray()); return 0; // [nameLen][00][name][count][00] TLV
                case 0x6001: return Found(reply = Get("emv-aid", Hex(d)));
                case 0x6007: // [count][00] then [len][00][name] each
                    List<string> names = Keys("emv-aid");
                    reply = new byte[] { (byte)names.Count, 0 }.Concat(names.SelectMany(k => new byte[] { (byte)(k.Length / 2), 0 }.Concat(Bytes(k)))).ToArray();
                    return 0;
                case 0x6002: Remove("emv-aid", d.Length == 0 ? null : Hex(d)); return 0;
                case 0x600A: Put("emv-capk", Hex(d.Take(6).ToArray()), d); return 0;
                case 0x6008: return Found(reply = Get("emv-capk", Hex(d)));
                case 0x600B: reply = Keys("emv-capk").SelectMany(Bytes).ToArray(); return 0;
                case 0x6009: Remove("emv-capk", d.Length == 0 ? null : Hex(d.Take(6).ToArray())); return 0;
                case 0x6016: Put("emv-major", "", d); return 0; // terminal major configuration
                case 0x6015: return Found(reply = Get("emv-major", ""));
            }
            return -1;
        }

        static int Found(byte[] reply) => reply == null ? 0x0A : 0;

        static string Group(byte[] d)
        {
            string h = Hex(d);
            return h.StartsWith("ffe401") && d.Length > 3 ? d[3].ToString() : h.StartsWith("dfee2d01") && d.Length > 4 ? d[4].ToString() : "0";
        }

        static void Put(string store, string key, byte[] value)
        {
            lock (stateLock)
                cfg[store + "|" + key] = Hex(value);
            SaveState();
        }

        static byte[] Get(string store, string key)
        {
            string v;
            lock (stateLock)
                return cfg.TryGetValue(store + "|" + key, out v) ? Bytes(v) : null;
        }

        static List<string> Keys(string store)
        {
            lock (stateLock)
                return cfg.Keys.Where(k => k.StartsWith(store + "|")).Select(k => k.Substring(store.Length + 1)).ToList();
        }

        static byte[] All(string store) => Keys(store).SelectMany(k => Get(store, k)).ToArray();

        // key null: the whole store.
        static void Remove(string store, string key)
        {
            lock (stateLock)
                foreach (string k in cfg.Keys.Where(k => k.StartsWith(store + "|") && (key == null || k == store + "|" + key)).ToList())
                    cfg.Remove(k);
            SaveState();
        }

        // BER-TLV split into (tag hex, whole element); stops at anything malformed.
        static List<KeyValuePair<string, byte[]>> SplitTlv(byte[] d)
        {
            List<KeyValuePair<string, byte[]>> r = new List<KeyValuePair<string, byte[]>>();
            for (int i = 0; i < d.Length;)
            {
                int start = i;
                if ((d[i++] & 0x1F) == 0x1F)
                    while (i < d.Length && (d[i++] & 0x80) != 0) { }
                if (i >= d.Length)
                    break;
                int tagEnd = i, len = d[i++], n = len > 0x80 ? len & 0x7F : 0;
                if (n > 0)
                    len = 0;
                for (int k = 0; k < n && i < d.Length; k++)
                    len = len << 8 | d[i++];
                if (i + len > d.Length)
                    break;
                i += len;
                r.Add(new KeyValuePair<string, byte[]>(Hex(d.Skip(start).Take(tagEnd - start).ToArray()), d.Skip(start).Take(i - start).ToArray()));
            }
            return r;
        }

        static byte[] MergeTlv(byte[] old, byte[] add)
        {
            List<KeyValuePair<string, byte[]>> a = SplitTlv(add);
            return SplitTlv(old ?? new byte[0]).Where(o => !a.Any(n => n.Key == o.Key)).Concat(a).SelectMany(e => e.Value).ToArray();
        }

        static string TagValue(byte[] d, string tag) => SplitTlv(d).Where(e => e.Key == tag).Select(e => Hex(e.Value.Skip(tag.Length / 2 + 1).ToArray())).FirstOrDefault() ?? "";

        #endregion

        #region state file

        // Plain key=value lines: fw, rt1050, ksn (capture counter) and cfg.<store>|<key>=<hex>.
        static void LoadState()
        {
            if (statePath == null || !File.Exists(statePath))
                return;
            foreach (string line in File.ReadAllLines(statePath).Where(x => x.Contains('=')))
            {
                string k = line.Substring(0, line.IndexOf('=')), v = line.Substring(line.IndexOf('=') + 1);
                if (k == "fw")
                    fw = v;
                else if (k == "rt1050")
                    rt1050 = v;
                else if (k == "usb")
                    usbMode = v;
                else if (k == "ksn")
                    ksnCounter = int.Parse(v);
                else if (k.StartsWith("cfg."))
                    cfg[k.Substring(4)] = v;
            }
            Log("state read from " + statePath);
        }

        static void SaveState()
        {
            if (statePath == null)
                return;
            lock (stateLock)
                File.WriteAllLines(statePath, new[] { "fw=" + fw, "rt1050=" + rt1050, "usb=" + usbMode, "ksn=" + ksnCounter }.Concat(cfg.Select(e => "cfg." + e.Key + "=" + e.Value)));
        }

        #endregion
    }
}
