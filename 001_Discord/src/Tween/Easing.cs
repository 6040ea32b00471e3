/*
 * Easing curves that fit the TweeningFunction signature: each maps elapsed time t from 0 to d onto
 * a value that starts at b and reaches b + c. They share no state, so any can be passed as a
 * delegate. Each divides t by d, or by d / 2 for the in-out forms, and then applies its curve. The
 * in-out forms cover c / 2 in each half of the duration and meet at the midpoint. d is a divisor,
 * so it must not be zero.
 */
using System;

namespace Discord.Tween
{
    /// <summary>
    /// An easing function: time t in 0..d mapped onto values from b to b + c.
    /// </summary>
    public delegate float TweeningFunction(float t, float b, float c, float d);

    public static class Linear
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            // With t = 1, b = 0, c = 10 and d = 4, the result is 2.5.
            return c * t / d + b;
        }
    }

    public static class Quadratic
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            // The operands are read left to right, so the second t already holds t / d. With t = 2
            // and d = 4, the result is 0.25c + b.
            return c * (t /= d) * t + b;
        }
        public static float EaseOut(float t, float b, float c, float d)
        {
            // This is c·u·(2 − u) with u = t / d. With u = 0.5, the result is 0.75c + b.
            return -c * (t /= d) * (t - 2) + b;
        }
    }

    public static class Cubic
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            return c * (t /= d) * t * t + b;
        }
        public static float EaseOut(float t, float b, float c, float d)
        {
            // u = t / d − 1 runs from −1 to 0, so u³ + 1 rises from 0 to 1. At the midpoint it
            // gives 0.875.
            return c * ((t = t / d - 1) * t * t + 1) + b;
        }
        public static float EaseInOut(float t, float b, float c, float d)
        {
            // After this division the first half runs t from 0 to 1. In the second half, t −= 2
            // maps t onto −1 to 0, so both halves give c / 2 at the midpoint.
            if ((t /= d / 2) < 1)
                return c / 2 * t * t * t + b;
            return c / 2 * ((t -= 2) * t * t + 2) + b;
        }
    }

    public static class Bounce
    {
        public static float EaseOut(float t, float b, float c, float d)
        {
            // There are four parabolic arcs, split at 1, 2 and 2.5 over 2.75. 7.5625 is 2.75², so
            // the first arc reaches 1 exactly at t = 1 / 2.75. Each later arc is centred on its
            // span and lifted to .75, .9375 or .984375, so the bounces shrink toward 1.
            if ((t /= d) < (1 / 2.75f))
                return c * (7.5625f * t * t) + b;
            if (t < (2 / 2.75f))
                return c * (7.5625f * (t -= (1.5f / 2.75f)) * t + .75f) + b;
            if (t < (2.5f / 2.75f))
                return c * (7.5625f * (t -= (2.25f / 2.75f)) * t + .9375f) + b;
            return c * (7.5625f * (t -= (2.625f / 2.75f)) * t + .984375f) + b;
        }
    }
}

namespace Discord.Tween
{
    public static class Circular
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            // t must stay within 0 to d. Past that range the root's argument is negative and
            // Math.Sqrt returns NaN.
            return -c * ((float)Math.Sqrt(1 - (t /= d) * t) - 1) + b;
        }
        public static float EaseOut(float t, float b, float c, float d)
        {
            return c * (float)Math.Sqrt(1 - (t = t / d - 1) * t) + b;
        }
        public static float EaseInOut(float t, float b, float c, float d)
        {
            if ((t /= d / 2) < 1)
                return -c / 2 * ((float)Math.Sqrt(1 - t * t) - 1) + b;
            return c / 2 * ((float)Math.Sqrt(1 - (t -= 2) * t) + 1) + b;
        }
    }
}

namespace Discord.Tween
{
    public class Elastic
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            if (t == 0)
                return b;
            if ((t /= d) == 1)
                return b + c;
            // p is the oscillation period, 0.3 of the duration. The phase a = p / 4 makes the sine
            // −1 at the end, so the curve lands on b + c.
            float p = d * .3f;
            float a = p / 4;
            // Math.Pow is evaluated first, so t −= 1 also applies to the sine's argument.
            return -(float)(c * Math.Pow(2, 10 * (t -= 1)) * Math.Sin((t * d - a) * (2 * Math.PI) / p)) + b;
        }
        public static float EaseOut(float t, float b, float c, float d)
        {
            if (t == 0)
                return b;
            if ((t /= d) == 1)
                return b + c;
            float p = d * .3f;
            float a = p / 4;
            return (float)(c * Math.Pow(2, -10 * t) * Math.Sin((t * d - a) * (2 * Math.PI) / p) + c + b);
        }
        public static float EaseInOut(float t, float b, float c, float d)
        {
            if (t == 0)
                return b;
            if ((t /= d / 2) == 2)
                return b + c;
            float p = d * (.3f * 1.5f);
            float a = c;
            float s = p / 4;
            if (t < 1)
                return -.5f * (float)(a * Math.Pow(2, 10 * (t -= 1)) *
                    Math.Sin((t * d - s) * (2 * Math.PI) / p)) + b;
            return (float)(a * Math.Pow(2, -10 * (t -= 1)) *
                Math.Sin((t * d - s) * (2 * Math.PI) / p) * .5f + c + b);
        }
    }
}

namespace Discord.Tween
{
    public static class Exponential
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            // At t = 0 the formula would give c / 1024 + b rather than b, so that case returns b
            // directly.
            return (t == 0) ? b : c * (float)Math.Pow(2, 10 * (t / d - 1)) + b;
        }
        public static float EaseOut(float t, float b, float c, float d)
        {
            // At t = d the formula would give c·(1 − 1/1024) + b, so that case returns b + c
            // directly.
            return (t == d) ? b + c : c * (float)(-Math.Pow(2, -10 * t / d) + 1) + b;
        }
        public static float EaseInOut(float t, float b, float c, float d)
        {
            if (t == 0)
                return b;
            if (t == d)
                return b + c;
            if ((t /= d / 2) < 1)
                return c / 2 * (float)Math.Pow(2, 10 * (t - 1)) + b;
            // --t decrements before use, so the second half's exponent runs over t − 1 from 0 to
            // 1.
            return c / 2 * (float)(-Math.Pow(2, -10 * --t) + 2) + b;
        }
    }
}

namespace Discord.Tween
{
    public static class Quartic
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            float x = c;
            return x * (t /= d) * t * t * t + b;
        }
        public static float EaseOut(float t, float b, float c, float d)
        {
            float x = -c;
            // u = t / d − 1 runs from −1 to 0, so −c·(u⁴ − 1) rises from 0 to c.
            return x * ((t = t / d - 1) * t * t * t - 1) + b;
        }
        public static float EaseInOut(float t, float b, float c, float d)
        {
            if ((t /= d / 2) < 1)
                return c / 2 * t * t * t * t + b;
            float x = -c / 2;
            return x * ((t -= 2) * t * t * t - 2) + b;
        }
    }
}
