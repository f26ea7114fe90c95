/*
 * Holds game amounts as a double mantissa with an int decimal exponent, so values far past
 * double's range can be added, multiplied, raised, compared and printed. The (mantissa, exponent)
 * constructor normalizes every result, so each operator only combines the parts and passes them to
 * it. Comparison reads the sign of a subtraction, and display picks a suffix for every three
 * digits of exponent.
 */
using System;
using System.Globalization;

namespace RalraLia
{
    // Idle-game number: Mantissa * 10^Exponent, Mantissa in [1, 10) (sign allowed), 0 is (0, 0).
    // Immutable: every operation returns a new instance. Fields are public so JsonUtility saves them.
    [Serializable]
    public class BigInteger
    {
        public double Mantissa;
        public int Exponent;

        /// <summary>
        /// Suffixes for exponent / 3 from 0 to 4, so T covers 1e12 up to below 1e15.
        /// </summary>
        private static readonly string[] sUnits = { "", "K", "M", "B", "T" };

        public BigInteger()
        {
        }

        public BigInteger(long value) : this((double)value, 0)
        {
        }

        public BigInteger(double mantissa, int exponent)
        {
            if (!(Math.Abs(mantissa) >= 1e-300)) // 0, NaN and dust stay 0
            {
                return;
            }
            if (double.IsInfinity(mantissa))
            {
                // MaxValue is about 1.8e308, so the shift below is a finite 308.
                mantissa = Math.Sign(mantissa) * double.MaxValue;
            }
            // For 12345 the shift is 4, giving mantissa 1.2345 and the exponent raised by 4.
            int shift = (int)Math.Floor(Math.Log10(Math.Abs(mantissa)));
            mantissa = Scale(mantissa, -shift);
            // Log10 rounding can leave the scaled value at 10 or just under 1; one step fixes it,
            // so a scaled 0.9999... becomes 9.999... with the shift lowered by 1.
            if (Math.Abs(mantissa) >= 10)
            {
                mantissa /= 10;
                shift++;
            }
            else if (Math.Abs(mantissa) < 1)
            {
                mantissa *= 10;
                shift--;
            }
            Mantissa = mantissa;
            Exponent = exponent + shift;
        }

        public static implicit operator BigInteger(int value) { return new BigInteger(value, 0); }
        public static implicit operator BigInteger(long value) { return new BigInteger(value); }
        // through decimal so that 0.7f is 0.7, not 0.699999988
        public static implicit operator BigInteger(float value) { return new BigInteger(Math.Abs(value) < 1e20f ? (double)(decimal)value : value, 0); }
        public static implicit operator BigInteger(double value) { return new BigInteger(value, 0); }

        public static BigInteger operator +(BigInteger a, BigInteger b)
        {
            if (a.Mantissa == 0 || b.Mantissa == 0)
            {
                // With one side 0, the result takes the other side's exponent: 0 + (3, 5) is (3,
                // 5), and 0 + 0 is (0, 0).
                return new BigInteger(a.Mantissa + b.Mantissa, a.Mantissa == 0 ? b.Exponent : a.Exponent);
            }
            if (a.Exponent < b.Exponent)
            {
                BigInteger t = a;
                a = b;
                b = t;
            }
            int diff = a.Exponent - b.Exponent;
            // After the swap a has the larger exponent; b is scaled down to it and added, but more
            // than 17 places apart it is below double precision and dropped, so (5, 20) + (3, 0)
            // stays (5, 20).
            return new BigInteger(diff > 17 ? a.Mantissa : a.Mantissa + Scale(b.Mantissa, -diff), a.Exponent);
        }

        public static BigInteger operator -(BigInteger a) { return new BigInteger(-a.Mantissa, a.Exponent); }
        public static BigInteger operator -(BigInteger a, BigInteger b) { return a + -b; }
        /// <summary>
        /// The mantissa product lies in [1, 100) and is renormalized: (5, 3) * (4, 2) gives 20 at
        /// exponent 5, stored as (2, 6).
        /// </summary>
        public static BigInteger operator *(BigInteger a, BigInteger b) { return new BigInteger(a.Mantissa * b.Mantissa, a.Exponent + b.Exponent); }

        // x / 0 is 0 (e.g. a progress ratio before any HP exists)
        public static BigInteger operator /(BigInteger a, BigInteger b) { return new BigInteger(b.Mantissa == 0 ? 0 : a.Mantissa / b.Mantissa, a.Exponent - b.Exponent); }

        public static bool operator <(BigInteger a, BigInteger b) { return Compare(a, b) < 0; }
        public static bool operator >(BigInteger a, BigInteger b) { return Compare(a, b) > 0; }
        public static bool operator <=(BigInteger a, BigInteger b) { return Compare(a, b) <= 0; }
        public static bool operator >=(BigInteger a, BigInteger b) { return Compare(a, b) >= 0; }

        public static bool operator ==(BigInteger a, BigInteger b)
        {
            // Two nulls are equal and one null is unequal, without reaching Compare on a null.
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && Compare(a, b) == 0);
        }

