// Stand-in for the outside library SPS.UI.WinForms: the small images (UIImages) its certificate
// grid shows in the private-key column. Drawn here, 16x16.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SPS.UI.WinForms
{
    public static class UIImages
    {
        private static Image privateKey;
        private static Image emptyIcon;

        /// <summary>A key: the certificate has a private key.</summary>
        public static Image PrivateKey
        {
            get
            {
                if (privateKey == null)
                {
                    Bitmap bitmap = new Bitmap(16, 16);
                    using (Graphics g = Graphics.FromImage(bitmap))
                    using (Pen pen = new Pen(Color.DarkGoldenrod, 2))
                    using (Brush brush = new SolidBrush(Color.Gold))
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.FillEllipse(brush, 1, 1, 8, 8);
                        g.DrawEllipse(pen, 1, 1, 8, 8);
                        g.DrawLine(pen, 8, 8, 14, 14);
                        g.DrawLine(pen, 11, 11, 13, 9);
                        g.DrawLine(pen, 13, 13, 15, 11);
                        g.FillEllipse(Brushes.White, 3, 3, 3, 3);
                    }
                    privateKey = bitmap;
                }
                return privateKey;
            }
        }

        /// <summary>A transparent image of the same size: no private key.</summary>
        public static Image EmptyIcon
        {
            get
            {
                if (emptyIcon == null)
                {
                    Bitmap bitmap = new Bitmap(16, 16);
                    using (Graphics g = Graphics.FromImage(bitmap))
                        g.Clear(Color.Transparent);
                    emptyIcon = bitmap;
                }
                return emptyIcon;
            }
        }
    }
}
