/*
 * Parses card-reader response bytes into an IDTTransactionData record for three magnetic-stripe
 * layouts: a length-prefixed plaintext layout, an encrypted layout, and a plaintext layout of
 * sentinel-delimited track text. The encrypted layout has an attribute byte, track and encryption
 * status bytes, and optional session ID, hashes, serial number and KSN. Each parser moves a
 * running offset through the buffer and checks bounds with hasBytes before copying. When data runs
 * short it returns early, keeping whatever fields it has already filled. Notifications are
 * recognised separately and, for three types, passed on through an IDT_Device callback. Two thread
 * helpers reset SDK status and then ask the shared controller to authenticate or complete an EMV
 * transaction for the bound comm object's ident.
 */
using System;
using System.IO.Ports;
using System.Linq;

namespace GardaTia
{
    public partial class MilaRex_parse
    {
        /// <summary>
        /// Communication object supplied at construction; the thread helpers read its ident,
        /// auto-authenticate tags and bypassCheck flag.
        /// </summary>
        private MilaRexComm _comm;
        public MilaRexComm comm { get { return _comm; } set { _comm = value; } }

        private object syncRoot = new object();
		
		private byte attributeByte;	//store attribute byte of latest reader response

		public bool _captureSwipe;
		public bool _swipeCaptured;
		public byte[] firstGenACTags;
		public IDTTransactionData _cardTLV;

        public MilaRex_parse(MilaRexComm comm)
        {
            _comm = comm;
        }

		/// <summary>
		/// True when count bytes starting at offset lie inside data; comparing against data.Length
		/// - count avoids overflow in offset + count, e.g. length 20, offset 15: count 5 passes,
		/// count 6 fails.
		/// </summary>
		private static bool hasBytes(byte[] data, int offset, int count)
		{
			return offset >= 0 && count >= 0 && offset <= data.Length - count;
		}

		/// <summary>
		/// Lengths of tracks 1–3 sit in bytes 3–5 and track text starts at byte 9, each track
		/// optionally followed by a carriage return (13) that is skipped; a buffer under 6 bytes
		/// leaves cData untouched.
		/// </summary>
		private void parserPlaintextNGAMSRFormat(IDTTransactionData cData, byte[] resData)
		{
			if (resData.Length < 6)
				return;
			cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE;
			cData.captureCardType = CAPTURE_CARD_TYPE.CAPTURE_CARD_TYPE_MSR;
			cData.isCTLS = 2;
			cData.msr_track1Length = resData[3];
			cData.msr_track2Length = resData[4];
			cData.msr_track3Length = resData[5];
			// Bytes 6–8 are not read; the first track begins at index 9.
			int i = 9;
			if (cData.msr_track1Length > 0)
			{
				// An early return keeps earlier tracks but never sets raw data or the card-data
				// event.
				if (!hasBytes(resData, i, cData.msr_track1Length))
					return;
				cData.msr_track1 = Common.byteToString(resData, i, cData.msr_track1Length);
				i += cData.msr_track1Length;
				if (i < resData.Length && resData[i] == 13)
					i++;
			}
			if (cData.msr_track2Length > 0)
			{
				if (!hasBytes(resData, i, cData.msr_track2Length))
					return;
				cData.msr_track2 = Common.byteToString(resData, i, cData.msr_track2Length);
				// In ISO track 2 the four characters after '=' are the expiry and the fifth is the
				// first service-code digit, so "=2512201" gives '2' and iccPresent 1; otherwise 2
				// is set only if nothing earlier set a value.
				string[] item = Common.Split(cData.msr_track2, '=');
				if (item != null && item.Length > 1)
				{
					string item2 = item[1];
					if (item2.Length >= 5)
					{
						char c = item2[4];
						if (c == '2' || c == '6')
							cData.iccPresent = 1;

						if (cData.iccPresent == 0)
							cData.iccPresent = 2;
					}
				}
				i += cData.msr_track2Length;
				if (i < resData.Length && resData[i] == 13) i++;
			}
			if (cData.msr_track3Length > 0)
			{
				if (!hasBytes(resData, i, cData.msr_track3Length))
					return;
				cData.msr_track3 = Common.byteToString(resData, i, cData.msr_track3Length);
				i += cData.msr_track3Length;
				if (i < resData.Length && resData[i] == 13) i++;
			}
			// Raw bytes and the card-data event are recorded only when every announced track
			// fitted in the buffer.
			cData.msr_rawData = new Byte[resData.Length];
			Array.Copy(resData, cData.msr_rawData, resData.Length);
			cData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
		}
		
