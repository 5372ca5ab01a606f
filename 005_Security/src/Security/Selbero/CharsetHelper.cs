/*
 * Picks a text encoding for response bodies from the charset parameter of a Content-Type value.
 * When there is no hint, it tries strict UTF-8 and falls back to GB18030. A non-empty header with
 * no usable charset still yields UTF-8, so only an empty header lets DecodeSmart guess when the
 * result is passed to it as the hint.
 */
using System;
using System.Text;

namespace Security.Selbero
{
    public static class CharsetHelper
    {
        /// <summary>
        /// 从 Content-Type 头解析编码；Content-Type 为空时返回 null（表示“无提示”）。
        /// </summary>
        public static Encoding GetEncodingFromContentType(string contentType)
        {
            // Null here means "no hint". This differs from the UTF-8 default at the end, which
            // covers a header that is present but names no charset.
            if (string.IsNullOrEmpty(contentType)) return null;

            foreach (var part in contentType.Split(';'))
            {
                var kv = part.Split('=');
                // A part with no '=', or with more than one, does not split into exactly two
                // pieces and is skipped. For example, "text/html; charset=\"GBK\"" yields the
                // value "gbk", which maps to code page 936.
                if (kv.Length == 2 && kv[0].Trim().Equals("charset", StringComparison.OrdinalIgnoreCase))
                {
                    var name = kv[1].Trim().Trim('"', '\'').ToLowerInvariant();

                    // 常见站点会标 GB2312/GBK，.NET 里统一映射到 CP936
                    if (name is "gbk" or "gb2312") return Encoding.GetEncoding(936);
                    if (name is "gb18030") return Encoding.GetEncoding(54936);
                    if (name is "utf-8" or "utf8") return Encoding.UTF8;

                    // 其他少数场景：支持已注册的编码名
                    try { return Encoding.GetEncoding(name); } catch { }
                }
            }
            // Reached when no part names a charset, or when every named charset was unknown to
            // GetEncoding, whose failure is swallowed above.
            return Encoding.UTF8; // 没写或无法识别就按 UTF-8
        }

        /// <summary>
        /// 在拿不到可靠的编码提示（比如 200 但没返回 Content-Type，或只有中文字符集/乱码）时，
        /// 先尝试严格 UTF-8；遇到非 UTF-8 字节就退回 GB18030。
        /// </summary>
        /// <param name="bytes">原始响应体</param>
        /// <param name="hinted">如果已方成功解析到 charset，就传入它，函数会直接用它</param>
        public static string DecodeSmart(byte[] bytes, Encoding hinted = null)
        {
            // A hint is used as given, without checking the bytes against it.
            if (hinted != null)
                return hinted.GetString(bytes);

            // 1) 提示不可用 → 先试严格 UTF-8
            try
            {
                // throwOnInvalidBytes makes any malformed sequence throw instead of turning into
                // replacement characters, and that throw is what sends non-UTF-8 bytes to the
                // catch below.
                var utf8Strict = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false,
                                                  throwOnInvalidBytes: true);
                return utf8Strict.GetString(bytes);
            }
            catch
            {
                // 2) UTF-8 失败 → 退回 GB18030（完整兼容 GBK/GB2312）
                var gb = Encoding.GetEncoding(54936); // GB18030
                return gb.GetString(bytes);
            }
        }

    }
}