        public static bool operator !=(BigInteger a, BigInteger b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is BigInteger other && Compare(this, other) == 0; }

        public override int GetHashCode()
        {
            // Renormalized first, so pairs Compare calls equal, such as (20, 0) and (2, 1) read
            // from JSON, hash the same.
            BigInteger n = new BigInteger(Mantissa, Exponent);
            return n.Mantissa.GetHashCode() ^ n.Exponent.GetHashCode();
        }

        // sign of the difference: right even for a not normalized (Mantissa, Exponent) from JSON
        private static int Compare(BigInteger a, BigInteger b) { return Math.Sign((a - b).Mantissa); }

        public static BigInteger Pow(BigInteger value, int power) { return Raise(value, power); }
        public static BigInteger Pow(BigInteger value, float power) { return Raise(value, power); }

        // in log10 space, so 1.45^1000 or 10^400 do not overflow
        private static BigInteger Raise(BigInteger value, double power)
        {
            if (value.Mantissa == 0)
            {
                // 0 to the power 0 is 1; 0 to any other power, negative included, is 0.
                return power == 0 ? 1 : 0;
            }
            // Only an odd whole power keeps a negative base's sign: -2 to the 3 is -8, to the 2 is
            // 4.
            double sign = value.Mantissa < 0 && Math.Abs(power % 2) == 1 ? -1 : 1;
            double log = (Math.Log10(Math.Abs(value.Mantissa)) + value.Exponent) * power;
            if (Math.Abs(log) < 300 && Math.Abs(value.Exponent) < 300)
            {
                return new BigInteger(sign * Math.Pow(Math.Abs(value.ToDouble()), power), 0);
            }
            // The log splits into a whole exponent and a fractional part for the mantissa: (2,
            // 200) squared gives log 400.602, so exponent 400 and mantissa 10^0.602, about 4.
            double exponent = Math.Floor(log);
            return new BigInteger(sign * Math.Pow(10, log - exponent), (int)exponent);
        }

        // "+ 0" gives a new instance, so callers never share one
        public static BigInteger Max(BigInteger a, BigInteger b) { return a >= b ? a + 0 : b + 0; }

        // nearest whole number (halves away from 0); from 1e15 up the value is kept as it is
        public static BigInteger RoundToInt(BigInteger value)
        {
            return value.Exponent >= 15 ? value + 0 : new BigInteger(Math.Round(value.ToDouble(), MidpointRounding.AwayFromZero), 0);
        }

        /// <summary>
        /// Above float range the cast gives infinity.
        /// </summary>
        public float ToFloat() { return (float)ToDouble(); }
        private double ToDouble() { return Mantissa == 0 ? 0 : Scale(Mantissa, Exponent); }

        // < 1000: whole number rounded down; else K, M, B, T, aa, ab, ... with up to 2 decimals
        // (1 when oneDecimal), truncated so a price never shows above its value
        public string ToDisplayString(bool oneDecimal = false)
        {
            BigInteger n = new BigInteger(Math.Round(Mantissa, 12), Exponent); // 2.9999999999999996 is 3
            double m = Math.Abs(n.Mantissa);
            string text;
            if (n.Exponent < 3)
            {
                // Rounding to 9 places before Floor keeps a scaled 99.9999999999 from printing 99;
                // 999.7 prints "999".
                text = Math.Floor(Math.Round(Scale(m, n.Exponent), 9)).ToString("0", CultureInfo.InvariantCulture);
            }
            else
            {
                double scale = oneDecimal ? 10 : 100;
                // Exponent % 3 puts 1 to 3 digits before the point: (1.2345, 4) scales to 12.345,
                // times 100 is 1234.5, floored and divided to 12.34, printed "12.34K".
                double scaled = Math.Floor(Math.Round(Scale(m, n.Exponent % 3) * scale, 6)) / scale;
                text = scaled.ToString(oneDecimal ? "0.#" : "0.##", CultureInfo.InvariantCulture) + Unit(n.Exponent / 3);
            }
            // A value that truncates to "0", such as -0.4, prints without a minus sign.
            return n.Mantissa < 0 && text != "0" ? "-" + text : text;
        }

        public override string ToString() { return ToDisplayString(); }

        // 1..4: K M B T; then aa..zz, aaa..zzz, ...
        private static string Unit(int index)
        {
            if (index < sUnits.Length)
            {
                return sUnits[index];
            }
            // Index 5 is "aa" (1e15), 680 is "zz" and 681 starts "aaa"; each loop pass skips every
            // name of the current length.
            int n = index - sUnits.Length;
            int length = 2;
            for (long count = 26 * 26; n >= count; count *= 26)
            {
                n -= (int)count;
                length++;
            }
            char[] letters = new char[length];
            for (int i = length - 1; i >= 0; i--)
            {
                letters[i] = (char)('a' + n % 26);
                n /= 26;
            }
            return new string(letters);
        }

        // value * 10^exponent; divides for negative ones, as 10^k is exact and 10^-k is not
        private static double Scale(double value, int exponent)
        {
            return exponent < 0 ? value / Math.Pow(10, -exponent) : value * Math.Pow(10, exponent);
        }
    }
}
