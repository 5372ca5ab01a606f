/*
 * Checks two helpers from the security library: HmacSM3Signer must sign a string with the standard
 * HMAC construction built on its own SM3 hash, and CharsetHelper must map a content-type charset
 * to an encoding and decode bytes given in either GB18030 or UTF-8.
 */
using System;
using System.Linq;
using System.Text;
using Com.Selbero.Auth.Signers;
using Security.Selbero;
using Xunit;

namespace Tests
{
    public class SecuritySignerTests
    {
        [Fact]
        public void HmacSM3IsTheRfc2104ConstructionOverSM3()
        {
            var signer = new HmacSM3Signer();
            // The bare hash of the three bytes of "abc" must match a fixed hex digest before the
            // HMAC built on that hash is checked.
            Assert.Equal("66c7f0f462eeedd9d1f2d46bdc10e4e24167c4875cf2f7a2297da02b8f4ba8e0", HmacSM3Signer.HexEncode(signer.Hash(Encoding.ASCII.GetBytes("abc"))));

            // "密钥" is 6 UTF-8 bytes, so 58 zero bytes pad the key to a 64-byte block. The expected
            // value is then H((key xor 0x36) + message) for the inner hash, and H((key xor 0x5c) +
            // inner) for the outer one.
            var key = Encoding.UTF8.GetBytes("密钥").Concat(new byte[64 - 6]).ToArray();
            var inner = signer.Hash(key.Select(b => (byte)(b ^ 0x36)).Concat(Encoding.UTF8.GetBytes("待签名")).ToArray());
            var expected = signer.Hash(key.Select(b => (byte)(b ^ 0x5c)).Concat(inner).ToArray());

            Assert.Equal(HmacSM3Signer.HexEncode(expected), HmacSM3Signer.SignString("待签名", "密钥"));
            Assert.Throws<ArgumentNullException>(() => HmacSM3Signer.SignString(null, "k"));
        }

        [Fact]
        public void CharsetPicksTheEncodingAndDecodeFallsBackToGB18030()
        {
            // Code pages 936 and 54936 are available only once this provider is registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Assert.Equal(936, CharsetHelper.GetEncodingFromContentType("text/html; charset=\"GB2312\"").CodePage);
            Assert.Equal(936, CharsetHelper.GetEncodingFromContentType("text/html; charset=gbk").CodePage);
            Assert.Equal(54936, CharsetHelper.GetEncodingFromContentType("text/html; charset=GB18030").CodePage);
            Assert.Equal(Encoding.UTF8, CharsetHelper.GetEncodingFromContentType("application/json; charset=utf-8"));
            // An unknown charset falls back to UTF-8, while an empty content type gives no
            // encoding at all.
            Assert.Equal(Encoding.UTF8, CharsetHelper.GetEncodingFromContentType("application/json; charset=no-such"));
            Assert.Null(CharsetHelper.GetEncodingFromContentType(""));

            var gb = Encoding.GetEncoding(54936).GetBytes("投标文件");
            Assert.Equal("投标文件", CharsetHelper.DecodeSmart(gb));
            Assert.Equal("投标文件", CharsetHelper.DecodeSmart(Encoding.UTF8.GetBytes("投标文件")));
        }
    }
}
