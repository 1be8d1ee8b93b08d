/*
 * Draws a random captcha image and checks the typed answer, keeping the current code in Session
 * under one fixed key between the two calls. CreateImage must run in the same session before
 * CheckCode. CheckCode removes the code whether or not the answer matches, so each image can be
 * checked once and a retry needs a new image. Width, Height, Length, FontSize and CutWidth must be
 * set beforehand; a zero Width or Height makes the Bitmap constructor throw.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Web;

namespace CaldaBex.Common.Utils
{
    /// <summary>
    /// 验证码图片（验证码保存在 Session 里）
    /// </summary>
    public class ValidateCodeUtil
    {
        /// <summary>
        /// The one Session key shared by CreateImage and CheckCode, so a session holds only one
        /// live code at a time.
        /// </summary>
        private const string SessionKey = "_VALIDATE_CODE";
        /// <summary>
        /// The code alphabet contains upper-case letters and digits only; CheckCode ignores case,
        /// so a lower-case answer still matches.
        /// </summary>
        private const string Chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        /// <summary>
        /// 图片宽度
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 图片高度
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// 背景色
        /// </summary>
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// 验证码字符数
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// 字体大小
        /// </summary>
        public float FontSize { get; set; }

        /// <summary>
        /// 每个字符占用的宽度
        /// </summary>
        public int CutWidth { get; set; }

        /// <summary>
        /// 生成随机验证码图片，并把验证码保存到 Session
        /// </summary>
        /// <param name="format">图片格式</param>
        /// <returns>图片数据</returns>
        public byte[] CreateImage(ImageFormat format)
        {
            // This one Random instance chooses the code characters as well as the line positions,
            // colours and letter heights.
            var rnd = new Random();
            var code = new StringBuilder();
            for (int i = 0; i < Length; i++)
            {
                // A Length of 0 gives an empty code, which CheckCode never accepts.
                code.Append(Chars[rnd.Next(Chars.Length)]);
            }
            // The code is stored before drawing, so it replaces the previous code even if drawing
            // later fails.
            HttpContext.Current.Session[SessionKey] = code.ToString();

            using (var bmp = new Bitmap(Width, Height))
            using (var g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, FontSize, FontStyle.Bold))
            using (var ms = new MemoryStream())
            {
                g.Clear(BackgroundColor);
                // Six noise lines in light colours, 150–219 per channel, since the upper bound of
                // Next is exclusive.
                for (int i = 0; i < 6; i++)
                {
                    using (var pen = new Pen(Color.FromArgb(rnd.Next(150, 220), rnd.Next(150, 220), rnd.Next(150, 220))))
                    {
                        g.DrawLine(pen, rnd.Next(Width), rnd.Next(Height), rnd.Next(Width), rnd.Next(Height));
                    }
                }
                for (int i = 0; i < code.Length; i++)
                {
                    // Letters use darker colours, 0–119 per channel, so they stand apart from the
                    // noise lines.
                    using (var brush = new SolidBrush(Color.FromArgb(rnd.Next(0, 120), rnd.Next(0, 120), rnd.Next(0, 120))))
                    {
                        // x starts at a 4-pixel margin and steps by CutWidth, so with CutWidth 20
                        // the third letter sits at 44. y is random below Height minus twice
                        // FontSize; with Height 30 and FontSize 16 the bound is max(1, -2) = 1, so
                        // y is always 0.
                        g.DrawString(code[i].ToString(), font, brush, 4 + i * CutWidth, rnd.Next(0, Math.Max(1, Height - (int)(FontSize * 2))));
                    }
                }
                // The bitmap is encoded in the requested format into memory, and its bytes are
                // returned before the using blocks dispose everything.
                bmp.Save(ms, format);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 核对输入的验证码（不区分大小写，核对后作废）
        /// </summary>
        /// <param name="vc">输入的验证码</param>
        /// <returns>是否一致</returns>
        public bool CheckCode(string vc)
        {
            var session = HttpContext.Current.Session;
            // Without a session the code is null and the check fails.
            string code = session == null ? null : session[SessionKey] as string;
            if (session != null)
            {
                // The code is removed before the comparison, so a wrong answer also uses it up.
                session.Remove(SessionKey);
            }
            // An empty or missing stored code never matches, not even an empty answer. Case is
            // ignored, but surrounding spaces are not trimmed.
            return !string.IsNullOrEmpty(code) && string.Equals(code, vc, StringComparison.OrdinalIgnoreCase);
        }
    }
}
