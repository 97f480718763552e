namespace GardaTia
{
    public class ZALNORIACryptoData
    {
        public byte[] BDK;
        public byte[] KSN;//This is the KSN of the message 
        public byte[] IPEK;
        public byte[] DEK;//This is used for data decryption/encryption
        public byte[] DataVariant; //only needed for AES decryption
        public byte[] PINVariant;//only needed for AES decryption
        public byte[] MACVariant;//only needed for AES decryption
        public bool isTDES;//is it TDES instead of AES
        public int keyVariant;//this is the key variant - normally 0
        public bool isDecryption;//This will let you know if it's a encryption or decryption mode
        public byte[] dataToProcess;//buffer of data to decrypt/encrypt
        public byte[] dataResults;//resulting buffer of data decrypted encrypted

        public byte[] pinBlock;
        public byte[] clearPinBlock;
        public string PAN;
        public string PIN;
        public int PINBlockType;
        public string errorString;
        public bool MAC_Command;
        public byte[] finalPAN;
        public ZALNORIACryptoData()
        {
        }
    }
}