		/// <summary>
		/// With bypassType the input lacks the attribute byte, so a zero byte is prepended to keep
		/// every offset below valid; msr_rawData is then left unset, and the session ID is read
		/// regardless of its status bit.
		/// </summary>
		private void parserUniPayEncryptionMSRFormat(IDTTransactionData cData, byte[] resData, bool bypassType = false)
        {
			if (bypassType)
			{
				//attribute byte was removed, so add one back in
				byte[] temp = new byte[resData.Length];
				Array.Copy(resData, temp, resData.Length);
				resData = new byte[resData.Length + 1];
				resData[0] = 0x00;
				Array.Copy(temp, 0, resData, 1, temp.Length);
			}
			else
				cData.msr_rawData = resData;

			// The fixed header runs through byte 10: attribute 0, encode status 5, track lengths
			// 6–8, track status 9, encryption status 10.
			if (resData.Length < 11)
				return;
			
            // Bit 1 of the attribute byte picks AES or TDES, which also sets the cipher block size
            // of 16 or 8 used for encrypted lengths.
            if ((resData[0x00] & 0x02) == 0x02)
                cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES;

            if ((resData[0x00] & 0x02) == 0x0)
                cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;

			IDTTransactionData.setTransactionAttributes(resData[0x00], ref cData, (byte) 0);
			
			cData.msr_captureEncodeStatus = resData[0x05];
            int track1Length = resData[0x06];
            int track2Length = resData[0x07];
            int track3Length = resData[0x08];

            char trackStatus = (char)resData[0x09];
            char encDataStatus = (char)resData[0x0a];

			int cBlockSize = 8;
			if (cData.captureEncryptType == CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES)
				cBlockSize = 16;
			
            // Track-status bit 0x20 marks a chip; without it iccPresent becomes 2 unless already
            // set.
            if ((trackStatus & 0x20) == 0x20)
                cData.iccPresent = 1;

            if (cData.iccPresent == 0)
                cData.iccPresent = 2;

            // Clear track text starts at byte 11 and appears only for tracks flagged by bits 0x01,
            // 0x02 and 0x04; the length bytes still size the encrypted blocks later even when no
            // clear text is present.
            int kc = 11;
            if ((trackStatus & 0x01) == 0x01)
            {
                if (!hasBytes(resData, kc, track1Length))
                    return;
                char[] _track = new char[track1Length];
                for (int i = 0; i < _track.Length; i++)
                {
                    _track[i] = (char)resData[kc + i];
                }
                kc += track1Length;
                cData.msr_track1 = new string(_track);
                cData.msr_track1Length = track1Length;
            }

            if ((trackStatus & 0x02) == 0x02)
            {
                if (!hasBytes(resData, kc, track2Length))
                    return;
                char[] _track = new char[track2Length];
                for (int i = 0; i < _track.Length; i++)
                {
                    _track[i] = (char)resData[kc + i];
                }
                kc += track2Length;
                cData.msr_track2 = new string(_track);
                cData.msr_track2Length = track2Length;
            }
            if ((trackStatus & 0x04) == 0x04)
            {
                if (!hasBytes(resData, kc, track3Length))
                    return;
                char[] _track = new char[track3Length];
                for (int i = 0; i < _track.Length; i++)
                {
                    _track[i] = (char)resData[kc + i];
                }
                kc += track3Length;
                cData.msr_track3 = new string(_track);
                cData.msr_track3Length = track3Length;
            }


            // Encrypted length is the track length rounded up to the block size: 37 with TDES
            // gives 37 % 8 = 5, 8 − 5 = 3, total 40; 40 gives padding 8, reset to 0, staying 40;
            // with AES 37 becomes 48.
            if ((encDataStatus & 0x1) == 0x1)
            {
				int padding = track1Length % cBlockSize;
				padding = cBlockSize - padding;
				if (padding == cBlockSize)
					padding = 0;
				padding += track1Length;
				if (!hasBytes(resData, kc, padding))
					return;
					
                byte[] _encData = new byte[padding];
                for (int i = 0; i < _encData.Length; i++)
                {
                    _encData[i] = resData[kc + i];
                }
                kc += padding;
                cData.msr_encTrack1 = _encData;
            }
            if ((encDataStatus & 0x2) == 0x2)
            {
				int padding = track2Length % cBlockSize;
				padding = cBlockSize - padding;
				if (padding == cBlockSize)
					padding = 0;
				padding += track2Length;
				if (!hasBytes(resData, kc, padding))
					return;
				
                byte[] _encData = new byte[padding];
                for (int i = 0; i < _encData.Length; i++)
                {
                    _encData[i] = resData[kc + i];
                }
                kc += padding;
                cData.msr_encTrack2 = _encData;
            }
            if ((encDataStatus & 0x4) == 0x4)
            {
				int padding = track3Length % cBlockSize;
				padding = cBlockSize - padding;
				if (padding == cBlockSize)
					padding = 0;
				padding += track3Length;
				if (!hasBytes(resData, kc, padding))
					return;
				
                byte[] _encData = new byte[padding];
                for (int i = 0; i < _encData.Length; i++)
                {
                    _encData[i] = resData[kc + i];
                }
                kc += padding;
                cData.msr_encTrack3 = _encData;
            }


            // The 8-byte session ID follows the encrypted tracks and precedes the hashes, so its
            // position depends on every earlier flag.
            if ((encDataStatus & 0x40) == 0x40 || bypassType)
            {
                if (!hasBytes(resData, kc, 8))
                    return;
                byte[] _sID = new byte[8];
                for (int i = 0; i < _sID.Length; i++)
                {
                    _sID[i] = resData[kc + i];
                }
                kc += 8;
                cData.msr_sessionID = _sID;
            }

            // Hashes are 20 bytes each, present per track under bits 0x08, 0x10 and 0x20 in track
            // order.
            if ((encDataStatus & 0x8) == 0x8)
            {
                if (!hasBytes(resData, kc, 20))
                    return;
                byte[] _hash = new byte[20];
                for (int i = 0; i < _hash.Length; i++)
                {
                    _hash[i] = resData[kc + i];
                }
                kc += _hash.Length;
                cData.msr_hashTrack1 = _hash;
            }
            if ((encDataStatus & 0x10) == 0x10)
            {
                if (!hasBytes(resData, kc, 20))
                    return;
                byte[] _hash = new byte[20];
                for (int i = 0; i < _hash.Length; i++)
                {
                    _hash[i] = resData[kc + i];
                }
                kc += _hash.Length;
                cData.msr_hashTrack2 = _hash;
            }
            if ((encDataStatus & 0x20) == 0x20)
            {
                if (!hasBytes(resData, kc, 20))
                    return;
                byte[] _hash = new byte[20];
                for (int i = 0; i < _hash.Length; i++)
                {
                    _hash[i] = resData[kc + i];
                }
                kc += _hash.Length;
                cData.msr_hashTrack3 = _hash;
            }


            // The 10-character serial number has no flag; it is taken only when more than ten
            // bytes remain after the hashes.
            if (resData.Length - kc > 0x0a)
            {
                char[] _rsn = new char[10];
                for (int i = 0; i < _rsn.Length; i++)
                {
                    _rsn[i] = (char)resData[kc + i];
                }
                kc += 10;
                cData.device_RSN = new string(_rsn);
            }


            // The 10-byte KSN needs bit 0x80 and, again, more than ten bytes remaining after the
            // serial number.
            if ((encDataStatus & 0x80) == 0x80)
            {
                if (resData.Length - kc > 0x0a)
                {
                    byte[] _ksn = new byte[10];
                    for (int i = 0; i < _ksn.Length; i++)
                    {
                        _ksn[i] = resData[kc + i];
                    }
                    kc += 10;
                    cData.msr_KSN = _ksn;
                }
            }
        }

