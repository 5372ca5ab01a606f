/*
 * Turns certificate text into certificate objects, adding the PEM header and footer lines when the
 * text lacks them. LoadCertificate parses the result with BouncyCastle. LoadCertificate2 strips
 * the PEM framing again and builds a .NET X509Certificate2 from the Base64 body. Both return null
 * when parsing fails.
 */
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.X509;

namespace Security.Selbero.Utils
{
    public static class CertUtils
    {
        /// <summary>
        /// BEGIN ends with a newline and END starts with one, so a marker only matches when it sits
        /// on its own line.
        /// </summary>
        private const string BEGIN = "-----BEGIN CERTIFICATE-----\n";
        private const string END = "\n-----END CERTIFICATE-----";

        // content: 证书内容，返回BC格式证书
        public static Org.BouncyCastle.X509.X509Certificate LoadCertificate(string content)
        {
            // Null, empty or whitespace-only text returns null before any parsing.
            if (string.IsNullOrWhiteSpace(content))
            {
                return null;
            }

            // CRLF line ends are read as LF, so a header or footer already present is found.
            content = content.Replace("\r\n", "\n");
            var builder = new StringBuilder();

            // 如果没有文件头，则加上
            if (!content.Contains(BEGIN))
            {
                builder.Append(BEGIN);
            }
            builder.Append(content);

            // 如果没有文件尾，则加上
            if (!content.Contains(END))
            {
                builder.Append(END);
            }

            // The text is encoded as ASCII, so any non-ASCII character is replaced by '?' before
            // the parser sees it.
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes(builder.ToString())))
            {
                var parse = new X509CertificateParser();
                try
                {
                    // Any exception from the parser is swallowed and null is returned in its
                    // place.
                    return parse.ReadCertificate(stream);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static System.Security.Cryptography.X509Certificates.X509Certificate2 LoadCertificate2(string content)
        {
            // Unlike LoadCertificate there is no empty check. Text that is not valid Base64 after
            // stripping makes FromBase64String throw, and the catch block turns that into null
            // with a console message.
            content = content.Replace("\r\n", "\n");
            var builder = new StringBuilder();

            // 如果没有文件头，则加上
            if (!content.Contains(BEGIN))
            {
                builder.AppendLine(BEGIN);
            }
            builder.Append(content.Trim());

            // 如果没有文件尾，则加上
            if (!content.Contains(END))
            {
                builder.AppendLine();
                builder.AppendLine(END);
            }

            var pem = builder.ToString();
            try
            {
                // 去掉头尾和回车后按 Base64 加载证书
                var base64 = pem.Replace(BEGIN, "").Replace(END, "").Replace("\r", "").Replace("\n", "").Trim();
                return new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(base64));
            }
            catch (Exception ex)
            {
                Console.WriteLine("证书加载失败: " + ex.Message);
                return null;
            }
        }
    }
}
