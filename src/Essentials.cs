/*
 * Holds easing curves that map progress t from 0 to 1 onto a shaped 0 to 1 value, plus an HSV to
 * RGB conversion. Most Out curves are the In curve mirrored as 1 - In(1 - t), and the piecewise
 * InOut curves run the In curve over the first half and its mirror over the second, each at half
 * height. BGManager and Fadeout shape animation with these curves, and MPRenderer colours remote
 * players with ColorFromHSV.
 */
using UnityEngine;

public static class Essentials
{
    public static class Easing
    {
        public static float Linear(float t)
        {
            return t;
        }

        public static float InQuad(float t)
        {
            return t * t;
        }

        public static float OutQuad(float t)
        {
            return 1 - InQuad(1 - t);
        }

        /// <summary>
        /// Example: t = 0.25 gives InQuad(0.5)/2 = 0.125, and t = 0.75 gives 1 - 0.125 = 0.875, so
        /// the halves meet at 0.5.
        /// </summary>
        public static float InOutQuad(float t)
        {
            if (t < 0.5)
            {
                return InQuad(t * 2) / 2;
            }
            else
            {
                return 1 - InQuad((1 - t) * 2) / 2;
            }
        }

        public static float InCubic(float t)
        {
            return t * t * t;
        }

        public static float OutCubic(float t)
        {
            return 1 - InCubic(1 - t);
        }

        public static float InOutCubic(float t)
        {
            if (t < 0.5)
            {
                return InCubic(t * 2) / 2;
            }
            else
            {
                return 1 - InCubic((1 - t) * 2) / 2;
            }
        }

        public static float InQuart(float t)
        {
            return t * t * t * t;
        }

        public static float OutQuart(float t)
        {
            return 1 - InQuart(1 - t);
        }

        public static float InOutQuart(float t)
        {
            if (t < 0.5)
            {
                return InQuart(t * 2) / 2;
            }
            else
            {
                return 1 - InQuart((1 - t) * 2) / 2;
            }
        }

        public static float InQuint(float t)
        {
            return t * t * t * t * t;
        }

        public static float OutQuint(float t)
        {
            return 1 - InQuint(1 - t);
        }

        public static float InOutQuint(float t)
        {
            if (t < 0.5)
            {
                return InQuint(t * 2) / 2;
            }
            else
            {
                return 1 - InQuint((1 - t) * 2) / 2;
            }
        }

        public static float InSine(float t)
        {
            return (1 - Mathf.Cos((t * Mathf.PI) / 2));
        }

        public static float OutSine(float t)
        {
            return Mathf.Sin((t * Mathf.PI) / 2);
        }

        public static float InOutSine(float t)
        {
            return (Mathf.Cos(t * Mathf.PI) - 1) / -2;
        }

        /// <summary>
        /// At t = 0 this returns 2^-10, about 0.001, not 0, and it reaches 1 at t = 1; OutExpo
        /// therefore ends at about 0.999.
        /// </summary>
        public static float InExpo(float t)
        {
            return Mathf.Pow(2, 10 * (t - 1));
        }

        public static float OutExpo(float t)
        {
            return 1 - InExpo(1 - t);
        }

        public static float InOutExpo(float t)
        {
            if (t < 0.5)
            {
                return InExpo(t * 2) / 2;
            }
            else
            {
                return 1 - InExpo((1 - t) * 2) / 2;
            }
        }

        /// <summary>
        /// Inputs beyond -1..1 make the square root argument negative, which yields NaN.
        /// </summary>
        public static float InCirc(float t)
        {
            return -(Mathf.Sqrt(1 - t * t) - 1);
        }

        public static float OutCirc(float t)
        {
            return 1 - InCirc(1 - t);
        }

        public static float InOutCirc(float t)
        {
            if (t < 0.5)
            {
                return InCirc(t * 2) / 2;
            }
            else
            {
                return 1 - InCirc((1 - t) * 2) / 2;
            }
        }

        public static float InElastic(float t)
        {
            return 1 - OutElastic(1 - t);
        }

