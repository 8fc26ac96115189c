/*
 * Reads and writes RSA public keys as DER-encoded SubjectPublicKeyInfo using a small hand-written
 * tag-length-value reader and writer. Import walks the outer SEQUENCE, steps over the algorithm
 * SEQUENCE without checking it, and opens the BIT STRING. It then reads the modulus and exponent
 * INTEGERs into RSAParameters. Export builds the same layout from the exported public parameters
 * and a fixed algorithm block. The reader helpers share one position passed by ref, and each
 * consumes its own tag and length bytes.
 */
using System.Security.Cryptography;

namespace System
{
    internal static class GalveTecNet48CryptoExtensions
    {
        public static void ImportSubjectPublicKeyInfo(this RSA rsa, ReadOnlySpan<byte> source,
            out int bytesRead)
        {
            // Framework'te bu API yok: ASN.1 DER zarfı el ile çözülür (SubjectPublicKeyInfo → RSA).
            var der = source.ToArray();
            var position = 0;
            // total is the offset just past the outer SEQUENCE and becomes bytesRead; any bytes
            // after it in source are not read.
            var total = ReadSequence(der, ref position);
            // AlgorithmIdentifier SEQUENCE'ı atlanır.
            position = ReadSequence(der, ref position);
            Expect(der, ref position, 0x03); // BIT STRING
            ReadLength(der, ref position);
            // The first BIT STRING content byte counts unused trailing bits; only 0 is accepted,
            // so the key must fill whole bytes.
            if (der[position++] != 0x00)
            {
                throw new CryptographicException("Açık anahtar biçimi tanınmadı (BIT STRING).");
            }
            ReadSequence(der, ref position); // RSAPublicKey: SEQUENCE { modulo, üs }
            var modulus = ReadInteger(der, ref position);
            var exponent = ReadInteger(der, ref position);
            rsa.ImportParameters(new RSAParameters { Modulus = modulus, Exponent = exponent });
            bytesRead = total;
        }

        public static void ImportSubjectPublicKeyInfo(this RSA rsa, byte[] source, out int bytesRead) =>
            rsa.ImportSubjectPublicKeyInfo(new ReadOnlySpan<byte>(source), out bytesRead);

        public static byte[] ExportSubjectPublicKeyInfo(this RSA rsa)
        {
            var parameters = rsa.ExportParameters(includePrivateParameters: false);
            var publicKey = Tlv(0x30, Concat(Integer(parameters.Modulus!), Integer(parameters.Exponent!)));
            var algorithm = new byte[] { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };
            var bits = Tlv(0x03, Concat(new byte[] { 0x00 }, publicKey));
            return Tlv(0x30, Concat(algorithm, bits));
        }

        /// <summary>
        /// DER INTEGERs are signed, so a value whose first byte has its top bit set, such as a
        /// modulus starting 0xC1, gets a leading 0x00 to stay positive. ReadInteger strips such
        /// zeros again on import.
        /// </summary>
        private static byte[] Integer(byte[] value) =>
            Tlv(0x02, (value[0] & 0x80) != 0 ? Concat(new byte[] { 0x00 }, value) : value);

        private static byte[] Concat(byte[] first, byte[] second)
        {
            var result = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, result, 0, first.Length);
            Buffer.BlockCopy(second, 0, result, first.Length, second.Length);
            return result;
        }

        private static byte[] Tlv(byte tag, byte[] content)
        {
            // Short form below 128; otherwise 0x81 plus one length byte up to 255, and beyond that
            // 0x82 plus two big-endian bytes. A 270-byte body gets 0x82 0x01 0x0E.
            var length = content.Length < 0x80
                ? new byte[] { (byte)content.Length }
                : content.Length <= 0xFF
                    ? new byte[] { 0x81, (byte)content.Length }
                    : new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
            return Concat(Concat(new[] { tag }, length), content);
        }

        /// <summary>
        /// Leaves position at the first content byte and returns the absolute end offset. Callers
        /// can either step inside, or jump past by assigning the result.
        /// </summary>
        private static int ReadSequence(byte[] der, ref int position)
        {
            Expect(der, ref position, 0x30);
            var length = ReadLength(der, ref position);
            return position + length;
        }

        private static byte[] ReadInteger(byte[] der, ref int position)
        {
            Expect(der, ref position, 0x02);
            var length = ReadLength(der, ref position);
            var start = position;
            position += length;
            // Leading zero bytes are dropped but one byte is always kept, so 00 C1 … becomes C1 …
            // and an encoded 00 stays a single 0.
            while (length > 1 && der[start] == 0)
            {
                start++;
                length--;
            }
            var value = new byte[length];
            Array.Copy(der, start, value, 0, length);
            return value;
        }

        private static void Expect(byte[] der, ref int position, byte tag)
        {
            if (der[position++] != tag)
            {
                throw new CryptographicException("Açık anahtar biçimi tanınmadı.");
            }
        }

        private static int ReadLength(byte[] der, ref int position)
        {
            var first = der[position++];
            if (first < 0x80)
            {
                return first;
            }
            // Long form: the low seven bits give how many big-endian length bytes follow, so 0x82
            // 0x01 0x0E reads as 270.
            var count = first & 0x7F;
            var value = 0;
            for (var i = 0; i < count; i++)
            {
                value = (value << 8) | der[position++];
            }
            return value;
        }
    }
}
