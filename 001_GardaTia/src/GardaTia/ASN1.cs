using System.Collections.Generic;
using System.Linq;
using System;

namespace GardaTia
{
    /// <summary>
    /// This class provides the internal parsing and encoding functionality for a tag with type ASN.1 BER-TLV (including L >= 0x80)
    /// </summary>
    public static class ASN1
    {
        /// <summary>
        /// This method handles parsing ASN.1 Big Endian Encoded tags (L > 127) for subtags of a tag with type T="30" or "31"
        /// </summary>
        /// <param name="asn1"></param>
        /// <returns></returns>
        public static Queue<KeyValuePair<int, byte[]>> Parse(byte[] asn1)
        {
            Queue<KeyValuePair<int, byte[]>> subtags = new Queue<KeyValuePair<int, byte[]>>();

            int index = 0;

            while (index < asn1.Length - 1)
            {

                int type = asn1[index++];
                               
                int length = asn1[index++];
                long decodedLength = length;
                if ((length & 0x80) == 0x80)
                {
                    int nextShort = length & 0x7f;
                    if (nextShort > asn1.Length - index)
                    {
                        break;
                    }
                    byte[] tmp = Common.subBytes(asn1, index, nextShort);           // sub array of asn1 from index with nextShort bytes                                        
                    
                    decodedLength = 0;
                    foreach (byte v in tmp)
                    {
                        decodedLength = (decodedLength << 8) | v;
                        if (decodedLength > asn1.Length)
                        {
                            break;
                        }
                    }
                    index += nextShort;
                }
                if (decodedLength > asn1.Length - index)
                {
                    break;
                }
                length = (int)decodedLength;
                byte[] value = Common.subBytes(asn1, index, length);
                index += length;

                KeyValuePair<int, byte[]> tuple = new KeyValuePair<int, byte[]>(type, value);

                subtags.Enqueue(tuple);                                            // Add the tuple to the Queue (the FIFO (first-in, first-out) list)


            }
            
            return subtags;
        }


        /// <summary>
        /// This method encodes an ASN.1 Big Endian Encoded tag (including L > 127) for a subtag of a tag with type T="30" or "31"
        /// </summary>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] Encode(byte type, byte[] data)
        {
            List<byte> encodedValue = new List<byte>();
            encodedValue.Add(type);
            if (data.Length > 0x7f)
            {
                List<byte> size = new List<byte>();

                for (int val = data.Length; val != 0; val >>= 8)
                {
                    size.Add((byte)(val & 0xff));
                }

                size.Add((byte)(size.Count | 0x80));
                size.Reverse();
                encodedValue.AddRange(size);
            }
            else
            {
                encodedValue.Add((byte)data.Length);
            }
            return Common.combineByteArrays(encodedValue.ToArray(), data);
            
        }
    }
}
