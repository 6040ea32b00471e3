using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;

namespace Discord
{
    /// <summary>
    /// Shared helpers: random draws, angle maths, bit-field packing for packets, garbage-free
    /// number formatting and the paths of the data files beside the executable.
    /// </summary>
    public static class Utility
    {
        const float TwoPi = MathHelper.TwoPi;

        #region Random

        /// <summary>
        /// Integer in [min, max): the upper bound is excluded, so (0, list.Count) is a valid index.
        /// Random.Shared is safe to call from the worker thread that updates particles.
        /// </summary>
        public static int RandomBetween(int min, int max)
        {
            if (max <= min)
                return min;
            return Random.Shared.Next(min, max);
        }

        /// <summary>
        /// Float in [min, max].
        /// </summary>
        public static float RandomBetween(float min, float max)
        {
            return min + (float)Random.Shared.NextDouble() * (max - min);
        }

        /// <summary>
        /// Float in [min, max] drawn only from the given generator, so a peer that reseeds its
        /// generator with the shooter's seed draws the same value.
        /// </summary>
        public static float RandomBetween(FastRandom random, float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

        public static Color GetRandomColor()
        {
            return new Color(RandomBetween(0, 256), RandomBetween(0, 256), RandomBetween(0, 256));
        }

        #endregion

        #region Angles

        public static float AngleBetweenVectors(Vector2 from, Vector2 to)
        {
            return (float)Math.Atan2(to.Y - from.Y, to.X - from.X);
        }

        public static Vector2 RadiansToVector2(this float angle)
        {
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        /// <summary>
        /// Angle of the vector in [0, 2π), so it survives the byte packing of the aim.
        /// </summary>
        public static float Vector2ToRadians(Vector2 vector)
        {
            float angle = (float)Math.Atan2(vector.Y, vector.X);
            if (angle < 0)
                angle += TwoPi;
            return angle;
        }

        public static Vector2 GetVectorFromDistanceAndAngle(this Vector2 origin, float distance, float angle)
        {
            return origin + distance * RadiansToVector2(angle);
        }

        /// <summary>
        /// Wraps into [-π, π].
        /// </summary>
        public static float WrapAngle(float angle)
        {
            return MathHelper.WrapAngle(angle);
        }

        /// <summary>
        /// Wraps into a half turn [0, π): a line and its reverse give the same angle.
        /// </summary>
        public static float HalfWrapAngle(float angle)
        {
            angle %= MathHelper.Pi;
            if (angle < 0)
                angle += MathHelper.Pi;
            return angle;
        }

        /// <summary>
        /// Shortest signed difference a - b in radians, in [-π, π]. Every caller passes false for
        /// the flag, which changes nothing.
        /// </summary>
        public static float FAngleDiff(float a, float b, bool unused)
        {
            return MathHelper.WrapAngle(a - b);
        }

        /// <summary>
        /// Unsigned shortest difference between two angles given in radians, in degrees.
        /// </summary>
        public static float FAngleDiffDegree(float a, float b)
        {
            return Math.Abs(MathHelper.ToDegrees(MathHelper.WrapAngle(a - b)));
        }

        /// <summary>
        /// Eases current toward target by the given fraction of the shortest difference, and snaps
        /// onto the target once within a small epsilon.
        /// </summary>
        public static float TurnTo(float current, float target, float rate)
        {
            float diff = MathHelper.WrapAngle(target - current);
            if (Math.Abs(diff) < 0.001f)
                return target;
            return current + diff * rate;
        }

        public static bool CheckRange(this float value, float min, float max)
        {
            return value >= min && value <= max;
        }

        /// <summary>
        /// Steps current toward target by step without overshooting.
        /// </summary>
        public static void LinearClimb(ref float current, ref float target, float step)
        {
            if (current < target)
                current = Math.Min(current + step, target);
            else if (current > target)
                current = Math.Max(current - step, target);
        }

        #endregion

        #region Bit fields

        /// <summary>
        /// Pushes value into the low bits. Fields come back out last in, first out.
        /// </summary>
        public static void AddToBitfield(ref int field, int bits, int value)
        {
            field = (field << bits) | (value & ((1 << bits) - 1));
        }

        public static void AddToBitfield(ref int field, bool flag)
        {
            AddToBitfield(ref field, 1, flag ? 1 : 0);
        }

        /// <summary>
        /// Pops the last pushed value of the given width.
        /// </summary>
        public static int ReadIntFromBitfield(ref int field, int bits)
        {
            int value = field & ((1 << bits) - 1);
            field = (int)((uint)field >> bits);
            return value;
        }

        public static bool ReadBoolFromBitfield(ref int field)
        {
            return ReadIntFromBitfield(ref field, 1) == 1;
        }

        #endregion

        #region Text

        /// <summary>
        /// Appends the digits of an int without allocating a string.
        /// </summary>
        public static void AppendWithoutGarbage(this StringBuilder sb, int number)
        {
            if (number < 0)
            {
                sb.Append('-');
                number = -number;
            }
            int start = sb.Length;
            do
            {
                sb.Insert(start, (char)('0' + number % 10));
                number /= 10;
            } while (number > 0);
        }

        /// <summary>
        /// Appends a float with the given number of decimals, without allocating a string.
        /// </summary>
        public static void AppendWithoutGarbage(this StringBuilder sb, float number, int decimals)
        {
            if (number < 0)
            {
                sb.Append('-');
                number = -number;
            }
            int scale = 1;
            for (int i = 0; i < decimals; i++)
                scale *= 10;
            long scaled = (long)Math.Round(number * scale);
            AppendWithoutGarbage(sb, (int)(scaled / scale));
            if (decimals > 0)
            {
                sb.Append('.');
                int frac = (int)(scaled % scale);
                for (int d = scale / 10; d > 0; d /= 10)
                {
                    sb.Append((char)('0' + frac / d % 10));
                }
            }
        }

        /// <summary>
        /// Adds the digits of number to the list, least significant first, without clearing it.
        /// A negative number adds a single zero.
        /// </summary>
        public static void IntToCharList(List<char> list, int number)
        {
            if (number < 0)
                number = 0;
            do
            {
                list.Add((char)('0' + number % 10));
                number /= 10;
            } while (number > 0);
        }

        /// <summary>
        /// Appends the number as at least two digits, "03" for 3.
        /// </summary>
        public static void TwoDigitFormat(StringBuilder sb, int number)
        {
            if (number >= 0 && number < 10)
                sb.Append('0');
            AppendWithoutGarbage(sb, number);
        }

        public static string Vector2String(Vector2 v)
        {
            return v.X.ToString(CultureInfo.InvariantCulture) + "," + v.Y.ToString(CultureInfo.InvariantCulture);
        }

        public static string Rectangle2String(Rectangle r)
        {
            return r.X + "," + r.Y + "," + r.Width + "," + r.Height;
        }

        #endregion

        #region Enums and paths

        public static string[] GetNames(Type enumType)
        {
            return Enum.GetNames(enumType);
        }

        public static Array GetValues(Type enumType)
        {
            return Enum.GetValues(enumType);
        }

        /// <summary>
        /// The folder of the executable, without a trailing separator.
        /// </summary>
        public static string GetDirectory()
        {
            return AppContext.BaseDirectory.TrimEnd('/', '\\');
        }

        /// <summary>
        /// The file-system path of a data file or folder given relative to the executable.
        /// </summary>
        public static string GetXMLPath(string relative)
        {
            return Path.Combine(GetDirectory(), relative.Replace('\\', '/'));
        }

        #endregion
    }
}
