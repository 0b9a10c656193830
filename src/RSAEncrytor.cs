using System;
using System.Security.Cryptography;
using System.Text;

namespace AldeNo
{
    // 원본 로그 파일이 유출될 경우에도 RSA 공개키 밖에 유출되지 않도록,
    // 메모리에는 공개키와 개인키가 동시에 사용될 수 있지만(서버 로그파일보유시)
    // 어떠한 경로를 통해서도 개인키는 유출되어서는 안된다(로그파일 보유시).
    public class RSAEncrytor
    {
        public static RSAEncrytor Instance;
        private RSAEncrytor()
        {
            _ByteConverter = new UnicodeEncoding();
            _RSA = new RSACryptoServiceProvider(_KeySize);

            // 공개키 정보 가져오기
            _RSA.FromXmlString(_PublicKey);
        }
        static RSAEncrytor()
        {
            // Only the public key is loaded, so this process can encrypt lines but cannot read
            // them back.
            Instance = new RSAEncrytor();
        }

        private UnicodeEncoding _ByteConverter;
        private RSACryptoServiceProvider _RSA;

        // 1024bit 길이 키를 KeyGenerator를 이용하여 발생
        // 일반 사용자가 아는경우 의도하지 않은 데이터에 대하여 조작을 가능하게 한다.
        // 이는 서버 개발자와 서버에서 복호화를 할 수 있는 관계자등만 공유하도록 한다.

        //1024
        private const string _PublicKey =
            "<RSAKeyValue><Modulus>mzcShtH1q0wDd/CxlGH7HwW6hh/CXHtCMdHCZabUHP0aFcxVajw1" +
            "l8ObeL340dgrBWPO4INt3ClE89cY68AIDwIef1W7c4RcPNe5Ckpl2Vy6gPaK1hjbr1ugnG1FL/a1" +
            "M6kaHmoM8wul6ac6VbX+aUIo3hLk/KLoeZwi9lGwsq0=</Modulus><Exponent>AQAB" +
            "</Exponent></RSAKeyValue>";

        private const int _KeySize = 1024; // Key’s length of RSA Encryption Algorithm
        /// <summary>
        /// 86 is the largest OAEP (SHA-1) input for a 1024-bit key: 128 bytes minus 42 bytes of
        /// padding overhead.
        /// </summary>
        private const int _EncryptableBytes = 86;
        private const bool _DoOAEPPadding = true;

        public string EncryptMessage(string msg)
        {
            try
            {
                string encryptStr = string.Empty;
                // UTF-16 uses two bytes per character, so each block holds 43 characters.
                byte[] byteText = _ByteConverter.GetBytes(msg);
                byte[] byteBlock = new byte[_EncryptableBytes];
                int fullChunks = byteText.Length / _EncryptableBytes;
                int remainBytelength = byteText.Length % _EncryptableBytes;

                for (int x = 0; x < fullChunks; x++)
                {
                    Buffer.BlockCopy(byteText, _EncryptableBytes * x, byteBlock, 0, _EncryptableBytes);
                    // Each block encrypts to 128 bytes, or 172 Base64 characters, joined with no
                    // separator. A reader splits the text every 172 characters. A 100-character
                    // message is 200 bytes: 2 full blocks plus 28 bytes, giving 516 characters.
                    encryptStr = encryptStr + Convert.ToBase64String(_RSA.Encrypt(byteBlock, _DoOAEPPadding));
                }
                // An empty message yields an empty string.
                if (remainBytelength <= 0)
                    return encryptStr;

                byteBlock = new byte[remainBytelength];
                Buffer.BlockCopy(byteText, _EncryptableBytes * fullChunks, byteBlock, 0, remainBytelength);
                encryptStr = encryptStr + Convert.ToBase64String(
                    _RSA.Encrypt(byteBlock, _DoOAEPPadding));

                return encryptStr;
            }
            catch (Exception ex)
            {
                // If encryption fails, the line is returned in plain text with the error text
                // appended.
                return msg + " Encrypte Error - " + ex.Message;
            }
        }
    }
}
