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
            return c * t / d + b;
        }
    }

    public static class Quadratic
    {
        public static float EaseIn(float t, float b, float c, float d)
        {
            return c * (t /= d) * t + b;
        }
        public static float EaseOut(float t, float b, float c, float d)
        {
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
            return c * ((t = t / d - 1) * t * t + 1) + b;
        }
        public static float EaseInOut(float t, float b, float c, float d)
        {
            if ((t /= d / 2) < 1)
                return c / 2 * t * t * t + b;
            return c / 2 * ((t -= 2) * t * t + 2) + b;
        }
    }

    public static class Bounce
    {
        public static float EaseOut(float t, float b, float c, float d)
        {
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
