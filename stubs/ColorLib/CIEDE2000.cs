// Stand-in for ColorLib.CIEDE2000 (colour difference), written for this repository from its callers.
using System;
using OpenCvSharp;

namespace ColorLib
{
    public static class CIEDE2000
    {
        /// <summary>CIE L*a*b* (D65) of an 8-bit sRGB colour given as B, G, R.</summary>
        public static Scalar BGRToLab(Scalar bgr)
        {
            double r = Linear(bgr.Val2), g = Linear(bgr.Val1), b = Linear(bgr.Val0);
            // sRGB to XYZ, each divided by the D65 white point.
            double x = (0.4124564 * r + 0.3575761 * g + 0.1804375 * b) / 0.95047;
            double y = 0.2126729 * r + 0.7151522 * g + 0.0721750 * b;
            double z = (0.0193339 * r + 0.1191920 * g + 0.9503041 * b) / 1.08883;
            double fx = F(x), fy = F(y), fz = F(z);
            return new Scalar(116 * fy - 16, 500 * (fx - fy), 200 * (fy - fz));
        }

        private static double Linear(double v)
        {
            v /= 255;
            return v <= 0.04045 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
        }

        private static double F(double t)
        {
            const double e = 216.0 / 24389;
            const double k = 24389.0 / 27;
            return e < t ? Math.Pow(t, 1.0 / 3) : (k * t + 16) / 116;
        }

        /// <summary>
        /// The CIEDE2000 difference of two L*a*b* colours (kL = kC = kH = 1), as given by Sharma,
        /// Wu and Dalal (2005). Angles are handled in degrees.
        /// </summary>
        public static double ciede2000(Scalar lab1, Scalar lab2)
        {
            double L1 = lab1.Val0, a1 = lab1.Val1, b1 = lab1.Val2;
            double L2 = lab2.Val0, a2 = lab2.Val1, b2 = lab2.Val2;

            double cBar = (Math.Sqrt(a1 * a1 + b1 * b1) + Math.Sqrt(a2 * a2 + b2 * b2)) / 2;
            double c7 = Math.Pow(cBar, 7);
            double g = 0.5 * (1 - Math.Sqrt(c7 / (c7 + Math.Pow(25, 7))));
            double a1p = (1 + g) * a1, a2p = (1 + g) * a2;
            double c1p = Math.Sqrt(a1p * a1p + b1 * b1), c2p = Math.Sqrt(a2p * a2p + b2 * b2);
            double h1p = Hue(b1, a1p), h2p = Hue(b2, a2p);

            double dLp = L2 - L1;
            double dCp = c2p - c1p;
            double dhp = 0;
            if (0 != c1p * c2p)
            {
                dhp = h2p - h1p;
                if (180 < dhp) dhp -= 360;
                else if (dhp < -180) dhp += 360;
            }
            double dHp = 2 * Math.Sqrt(c1p * c2p) * Math.Sin(Rad(dhp / 2));

            double lBarP = (L1 + L2) / 2;
            double cBarP = (c1p + c2p) / 2;
            double hBarP = h1p + h2p;
            if (0 != c1p * c2p)
            {
                if (Math.Abs(h1p - h2p) <= 180) hBarP /= 2;
                else if (hBarP < 360) hBarP = (hBarP + 360) / 2;
                else hBarP = (hBarP - 360) / 2;
            }

            double t = 1 - 0.17 * Math.Cos(Rad(hBarP - 30)) + 0.24 * Math.Cos(Rad(2 * hBarP))
                     + 0.32 * Math.Cos(Rad(3 * hBarP + 6)) - 0.20 * Math.Cos(Rad(4 * hBarP - 63));
            double dTheta = 30 * Math.Exp(-Math.Pow((hBarP - 275) / 25, 2));
            double cBarP7 = Math.Pow(cBarP, 7);
            double rc = 2 * Math.Sqrt(cBarP7 / (cBarP7 + Math.Pow(25, 7)));
            double l50 = (lBarP - 50) * (lBarP - 50);
            double sl = 1 + 0.015 * l50 / Math.Sqrt(20 + l50);
            double sc = 1 + 0.045 * cBarP;
            double sh = 1 + 0.015 * cBarP * t;
            double rt = -Math.Sin(Rad(2 * dTheta)) * rc;

            double l = dLp / sl, c = dCp / sc, h = dHp / sh;
            return Math.Sqrt(l * l + c * c + h * h + rt * c * h);
        }

        // Hue angle in [0, 360); 0 when a and b are both 0.
        private static double Hue(double b, double a)
        {
            if (0 == a && 0 == b) return 0;
            double h = Math.Atan2(b, a) * 180 / Math.PI;
            return h < 0 ? h + 360 : h;
        }

        private static double Rad(double deg) => deg * Math.PI / 180;
    }
}
