/*
 * Draws four random characters onto a 200 by 60 white area, crosses them with six black noise
 * lines and renders the result into a bitmap. The drawn characters are returned through the out
 * parameter.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZalveLix.Common
{
    /// <summary>
    /// 验证码台
    /// </summary>
    public class VerifyCodeImage
    {
        /// <summary>
        /// 生成验证码
        /// </summary>
        /// <param name="code">设置生成的验证码的变量</param>
        /// <returns>包含验证码的图片</returns>
        private static BitmapSource CreateVerifyCode(out string code)
        {
            //使用绘画命令创建绘画视觉效果
            var visual = new DrawingVisual();
            DrawingContext dc = visual.RenderOpen();
            //设置背景色
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, 200, 60));
            // System.Random sets only the glyph offsets and the noise lines; the characters
            // themselves are picked with RandomNumberGenerator.
            var r = new Random();
            //生成验证码字符串
            string coderule = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijklmnpqrstuvwxyz0123456789";
            var code_sb = new System.Text.StringBuilder();
            //构建字体
            var typeface = new Typeface(new FontFamily("Microsoft Sans Serif"),
                                        FontStyles.Normal,
                                        FontWeights.Normal,
                                        FontStretch.FromOpenTypeStretch(5));
            // Glyphs land at x = 0, 38, 76 and 114, each with a vertical offset from 0 to 14,
            // since the upper bound of Next is exclusive. The alphabet leaves out I, O, i and o.
            for (int i = 0; i < 4; i++)
            {
                var item = coderule.Substring(RandomNumberGenerator.GetInt32(coderule.Length), 1);
                code_sb.Append(item);
                var ft = new FormattedText(item,
                                           System.Globalization.CultureInfo.CurrentCulture,
                                           FlowDirection.LeftToRight,
                                           typeface,
                                           48, Brushes.Black, 1.25);
                dc.DrawText(ft, new Point(i * 38, r.Next(0, 15)));
            }

            code = code_sb.ToString();
            //画随机的噪音线
            var pen = new Pen(Brushes.Black, 2);
            for (int i = 0; i < 6; i++)
            {
                // Endpoints fall within 0..198 across and 0..58 down, inside the 200 by 60
                // background.
                dc.DrawLine(pen,
                            new Point(r.Next(0, 199), r.Next(0, 59)),
                            new Point(r.Next(0, 199), r.Next(0, 59)));
            }
            // The context must be closed before Render, because the drawing is committed to the
            // visual only on close.
            dc.Close();
            var dpiX = 120;
            var dpiY = 96;
            var pixelWidth = 250;
            var pixelHeight = 180;
            // At 120 DPI across and 96 DPI down, 250 pixels cover 250 * 96 / 120 = 200 units of
            // width, the background's full width, so the last glyph at 114 is not clipped; 180
            // pixels cover 180 units of height.
            var wbm = new RenderTargetBitmap(pixelWidth, pixelHeight, dpiX, dpiY, PixelFormats.Pbgra32);
            wbm.Render(visual);

            return wbm;
        }
        /// <summary>
        /// Exposes the bitmap as an ImageSource; the out code is the same string that was drawn
        /// into it.
        /// </summary>
        public static ImageSource GetImage(out string code)
        {
            return CreateVerifyCode(out code);
        }
    }
}