        /// <summary>
        /// With attributes, byte 0 is the attribute and text starts at index 1; without, the whole
        /// buffer is text and the capture is marked MSR with no encryption.
        /// </summary>
        private void parserUniPayPlaintextMSRFormat(IDTTransactionData cData, byte[] resData, bool hasAttributes = true)
        {
            if (resData.Length < 1)
                return;
            int kc = hasAttributes ? 1 : 0;
            char[] charData = new char[resData.Length - kc];
            for (int i = 0; i < charData.Length; i++)
            {
                charData[i] = (char)resData[i + kc];
            }

			if (hasAttributes)
			{
				// Bit 1 of the attribute is shifted down and incremented, so the cast yields
				// underlying enum value 1 or 2, e.g. 0x02 gives (2 >> 1) + 1 = 2.
				cData.captureEncryptType = (CAPTURE_ENCRYPT_TYPE)(((resData[0] & 2) >> 1) + 1);
				
				IDTTransactionData.setTransactionAttributes(resData[0], ref cData, (byte)0);
			}
			else
			{
				kc = 0;
				//no attributes, assume universal and no encryption
				cData.captureCardType = CAPTURE_CARD_TYPE.CAPTURE_CARD_TYPE_MSR;
				cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE;
			}


            // Tracks are split out only when the first text byte is '%' (0x25); the text is split
            // on '?' (0x3f) end sentinels.
            if (kc < resData.Length && resData[kc] == 0x25)
            {
                string[] _tracks = Common.Split(new string(charData), (char)0x3f);
                cData.msr_cardType = CAPTURE_ENCODE_TYPE.CAPTURE_ENCODE_TYPE_ISOABA;
                if (_tracks.Count() > 0)
                {
                    string t1 = _tracks[0];
                    // A piece of one character or less is skipped; otherwise its removed '?' is
                    // restored, carriage returns and then default characters are trimmed, and the
                    // length is measured after trimming.
                    if (t1.Length > 1)
                    {
                        cData.msr_track1 = t1 + '?';
                        cData.msr_track1 = Common.Trim(cData.msr_track1, new char[] { '\r' });
                        cData.msr_track1 = Common.Trim(cData.msr_track1);
                        cData.msr_track1Length = (cData.msr_track1).Length;
                    }

                }
                if (_tracks.Count() > 1)
                {
                    string t2 = _tracks[1];
                    if (t2.Length > 1)
                    {
                        cData.msr_track2 = t2 + '?';
                        cData.msr_track2 = Common.Trim(cData.msr_track2, new char[] { '\r' });
                        cData.msr_track2 = Common.Trim(cData.msr_track2);
                        cData.msr_track2Length = (cData.msr_track2).Length;
                    }
                }
                if (_tracks.Count() > 2)
                {
                    string t3 = _tracks[2];
                    if (t3.Length > 1)
                    {
                        cData.msr_track3 = t3 + '?';
                        cData.msr_track3 = Common.Trim(cData.msr_track3, new char[] { '\r' });
                        cData.msr_track3 = Common.Trim(cData.msr_track3);
                        cData.msr_track3Length = (cData.msr_track3).Length;
                        // A third piece that itself begins with '%' changes the encode type from
                        // ISO/ABA to Other.
                        if ((cData.msr_track3).StartsWith("%"))
                        {
                            cData.msr_cardType = CAPTURE_ENCODE_TYPE.CAPTURE_ENCODE_TYPE_Other;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns whether Common.checkNotification recognised respI; only unresponsive,
        /// soft-reboot-complete and unable-to-soft-reboot notifications reset SDK status for ip and
        /// send a Notification callback carrying a fresh cData, while other types are recognised
        /// without a callback.
        /// </summary>
        private bool processNotification(byte[] respI, string ip)
        {
            EVENT_NOTIFICATION_Types notiT = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_UNKNOWN;
            bool isNoti = Common.checkNotification(respI, ref notiT);
            if(isNoti)
            {
                RETURN_CODE result = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                IDTTransactionData cData = new IDTTransactionData(null);
                cData.Notification = notiT;
                switch(notiT)
                {
                    case EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_UNKNOWN:
                        break;
                    case EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Device_Unresponsive:
                    case EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Device_Soft_Reboot_Complete:
                    case EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Unable_To_Soft_Reboot:
                        IDT_Device.resetSDKStatus(ip);
                        IDT_Device.sendCallback(DeviceState.Notification, null, cData, null, result, ip, false);
                        break;
                }
            }
            return isNoti;
        }


		/// <summary>
		/// SDK status is reset and bypassCheck is set to true before the controller call, which
		/// uses the comm object's auto-authenticate tags and ident.
		/// </summary>
		private void threadAuthenticate()
		{
            IDT_Device.resetSDKStatus(_comm.ident);
			_comm.bypassCheck = true;
			IDT_Device.SharedController.emv_authenticateTransaction(_comm._autoAuthenticateTags, _comm.ident);
		}
		
		/// <summary>
		/// Resets SDK status, then completes the EMV transaction passing true, an empty byte array
		/// and three nulls for this comm object's ident.
		/// </summary>
		private void threadComplete()
		{
            IDT_Device.resetSDKStatus(_comm.ident);
			IDT_Device.SharedController.emv_completeTransaction(true,new byte[0],null,null,null, _comm.ident);
		}
		
    }
}