        /// <summary>
        /// Period p = 0.3; at t = 0 the sine is sin(-pi/2) = -1, so the result starts at 0, then
        /// oscillates around 1 with an amplitude decaying as 2^-10t.
        /// </summary>
        public static float OutElastic(float t)
        {
            float p = 0.3f;
            return Mathf.Pow(2, -10 * t) * Mathf.Sin((t - p / 4) * (2 * Mathf.PI) / p) + 1;
        }

        public static float InOutElastic(float t)
        {
            if (t < 0.5)
            {
                return InElastic(t * 2) / 2;
            }
            else
            {
                return 1 - InElastic((1 - t) * 2) / 2;
            }
        }

        /// <summary>
        /// The overshoot constant s pulls the curve below 0 early: InBack(0.5) = 0.25 * (1.35 -
        /// 1.70), about -0.088.
        /// </summary>
        public static float InBack(float t)
        {
            var s = 1.70158f;
            return t * t * ((s + 1) * t - s);
        }

        public static float OutBack(float t)
        {
            return 1 - InBack(1 - t);
        }

        public static float InOutBack(float t)
        {
            if (t < 0.5)
            {
                return InBack(t * 2) / 2;
            }
            else
            {
                return 1 - InBack((1 - t) * 2) / 2;
            }
        }

        /// <summary>
        /// Mirror of OutBounce, so the bounces happen near the start.
        /// </summary>
        public static float InBounce(float t)
        {
            return 1 - OutBounce(1 - t);
        }

        /// <summary>
        /// Four parabolic arcs with l = s squared: the first rises to exactly 1 at t = 1/s, about
        /// 0.364, the later arcs dip to 0.75, 0.9375 and 0.984375 at their centres, and the last
        /// ends at 1 when t = 1.
        /// </summary>
        public static float OutBounce(float t)
        {
            var s = 2.75f;
            var l = 7.5625f;

            if (t < (1 / s))
            {
                return l * t * t;
            }
            else
            {
                if (t < (2 / s))
                {
                    t -= (1.5f / s);
                    return l * t * t + 0.75f;
                }
                else if (t < (2.5 / s))
                {
                    t -= (2.25f / s);
                    return l * t * t + 0.9375f;
                }
                else
                {
                    t -= (2.625f / s);
                    return l * t * t + 0.984375f;
                }
            }
        }

        public static float InOutBounce(float t)
        {
            if (t < 0.5)
            {
                return InBounce(t * 2) / 2;
            }
            else
            {
                return 1 - InBounce((1 - t) * 2) / 2;
            }
        }
    }

    /// <summary>
    /// Converts hue in degrees, and saturation and value in 0 to 1, to RGB by picking one of six
    /// sectors and interpolating between the channel extremes p and v.
    /// </summary>
    public static Color ColorFromHSV(float h, float s, float v, float a = 1)
    {
        // no saturation
        if (s == 0) return new Color(v, v, v, a);

        // the color wheel consists of 6 sectors.
        // A hue of exactly 360 wraps to sector 0, the same red as hue 0.
        float fsector = h % 360 / 60;            // sector 0 to 5
        var isector = (int)fsector;  // integer part of h (0,1,2,3,4 or 5)
        float f = fsector - isector;        // fractional part of h (0 to 1)

        // p is the smallest channel, q falls from v toward p across the sector and t rises from p
        // toward v.
        float p = v * (1 - s);
        float q = v * (1 - s * f);
        float t = v * (1 - s * (1 - f));

        var res = new Color(0, 0, 0, a);

        // Example: h = 90, s = 1, v = 1 gives sector 1 with f = 0.5, so p = 0, q = 0.5 and the
        // colour is (0.5, 1, 0). The default branch serves sector 5 and any value outside 0 to 4.
        switch (isector)
        {
            case 0:
                res.r = v;
                res.g = t;
                res.b = p;
                break;
            case 1:
                res.r = q;
                res.g = v;
                res.b = p;
                break;
            case 2:
                res.r = p;
                res.g = v;
                res.b = t;
                break;
            case 3:
                res.r = p;
                res.g = q;
                res.b = v;
                break;
            case 4:
                res.r = t;
                res.g = p;
                res.b = v;
                break;
            default:
                res.r = v;
                res.g = p;
                res.b = q;
                break;

        }
        return res;
    } 
}
